/*
 * A stored quote: its folio and consecutive, the customer and vehicle data, the lines and the
 * total, and the path of its PDF. Seleccionado only marks the row in the history grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace CotizadorApp.Models
{
    public class Cotizacion
    {
        public int Id { get; set; }
        public string Folio { get; set; } = string.Empty;
        public int Consecutivo { get; set; }
        public DateTime Fecha { get; set; }
        public string Cliente { get; set; } = string.Empty;
        public string Telefono { get; set; } = string.Empty;
        public string Email { get; set; } = string.Empty;
        public string Domicilio { get; set; } = string.Empty;
        public string RegimenFiscal { get; set; } = string.Empty;
        public string Rfc { get; set; } = string.Empty;
        public string Elaboro { get; set; } = string.Empty;
        public string Observaciones { get; set; } = string.Empty;
        public string Modelo { get; set; } = string.Empty;
        public string Anio { get; set; } = string.Empty;
        public string NumeroSerie { get; set; } = string.Empty;
        public string Motor { get; set; } = string.Empty;
        public string KmHrRecibido { get; set; } = string.Empty;
        public bool RequiereISR { get; set; }
        public decimal Total { get; set; }
        public string PdfPath { get; set; } = string.Empty;
        public List<Concepto> Conceptos { get; set; } = new();

        [NotMapped]
        public bool Seleccionado { get; set; }
    }
}
