/*
 * The ISR withholding that every new quote line starts with: off, at 1.25 % of the line's
 * subtotal when it is ticked.
 */
namespace CotizadorApp.Services
{
    public static class CotizadorGuard
    {
        public static bool IsrActivo { get; } = false;

        public static decimal PorcentajeRetencionIsr { get; } = 1.25m;
    }
}
