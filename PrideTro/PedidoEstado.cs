/*
 * Pairs an order state id with its name, through get/set pairs over private fields.
 */
namespace PrideTro
{
    public class PedidoEstado
    {
        private int pedidoEstadoId;
        private string pedidoEstadoNombre;

        public int PedidoEstadoId { get => pedidoEstadoId; set => pedidoEstadoId = value; }
        public string PedidoEstadoNombre { get => pedidoEstadoNombre; set => pedidoEstadoNombre = value; }
    }
}
