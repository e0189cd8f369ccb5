/*
 * Tests for the quotation history view model, each run against a fresh database from the base
 * class. One test seeds three quotations and checks their order and the text filter. The other
 * deletes a quotation that has lines and checks that both tables end up empty. Each test stores
 * its data through Guardar before building the view model, so the data is already in the database
 * when the view model is created.
 */
using CotizadorApp.Models;
using CotizadorApp.Services;
using CotizadorApp.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace CotizadorApp.Tests
{
    public class HistorialTests : PruebaConBaseDeDatos
    {
        [Fact]
        public void ElHistorialListaYFiltraLasCotizaciones()
        {
            var hoy = DateTime.Now;
            Guardar(
                new Cotizacion { Folio = "OM-00041", Cliente = "Ana López", Fecha = hoy.AddDays(-2) },
                new Cotizacion { Folio = "OM-00042", Cliente = "Beto Ruiz", Fecha = hoy },
                new Cotizacion { Folio = "OM-00043", Cliente = "Ana López", Fecha = hoy.AddDays(-1) });

            var vm = new HistorialCotizacionesViewModel();

            // The expected order is newest Fecha first: OM-00042 (today), OM-00043 (yesterday),
            // OM-00041 (two days ago). UltimaCotizacion is expected to be the folio at the top.
            Assert.Equal(new[] { "OM-00042", "OM-00043", "OM-00041" }, Folios(vm));
            Assert.Equal("OM-00042", vm.UltimaCotizacion);

            // Lower-case text still matches the upper-case folios, so the search must ignore case.
            // A prefix shared by all three folios keeps all three.
            vm.TextoBusqueda = "om-0004";
            Assert.Equal(3, vm.CotizacionesFiltradas.Count);

            vm.TextoBusqueda = "om-00042";
            Assert.Equal(new[] { "OM-00042" }, Folios(vm));

            // ANA matches the client name, not the folio, and the filtered result keeps the
            // newest-first order.
            vm.TextoBusqueda = "ANA";
            Assert.Equal(new[] { "OM-00043", "OM-00041" }, Folios(vm));

            // Text made only of whitespace is expected to act as no filter at all.
            vm.TextoBusqueda = " ";
            Assert.Equal(3, vm.CotizacionesFiltradas.Count);
        }

        [Fact]
        public void EliminarUnaCotizacionSeLlevaSusLineas()
        {
            Guardar(new Cotizacion
            {
                Folio = "OM-00001",
                Fecha = DateTime.Now,
                Conceptos = new List<Concepto>
                {
                    new() { Descripcion = "Afinación", Cantidad = 1, PrecioUnitario = 850m },
                    new() { Descripcion = "Aceite", Cantidad = 2, PrecioUnitario = 75m }
                }
            });
            var vm = new HistorialCotizacionesViewModel();

            // As EliminarCotizacion removes it once the user confirms.
            using (var db = new AppDbContext())
            {
                // The entity comes from the view model's list, not from this context, so Remove
                // attaches it by key. Its Concepto rows disappear only if the deletion cascades to
                // them, which is what the assertions below check.
                db.Cotizaciones.Remove(vm.CotizacionesFiltradas.Single());
                db.SaveChanges();
            }

            // A new context reads from the file itself rather than from entities tracked by the
            // context that deleted them.
            using var lectura = new AppDbContext();
            Assert.Empty(lectura.Cotizaciones);
            Assert.Empty(lectura.Conceptos);
        }

        private static IEnumerable<string> Folios(HistorialCotizacionesViewModel vm) =>
            vm.CotizacionesFiltradas.Select(x => x.Folio);

        /// <summary>
        /// Saves in a short-lived context so the rows are on disk before any other context reads
        /// them.
        /// </summary>
        private static void Guardar(params Cotizacion[] cotizaciones)
        {
            using var db = new AppDbContext();
            db.Cotizaciones.AddRange(cotizaciones);
            db.SaveChanges();
        }
    }
}
