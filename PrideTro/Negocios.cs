/*
 * Gathers what the code reads about a business into one flat object: identity, logo and location,
 * contact and login fields, ratings, category and place names, state, sales totals and delivery
 * pricing values. It also repeats the address and message fields of Direcciones, because Negocios
 * does not derive from that class. Pedidos and Productos derive from Negocios, so orders, products
 * and order lines inherit every member here.
 */
using System;

namespace PrideTro
{
    public class Negocios
    {
        public int NegocioId { get; set; }
        public string NegocioNombre { get; set; }
        public byte[] NegocioLogo { get; set; }
        public string NegocioDireccion { get; set; }
        /// <summary>
        /// Longitude comes before latitude, and the latitude name has a lower-case p. Pedidos adds
        /// its own NegocioPosLat with a capital P, which is a different property.
        /// </summary>
        public decimal NegocioPosLong { get; set; }
        public decimal NegocioposLat { get; set; }
        public string NegocioDescrip { get; set; }
        public DateTime FechaSolicitado { get; set; }
        public decimal PedidoImporteTransport { get; set; }
        public string PedidoDireccionEntrega { get; set; }

        public decimal PedidoDistanciaRecorrida { get; set; }

        public int TipoCatId { get; set; }

        public decimal Rating { get; set; }

        public decimal RatingMensj { get; set; }
        public string Email { get; set; }
        public string Telefono { get; set; }
        public string FbWapp { get; set; }
        public string NegicioCodigoVerfic { get; set; }
        public string NegicioPassword { get; set; }

        public string NegocioCategNombre { get; set; }
        public string NegocioMunNombre { get; set; }
        public string NegocioPaisNombre { get; set; }
        public string NegocioProvNombre { get; set; }


        public int NegocioEstadoActualId { get; set; }
        public string NegocioEstadoActualNombre { get; set; }

        public decimal ImportePedido { get; set; }

        public decimal SumaImportePedido { get; set; }

        public decimal PorcientoSumaImportePedido { get; set; }
        public decimal NegocioImporteInicioEnvio { get; set; }
        public decimal NegocioImporteAsosciadoVenta { get; set; }
        public decimal NegocioImpCantInicialKmSinCostoExt { get; set; }

        /// <summary>
        /// The EX values form a second set that matches the three values above, and nothing here
        /// relates one set to the other.
        /// </summary>
        public decimal NegocioImporteInicioEnvioEX { get; set; }
        public decimal NegocioImporteAsosciadoVentaEX { get; set; }
        public decimal NegocioImpCantInicialKmSinCostoExtEX { get; set; }
        /// <summary>
        /// Stored separately from NegocioEstadoActualId above and NegocioEstadoId below, so each
        /// must be set on its own.
        /// </summary>
        public int NegocioEstadoId1 { get; set; }
        public string NegocioEstadoNombre1 { get; set; }
        public string ImagenDescripcion { get; set; }
        public byte[] NegocioImagen { get; set; }
         public int DireccionId { get; set; }
       public string CalleNombre { get; set; }
       public string CalleEntre1 { get; set; }
       public string CalleEntre2 { get; set; }
       public string Numero { get; set; }
       public string AptoNum { get; set; }
       public decimal PostLatitud { get; set; }
       public decimal PostLongitud { get; set; }
        public string MensNegNomb { get; set; }
        public string ProvinciaNombre { get; set; }
        public string municipioNombre { get; set; }
        public string PaisNombre { get; set; }


        public string MensajeroErrMessg { get; set; }
        public string MensCodVer { get; set; }
        public int NegocioEstadoId { get; set; }
        public string NegocioEstadoNombre { get; set; }

        /// <summary>
        /// A plain string that this class neither creates nor validates.
        /// </summary>
        public string Token { get; set; }
    }
}
