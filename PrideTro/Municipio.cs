/*
 * Describes a municipality by id and name and links it to a province by ProvinciaId. The province
 * and country names are extra display fields that are not tied to the ids.
 */
namespace PrideTro
{
    public class Municipio
    {
        private int municipioId;
        private int provinciaId;
        private string municipioNombre;

        public int MunicipioId { get => municipioId; set => municipioId = value; }
        public int ProvinciaId { get => provinciaId; set => provinciaId = value; }
        public string MunicipioNombre { get => municipioNombre; set => municipioNombre = value; }
        public string ProvinciaNombre { get; set; }
        public string PaisNombre { get; set; }
    }
}
