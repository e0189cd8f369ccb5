/*
 * Proposes the next catalog key from the highest catalog Id plus one, padded to four digits: an
 * empty table gives CON-0001, Id 41 gives CON-0042, and Id 9999 gives CON-10000.
 */
using CotizadorApp.Models;
using System.Linq;

namespace CotizadorApp.Services
{
    public static class ConceptoClaveService
    {
        public static string GenerarClave()
        {
            using var context = new AppDbContext();

            int ultimoId = 0;

            if (context.CatalogoConceptos.Any())
            {
                ultimoId =
                    context.CatalogoConceptos
                        .OrderByDescending(x => x.Id)
                        .First()
                        .Id;
            }

            int siguiente = ultimoId + 1;

            return $"CON-{siguiente:0000}";
        }
    }
}
