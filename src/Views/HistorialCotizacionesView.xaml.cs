/*
 * Hosts the quote-history window and binds it to a new HistorialCotizacionesViewModel, which loads
 * every saved quote when it is created.
 */
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;

namespace CotizadorApp.Views
{
    public partial class HistorialCotizacionesView : MetroWindow
    {
        public HistorialCotizacionesView()
        {
            InitializeComponent();
            DataContext = new ViewModels.HistorialCotizacionesViewModel();
        }

        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }
}
