/*
 * Describes one order line, deriving from Productos and therefore from Negocios too.
 */
namespace PrideTro
{
    public class PedidosDetalles : Productos
    {
        public int PedidoDetalleId { get; set; }

        public int PedidoId { get; set; }

        /// <summary>
        /// Hides the inherited Productos.ProductoId, so the two store separate values.
        /// </summary>
        public int ProductoId { get; set; }

        public decimal ProductoCatidad { get; set; }

        public decimal ProductoPrecio { get; set; }

        public string ProductoNombrePedDet { get; set; }

        public decimal ProdDetImprote { get; set; }

        public decimal ProdDetImporteTotal { get; set; }
    }
}
