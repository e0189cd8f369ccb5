/*
 * Database tests, split into two classes. The first class saves a catalog item and a quotation
 * with two lines, then reads them back through a second context. This checks that the schema
 * prepared by the base class stores the total, the lines and the ISR flag. The second class builds
 * an older Cotizaciones table by hand and runs DatabaseUpdateService twice, comparing the table
 * after each run. This checks that missing columns are added once and that NULL text values are
 * replaced.
 */
using CotizadorApp.Models;
using CotizadorApp.Services;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace CotizadorApp.Tests
{
    public class InicioTests : PruebaConBaseDeDatos
    {
        [Fact]
        public void ElInicioCreaUnaBaseDondeSeGuardanCotizacionesYCatalogo()
        {
            using (var db = new AppDbContext())
            {
                db.CatalogoConceptos.Add(new CatalogoConcepto { Clave = "CON-0001", Descripcion = "Afinación", Precio = 850m });
                db.Cotizaciones.Add(new Cotizacion
                {
                    Folio = "OM-00001",
                    Consecutivo = 1,
                    Fecha = DateTime.Now,
                    Cliente = "Ana",
                    Total = 1160m,
                    Conceptos = new List<Concepto>
                    {
                        new() { Descripcion = "Afinación", Cantidad = 1, PrecioUnitario = 850m },
                        new() { Descripcion = "Aceite", Cantidad = 2, PrecioUnitario = 75m, IsrRetenido = true, PorcentajeIsr = 1.25m }
                    }
                });
                db.SaveChanges();
            }

            using var lectura = new AppDbContext();
            // Include is needed because the lines live in their own table and are not loaded with
            // the quotation otherwise.
            var cotizacion = lectura.Cotizaciones.Include(x => x.Conceptos).Single();

            Assert.Equal("OM-00001", cotizacion.Folio);
            Assert.Equal(1160m, cotizacion.Total);
            // Ordering by Id checks that the lines come back in the order they were added.
            Assert.Equal(new[] { "Afinación", "Aceite" }, cotizacion.Conceptos.OrderBy(x => x.Id).Select(x => x.Descripcion));
            Assert.True(cotizacion.Conceptos.Single(x => x.Descripcion == "Aceite").IsrRetenido);
            Assert.Equal(850m, lectura.CatalogoConceptos.Single().Precio);
        }
    }

    public class ActualizacionBaseDeDatosTests : PruebaConBaseDeDatos
    {
        /// <summary>
        /// Skips the base class setup, so the working directory starts empty and the test can
        /// create the old table itself.
        /// </summary>
        public ActualizacionBaseDeDatosTests() : base(prepararBaseDeDatos: false)
        {
        }

        [Fact]
        public void UnaBaseAntiguaRecibeLasColumnasNuevasYSusNulosQuedanVacios()
        {
            System.IO.Directory.CreateDirectory("Database");

            // This is the relative path that the base class describes as the program's database.
            // Pooling is off so closing the connection also releases the file.
            using var conexion = new SqliteConnection("Data Source=Database/cotizador.db;Pooling=False");
            conexion.Open();
            // The old table lacks the newer columns and holds NULL in Cliente and Observaciones.
            Ejecutar(conexion,
                "CREATE TABLE Cotizaciones (Id INTEGER PRIMARY KEY, Folio TEXT, Cliente TEXT, " +
                "Elaboro TEXT, Observaciones TEXT, PdfPath TEXT);" +
                "INSERT INTO Cotizaciones (Folio, Cliente, Elaboro, Observaciones, PdfPath) " +
                "VALUES ('OM-00001', NULL, 'Luis', NULL, 'a.pdf');");

            DatabaseUpdateService.ActualizarBaseDeDatos();
            var primera = Leer(conexion);

            // A second run must change nothing: no duplicate columns and no altered values.
            DatabaseUpdateService.ActualizarBaseDeDatos();
            var segunda = Leer(conexion);

            // New columns are expected after the existing ones in this order, with RequiereISR set
            // to 0. Empty fields here cannot tell NULL from an empty string, because Leer prints
            // DBNull as empty.
            Assert.Equal(
                "Id,Folio,Cliente,Elaboro,Observaciones,PdfPath,RequiereISR,Modelo,Anio,NumeroSerie,Motor,KmHrRecibido" +
                "|1,OM-00001,,Luis,,a.pdf,0,,,,,",
                primera);
            Assert.Equal(primera, segunda);
            // This is the check that NULLs were really replaced. SQLite returns COUNT as a 64-bit
            // integer, so the expected value is 0L.
            Assert.Equal(0L, Escalar(conexion, "SELECT COUNT(*) FROM Cotizaciones WHERE Cliente IS NULL OR Modelo IS NULL"));
        }

        private static void Ejecutar(SqliteConnection conexion, string sql)
        {
            using var comando = conexion.CreateCommand();
            comando.CommandText = sql;
            comando.ExecuteNonQuery();
        }

        private static object? Escalar(SqliteConnection conexion, string sql)
        {
            using var comando = conexion.CreateCommand();
            comando.CommandText = sql;
            return comando.ExecuteScalar();
        }

        /// <summary>
        /// Returns the header row and then one row per record, with values joined by commas and
        /// rows joined by "|". NULL values print as empty text.
        /// </summary>
        private static string Leer(SqliteConnection conexion)
        {
            using var comando = conexion.CreateCommand();
            comando.CommandText = "SELECT * FROM Cotizaciones";
            using var lector = comando.ExecuteReader();
            var columnas = Enumerable.Range(0, lector.FieldCount).Select(lector.GetName);
            var filas = new List<string> { string.Join(",", columnas) };

            while (lector.Read())
            {
                filas.Add(string.Join(",", Enumerable.Range(0, lector.FieldCount).Select(i => lector.GetValue(i))));
            }

            return string.Join("|", filas);
        }
    }
}
