/*
 * Writes a quote's PDF under Cotizaciones/yyyy-MM-dd beside the executable, named
 * Cotizacion_{Folio}_{MMddyyyy_HHmm}.pdf, with the sums of its lines, and returns the path.
 */
using CotizadorApp.Models;
using System;
using System.IO;
using System.Linq;

namespace CotizadorApp.Services
{
    public static class PdfService
    {
        public static string GenerarCotizacion(Cotizacion cotizacion)
        {
            // The date folder keeps each day's PDFs together. Two renders of the same folio within
            // the same minute produce the same path.
            var subCarpetaDia =
                Path.Combine(
                    AppDomain.CurrentDomain.BaseDirectory,
                    "Cotizaciones",
                    DateTime.Now.ToString("yyyy-MM-dd"));

            Directory.CreateDirectory(subCarpetaDia);

            var rutaPdf =
                Path.Combine(
                    subCarpetaDia,
                    $"Cotizacion_{cotizacion.Folio}_{DateTime.Now:MMddyyyy_HHmm}.pdf");

            // Totals are summed from the lines. For example, one line of 2 × 100.00 in IVA 16 %
            // gives 200.00, 32.00 and 232.00. With ISR at 1.25 % ticked, the total drops by 2.50
            // to 229.50.
            PdfGeneratorService.GenerarPdf(
                rutaPdf,
                cotizacion.Folio,
                cotizacion.Cliente,
                cotizacion.Conceptos,
                cotizacion.Conceptos.Sum(x => x.Subtotal),
                cotizacion.Conceptos.Sum(x => x.IvaMonto),
                cotizacion.Conceptos.Sum(x => x.TotalLinea));

            return rutaPdf;
        }
    }
}
