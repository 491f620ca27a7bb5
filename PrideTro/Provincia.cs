/*
 * Describes a province by id and name and links it to a country through PaisId, using get/set
 * pairs over private fields.
 */
namespace PrideTro
{
    public class Provincia
    {
        private int provinciaId;
        private int paisId;
        private string provinciaNombre;
        public int ProvinciaId { get => provinciaId; set => provinciaId = value; }
        public int PaisId { get => paisId; set => paisId = value; }
        public string ProvinciaNombre { get => provinciaNombre; set => provinciaNombre = value; }
    }
}
