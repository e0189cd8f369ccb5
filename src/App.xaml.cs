/*
 * Runs the startup sequence behind a splash window. It sets the QuestPDF community license, makes
 * sure the SQLite schema exists through the EF Core context, and applies DatabaseUpdateService's
 * updates. It then opens the main window and closes the splash. Short awaited delays between steps
 * give the splash time to draw each status message. Any exception along the way is shown in a
 * message box with its full text instead of the main window opening.
 */
using System;
using System.Windows;
using CotizadorApp.Views;
using CotizadorApp.Services;

namespace CotizadorApp
{
    public partial class App : Application
    {
        protected override async void OnStartup(StartupEventArgs e)
        {
            try
            {
                var splash = new SplashView();
                splash.Show();

                splash.ActualizarEstado("Iniciando Taller Ejemplo...");
                await System.Threading.Tasks.Task.Delay(600);

                splash.ActualizarEstado("Configurando motor PDF...");
                QuestPDF.Settings.License = QuestPDF.Infrastructure.LicenseType.Community;
                await System.Threading.Tasks.Task.Delay(500);

                splash.ActualizarEstado("Verificando base de datos...");

                using (var db = new AppDbContext())
                {
                    // EnsureCreated runs before the update service so the tables exist before they
                    // are altered; it creates the schema only when the database is missing.
                    db.Database.EnsureCreated();
                }

                await System.Threading.Tasks.Task.Delay(500);

                splash.ActualizarEstado("Actualizando estructura de datos...");

                DatabaseUpdateService.ActualizarBaseDeDatos();

                await System.Threading.Tasks.Task.Delay(500);

                splash.ActualizarEstado("Preparando dashboard...");

                await System.Threading.Tasks.Task.Delay(700);

                var main = new MainWindow();
                MainWindow = main;
                main.Show();

                // The splash closes only after the main window is shown, so one window is always
                // open.
                splash.Close();

                base.OnStartup(e);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    ex.ToString(),
                    "ERROR GENERAL"
                );
            }
        }
    }
}
