/*
 * Stores one image of a business as raw bytes, with its own id, the owning business id and a
 * description, through properties over private fields.
 */
namespace PrideTro
{
    public class NegocioImagenes
    {
        private int negocioImagenId;
        private int negocioId;
        private byte[] negocioImagen;
        private string imagenDescripcion;

        public int NegocioImagenId { get => negocioImagenId; set => negocioImagenId = value; }
        public int NegocioId { get => negocioId; set => negocioId = value; }
        public byte[] NegocioImagen { get => negocioImagen; set => negocioImagen = value; }
        public string ImagenDescripcion { get => imagenDescripcion; set => imagenDescripcion = value; }
    }
}
