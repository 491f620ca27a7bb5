/*
 * Records a sale amount for a business at an hour of the day, with no range check on the hour.
 */
namespace PrideTro
{
    public class NegociosVentas
    {
        public int NegociosId { get; set; }

        public decimal Importe { get; set; }

        public int HoraDia { get; set; }
    }
}
