/*
 * Describes a postal address, with cross streets, coordinates, place names and a few status and
 * message fields, as get/set pairs that check nothing. Clientes and Mensajero derive from it, so
 * each of these members also appears on those types. The earlier properties wrap explicit private
 * fields and the later ones are auto-properties, and callers see no difference between them.
 */
namespace PrideTro
{
    public class Direcciones
    {
        private int direccionId;
        private int paisId;
        private int munId;
        private string calleNombre;
        private string calleEntre1;
        private string calleEntre2;
        private string numero;
        private string aptoNum;
        /// <summary>
        /// Coordinates are decimal, so they keep the exact digits they are given instead of binary
        /// floating-point rounding.
        /// </summary>
        private decimal postLatitud;
        private decimal postLongitud;
        private int provinciaId;

        public int DireccionId { get => direccionId; set => direccionId = value; }
        public int PaisId { get => paisId; set => paisId = value; }
        public int MunId { get => munId; set => munId = value; }
        public string CalleNombre { get => calleNombre; set => calleNombre = value; }
        public string CalleEntre1 { get => calleEntre1; set => calleEntre1 = value; }
        public string CalleEntre2 { get => calleEntre2; set => calleEntre2 = value; }
        public string Numero { get => numero; set => numero = value; }
        public string AptoNum { get => aptoNum; set => aptoNum = value; }
        public decimal PostLatitud { get => postLatitud; set => postLatitud = value; }
        public decimal PostLongitud { get => postLongitud; set => postLongitud = value; }
        public string MensNegNomb { get; set; }
        public string ProvinciaNombre { get; set; }
        /// <summary>
        /// Starts lower-case, unlike its neighbours, so any code that finds members by name must
        /// use this exact spelling.
        /// </summary>
        public string municipioNombre { get; set; }
        public string PaisNombre { get; set; }
        public string MensajeroErrMessg { get; set; }
        public int ProvinciaId { get => provinciaId; set => provinciaId = value; }
        public string MensCodVer { get; set; }
        public int NegocioEstadoId { get; set; }
        public string NegocioEstadoNombre { get; set; }
    }
}
