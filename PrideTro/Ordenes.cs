/*
 * Holds an order's id, business, customer, amount, an integer state and a date, with no logic.
 */
using System;

namespace PrideTro
{
    public class Ordenes
    {
        public int OrdenId { get; set; }
        public int NegocioId { get; set; }

        public int ClienteId { get; set; }

        public decimal Monto { get; set; }

        public int Estado { get; set; }

        public DateTime fecha { get; set; }
    }
}
