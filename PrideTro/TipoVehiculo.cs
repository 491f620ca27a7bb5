/*
 * Holds a vehicle type's id, name and description through get/set pairs over private fields, with
 * no checks on any value.
 */
namespace PrideTro
{
    public class TipoVehiculo
    {
        private int tipoVehiculoId;
        private string tipoVehiculoNombre;
        private string tipoVehiculoDescr;

        public int TipoVehiculoId { get => tipoVehiculoId; set => tipoVehiculoId = value; }
        public string TipoVehiculoNombre { get => tipoVehiculoNombre; set => tipoVehiculoNombre = value; }
        public string TipoVehiculoDescr { get => tipoVehiculoDescr; set => tipoVehiculoDescr = value; }
    }
}
