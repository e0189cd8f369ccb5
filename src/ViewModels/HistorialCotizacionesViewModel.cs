/*
 * Backs the quote-history window. Cotizaciones holds every saved quote, newest first, and
 * CotizacionesFiltradas is the subset shown in the grid. Every reload and every change to
 * TextoBusqueda rebuilds that subset through Filtrar. Opening a quote launches its PDF through the
 * shell. Deleting removes the database rows first, then the PDF files, and then reloads everything
 * from the database.
 */
using CotizadorApp.Models;
using CotizadorApp.Services;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;

namespace CotizadorApp.ViewModels
{
    public class HistorialCotizacionesViewModel
        : BaseViewModel
    {
        /// <summary>
        /// Starts null, which Filtrar treats like empty text, so the first load shows every quote.
        /// </summary>
        private string _textoBusqueda;

        public ObservableCollection<Cotizacion>
            Cotizaciones
        { get; set; } = new();

        public ObservableCollection<Cotizacion>
            CotizacionesFiltradas
        { get; set; } = new();

        public HistorialCotizacionesViewModel()
        {
            AbrirPdfCommand =
                new RelayCommand(AbrirPdf);

            EliminarCotizacionCommand =
                new RelayCommand(
                    EliminarCotizacion);

            EliminarSeleccionadasCommand =
                new RelayCommand(
                    EliminarSeleccionadas);

            CargarCotizaciones();
        }

        private void CargarCotizaciones()
        {
            using var db =
                new AppDbContext();

            var lista =
                db.Cotizaciones
                    .OrderByDescending(
                        x => x.Fecha)
                    .ToList();

            // The full list is refilled in place, and Filtrar must run afterwards because the
            // shown list is derived from it.
            Cotizaciones.Clear();

            foreach (var item in lista)
            {
                Cotizaciones.Add(item);
            }
            Filtrar();
        }

        /// <summary>
        /// Gives the folio of the quote with the latest Fecha, or the placeholder text when there
        /// are none; Filtrar raises its change notice.
        /// </summary>
        public string UltimaCotizacion
        {
            get
            {
                return Cotizaciones
                    .OrderByDescending(
                        x => x.Fecha)
                    .FirstOrDefault()?.Folio
                    ?? "Sin registros";
            }
        }

        

        public string TextoBusqueda
        {
            get => _textoBusqueda;

            set
            {
                // The field is set before Filtrar runs because Filtrar reads TextoBusqueda.
                _textoBusqueda = value;
                Filtrar();
                OnPropertyChanged(nameof(TextoBusqueda));
            }
        }

        private void Filtrar()
        {
            CotizacionesFiltradas.Clear();

            var filtradas =
                Cotizaciones.AsEnumerable();

            if (!string.IsNullOrWhiteSpace(
                TextoBusqueda))
            {
                // Case-insensitive substring match on folio or customer: typing om-0004 matches
                // folio OM-00042, and text made only of spaces shows everything.
                filtradas =
                    filtradas.Where(x =>
                        x.Folio.ToLower()
                            .Contains(
                                TextoBusqueda
                                    .ToLower())
                        ||
                        x.Cliente.ToLower()
                            .Contains(
                                TextoBusqueda
                                    .ToLower()));
            }

            foreach (var item in filtradas)
            {
                CotizacionesFiltradas.Add(item);
            }
            OnPropertyChanged(
    nameof(UltimaCotizacion));
        }

        // COMMANDS

        public RelayCommand AbrirPdfCommand
        { get; set; }

        public RelayCommand
            EliminarCotizacionCommand
        { get; set; }

        public RelayCommand
            EliminarSeleccionadasCommand
        { get; set; }

        // ACCIONES

        private void AbrirPdf(object obj)
        {
            if (obj is not Cotizacion cotizacion)
                return;

            // A quote with no stored path is ignored.
            if (string.IsNullOrWhiteSpace(
                cotizacion.PdfPath))
                return;

            // A stored path whose file was moved or deleted is reported instead of launched.
            if (!File.Exists(
                cotizacion.PdfPath))
            {
                MessageBox.Show(
                    "No se encontró el PDF asociado a esta cotización.",
                    "PDF no encontrado",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);

                return;
            }

            // UseShellExecute lets Windows open the stored path with the user's default PDF
            // viewer.
            Process.Start(
                new ProcessStartInfo
                {
                    FileName =
                        cotizacion.PdfPath,
                    UseShellExecute = true
                });
        }

        private void EliminarCotizacion(
            object obj)
        {
            if (obj is not Cotizacion cotizacion)
                return;

            MessageBoxResult resultado =
                MessageBox.Show(
                    "¿Deseas eliminar esta cotización?",
                    "Confirmar",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question);

            if (resultado != MessageBoxResult.Yes)
                return;

            using var db =
                new AppDbContext();

            // The grid's instance is removed by its key through a new context; the database row
            // goes first, then the PDF on disk if it still exists.
            db.Cotizaciones.Remove(
                cotizacion);

            db.SaveChanges();

            if (File.Exists(
                cotizacion.PdfPath))
            {
                File.Delete(
                    cotizacion.PdfPath);
            }

            CargarCotizaciones();
        }

        private void EliminarSeleccionadas(
            object obj)
        {
            // Bulk delete reads the Seleccionado flags from the full list, so it includes ticked
            // rows that the current search hides.
            var seleccionadas =
                Cotizaciones
                    .Where(x => x.Seleccionado)
                    .ToList();

            if (!seleccionadas.Any())
            {
                MessageBox.Show(
                    "Selecciona al menos una cotización.",
                    "Información",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);

                return;
            }

            MessageBoxResult resultado =
                MessageBox.Show(
                    $"Vas a eliminar {seleccionadas.Count} cotización(es) y sus PDF asociados.\n\n" +
                    "Esta acción no se puede deshacer.\n\n" +
                    "¿Deseas continuar?",
                    "Confirmar eliminación",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning);

            if (resultado != MessageBoxResult.Yes)
                return;

            using var db =
                new AppDbContext();

            var ids =
                seleccionadas
                    .Select(x => x.Id)
                    .ToList();

            // Rows are read again by Id, so only those still in the database are removed, and the
            // message afterwards reports that count.
            var cotizacionesDb =
                db.Cotizaciones
                    .Where(x => ids.Contains(x.Id))
                    .ToList();

            db.Cotizaciones.RemoveRange(
                cotizacionesDb);

            db.SaveChanges();

            // After the database save, a file is deleted for each selected quote using its path
            // held in memory; blank paths and missing files are skipped.
            foreach (var cotizacion
                in seleccionadas)
            {
                if (!string.IsNullOrWhiteSpace(
                    cotizacion.PdfPath)
                    && File.Exists(
                    cotizacion.PdfPath))
                {
                    File.Delete(
                        cotizacion.PdfPath);
                }
            }

            MessageBox.Show(
                $"{cotizacionesDb.Count} cotización(es) eliminadas correctamente.",
                "Correcto",
                MessageBoxButton.OK,
                MessageBoxImage.Information);

            // Reloading rebuilds both lists, so deleted quotes leave the grid.
            CargarCotizaciones();
        }
    }
}
