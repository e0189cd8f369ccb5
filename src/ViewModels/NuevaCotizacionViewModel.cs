/*
 * Backs the new-quote window. It numbers the quote, holds the customer fields and an editable list
 * of line items, and keeps subtotal, tax and total as sums of those lines. On save it writes the
 * PDF, stores the quote and opens the file. The folio is computed from the highest stored
 * consecutive when the window opens and again after each save. The totals are stored values, so
 * RefrescarTotales must run whenever a line changes; the view and the add command call it.
 */
using CotizadorApp.Models;
using CotizadorApp.Services;
using System.Collections.ObjectModel;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;

namespace CotizadorApp.ViewModels
{
    public partial class NuevaCotizacionViewModel
        : BaseViewModel
    {
        private decimal _subtotal;
        private decimal _iva;
        private decimal _total;
        public NuevaCotizacionViewModel()
        {
            Cotizacion = new Cotizacion
            {
                Fecha = System.DateTime.Now
            };

            // The quote gets its folio before anything else, and the window starts with one blank
            // line so there is always a row to type into.
            GenerarSiguienteFolio();

            AgregarFilaConcepto(null);

            AgregarConceptoCommand =
                new RelayCommand(
                    AgregarFilaConcepto);

            GuardarCommand =
                new RelayCommand(
                    Guardar);

            AgregarFilaConceptoCommand = new RelayCommand(AgregarFilaConcepto);
            EliminarConceptoCommand = new RelayCommand(EliminarConcepto);
            GuardarCotizacionCommand = new RelayCommand(GuardarCotizacion);
            GenerarPdfCommand = new RelayCommand(GenerarPdf);

            CargarCatalogo();

            RefrescarTotales();
        }

        public string Folio { get; set; }
        public string Cliente { get; set; } = string.Empty;
        public string Telefono { get; set; } = string.Empty;
        public string Email { get; set; } = string.Empty;
        public string Domicilio { get; set; } = string.Empty;
        public string RegimenFiscal { get; set; } = string.Empty;
        public string Rfc { get; set; } = string.Empty;
        public decimal Subtotal
        {
            get => _subtotal;
            set
            {
                _subtotal = value;
                OnPropertyChanged(nameof(Subtotal));
            }
        }

        public decimal Iva
        {
            get => _iva;
            set
            {
                _iva = value;
                OnPropertyChanged(nameof(Iva));
            }
        }

        public decimal Total
        {
            get => _total;
            set
            {
                _total = value;
                OnPropertyChanged(nameof(Total));
            }
        }
        public RelayCommand AgregarConceptoCommand
        { get; set; }

        public RelayCommand GuardarCommand
        { get; set; }

        private void GenerarSiguienteFolio()
        {
            using var context =
                new AppDbContext();

            // Takes the highest Consecutivo among stored quotes; DefaultIfEmpty(0) runs on the
            // client, where an empty table gives 0 instead of throwing, so the first folio is
            // number 1.
            int ultimoConsecutivo =
                context.Cotizaciones
                    .Select(x => x.Consecutivo)
                    .AsEnumerable()
                    .DefaultIfEmpty(0)
                    .Max();

            int nuevoConsecutivo =
                ultimoConsecutivo + 1;

            // D5 pads the number to five digits, so consecutive 42 gives OM-00042; numbers past
            // 99999 simply grow longer.
            Folio =
                $"OM-{nuevoConsecutivo:D5}";

            Cotizacion.Folio = Folio;
            Cotizacion.Consecutivo = nuevoConsecutivo;
        }

        /// <summary>
        /// Sums the lines into the totals, sets the quote's item list to a snapshot of the
        /// current rows and announces Cotizacion as changed, which is how the form learns that
        /// its items changed.
        /// </summary>
        public void RefrescarTotales()
        {
            Cotizacion.Conceptos = Conceptos.ToList();

            OnPropertyChanged(nameof(Cotizacion));

            // Each total is the sum of the matching per-line value, so an empty list gives zeros.
            Subtotal =
                Conceptos.Sum(
                    x => x.Subtotal);

            Iva =
     Conceptos.Sum(
         x => x.IvaMonto);

            Total =
     Conceptos.Sum(
         x => x.TotalLinea);
        }

        private void Guardar(object obj)
        {
            if (Conceptos.Count == 0)
            {
                MessageBox.Show(
                    "Debes agregar al menos un concepto.",
                    "Información",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);

                return;
            }

            var rutaBase =
    AppDomain.CurrentDomain.BaseDirectory;

            var carpetaCotizaciones =
                Path.Combine(
                    rutaBase,
                    "Cotizaciones");

            // PDFs go under a Cotizaciones folder next to the executable, in one subfolder per day
            // named year-month-day.
            var subCarpetaDia =
                Path.Combine(
                    carpetaCotizaciones,
                    DateTime.Now.ToString(
                        "yyyy-MM-dd"));

            if (!Directory.Exists(carpetaCotizaciones))
                Directory.CreateDirectory(
                    carpetaCotizaciones);

            if (!Directory.Exists(subCarpetaDia))
                Directory.CreateDirectory(
                    subCarpetaDia);

            // The file name joins the folio with month, day, year, hour and minute, so saving the
            // same folio twice within one minute writes to the same path.
            var nombreArchivo =
                $"Cotizacion_{Folio}_{DateTime.Now:MMddyyyy_HHmm}.pdf";

            var rutaPdf =
                Path.Combine(
                    subCarpetaDia,
                    nombreArchivo);

            try
            {
                // The PDF is written before the database row, so a stored PdfPath always names a
                // file that was produced; if generation throws, nothing is stored.
                PdfGeneratorService
                    .GenerarPdf(
                        rutaPdf,
                        Folio,
                        Cliente,
                        Conceptos.ToList(),
                        Subtotal,
                        Iva,
                        Total);

                using var db =
                    new AppDbContext();

                // The stored quote gets the header fields and Total; the lines, subtotal and tax
                // are passed to the PDF but not set on this record.
                var cotizacion =
                    new Cotizacion
                    {
                        Folio = Folio,
                        Cliente = Cliente,
                        Telefono = Telefono,
                        Email = Email,
                        Domicilio = Domicilio,
                        RegimenFiscal =
                    RegimenFiscal,
                        Rfc = Rfc,
                        Total = Total,
                        Fecha = DateTime.Now,
                        PdfPath = rutaPdf
                    };

                db.Cotizaciones.Add(
                    cotizacion);

                db.SaveChanges();

                MessageBox.Show(
                    $"Cotización guardada {Folio}",
                    "Correcto",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);

                // After the message is dismissed, the new PDF opens in the default viewer.
                System.Diagnostics.Process.Start(
                    new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = rutaPdf,
                        UseShellExecute = true
                    });
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    ex.ToString(),
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }
    }
}
