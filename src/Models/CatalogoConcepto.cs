/*
 * An entry of the service catalogue. Seleccionado only marks the row in the catalogue grid.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace CotizadorApp.Models
{
    public class CatalogoConcepto
    {
        public int Id { get; set; }
        public string Clave { get; set; } = string.Empty;
        public string Descripcion { get; set; } = string.Empty;
        public decimal Precio { get; set; }

        [NotMapped]
        public bool Seleccionado { get; set; }
    }
}
