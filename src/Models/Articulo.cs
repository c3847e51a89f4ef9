/*
 * Holds one article row that Dapper fills by matching the column aliases of ArticuloRepository's
 * query to these property names.
 */
namespace WebServicesApiNetCor.Models
{
    public class Articulo
    {
        public string Nombre { get; set; }
        public decimal Existencia { get; set; }
        public decimal PrecioDetal { get; set; }
        public decimal PrecioMayor { get; set; }
        public decimal PrecioAfiliado { get; set; }
        public decimal PrecioPromocion { get; set; }
        /// <summary>
        /// 1 when a promotion is flagged and the current date lies within its date range, otherwise
        /// 0.
        /// </summary>
        public int PromocionActiva { get; set; }
        public decimal PrecioDetalEnDolares { get; set; }
        public decimal PrecioMayorEnDolares { get; set; }
        public decimal PorcentajeDescuento { get; set; }
        public decimal TasaDolares { get; set; }
        /// <summary>
        /// The tax percentage itself, for example 16, not a fraction.
        /// </summary>
        public decimal TasaImpuesto { get; set; }
        public decimal ImpuestoMonto { get; set; }
        
    }
}
