/*
 * Describes a courier, deriving from Direcciones so that the courier's own data sits beside the
 * inherited address fields. Most properties wrap private fields and the rest are auto-properties,
 * and none check their input.
 */
namespace PrideTro
{
    public class Mensajero: Direcciones
    {
        private int mensajeroId;
        private string mensajeroNombre;
        private string mensNumContribucion;
        private string mensNumCell;
        private byte[] mensFoto;
        private int mensEstadoId;
        private int mensTipoVehiculoId;
        /// <summary>
        /// Stored apart from the inherited DireccionId, and nothing here keeps the two equal.
        /// </summary>
        private int mensDireccionId;

        public int MensajeroId { get => mensajeroId; set => mensajeroId = value; }
        public string MensajeroNombre { get => mensajeroNombre; set => mensajeroNombre = value; }
        public string MensNumContribucion { get => mensNumContribucion; set => mensNumContribucion = value; }
        public string MensNumCell { get => mensNumCell; set => mensNumCell = value; }
        public byte[] MensFoto { get => mensFoto; set => mensFoto = value; }
        public int MensEstadoId { get => mensEstadoId; set => mensEstadoId = value; }
        public int MensTipoVehiculoId { get => mensTipoVehiculoId; set => mensTipoVehiculoId = value; }
        public int MensDireccionId { get => mensDireccionId; set => mensDireccionId = value; }
        /// <summary>
        /// Separate from the inherited MunId, so setting one leaves the other unchanged.
        /// </summary>
        public int MensMunId { get; set; }
        public string Email { get; set; }
        public string MensTipoVehiculoNombre { get; set; }
        public string MensEstadoNombre { get; set; }
        public int  MensNegocioId { get; set; }
        public int MensNegocioIdExts { get; set; }
        public string MensPass { get; set; }
        /// <summary>
        /// A decimal with no range enforced here.
        /// </summary>
        public decimal MensRating { get; set; }
    }
}
