/*
 * Pairs a courier state id with its name, and both property names start lower-case.
 */
namespace PrideTro
{
    public class MensajeroEstado
    {
        public int mensEstadoId { get; set; }

        public string mensEstadoNombre { get; set; }
    }
}
