/*
 * Drives the dashboard. On construction it reads counts, the sales total and the five newest
 * quotes from the local SQLite database, then starts an online version check without waiting for
 * it. The dashboard figures are plain auto-properties, so they are announced with explicit change
 * notifications once loading ends. The update fields notify from their own setters as the check
 * progresses. When a different version is reported, its download address is kept in UrlDescarga
 * and the download command opens it with the system's default handler.
 */
using CotizadorApp.Models;
using CotizadorApp.Services;

using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;

namespace CotizadorApp.ViewModels
{
    public partial class MainViewModel : BaseViewModel
    {
        public int TotalCotizaciones { get; set; }
        public int TotalConceptos { get; set; }
        public int TotalPdfGenerados { get; set; }
        public decimal TotalVendido { get; set; }

        /// <summary>
        /// Hard-coded installed version; the update check compares against it.
        /// </summary>
        public string VersionSistema => "2.1.2";

        public string EstadoActualizacion
        {
            get => _estadoActualizacion;

            set
            {
                _estadoActualizacion = value;
                OnPropertyChanged(nameof(EstadoActualizacion));
            }
        }

        private bool _hayActualizacion;

        public bool HayActualizacion
        {
            get => _hayActualizacion;
            set
            {
                _hayActualizacion = value;
                OnPropertyChanged(nameof(HayActualizacion));
            }
        }

        /// <summary>
        /// Shown until the background check reports a result.
        /// </summary>
        private string _estadoActualizacion = "Buscando actualizaciones...";

        public string VersionDisponible
        {
            get => _versionDisponible;

            set
            {
                _versionDisponible = value;
                OnPropertyChanged(nameof(VersionDisponible));
            }
        }

        private string _versionDisponible = "-";
        private string _urlDescarga = "";

        public string UrlDescarga
        {
            get => _urlDescarga;

            set
            {
                _urlDescarga = value;
                OnPropertyChanged(nameof(UrlDescarga));
            }
        }

        public RelayCommand DescargarActualizacionCommand { get; set; }

        public string FechaActual =>
            DateTime.Now.ToString(
                "dddd dd MMMM yyyy");

        public MainViewModel()
        {
            DescargarActualizacionCommand =
                new RelayCommand(
                    DescargarActualizacion);

            CargarDatos();

            CargarDashboard();

            // Not awaited, so the constructor returns at once; the method catches its own failures
            // and reports them through EstadoActualizacion.
            _ = VerificarActualizaciones();
        }

        // =========================================
        // DASHBOARD
        // =========================================

        private void CargarDashboard()
        {
            using var context = new AppDbContext();

            TotalCotizaciones =
                context.Cotizaciones.Count();

            TotalConceptos =
                context.CatalogoConceptos.Count();

            // A quote counts as having a PDF when its stored path is not null, empty or
            // whitespace.
            TotalPdfGenerados =
                context.Cotizaciones
                    .Count(x =>
                        !string.IsNullOrWhiteSpace(
                            x.PdfPath));

            // Loads every quote and sums Total in memory rather than in the database query.
            TotalVendido =
                context.Cotizaciones
                    .ToList()
                    .Sum(x => x.Total);

            var ultimas =
                context.Cotizaciones
                    .OrderByDescending(x => x.Fecha)
                    .Take(5)
                    .ToList();

            UltimasCotizaciones.Clear();

            foreach (var c in ultimas)
            {
                UltimasCotizaciones.Add(c);
            }

            // The totals are auto-properties with no notification of their own, so bindings only
            // see the new values after these calls.
            OnPropertyChanged(nameof(TotalCotizaciones));
            OnPropertyChanged(nameof(TotalConceptos));
            OnPropertyChanged(nameof(TotalPdfGenerados));
            OnPropertyChanged(nameof(TotalVendido));
            OnPropertyChanged(nameof(UltimasCotizaciones));
            OnPropertyChanged(nameof(VersionSistema));
        }

        private async System.Threading.Tasks.Task VerificarActualizaciones()
        {
            try
            {
                EstadoActualizacion =
                    "Buscando actualizaciones...";

                var info =
                    await AutoUpdateService
                        .ObtenerVersion();

                // ObtenerVersion returns null for any network or parsing failure, so that case
                // lands here rather than in the catch.
                if (info == null)
                {
                    EstadoActualizacion =
                        "No se pudo verificar";

                    return;
                }

                // This is an exact string comparison: any reported version text other than the
                // installed one sets the update flag, including one that only differs in
                // formatting.
                if (info.Version != VersionSistema)
                {
                    HayActualizacion = true;
                    VersionDisponible = info.Version;
                    UrlDescarga = info.DownloadUrl;

                    EstadoActualizacion =
                        "Nueva actualización disponible";
                }
                else
                {
                    HayActualizacion = false;

                    VersionDisponible = VersionSistema;

                    EstadoActualizacion =
                        "Sistema actualizado";
                }
            }
            catch
            {
                EstadoActualizacion =
                    "Error al verificar";
            }
        }

        private void DescargarActualizacion(object obj)
        {
            if (string.IsNullOrWhiteSpace(
                UrlDescarga))
                return;

            // Only absolute http or https addresses are passed on; anything else in the version
            // data is ignored without a message.
            if (!Uri.TryCreate(
                    UrlDescarga,
                    UriKind.Absolute,
                    out var uri) ||
                (uri.Scheme != Uri.UriSchemeHttps &&
                 uri.Scheme != Uri.UriSchemeHttp))
                return;

            // With shell execution the URL opens in the user's default browser instead of being
            // started as a program.
            Process.Start(
                new ProcessStartInfo
                {
                    FileName = uri.AbsoluteUri,
                    UseShellExecute = true
                });
        }
    }
}
