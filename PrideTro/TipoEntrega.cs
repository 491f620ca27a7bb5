/*
 * Wraps the delivery type enum, numbered 1 and 2. TipoEntr defaults to 0, which names neither
 * value.
 */
namespace PrideTro
{
    public class TipoEntrega
    {
        public enum TipEntrega
        {
            Inmediata = 1, Programada = 2
        }

        public TipEntrega TipoEntr { get; set; }
    }
}
