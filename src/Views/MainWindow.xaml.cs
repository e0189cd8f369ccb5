/*
 * Drives the dashboard window. Each menu button opens the catalogue, new-quote or history window
 * as a modal dialog. Once that dialog closes, the window builds a new MainViewModel so the counts
 * and totals are read from the database again. Double-clicking a row in the recent-quotes grid
 * opens that quote's PDF in the shell's default viewer, or shows a warning when the file is
 * missing.
 */
using CotizadorApp.Models;
using CotizadorApp.ViewModels;
using MahApps.Metro.Controls;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CotizadorApp.Views
{
    public partial class MainWindow : MetroWindow
    {
        public MainWindow()
        {
            InitializeComponent();
            DataContext = new MainViewModel();          }

        private void NuevaCotizacion_Click(
            object sender,
            RoutedEventArgs e)
        {
            var ventana =
                new NuevaCotizacionView();

            // ShowDialog blocks until the dialog closes, so the refresh below sees any quote saved
            // in it.
            ventana.ShowDialog();
            RefrescarDashboard();
        }

        private void Conceptos_Click(
            object sender,
            RoutedEventArgs e)
        {
            var ventana =
                new ConceptosView();

            ventana.ShowDialog();
            RefrescarDashboard();
        }

        private void Historial_Click(
            object sender,
            RoutedEventArgs e)
        {
            var ventana =
                new HistorialCotizacionesView();

            ventana.ShowDialog();
            RefrescarDashboard();
        }

        private void UltimaCotizacion_DoubleClick(
    object sender,
    MouseButtonEventArgs e)
        {
            if (sender is DataGrid dataGrid)
            {
                // The handler does nothing unless the sender is a grid whose selected row is a
                // Cotizacion.
                if (dataGrid.SelectedItem is Cotizacion cotizacion)
                {
                    if (!string.IsNullOrWhiteSpace(cotizacion.PdfPath) &&
                        File.Exists(cotizacion.PdfPath))
                    {
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = cotizacion.PdfPath,
                            UseShellExecute = true
                        });
                    }
                    else
                    {
                        MessageBox.Show(
                            "No se encontró el PDF asociado a esta cotización.",
                            "PDF no encontrado",
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                    }
                }
            }
        }
        /// <summary>
        /// Replacing the DataContext with a new view model reloads every dashboard figure from the
        /// database in one step, and the bindings move to the new instance.
        /// </summary>
        private void RefrescarDashboard()
        {
            DataContext = new MainViewModel();
        }
    }
}
