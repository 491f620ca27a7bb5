/*
 * Describes a business's product with five price levels, an image, a description, and state and
 * category ids and names. It derives from Negocios, so each product also carries every business
 * field.
 */
namespace PrideTro
{
    public class Productos:Negocios
    {
        public int ProductoId { get; set; }

        public int ProductoNegocioId { get; set; }

        public string ProductoNombre { get; set; }

        public decimal Pvp1 { get; set; }

        public decimal Pvp2 { get; set; }

        public decimal Pvp3 { get; set; }

        public decimal Pvp4 { get; set; }

        public decimal Pvp5 { get; set; }

        public byte[] ProdImagen { get; set; }

        public string ProductoDesc { get; set; }

        public int ProdEstado { get; set; }

        public string ProdEstadoNombre { get; set; }

        public int ProdCat { get; set; }

        public string ProdCatNomb { get; set; }

        public decimal ProductoCantidad { get; set; }



    }
}
