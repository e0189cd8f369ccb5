/*
 * Hosts the service-catalogue editor window and binds it to a new ConceptosViewModel, which loads
 * the catalogue when it is created.
 */
using MahApps.Metro.Controls;
using CotizadorApp.ViewModels;

namespace CotizadorApp.Views
{
    public partial class ConceptosView : MetroWindow
    {
        public ConceptosView()
        {
            InitializeComponent();

            DataContext = new ConceptosViewModel();
        }
    }
}
