/*
 * Inserts a client's address by running the stored procedure named in agregaNuevaDireccion on a
 * connection built from the Complementos connection string. It passes country, province,
 * municipality, street, number, apartment, coordinates and client id taken from a Clientes entity.
 * The procedure's @ERR output integer is returned as text. Any exception raised while opening,
 * running or reading is caught and its message is returned instead, so callers get one string for
 * both outcomes.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using PrideTro;

namespace TelteNix
{
    public class DatosDireccion
    {
        private const string agregaNuevaDireccion = "sp_add_DIRECCION";

        public DatosDireccion()
        {
            Prelogin prelogin = new Prelogin("", "", "", "");
        }      



        public string AgregaNuevaDireccionCliente(PrideTro.Clientes entCliente)
        {
            string msError =  string.Empty;
            Complementos cs = new Complementos();

            // The try sits inside this using, so the connection is disposed whether the call
            // succeeds or the catch runs.
            using (SqlConnection conn = new SqlConnection(cs.ConnString()))
            {
                try
                {
                    
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;
                       
                        cmd.CommandText = agregaNuevaDireccion;
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        cmd.Parameters.Add("@PAIS_ID", System.Data.SqlDbType.Int).Value = entCliente.PaisId;
                        cmd.Parameters.Add("@PROV_ID", System.Data.SqlDbType.Int).Value = entCliente.ProvinciaId;
                        cmd.Parameters.Add("@MUN_ID", System.Data.SqlDbType.Int).Value = entCliente.MunId;
                        // VarChar parameters are added without a size; for input values ADO.NET
                        // takes the size from the assigned string.
                        cmd.Parameters.Add("@CALLE", System.Data.SqlDbType.VarChar).Value = entCliente.CalleNombre;
                        cmd.Parameters.Add("@CALLE_1", System.Data.SqlDbType.VarChar).Value = entCliente.CalleEntre1;
                        cmd.Parameters.Add("@CALLE_2", System.Data.SqlDbType.VarChar).Value = entCliente.CalleEntre2;
                        cmd.Parameters.Add("@NUMERO", System.Data.SqlDbType.VarChar).Value = entCliente.Numero;

                        cmd.Parameters.Add("@APTO_NUM", System.Data.SqlDbType.VarChar).Value = entCliente.AptoNum;
                        cmd.Parameters.Add("@DIR_LAT", System.Data.SqlDbType.Decimal).Value = entCliente.PostLatitud;
                        cmd.Parameters.Add("@DIR_LONG", System.Data.SqlDbType.Decimal).Value = entCliente.PostLongitud;
                        cmd.Parameters.Add("@DIR_CLNT_ID", System.Data.SqlDbType.Int).Value = entCliente.ClienteId;
                        cmd.Parameters.Add("@PROV_NOMBRE", System.Data.SqlDbType.VarChar).Value = entCliente.ProvinciaNombre;
                        cmd.Parameters.Add("@MUN_NOMBRE", System.Data.SqlDbType.VarChar).Value = entCliente.municipioNombre;
                        cmd.Parameters.Add("@PAIS_NOMB", System.Data.SqlDbType.VarChar).Value = entCliente.PaisNombre;
                        // @ERR is output only, so it carries no input value and is filled by the
                        // procedure once ExecuteNonQuery returns.
                        cmd.Parameters.Add("@ERR", System.Data.SqlDbType.Int).Direction  = System.Data.ParameterDirection.Output;

                        
                        
                        conn.Open();
                        cmd.ExecuteNonQuery();

                        // If the procedure leaves @ERR unset its value is DBNull, whose ToString
                        // gives an empty string rather than a number.
                        msError = cmd.Parameters["@ERR"].Value.ToString();
                    }
                }
                catch (Exception ex)
                {
                    // Connection failures, parameter conversion errors and SQL errors all end
                    // here, and the returned text is then an exception message rather than a
                    // numeric code.
                    msError = ex.Message;
                }
            }
            return msError;
        }
    }
}
