/*
 * Runs each test in a new empty working directory, where the program keeps Database/cotizador.db,
 * and prepares the database as App.OnStartup does (EnsureCreated, then the update service). The
 * update check is pointed at a closed port on this machine. Tests do not run in parallel, because
 * the working directory is shared by the whole process.
 */
using CotizadorApp.Services;
using Microsoft.Data.Sqlite;
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CotizadorApp.Tests
{
    public abstract class PruebaConBaseDeDatos : IDisposable
    {
        private readonly string _carpetaOriginal = Directory.GetCurrentDirectory();

        protected readonly string Carpeta =
            Path.Combine(Path.GetTempPath(), "cotizador-" + Guid.NewGuid().ToString("N"));

        protected PruebaConBaseDeDatos(bool prepararBaseDeDatos = true)
        {
            Directory.CreateDirectory(Carpeta);
            Directory.SetCurrentDirectory(Carpeta);
            Environment.SetEnvironmentVariable("COTIZADOR_URL_VERSION", "http://127.0.0.1:9/");

            if (prepararBaseDeDatos)
            {
                using (var db = new AppDbContext())
                {
                    db.Database.EnsureCreated();
                }

                DatabaseUpdateService.ActualizarBaseDeDatos();
            }
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(_carpetaOriginal);
            SqliteConnection.ClearAllPools();
            Directory.Delete(Carpeta, true);
        }
    }
}
