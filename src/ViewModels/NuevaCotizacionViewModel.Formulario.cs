/*
 * Backs the new-quote form. The quote starts with a generated folio and the current time, and the
 * catalog is loaded for item lookup. An editable row collection is copied into the quote whenever
 * a row is added, removed or edited. Saving and PDF export both validate the form first, then
 * replace the quote's items with fresh copies, giving blank keys a generated manual key, before
 * the PDF is rendered. Saving also stores the quote and resets the form for the next one.
 */
using CotizadorApp.Models;
using CotizadorApp.Services;

using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace CotizadorApp.ViewModels
{
    public partial class NuevaCotizacionViewModel : BaseViewModel
    {
        /// <summary>
        /// Replaced wholesale by LimpiarFormulario, so views must bind through this property and
        /// not hold on to the old instance.
        /// </summary>
        public Cotizacion Cotizacion { get; set; } = new Cotizacion();
        public ObservableCollection<Concepto> Conceptos { get; set; } = new ObservableCollection<Concepto>();
        public ObservableCollection<CatalogoConcepto> CatalogoConceptos { get; set; } = new ObservableCollection<CatalogoConcepto>();

        public Concepto? ConceptoSeleccionado { get; set; }

        public RelayCommand AgregarFilaConceptoCommand { get; set; }
        public RelayCommand EliminarConceptoCommand { get; set; }
        public RelayCommand GuardarCotizacionCommand { get; set; }
        public RelayCommand GenerarPdfCommand { get; set; }

        private void CargarCatalogo()
        {
            using var context = new AppDbContext();

            var items = context.CatalogoConceptos.ToList();

            CatalogoConceptos.Clear();

            foreach (var c in items)
            {
                CatalogoConceptos.Add(c);
            }
        }

        /// <summary>
        /// New rows start at quantity 1 and price 0, so validation rejects them until a positive
        /// price is entered. They copy the ISR retention flag and rate from CotizadorGuard and
        /// start in the IVA 16 % category.
        /// </summary>
        private void AgregarFilaConcepto(object? obj)
        {
            var nuevo = new Concepto
            {
                Cantidad = 1,
                PrecioUnitario = 0,
                IsrRetenido = CotizadorGuard.IsrActivo,
                PorcentajeIsr = CotizadorGuard.PorcentajeRetencionIsr,
                IvaCategoria = "IVA 16 %"
            };

            // Any edit to a row copies the rows into the quote again, so bindings that read
            // through Cotizacion are refreshed.
            nuevo.PropertyChanged += (s, e) =>
            {
                RefrescarTotales();
            };

            Conceptos.Add(nuevo);

            RefrescarTotales();

            OnPropertyChanged(nameof(Conceptos));
        }

        private void EliminarConcepto(object obj)
        {
            // Ignores parameters that are not a Concepto, for example a null command parameter.
            if (obj is Concepto concepto)
            {
                Conceptos.Remove(concepto);
                RefrescarTotales();
            }
        }

        /// <summary>
        /// Checks client, author, observations, model, serial number and KM/Hr, then the rows. It
        /// stops at the first failure after showing a single warning; year and engine may stay
        /// blank.
        /// </summary>
        private bool ValidarFormulario()
        {
            if (string.IsNullOrWhiteSpace(
                Cotizacion.Cliente))
            {
                MessageBox.Show(
                    "Debes capturar el cliente.",
                    "Validación",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);

                return false;
            }

            if (string.IsNullOrWhiteSpace(
                Cotizacion.Elaboro))
            {
                MessageBox.Show(
                    "Debes capturar quién elaboró.",
                    "Validación",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);

                return false;
            }

            if (string.IsNullOrWhiteSpace(
                Cotizacion.Observaciones))
            {
                MessageBox.Show(
                    "Las observaciones son obligatorias.",
                    "Validación",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);

                return false;
            }

            if (string.IsNullOrWhiteSpace(
                Cotizacion.Modelo))
            {
                MessageBox.Show(
                    "Debes capturar el modelo.",
                    "Validación",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);

                return false;
            }

            if (string.IsNullOrWhiteSpace(
                Cotizacion.NumeroSerie))
            {
                MessageBox.Show(
                    "Debes capturar el número de serie.",
                    "Validación",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);

                return false;
            }

            if (string.IsNullOrWhiteSpace(
                Cotizacion.KmHrRecibido))
            {
                MessageBox.Show(
                    "Debes capturar el KM/Hr recibido.",
                    "Validación",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);

                return false;
            }

            if (Conceptos.Count == 0)
            {
                MessageBox.Show(
                    "Debes agregar al menos un concepto.",
                    "Validación",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);

                return false;
            }

            // Each row needs a description, a quantity above zero and a unit price above zero; the
            // first bad row ends validation.
            foreach (var c in Conceptos)
            {
                if (string.IsNullOrWhiteSpace(
                    c.Descripcion))
                {
                    MessageBox.Show(
                        "Hay conceptos sin descripción.",
                        "Validación",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);

                    return false;
                }

                if (c.Cantidad <= 0)
                {
                    MessageBox.Show(
                        "La cantidad debe ser mayor a cero.",
                        "Validación",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);

                    return false;
                }

                if (c.PrecioUnitario <= 0)
                {
                    MessageBox.Show(
                        "El precio debe ser mayor a cero.",
                        "Validación",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);

                    return false;
                }
            }

            return true;
        }

        private void GuardarCotizacion(object obj)
        {
            if (!ValidarFormulario())
                return;

            // The saved items are new objects, so the database gets entities separate from the
            // rows still bound to the grid. A blank key becomes MANUAL- plus the first eight hex
            // characters of a new GUID, for example MANUAL-3f9a0c2e.
            Cotizacion.Conceptos =
                new System.Collections.Generic.List<Concepto>(

                    Conceptos.Select(x => new Concepto
                    {
                        Clave = string.IsNullOrWhiteSpace(x.Clave)
                            ? "MANUAL-" + System.Guid.NewGuid().ToString().Substring(0, 8)
                            : x.Clave,

                        Descripcion = x.Descripcion,
                        Cantidad = x.Cantidad,
                        PrecioUnitario = x.PrecioUnitario,
                        IvaCategoria = x.IvaCategoria,
                        IsrRetenido = x.IsrRetenido,
                        PorcentajeIsr = x.PorcentajeIsr
                    })

                );

            // The PDF is produced before saving so its path is stored with the quote; if rendering
            // throws, nothing is written to the database.
            Cotizacion.PdfPath =
                PdfService.GenerarCotizacion(Cotizacion);

            Cotizacion.Total = Total;

            // A fresh context is created only for this insert and is disposed when the method
            // ends.
            using var context = new AppDbContext();

            context.Cotizaciones.Add(Cotizacion);

            context.SaveChanges();

            MessageBox.Show(
                "Cotización guardada correctamente.",
                "Correcto",
                MessageBoxButton.OK,
                MessageBoxImage.Information);

            // Runs only after a successful save, giving the next quote a new folio.
            LimpiarFormulario();
        }

        private void GenerarPdf(object obj)
        {
            if (!ValidarFormulario())
                return;

            // Same copying as GuardarCotizacion, but the quote is not stored; the next row edit
            // copies the live rows over these copies again.
            Cotizacion.Conceptos =
                new System.Collections.Generic.List<Concepto>(

                    Conceptos.Select(x => new Concepto
                    {
                        Clave = string.IsNullOrWhiteSpace(x.Clave)
                            ? "MANUAL-" + System.Guid.NewGuid().ToString().Substring(0, 8)
                            : x.Clave,

                        Descripcion = x.Descripcion,
                        Cantidad = x.Cantidad,
                        PrecioUnitario = x.PrecioUnitario,
                        IvaCategoria = x.IvaCategoria,
                        IsrRetenido = x.IsrRetenido,
                        PorcentajeIsr = x.PorcentajeIsr
                    })

                );

            // Here PdfPath is kept only in memory; saving later renders the PDF again and stores
            // that path.
            Cotizacion.PdfPath =
                PdfService.GenerarCotizacion(Cotizacion);
        }

        private void LimpiarFormulario()
        {
            // A new quote with the next consecutive folio and a fresh time. The vehicle fields are
            // set to empty strings and the ISR flag is cleared, while other fields keep the
            // model's defaults.
            Cotizacion = new Cotizacion
            {
                Fecha = System.DateTime.Now,

                Modelo = "",
                Anio = "",
                NumeroSerie = "",
                Motor = "",
                KmHrRecibido = "",

                RequiereISR = false
            };

            GenerarSiguienteFolio();

            Conceptos.Clear();

            RefrescarTotales();

            // Announced after the quote is replaced so the form rebinds to the new instance.
            OnPropertyChanged(nameof(Cotizacion));
            OnPropertyChanged(nameof(Conceptos));
        }
    }
}
