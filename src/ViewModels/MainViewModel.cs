/*
 * Computes the dashboard figures once, when the view model is constructed. It reads all quotes and
 * the catalogue count through one context and derives every summary value in memory from that
 * single list. Nothing recalculates later; MainWindow builds a new instance to refresh.
 */
using CotizadorApp.Models;
using CotizadorApp.Services;
using System.Collections.ObjectModel;
using System.Linq;

namespace CotizadorApp.ViewModels
{
    public partial class MainViewModel
        : BaseViewModel
    {
        public ObservableCollection<Cotizacion>
            Cotizaciones
        { get; set; } = new();
        public ObservableCollection<Cotizacion>
            UltimasCotizaciones
        { get; set; } = new();
        private void CargarDatos()
        {
            using var db =
                new AppDbContext();

            var cotizaciones =
                db.Cotizaciones.ToList();

            // Sums every quote's Total; an empty table gives 0.
            decimal totalCotizado =
                cotizaciones.Sum(
                    x => x.Total);

            // Both month and year are matched against the local clock, so a quote from the same
            // month of last year is left out.
            EsteMesTotal =
                cotizaciones
                    .Where(x =>
                        x.Fecha.Month
                            == System.DateTime.Now.Month &&
                        x.Fecha.Year
                            == System.DateTime.Now.Year)
                    .Sum(x => x.Total);

            int totalHechos =
                cotizaciones.Count();

            // Groups by exact Cliente text, so differently spelled names count separately; on a
            // tie the group met first in the list wins, because OrderByDescending is stable.
            string clienteTop =
                cotizaciones
                    .GroupBy(x => x.Cliente)
                    .OrderByDescending(
                        g => g.Count())
                    .FirstOrDefault()?.Key
                    ?? "Sin datos";

            CotizacionesTotal = totalHechos;
            ConceptosTotal =
                db.CatalogoConceptos.Count();

            VentasTotal = totalCotizado;

            // Total divided by count, guarded for zero quotes: 3 quotes totalling 4,500 give
            // 1,500.
            TicketPromedio =
                totalHechos == 0
                ? 0
                : totalCotizado / totalHechos;

            ClienteMasFrecuente =
                clienteTop;
            // The recent list shows up to five quotes, newest Fecha first.
            UltimasCotizaciones.Clear();

            foreach (var item in
                cotizaciones
                    .OrderByDescending(
                        x => x.Fecha)
                    .Take(5))
            {
                UltimasCotizaciones.Add(item);
            }
        }

        public int CotizacionesTotal
        {
            get => _cotizacionesTotal;

            set
            {
                _cotizacionesTotal = value;
                OnPropertyChanged(
                    nameof(
                        CotizacionesTotal));
            }
        }

        public int ConceptosTotal
        {
            get => _conceptosTotal;

            set
            {
                _conceptosTotal = value;
                OnPropertyChanged(
                    nameof(
                        ConceptosTotal));
            }
        }

        public decimal VentasTotal
        {
            get => _ventasTotal;

            set
            {
                _ventasTotal = value;
                OnPropertyChanged(
                    nameof(
                        VentasTotal));
            }
        }

        public decimal TicketPromedio
        {
            get => _ticketPromedio;

            set
            {
                _ticketPromedio = value;
                OnPropertyChanged(
                    nameof(
                        TicketPromedio));
            }
        }

        public string ClienteMasFrecuente
        {
            get => _clienteMasFrecuente;

            set
            {
                _clienteMasFrecuente = value;
                OnPropertyChanged(
                    nameof(
                        ClienteMasFrecuente));
            }
        }
        private int _cotizacionesTotal;

        private int _conceptosTotal;

        private decimal _ventasTotal;

        private decimal _ticketPromedio;

        private string _clienteMasFrecuente = string.Empty;
        public decimal EsteMesTotal
        {
            get => _esteMesTotal;

            set
            {
                _esteMesTotal = value;

                OnPropertyChanged(
                    nameof(
                        EsteMesTotal));
            }
        }


        private decimal _esteMesTotal;
    }
}
