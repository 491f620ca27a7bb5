/*
 * Holds only what a banner shows for a business: its id, image, name and rating.
 */
namespace PrideTro
{
    public class NegociosBanner
    {
        public int NegocioId { get; set; }
        public byte[] NegocioImagen { get; set; }
        public string NegocioNombre { get; set; }
        public decimal Rating { get; set; }
    }
}
