/*
 * Holds a promotion's text and photo for a business, valid from FechaDesde to FechaHasta, and
 * nothing checks the order of the two dates.
 */
using System;

namespace PrideTro
{
    public class Promociones
    {
        public int PromoId { get; set; }
         public int Negocioid { get; set; }
        public string PromoTexto { get; set; }
         public byte[] PromoFoto { get; set; }

        public DateTime FechaDesde { get; set; }
         public DateTime FechaHasta { get; set; }
    }
}
