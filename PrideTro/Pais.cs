/*
 * Describes a country by id and name, with its flag as raw bytes, through get/set pairs over
 * private fields.
 */
namespace PrideTro
{
    public class Pais
    {
        private int paisId;
        private string paisNombre;
        private byte[] paisBandera;

        public int PaisId { get => paisId; set => paisId = value; }
        public string PaisNombre { get => paisNombre; set => paisNombre = value; }
        public byte[] PaisBandera { get => paisBandera; set => paisBandera = value; }
    }
}
