/*
 * Carries a business id, its three delivery pricing values and a token, without the rest of
 * Negocios.
 */
namespace PrideTro
{
    public class NegociosExtend
    {

        public int NegocioId { get; set; }
        public decimal NegocioImporteInicioEnvio { get; set; }
        public decimal NegocioImporteAsosciadoVenta { get; set; }
        public decimal NegocioImpCantInicialKmSinCostoExt { get; set; }
        public string Token { get; set; }
    }
}
