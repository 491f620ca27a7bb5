/*
 * Carries a business's name, phone, state and three times (now, opening and closing) with an
 * hour-record id, as a plain container with no logic.
 */
using System;

namespace PrideTro
{
    public class EntidadesAbrirCerrarNegocios
    {
        public string NegocioNombre { get; set; }
        public int NegocioId { get; set; }
        public DateTime AhoraTime { get; set; }
        public DateTime AbrirTime { get; set; }
        public DateTime CerrarTime { get; set; }
        public int EstadoId { get; set; }
        public string EstadoNombre { get; set; }
        public string NegocioTelefono { get; set; }
        public int NegocioHoraId { get; set; }
        

    }
}
