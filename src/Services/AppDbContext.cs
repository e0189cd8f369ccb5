/*
 * Maps quotes, quote items and catalog entries to a SQLite file at Database/cotizador.db, relative
 * to the working directory, creating the folder on first configuration. DatabaseUpdateService
 * opens the same path, so the two must stay in step.
 */
using CotizadorApp.Models;
using Microsoft.EntityFrameworkCore;
using System.IO;

namespace CotizadorApp.Services
{
    public class AppDbContext : DbContext
    {
        public DbSet<Cotizacion> Cotizaciones { get; set; }
        public DbSet<Concepto> Conceptos { get; set; }
        public DbSet<CatalogoConcepto> CatalogoConceptos { get; set; }

        protected override void OnConfiguring(
            DbContextOptionsBuilder optionsBuilder)
        {
            string carpetaBase = "Database";

            if (!Directory.Exists(carpetaBase))
            {
                Directory.CreateDirectory(carpetaBase);
            }

            string rutaBd =
                Path.Combine(carpetaBase, "cotizador.db");

            optionsBuilder.UseSqlite(
                $"Data Source={rutaBd}");
        }
    }
}
