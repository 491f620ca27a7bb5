/*
 * Holds an image of a business with an id and a description, and negocioId starts lower-case.
 */
namespace PrideTro
{
    public class NegociosImagenes
    {

        public int ImagenId { get; set; }

        public int negocioId { get; set; }

        public byte[] NegocioImagen { get; set; }

        public string NegocioImagDesc { get; set; }

    }
}
