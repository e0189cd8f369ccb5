/*
 * Brings an existing SQLite quote database up to the current schema without migrations. It opens
 * the same file the Entity Framework context uses and adds each missing column to Cotizaciones
 * after checking the table's column list. It then replaces NULLs in the text columns with empty
 * strings. Adding must come first, because the normalizing updates name the added columns. Any
 * failure is rethrown as a plain Exception whose message carries the original one.
 */
using Microsoft.Data.Sqlite;
using System;
using System.IO;

namespace CotizadorApp.Services
{
    public static class DatabaseUpdateService
    {
        public static void ActualizarBaseDeDatos()
        {
            try
            {
                string carpetaBase = "Database";

                if (!Directory.Exists(carpetaBase))
                {
                    Directory.CreateDirectory(carpetaBase);
                }

                string rutaBd =
                    Path.Combine(
                        carpetaBase,
                        "cotizador.db");

                // The connection is closed when the method returns, after both the column
                // additions and the normalizing.
                using var connection =
                    new SqliteConnection(
                        $"Data Source={rutaBd}");

                // RequiereISR is added first. SQLite accepts a new NOT NULL column only with a
                // non-null default, so existing quotes get 0.
                connection.Open();

                // ==========================================
                // COTIZACIONES
                // ==========================================

                AgregarColumnaSiNoExiste(
                    connection,
                    "Cotizaciones",
                    "RequiereISR",
                    "INTEGER NOT NULL DEFAULT 0");

                // The vehicle columns are added as nullable TEXT, so older rows hold NULL until
                // NormalizarDatosExistentes runs.
                AgregarColumnaSiNoExiste(
                    connection,
                    "Cotizaciones",
                    "Modelo",
                    "TEXT");

                AgregarColumnaSiNoExiste(
                    connection,
                    "Cotizaciones",
                    "Anio",
                    "TEXT");

                AgregarColumnaSiNoExiste(
                    connection,
                    "Cotizaciones",
                    "NumeroSerie",
                    "TEXT");

                AgregarColumnaSiNoExiste(
                    connection,
                    "Cotizaciones",
                    "Motor",
                    "TEXT");

                AgregarColumnaSiNoExiste(
                    connection,
                    "Cotizaciones",
                    "KmHrRecibido",
                    "TEXT");

                // Cliente, Elaboro, Observaciones and PdfPath are not added here, so this step
                // expects them to exist already; if any is missing, this call throws.
                NormalizarDatosExistentes(
                    connection);
            }
            catch (Exception ex)
            {
                throw new Exception(
                    "Error actualizando BD: " +
                    ex.Message);
            }
        }

        /// <summary>
        /// Does nothing when the column is already present, so the update can run on every start.
        /// </summary>
        private static void AgregarColumnaSiNoExiste(
            SqliteConnection connection,
            string tabla,
            string columna,
            string tipo)
        {
            if (!ExisteColumna(
                connection,
                tabla,
                columna))
            {
                var command =
                    connection.CreateCommand();

                // Table, column and type are written into the SQL text directly, because SQLite
                // does not take parameters for identifiers or type clauses.
                command.CommandText =
                    $@"
                    ALTER TABLE {tabla}
                    ADD COLUMN {columna} {tipo};
                    ";

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Sends all nine UPDATE statements as one command; rows that already hold values are left
        /// unchanged.
        /// </summary>
        private static void NormalizarDatosExistentes(
            SqliteConnection connection)
        {
            var command =
                connection.CreateCommand();

            command.CommandText =
                @"
                UPDATE Cotizaciones
                SET Modelo = ''
                WHERE Modelo IS NULL;

                UPDATE Cotizaciones
                SET Anio = ''
                WHERE Anio IS NULL;

                UPDATE Cotizaciones
                SET NumeroSerie = ''
                WHERE NumeroSerie IS NULL;

                UPDATE Cotizaciones
                SET Motor = ''
                WHERE Motor IS NULL;

                UPDATE Cotizaciones
                SET KmHrRecibido = ''
                WHERE KmHrRecibido IS NULL;

                UPDATE Cotizaciones
                SET Cliente = ''
                WHERE Cliente IS NULL;

                UPDATE Cotizaciones
                SET Elaboro = ''
                WHERE Elaboro IS NULL;

                UPDATE Cotizaciones
                SET Observaciones = ''
                WHERE Observaciones IS NULL;

                UPDATE Cotizaciones
                SET PdfPath = ''
                WHERE PdfPath IS NULL;
                ";

            command.ExecuteNonQuery();
        }

        private static bool ExisteColumna(
            SqliteConnection connection,
            string tabla,
            string columna)
        {
            var command =
                connection.CreateCommand();

            command.CommandText =
                $@"PRAGMA table_info({tabla});";

            using var reader =
                command.ExecuteReader();

            while (reader.Read())
            {
                var nombre =
                    reader["name"]?.ToString();

                if (nombre == columna)
                    return true;
            }

            return false;
        }
    }
}
