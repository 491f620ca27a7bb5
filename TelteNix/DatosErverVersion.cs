/*
 * Looks up a product version record by running the stored procedure named in consultaEverVersion
 * with a type id and an optional version string, which defaults to empty. The first returned row
 * is copied into an EntidadesEverDatosApp and its ErrorMessage is set to "0". On an exception the
 * entity carries the exception message instead.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using PrideTro;

namespace TelteNix
{
    public class DatosErverVersion
    {
        private const string consultaEverVersion = "sp_con_VERSIONAMIENTO";

        public DatosErverVersion()
        {
            Prelogin prelogin = new Prelogin("", "", "", "");
        }

        public  EntidadesEverDatosApp ConsultaVersionProducto(int everTipoId, string everVersion = "")
        {
            EntidadesEverDatosApp entidadVersion = new EntidadesEverDatosApp();
            Complementos cs = new Complementos();
            using (SqlConnection conn = new SqlConnection(cs.ConnString()))
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;

                        cmd.CommandText = consultaEverVersion;
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@EVER_TIPO", SqlDbType.Int).Value = everTipoId;
                        cmd.Parameters.Add("@EVER_VERSION", SqlDbType.VarChar).Value =   everVersion ;                 
                        cmd.Parameters.Add("@ERR", System.Data.SqlDbType.Int).Direction = System.Data.ParameterDirection.Output;

                        conn.Open();
                        SqlDataReader dtr = cmd.ExecuteReader();


                        // With no rows, this method sets none of the entity's fields, ErrorMessage
                        // included, so a caller cannot count on "0" to tell a found record from an
                        // empty result.
                        if (dtr.HasRows)
                        {
                            dtr.Read();
                            // These direct casts throw InvalidCastException when a column is
                            // DBNull or holds another type, and the catch then stores that message
                            // in ErrorMessage.
                            entidadVersion.EverFechaRel = (DateTime)dtr["EVER_FECHA"];
                            entidadVersion.EverNombreApp = dtr["EVER_NOMBRE"].ToString();
                            entidadVersion.EverTipo = (int)dtr["EVER_TIPO"];
                            entidadVersion.EverUrlUpApp = dtr["EVER_URL"].ToString();
                            entidadVersion.EverVersion = dtr["EVER_VERSION"].ToString();
                            entidadVersion.ErrorMessage   = "0";
                        }
                        // Only the first row is read; any further rows are discarded when the
                        // reader is closed.
                        dtr.Close();
                    }
                }
                catch (Exception ex)
                {
                    entidadVersion.ErrorMessage = ex.Message;
                }
            }
            return entidadVersion;
        }



    }
}
