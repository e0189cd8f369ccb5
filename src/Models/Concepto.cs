/*
 * A line of a quote. Subtotal is quantity times unit price; IvaMonto is 16 % of it in the
 * "IVA 16 %" category (the default) and 0 in any other; TotalLinea adds the IVA and, when ISR is
 * withheld, takes off PorcentajeIsr % of the subtotal. Every change is announced together with
 * the three computed amounts, so the grid and the window's totals follow it. The required
 * CotizacionId makes SQLite delete the lines with their quote.
 */
using CotizadorApp.ViewModels;
using System.Runtime.CompilerServices;

namespace CotizadorApp.Models
{
    public class Concepto : BaseViewModel
    {
        private string _clave = string.Empty;
        private string _descripcion = string.Empty;
        private int _cantidad;
        private decimal _precioUnitario;
        private string _ivaCategoria = "IVA 16 %";
        private bool _isrRetenido;
        private decimal _porcentajeIsr;

        public int Id { get; set; }
        public int CotizacionId { get; set; }

        public string Clave
        {
            get => _clave;
            set => Cambiar(ref _clave, value);
        }

        public string Descripcion
        {
            get => _descripcion;
            set => Cambiar(ref _descripcion, value);
        }

        public int Cantidad
        {
            get => _cantidad;
            set => Cambiar(ref _cantidad, value);
        }

        public decimal PrecioUnitario
        {
            get => _precioUnitario;
            set => Cambiar(ref _precioUnitario, value);
        }

        public string IvaCategoria
        {
            get => _ivaCategoria;
            set => Cambiar(ref _ivaCategoria, value);
        }

        public bool IsrRetenido
        {
            get => _isrRetenido;
            set => Cambiar(ref _isrRetenido, value);
        }

        public decimal PorcentajeIsr
        {
            get => _porcentajeIsr;
            set => Cambiar(ref _porcentajeIsr, value);
        }

        public decimal Subtotal => Cantidad * PrecioUnitario;

        public decimal IvaMonto =>
            IvaCategoria == "IVA 16 %"
                ? Subtotal * 0.16m
                : 0;

        public decimal TotalLinea =>
            Subtotal + IvaMonto
            - (IsrRetenido ? Subtotal * PorcentajeIsr / 100 : 0);

        private void Cambiar<T>(
            ref T campo,
            T valor,
            [CallerMemberName] string propiedad = "")
        {
            campo = valor;

            OnPropertyChanged(propiedad);
            OnPropertyChanged(nameof(Subtotal));
            OnPropertyChanged(nameof(IvaMonto));
            OnPropertyChanged(nameof(TotalLinea));
        }
    }
}
