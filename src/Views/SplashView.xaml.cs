/*
 * Splash window shown during startup; App calls ActualizarEstado to replace the status line as
 * each step begins.
 */
using MahApps.Metro.Controls;

namespace CotizadorApp.Views
{
    public partial class SplashView : MetroWindow
    {
        public SplashView()
        {
            InitializeComponent();

            TxtVersion.Text = "Versión 2.1.2";
}

        public void ActualizarEstado(string texto)
        {
            TxtEstado.Text = texto;
        }
    }
}
