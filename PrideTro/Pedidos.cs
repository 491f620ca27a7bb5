/*
 * Describes one delivery order: who asked for it, which business and courier serve it, its state
 * and dates, pickup and delivery points with coordinates, distance and amounts, and names and
 * images for display. It derives from Negocios, so each order also carries every business field.
 * Members here that share a name with members of Negocios hide the inherited ones instead of
 * sharing their storage.
 */
using System;

namespace PrideTro
{
    public class Pedidos : Negocios
    {
        private int pedidoId;

        private int mensajeroId;

        /// <summary>
        /// Backs the NegocioId below, which hides Negocios.NegocioId. A Pedidos read through a
        /// Negocios-typed reference returns the base value, and this class never sets it.
        /// </summary>
        private int negocioId;

        private int clienteId;

        private int pedidoEstadoId;

        /// <summary>
        /// FechaSolicitado hides its Negocios counterpart in the same way, so the two hold separate
        /// values.
        /// </summary>
        private DateTime fechaSolicitado;

        private DateTime fechaEntregado;

        private string direccionEntrega;

        private decimal dirEntregaLat;

        private decimal dirEntregaLong;

        private string dirccRecogidad;

        private decimal dirRecogLat;

        private decimal dirRecogLong;

        private decimal distanciaTotal;

        private decimal porcientAsociadoVenta;

        private int tipoEntregaId;

        private DateTime fechaEntregaPrevista;

        private int munEntregaId;

        private string clienteNombre;

        private string mensajeroNombre;

        public int PedidoId { get => pedidoId; set => pedidoId = value; }
        public int MensajeroId { get => mensajeroId; set => mensajeroId = value; }
        public int NegocioId { get => negocioId; set => negocioId = value; }
        public int ClienteId { get => clienteId; set => clienteId = value; }
        public int PedidoEstadoId { get => pedidoEstadoId; set => pedidoEstadoId = value; }
        public DateTime FechaSolicitado { get => fechaSolicitado; set => fechaSolicitado = value; }
        public DateTime FechaEntregado { get => fechaEntregado; set => fechaEntregado = value; }
        public string DireccionEntrega { get => direccionEntrega; set => direccionEntrega = value; }
        public decimal DirEntregaLat { get => dirEntregaLat; set => dirEntregaLat = value; }
        public decimal DirEntregaLong { get => dirEntregaLong; set => dirEntregaLong = value; }
        public string DirccRecogidad { get => dirccRecogidad; set => dirccRecogidad = value; }
        public decimal DirRecogLat { get => dirRecogLat; set => dirRecogLat = value; }
        public decimal DirRecogLong { get => dirRecogLong; set => dirRecogLong = value; }
        public decimal DistanciaTotal { get => distanciaTotal; set => distanciaTotal = value; }
        public decimal PorcientAsociadoVenta { get => porcientAsociadoVenta; set => porcientAsociadoVenta = value; }
        /// <summary>
        /// A plain int. Comparing it with TipoEntrega.TipEntrega needs a cast, and casting any
        /// number other than 1 or 2 gives an unnamed enum value.
        /// </summary>
        public int TipoEntregaId { get => tipoEntregaId; set => tipoEntregaId = value; }
        public DateTime FechaEntregaPrevista { get => fechaEntregaPrevista; set => fechaEntregaPrevista = value; }
        public int MunEntregaId { get => munEntregaId; set => munEntregaId = value; }
        public decimal PedidoImporte { get; set; }
        public string ClienteNombre { get => clienteNombre; set => clienteNombre = value; }
        public byte[] ClienteImage { get; set; }
        public byte[] MensajeroImage { get; set; }
        public string MensajeroNombre { get; set; }
        public string InicialNombre { get; set; }
        public string MunicipioNombre { get; set; }
        public string PedidoEstadoNombre { get; set; }
        public string MensajeroCellNum { get; set; }
        public bool PedidoEntregaDirClint { get; set; }
        public string PedidoMunEntregaNombre { get; set; }
        public bool ClienteVerificadoEstado { get; set; }
        /// <summary>
        /// Differs from the inherited NegocioposLat only in letter case, so the two are separate
        /// properties with separate values.
        /// </summary>
        public decimal NegocioPosLat { get; set; }
        public decimal NegocioPosLong { get; set; }
        public decimal MensajeroPosLat { get; set; }
        public decimal MensajeroPosLong { get; set; }
        public decimal PedidoImporteExtra { get; set; }
        public decimal PedidoImporteTransp { get; set; }
        public string PedidoRegion { get; set; }
        public int OrdenPagoId { get; set; }
    }
}
