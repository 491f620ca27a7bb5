/*
 * Links a business id to a state id and that state's name.
 */
namespace PrideTro
{
    public class NegocioEstao
    {
        public int NegocioId { get; set; }
        public int NegocioEstadoId { get; set; }
        public string NegocioEstadoNombre { get; set; }
    }
}
