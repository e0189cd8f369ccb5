/*
 * Tests for building a new quotation against a fresh database. One test checks that the folio is
 * the next number after the highest stored consecutive number. Another drives the line rows
 * through the view model's commands and properties and checks that subtotal, IVA and total are
 * recomputed after each change. The last test generates a PDF and checks the folder and file name
 * it lands in.
 */
using CotizadorApp.Models;
using CotizadorApp.Services;
using CotizadorApp.ViewModels;
using PdfSharpCore.Pdf.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace CotizadorApp.Tests
{
    public class NuevaCotizacionTests : PruebaConBaseDeDatos
    {
        [Fact]
        public void ElFolioEsElConsecutivoSiguiente()
        {
            var primera = new NuevaCotizacionViewModel();
            // With no stored quotations, numbering starts at 1, padded to five digits after the
            // OM- prefix.
            Assert.Equal("OM-00001", primera.Cotizacion.Folio);
            Assert.Equal(1, primera.Cotizacion.Consecutivo);

            using (var db = new AppDbContext())
            {
                db.Cotizaciones.Add(new Cotizacion { Folio = "OM-00041", Consecutivo = 41, Fecha = DateTime.Now });
                db.SaveChanges();
            }

            var siguiente = new NuevaCotizacionViewModel();
            // The next folio follows the stored Consecutivo of 41, not the count of stored rows.
            Assert.Equal("OM-00042", siguiente.Cotizacion.Folio);
            Assert.Equal(42, siguiente.Cotizacion.Consecutivo);
        }

        [Fact]
        public void LosTotalesSiguenALasLineas()
        {
            var vm = new NuevaCotizacionViewModel();
            // The view model starts with one line, so after one command there are two.
            vm.AgregarFilaConceptoCommand.Execute(null);
            var primera = vm.Conceptos[0];
            var segunda = vm.Conceptos[1];

            Assert.All(vm.Conceptos, x =>
            {
                // New lines take their ISR defaults from CotizadorGuard, which is why the test
                // sets IsrRetenido explicitly on the second line.
                Assert.Equal(CotizadorGuard.IsrActivo, x.IsrRetenido);
                Assert.Equal(CotizadorGuard.PorcentajeRetencionIsr, x.PorcentajeIsr);
                Assert.Equal("IVA 16 %", x.IvaCategoria);
            });

            primera.Cantidad = 2;
            primera.PrecioUnitario = 100m;
            segunda.PrecioUnitario = 400m;
            segunda.IsrRetenido = true;

            // 600 of subtotal, 96 of IVA, and 1.25 % of 400 withheld from the second line.
            Assert.Equal(600m, vm.Subtotal);
            Assert.Equal(96m, vm.Iva);
            Assert.Equal(691m, vm.Total);

            // Subtotal is 300 + 400 = 700 and IVA is 112. Total is 700 + 112 − 5 = 807.
            primera.Cantidad = 3;
            Assert.Equal(700m, vm.Subtotal);
            Assert.Equal(807m, vm.Total);

            // IVA now applies only to the first line's 300, giving 48. Total is 700 + 48 − 5 =
            // 743.
            segunda.IvaCategoria = "Exento";
            Assert.Equal(48m, vm.Iva);
            Assert.Equal(743m, vm.Total);

            // Only the first line remains: subtotal 300 and IVA 48, with no ISR withheld, giving a
            // total of 348.
            vm.EliminarConceptoCommand.Execute(segunda);
            Assert.Equal(300m, vm.Subtotal);
            Assert.Equal(348m, vm.Total);
        }

        [Fact]
        public void ElPdfDeUnaCotizacionQuedaEnLaCarpetaDelDia()
        {
            var cotizacion = new Cotizacion
            {
                Folio = "OM-00007",
                Cliente = "Ana",
                Conceptos = new List<Concepto>
                {
                    new() { Clave = "CON-0001", Descripcion = "Afinación", Cantidad = 1, PrecioUnitario = 850m },
                    new() { Clave = "CON-0002", Descripcion = "Aceite", Cantidad = 2, PrecioUnitario = 75m }
                }
            };

            var ruta = PdfService.GenerarCotizacion(cotizacion);

            try
            {
                // The folder is built from the application base directory, not the temporary
                // working directory. The base class cleanup does not remove it, so the finally
                // block deletes the file.
                var carpetaDelDia = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Cotizaciones", DateTime.Now.ToString("yyyy-MM-dd"));
                Assert.Equal(carpetaDelDia, Path.GetDirectoryName(ruta));
                Assert.StartsWith("Cotizacion_OM-00007_", Path.GetFileName(ruta));

                // Opening the file with PdfSharpCore checks that it is a readable PDF with at
                // least one page.
                using var documento = PdfReader.Open(ruta, PdfDocumentOpenMode.ReadOnly);
                Assert.True(documento.PageCount >= 1);
            }
            finally
            {
                File.Delete(ruta);
            }
        }
    }
}
