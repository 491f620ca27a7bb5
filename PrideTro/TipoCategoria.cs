/*
 * Holds a category type's id, name and description as get/set pairs over private fields, with no
 * checks.
 */
namespace PrideTro
{
    public class TipoCategoria
    {
        private int tipoCategoriaId;
        private string tipoCategoriaNombre;
        private string tipoCategoriaDescr;

        public int TipoCategoriaId { get => tipoCategoriaId; set => tipoCategoriaId = value; }
        public string TipoCategoriaNombre { get => tipoCategoriaNombre; set => tipoCategoriaNombre = value; }
        public string TipoCategoriaDescr { get => tipoCategoriaDescr; set => tipoCategoriaDescr = value; }
    }
}
