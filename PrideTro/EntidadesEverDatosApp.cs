/*
 * Holds app version data: version text, app name, an update URL, a type number, a release date and
 * an error message.
 */
using System;

namespace PrideTro
{
    public class EntidadesEverDatosApp
    {
        public string EverVersion { get; set; }

        public string EverNombreApp { get; set; }

        public string EverUrlUpApp { get; set; }

        public int EverTipo { get; set; }

        public DateTime EverFechaRel { get; set; }

        public string ErrorMessage { get; set; }
    }
}
