/*
 * Holds a GPS record id with country, province and municipality names as text.
 */
namespace PrideTro
{
    public class UbicacionGpsPaisProvMun
    {
        public int RegGpsId { get; set; }

        public string Pais { get; set; }

        public string Municipio { get; set; }

        public string Provincia { get; set; }
    }
}
