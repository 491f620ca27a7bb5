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
        /// later connection in the process. An empty srv picks the built-in defaults and ignores
        /// the other three arguments.
        /// </summary>
        public Prelogin(string srv="", string usrName = "", string usrPass = "", string bdName = "")
        {
            if (String.IsNullOrEmpty(srv))
            {
                EntidadesUtiles.SrvName = @"SQL5075.site4now.net";
                EntidadesUtiles.UsrLog = "<DB_USER>";
                EntidadesUtiles.UsrPass = "<DB_PASSWORD>";
                EntidadesUtiles.NombreBaseDatos = "<DB_NAME>";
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
