/*
 * Keeps each line item of the new-quote window in step with what is picked in its combo, and keeps
 * the totals current. Ticking the ISR box or changing a line's combo asks the
 * NuevaCotizacionViewModel to sum all lines again.
 */
using System;
using System.Windows;
using MahApps.Metro.Controls;
using CotizadorApp.ViewModels;
using System.Windows.Controls;
using CotizadorApp.Models;

namespace CotizadorApp.Views
{
    public partial class NuevaCotizacionView : MetroWindow
    {
        public NuevaCotizacionView()
        {
            InitializeComponent();
            DataContext = new NuevaCotizacionViewModel();
        }

        private void ISR_Checked(
        object sender,
        RoutedEventArgs e)
        {
            if (DataContext is NuevaCotizacionViewModel vm)
            {
                vm.RefrescarTotales();
            }
        }

        private void Concepto_SelectionChanged(
        object sender,
        SelectionChangedEventArgs e)
        {
            if (sender is ComboBox combo)
            {
                // Each row's combo carries that row's Concepto as its DataContext; any other
                // context is ignored.
                if (combo.DataContext is not Concepto concepto)
                    return;

                // Cuando selecciona un concepto del catálogo
                if (combo.SelectedItem is CatalogoConcepto seleccionado)
                {
                    concepto.Clave =
                        seleccionado.Clave;

                    concepto.Descripcion =
                        seleccionado.Descripcion;

                    concepto.PrecioUnitario =
                        seleccionado.Precio;

                    // A picked catalogue item gets a quantity of 1 when the row had none, so its
                    // line total isn't zero; a quantity already entered is kept.
                    if (concepto.Cantidad <= 0)
                        concepto.Cantidad = 1;
                }
                else
                {
                    // Permite escribir descripción manual
                    concepto.Descripcion =
                        combo.Text;

                    // Typed text gets a key built from the current clock ticks, so it differs from
                    // the catalogue keys and changes on every edit.
                    concepto.Clave =
                        $"MANUAL-{DateTime.Now.Ticks}";
                }

                // Forzar recalculo inmediato
                if (DataContext is
                    NuevaCotizacionViewModel vm)
                {
                    vm.RefrescarTotales();
                }
            }
        }
    }
}
