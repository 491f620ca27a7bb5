/*
 * Holds one customer's record as plain settable properties. No property checks its value; callers
 * fill the object and read it back.
 */
namespace PrideTro
{
    /// <summary>
    /// Derives from Direcciones, so a Clientes object carries every address field as well and can
    /// be passed wherever a Direcciones is expected.
    /// </summary>
    public class Clientes : Direcciones
    {
        public int ClienteId { get; set; }
        public string TelefonoFijo { get; set; }
        public string ClienteEmail { get; set; }
        public string ClienteImagUrl { get; set; }
        public bool ClienteVerificacionEstado { get; set; }
        public bool ClienteValidado { get; set; }
        public string WhatsappCode { get; set; }
        public string TelefonoMovil { get; set; }
        public string ClienteNombre { get; set; }
        /// <summary>
        /// Raw image bytes, null until a caller sets them.
        /// </summary>
        public byte[] ClienteImagen { get; set; }
        public int ClntTipoFiltroId { get; set; }
        public string ClntTipoFiltroNombre { get; set; }
        public int ClntTipFiltPaisId { get; set; }
        public int ClntTipFiltProvId { get; set; }

        public string ClienteRetError { get; set; }
        public string ClientePass { get; set; }
        public string ClientCodVer { get; set; }
        public string ClientErrMes { get; set; }
        public int NegocioId { get; set; }
    }
}
