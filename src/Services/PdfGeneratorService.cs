/*
 * Draws a quote to a PDF file with PdfSharpCore: the workshop's name, folio, customer and date,
 * one row per line (key, description, quantity, unit price, line total), then subtotal, IVA and
 * total. A new page starts when the rows reach the bottom margin.
 */
using CotizadorApp.Models;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using System;
using System.Collections.Generic;

namespace CotizadorApp.Services
{
    public static class PdfGeneratorService
    {
        /// <summary>
        /// The caller supplies the subtotal, IVA and total already summed, and this method only
        /// draws them. Each row's amount column shows that line's TotalLinea, so it already
        /// includes IVA and any ISR withheld.
        /// </summary>
        public static void GenerarPdf(
            string ruta,
            string folio,
            string cliente,
            List<Concepto> conceptos,
            decimal subtotal,
            decimal iva,
            decimal total)
        {
            using var documento = new PdfDocument();

            var titulo = new XFont("Arial", 16, XFontStyle.Bold);
            var texto = new XFont("Arial", 9);

            var pagina = documento.AddPage();
            var grafico = XGraphics.FromPdfPage(pagina);
            // y counts points down from the top. The header lines land at 50, 75, 90 and 105, the
            // column titles at 135, and the first row at 150.
            double y = 50;

            grafico.DrawString("Taller Ejemplo", titulo, XBrushes.Black, 40, y);
            y += 25;
            grafico.DrawString($"Cotización {folio}", texto, XBrushes.Black, 40, y);
            y += 15;
            grafico.DrawString($"Cliente: {cliente}", texto, XBrushes.Black, 40, y);
            y += 15;
            grafico.DrawString($"Fecha: {DateTime.Now:dd/MM/yyyy}", texto, XBrushes.Black, 40, y);
            y += 30;

            Fila(grafico, texto, y, "Clave", "Descripción", "Cant.", "P. unitario", "Importe");
            y += 15;

            foreach (var c in conceptos)
            {
                // This check runs before each row. For example, on an 842-point-high page a row is
                // drawn only while y is at most 782. Rows continue at y = 50 on the new page
                // without repeating the column titles.
                if (y > pagina.Height.Point - 60)
                {
                    pagina = documento.AddPage();
                    grafico = XGraphics.FromPdfPage(pagina);
                    y = 50;
                }

                Fila(grafico, texto, y, c.Clave, c.Descripcion, c.Cantidad.ToString(),
                    c.PrecioUnitario.ToString("C"), c.TotalLinea.ToString("C"));
                y += 15;
            }

            // Leaves one empty row, then draws the three totals at x = 400, 15 points apart, on
            // whichever page the last row landed.
            y += 15;
            grafico.DrawString($"Subtotal: {subtotal:C}", texto, XBrushes.Black, 400, y);
            grafico.DrawString($"IVA: {iva:C}", texto, XBrushes.Black, 400, y + 15);
            grafico.DrawString($"Total: {total:C}", texto, XBrushes.Black, 400, y + 30);

            documento.Save(ruta);
        }

        private static void Fila(
            XGraphics grafico,
            XFont fuente,
            double y,
            params string[] columnas)
        {
            // There is one x position per column, so each call may pass at most five strings. A
            // sixth would index past the array and throw.
            double[] x = { 40, 120, 360, 410, 480 };

            for (int i = 0; i < columnas.Length; i++)
            {
                grafico.DrawString(columnas[i], fuente, XBrushes.Black, x[i], y);
            }
        }
    }
}
