/*
 * Holds one message: its text, a seen flag, start and end dates, a type number, optional image
 * bytes and a user id.
 */
using System;

namespace PrideTro
{
    public class Mensajes
    {
        public int MensajeId { get; set; }

        public string MensajeTexto { get; set; }

        public bool MensajeVisto { get; set; }

        public DateTime FechaInicio { get; set; }

        public DateTime FechaFinal { get; set; }

        public int MensajeEverTip { get; set; }

        public byte[] MensajeImagen { get; set; }

        public int MensajeUsserId { get; set; }
    }
}
