namespace TelteNix
{
    using System;
    using System.Data.SqlClient;

    using PrideTro;

    /// <summary>
    /// Fija los datos de conexion a la base de datos
    /// </summary>
    internal class Prelogin
    {
        #region "INITIALIZERS"
        /// <summary>
        /// The values are written to static members of EntidadesUtiles, so they apply to every
        /// later connection in the process. An empty srv takes the settings DB_SERVER, DB_USER,
        /// DB_PASSWORD and DB_NAME, or the built-in defaults, and ignores the other three arguments.
        /// </summary>
        public Prelogin(string srv="", string usrName = "", string usrPass = "", string bdName = "")
        {
            if (String.IsNullOrEmpty(srv))
            {
                EntidadesUtiles.SrvName = Environment.GetEnvironmentVariable("DB_SERVER") ?? @"SQL5075.site4now.net";
                EntidadesUtiles.UsrLog = Environment.GetEnvironmentVariable("DB_USER") ?? "<DB_USER>";
                EntidadesUtiles.UsrPass = Environment.GetEnvironmentVariable("DB_PASSWORD") ?? "<DB_PASSWORD>";
                EntidadesUtiles.NombreBaseDatos = Environment.GetEnvironmentVariable("DB_NAME") ?? "<DB_NAME>";
            }
            else
            {
                EntidadesUtiles.SrvName = srv;
                EntidadesUtiles.UsrLog = usrName;
                EntidadesUtiles.UsrPass = usrPass;
                EntidadesUtiles.NombreBaseDatos = bdName;
            }

        }

        #endregion
    }
}
