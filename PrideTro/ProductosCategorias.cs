/*
 * Pairs a product category id and name with a CatNegId value.
 */
namespace PrideTro
{
    public class ProductosCategorias
    {
        public int CatgoriaProdId { get; set; }

        public string CatProdNombre { get; set; }

        public int CatNegId { get; set; }


    }
}
