/*
 * Reads and writes customer records in a SQL Server database, always through the stored procedures
 * named by the constants below. Every public method follows the same path: it builds a connection
 * from Complementos.ConnString(), opens it, runs one procedure with typed parameters, copies
 * output parameters or the first result row onto a Clientes object, and disposes the connection
 * when its using block ends. No method lets an exception reach its caller. Each one turns failure
 * into an in-band signal of its own shape: a prefixed or negative string, an "Error" text in a
 * Clientes field, false, or a non-zero number. Callers must therefore know each method's
 * convention. The class keeps no per-call state, so its methods may be called in any order.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using PrideTro;
using System.Drawing;
using System.IO;


namespace TelteNix
{
    /// <summary>
    /// An instance holds only constant procedure names, so one instance can serve any number of
    /// calls.
    /// </summary>
    public class DatosClientes
    {


        /// <summary>
        /// sp_con_CLIENTES serves three lookups: ConsultaCliente, ConsultaClienteMov and
        /// ConsultaClienteEmail. Each supplies a different single key parameter.
        /// </summary>
        private const string consultaCliente = "sp_con_CLIENTES";
        private const string agregaCliente = "sp_add_CLIENTES";
        private const string actualizaClienteDirec = "sp_udp_DIRECCION";

        private const string actualizaCliente = "sp_udp_CLIENTES";
        /// <summary>
        /// Both filter procedures work with a client's filter type together with a country id and a
        /// province id. ActualizaClienteFiltroPaisProv writes them and
        /// ConsultaClienteFiltroPaisProv reads them.
        /// </summary>
        private const string actualizaClntTipFltPaisProv = "sp_udp_CLIENTE_FILTRO_REGION";
        private const string consultaClntTipFltPaisProv = "sp_con_CLIENTE_FILTRO_REGION";

        private const string consultaClntDireccion = "sp_con_DIRECCION";
        private const string consultaClntlogin = "sp_con_CLIENTES_LOGIN";
        private const string actualizaClntCodVer = "sp_udp_CLIENTE_COD_VER";
        /// <summary>
        /// Used by AgregarClientegistroIntentos, which passes only a mobile number.
        /// </summary>
        private const string agregarClientegistroIntentos = "sp_add_INTENTOS_REGISTRO";
        private const string actualizaClienteVerificado = "sp_UPD_CLIENTES_VERIFICADO";
        

        public DatosClientes()
        {
            // Builds a Prelogin from four empty strings and keeps no reference to it, so the
            // constructor leaves no state on the instance.
            Prelogin entPrelogin = new Prelogin("", "", "", "");
        }

        public String AgregarCliente(Clientes entCliente)
        {
            String clnt_mens_err1 = String.Empty;
            String clienteGrd_id = String.Empty;

            // Each method gets the connection string from Complementos and opens and disposes its
            // own connection; no connection is shared between calls.
            Complementos comp = new Complementos();
            using (SqlConnection conn = new SqlConnection(comp.ConnString()))
            {
                try
                {
                    using (SqlCommand objCmd = new SqlCommand())
                    {
                        objCmd.Connection = conn;
                        objCmd.CommandText = agregaCliente;
                        objCmd.CommandType = CommandType.StoredProcedure;
                        // With CommandType.StoredProcedure, SqlClient binds parameters by name, so
                        // the order of these Add calls does not matter to the call.
                        objCmd.Parameters.Add("@NOMBRE_CLNT", SqlDbType.VarChar).Value = entCliente.ClienteNombre;
                        objCmd.Parameters.Add("@TELEFONO_FIJO", SqlDbType.VarChar).Value = entCliente.TelefonoFijo;
                        objCmd.Parameters.Add("@CLNT_VALIDADO", SqlDbType.Bit).Value = entCliente.ClienteValidado;
                        objCmd.Parameters.Add("@DIRECCION_ID", SqlDbType.Int).Value = entCliente.DireccionId;
                        objCmd.Parameters.Add("@TELEFONO_MOV", SqlDbType.VarChar).Value = entCliente.TelefonoMovil;
                        objCmd.Parameters.Add("@EMAIL", SqlDbType.VarChar).Value = entCliente.ClienteEmail;
                        objCmd.Parameters.Add("@WHATSAPP", SqlDbType.VarChar).Value = entCliente.WhatsappCode;
                        // Country, municipality and province ids are always sent as 0 here. Only
                        // their names, sent further down, carry the location, so any ids set on
                        // entCliente are ignored on insert.
                        objCmd.Parameters.Add("@PAIS_ID_EX", SqlDbType.Int).Value = 0;
                        objCmd.Parameters.Add("@MUN_ID_EX", SqlDbType.Int).Value = 0;
                        objCmd.Parameters.Add("@PROV_ID_EX", SqlDbType.Int).Value = 0;
                        objCmd.Parameters.Add("@CALLE_EX", SqlDbType.VarChar).Value = entCliente.CalleNombre;
                        objCmd.Parameters.Add("@CALLE_1_EX", SqlDbType.VarChar).Value = entCliente.CalleEntre1;
                        objCmd.Parameters.Add("@CALLE_2_EX", SqlDbType.VarChar).Value = entCliente.CalleEntre2;
                        objCmd.Parameters.Add("@NUMERO_EX", SqlDbType.VarChar).Value = entCliente.Numero;
                        objCmd.Parameters.Add("@APTO_NUM_EX", SqlDbType.VarChar).Value = entCliente.AptoNum;
                        objCmd.Parameters.Add("@DIR_LAT_EXT", SqlDbType.Decimal).Value = entCliente.PostLatitud;
                        objCmd.Parameters.Add("@DIR_LONG_EX", SqlDbType.Decimal).Value = entCliente.PostLongitud;
                        objCmd.Parameters.Add("@CLNT_IMAGE", SqlDbType.Image).Value = entCliente.ClienteImagen;
                        objCmd.Parameters.Add("@CLNT_PASS", SqlDbType.VarChar).Value = entCliente.ClientePass;                        
                        objCmd.Parameters.Add("@PROV_NOMBRE_EX", SqlDbType.VarChar).Value = entCliente.ProvinciaNombre;
                        objCmd.Parameters.Add("@MUN_NOMBRE_EX", SqlDbType.VarChar).Value = entCliente.municipioNombre;
                        objCmd.Parameters.Add("@PAIS_NOMB_EX", SqlDbType.VarChar).Value = entCliente.PaisNombre;
                        // The two output parameters are the generated client id and an error code.
                        // Both are read only after ExecuteNonQuery has returned.
                        objCmd.Parameters.Add("@CLIENTE_ID", SqlDbType.Int).Direction =ParameterDirection.Output;
                        objCmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                        conn.Open();
                        objCmd.ExecuteNonQuery();
                        // If the @ERR output comes back as DBNull, it converts to an empty string
                        // here. That is not "0", so the method would then return just "-".
                        clnt_mens_err1 = objCmd.Parameters["@ERR"].Value.ToString();
                        clienteGrd_id = objCmd.Parameters["@CLIENTE_ID"].Value.ToString();
                        // A non-zero code replaces the id, so the id and the error never appear
                        // together in the return value.
                        if (clnt_mens_err1 != "0")
                        {
                            clienteGrd_id = "-" + clnt_mens_err1;
                            
                        }
                    }
                }
                catch (SqlException ex)
                {
                    // Both catch blocks return the raw message. The only way to tell it from an id
                    // is that it fails to parse as a number.
                    clienteGrd_id = ex.Message;
                }
                catch (Exception ex)
                {
                    clienteGrd_id = ex.Message;
                }

                return clienteGrd_id;

            }
        }

        public string AgregarClientegistroIntentos(string numMovil)
        {
            String clnt_mens_err1 = String.Empty;
            // Starts as "0" so that success returns "0" and every error code keeps a leading zero.
            String intentosId = "0";

            Complementos comp = new Complementos();
            using (SqlConnection conn = new SqlConnection(comp.ConnString()))
            {
                try
                {
                    using (SqlCommand objCmd = new SqlCommand())
                    {
                        objCmd.Connection = conn;
                        objCmd.CommandText = agregarClientegistroIntentos;
                        objCmd.CommandType = CommandType.StoredProcedure;
                        objCmd.Parameters.Add("@INTENTOS_MOVIL", SqlDbType.VarChar).Value = numMovil;                        
                        objCmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                        conn.Open();
                        objCmd.ExecuteNonQuery();
                        clnt_mens_err1 = objCmd.Parameters["@ERR"].Value.ToString();
                        // The only output read from this procedure is @ERR; no record id comes
                        // back.
                        if (clnt_mens_err1 != "0")
                        {
                            intentosId = intentosId + clnt_mens_err1;
                        }
                    }
                }
                catch (SqlException ex)
                {
                    intentosId = ex.Message;
                }
                catch (Exception ex)
                {
                    intentosId = ex.Message;
                }

                return intentosId;
            }
        }

        //solo actualiza codigo de verificacion
        public string ActulizaClienteCodVerif(int cntId, int codVer)
        {
            // Passes the client id and an integer code, and the procedure has no output parameter.
            // The returned string is the only signal: empty on success, or the exception message
            // on failure.
            string clnt_mens_err = string.Empty;
            string clant_mens_err1 = string.Empty;

            Complementos comp = new Complementos();
            using (SqlConnection conn = new SqlConnection(comp.ConnString()))
            {
                try
                {
                    using (SqlCommand objCmd = new SqlCommand())
                    {
                        objCmd.Connection = conn;
                        objCmd.CommandText = actualizaClntCodVer;
                        objCmd.CommandType = CommandType.StoredProcedure;
                        // The code is sent as Int. ConsultaClienteLogin reads CODIGO_VALIDAR back
                        // as a string through ToString.
                        objCmd.Parameters.Add("@CLIENTE_ID", SqlDbType.Int).Value = cntId;
                        objCmd.Parameters.Add("@CODIGO_VALIDAR", SqlDbType.Int).Value = codVer;                                                
                        conn.Open();
                        objCmd.ExecuteNonQuery();

                    }
                }
                catch (SqlException ex)
                {
                    clant_mens_err1 = ex.Message;
                }
                catch (Exception ex)
                {
                    clant_mens_err1 = ex.Message;
                }

                return clant_mens_err1;
            }
        }


        //actualizacion filto region sectores
        public int ActualizaClienteFiltroPaisProv(Clientes entCliente)
        {
            // Returns 0 on success. A SqlException yields its ErrorCode. Any other exception
            // yields the exception object's hash code, which carries no error meaning, so callers
            // should treat a non-zero value only as a sign of failure.
            int clnt_mens_err = 0;            

            Complementos comp = new Complementos();
            using (SqlConnection conn = new SqlConnection(comp.ConnString()))
            {
                try
                {
                    using (SqlCommand objCmd = new SqlCommand())
                    {
                        objCmd.Connection = conn;
                        objCmd.CommandText = actualizaClntTipFltPaisProv;
                        objCmd.CommandType = CommandType.StoredProcedure;
                        objCmd.Parameters.Add("@CLNT_ID", SqlDbType.VarChar).Value = entCliente.ClienteId;
                        objCmd.Parameters.Add("@TIPO_FLITRO_ID", SqlDbType.VarChar).Value = entCliente.ClntTipoFiltroId;
                        objCmd.Parameters.Add("@PAIS_ID", SqlDbType.Int).Value = entCliente.ClntTipFiltPaisId;
                        objCmd.Parameters.Add("@PROV_ID", SqlDbType.Int).Value = entCliente.ClntTipFiltProvId;                        
                        conn.Open();
                        objCmd.ExecuteNonQuery();
                    }
                }
                catch (SqlException ex)
                {
                    clnt_mens_err = ex.ErrorCode;
                }
                catch (Exception ex)
                {
                    clnt_mens_err = ex.GetHashCode();
                }

                return clnt_mens_err;
            }
        }

        /// <summary>
        /// Loads one client by CLIENTE_ID, including address, location names, verification flags
        /// and image. If the procedure returns no row, the new Clientes comes back unfilled. On any
        /// exception, ClienteNombre becomes "Error   " (with three spaces) plus the message. Fields
        /// copied before the failure stay set. Callers detect failure by that prefix on
        /// ClienteNombre.
        /// </summary>
        public Clientes ConsultaCliente(int idCliente)
        {
            Clientes entCliente = new Clientes();
            Complementos comp = new Complementos();
            using (SqlConnection conn = new SqlConnection(comp.ConnString()))
            {
                try
                {
                    using (SqlCommand sqlCmd = new SqlCommand())
                    {
                        sqlCmd.Connection = conn;
                        sqlCmd.CommandText = consultaCliente;
                        sqlCmd.CommandType = CommandType.StoredProcedure;
                        sqlCmd.Parameters.Add("@CLIENTE_ID", SqlDbType.Int).Value = idCliente;
                        // @ERR is declared but never read, so an error code set by the procedure
                        // does not reach the caller.
                        sqlCmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;

                        conn.Open();
                        SqlDataReader sqlReader = sqlCmd.ExecuteReader();
                        // Only the first row is consumed. HasRows reports whether the result set
                        // had any row at all, and any further rows are ignored.
                        sqlReader.Read();
                        if (sqlReader.HasRows)
                        {
                            entCliente.ClienteNombre = sqlReader["NOMBRE_CLNT"].ToString();
                            entCliente.TelefonoMovil = sqlReader["TELEFONO_MOV"].ToString();
                            entCliente.TelefonoFijo = sqlReader["TELEFONO_FIJO"].ToString();
                            // A direct cast throws InvalidCastException when the column is NULL.
                            // The catch below then turns the whole result into an error entity.
                            entCliente.ClienteValidado = (bool)sqlReader["CLNT_VALIDADO"];
                            entCliente.ClienteEmail = sqlReader["EMAIL"].ToString();
                            entCliente.ClienteId = (int)sqlReader["CLIENTE_ID"];
                            entCliente.WhatsappCode = sqlReader["WHATSAPP"].ToString();
                            entCliente.ClienteVerificacionEstado = (bool)sqlReader["CLNT_VERIFICADO"];
                            entCliente.ClienteId = (int)sqlReader["CLIENTE_ID"];

                            entCliente.AptoNum = sqlReader["APTO_NUM"].ToString();
                            entCliente.CalleEntre1 = sqlReader["CALLE_1"].ToString();
                            entCliente.CalleEntre2 = sqlReader["CALLE_2"].ToString();
                            entCliente.CalleNombre = sqlReader["CALLE"].ToString();
                            entCliente.Numero = sqlReader["NUMERO"].ToString();
                            entCliente.PostLatitud = (decimal)sqlReader["DIR_LAT"];
                            entCliente.PostLongitud = (decimal)sqlReader["DIR_LONG"];
                            entCliente.ProvinciaId = (int)sqlReader["PROV_ID"];
                            entCliente.ProvinciaNombre = sqlReader["PROVINCIA_NOMBR"].ToString();
                            entCliente.municipioNombre = sqlReader["MUNICIPIO_NOMBRE"].ToString();
                            entCliente.MunId = (int)sqlReader["MUN_ID"];
                            entCliente.ClientePass = sqlReader["CLNT_PASS"].ToString();
                            entCliente.PaisId = (int)sqlReader["PAIS_ID"];

                            // A NULL image column reads as DBNull, whose ToString is empty, so the
                            // cast is skipped and ClienteImagen keeps its default. Any byte array,
                            // even an empty one, turns into the text "System.Byte[]" and is
                            // copied.
                            if (sqlReader["CLNT_IMAGE"].ToString() != "")
                            {
                                entCliente.ClienteImagen = (byte[])sqlReader["CLNT_IMAGE"];
                            }

                        }
                        // If a cast throws first, this Close is skipped, and the reader ends when
                        // the using block disposes the connection.
                        sqlReader.Close();
                    }
                   
                    return entCliente;
                }
                catch (Exception ex)
                {
                    entCliente.ClienteNombre = "Error   " + ex.Message;
                    return entCliente;
                }
            }
        }

        //Consultar filto de pais y provincia del cliente
        public Clientes ConsultaClienteFiltroPaisProv(int clientId)
        {
            // Reads the client's saved filter type, its name, and the filter's country and
            // province ids. Unlike the other single-client lookups, failures go to ClienteRetError
            // rather than ClienteNombre, so callers must check that field here.
            Clientes entCliente = new Clientes();
            Complementos comp = new Complementos();
            using (SqlConnection conn = new SqlConnection(comp.ConnString()))
            {
                try
                {
                    using (SqlCommand sqlCmd = new SqlCommand())
                    {
                        sqlCmd.Connection = conn;
                        sqlCmd.CommandText = consultaClntTipFltPaisProv;
                        sqlCmd.CommandType = CommandType.StoredProcedure;
                        sqlCmd.Parameters.Add("@CLNT_ID", SqlDbType.Int).Value = clientId;                        
                        conn.Open();
                        SqlDataReader sqlReader = sqlCmd.ExecuteReader();
                        sqlReader.Read();
                        // With no row, the returned object carries only what the Clientes
                        // constructor sets.
                        if (sqlReader.HasRows)
                        {
                            entCliente.ClntTipoFiltroId = (int)sqlReader["TIPO_FLITRO_ID"];
                            entCliente.ClntTipFiltPaisId = (int)sqlReader["PAIS_ID"];
                            entCliente.ClntTipoFiltroNombre = sqlReader["TIPO_FLITRO_NOMBRE"].ToString();
                            entCliente.ClntTipFiltProvId = (int)sqlReader["PROV_ID"];
                        }
                        sqlReader.Close();
                    }

                    return entCliente;
                }
                catch (Exception ex)
                {
                    entCliente.ClienteRetError = "Error   " + ex.Message;
                    return entCliente;
                }
            }
        }


        public Clientes ConsultaClienteMov(string clienteMovil)
        {
            Clientes entCliente = new Clientes();
            Complementos comp = new Complementos();
            using (SqlConnection conn = new SqlConnection(comp.ConnString()))
            {
                try
                {
                    using (SqlCommand sqlCmd = new SqlCommand())
                    {
                        sqlCmd.Connection = conn;
                        sqlCmd.CommandText = consultaCliente;
                        sqlCmd.CommandType = CommandType.StoredProcedure;
                        sqlCmd.Parameters.Add("@TELEFONO_MOV", SqlDbType.VarChar).Value = clienteMovil;
                        sqlCmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                        conn.Open();
                        SqlDataReader sqlReader = sqlCmd.ExecuteReader();
                        sqlReader.Read();
                        if (sqlReader.HasRows)
                        {
                            entCliente.ClienteNombre = sqlReader["NOMBRE_CLNT"].ToString();
                            entCliente.TelefonoMovil = sqlReader["TELEFONO_MOV"].ToString();
                            entCliente.TelefonoFijo = sqlReader["TELEFONO_FIJO"].ToString();
                            entCliente.ClienteValidado = (bool)sqlReader["CLNT_VALIDADO"];
                            entCliente.ClienteEmail = sqlReader["EMAIL"].ToString();
                            entCliente.ClienteId = (int)sqlReader["CLIENTE_ID"];
                            
                            entCliente.ClientePass = sqlReader["CLNT_PASS"].ToString();
                            entCliente.ClienteId = (int)sqlReader["CLIENTE_ID"];

                            entCliente.AptoNum = sqlReader["APTO_NUM"].ToString();
                            entCliente.CalleEntre1 = sqlReader["CALLE_1"].ToString();
                            entCliente.CalleEntre2 = sqlReader["CALLE_2"].ToString();
                            entCliente.CalleNombre = sqlReader["CALLE"].ToString();
                            entCliente.Numero = sqlReader["NUMERO"].ToString();
                            // As in ConsultaCliente, a NULL in any cast column stops the copying
                            // and returns the error entity.
                            entCliente.PostLatitud = (decimal)sqlReader["DIR_LAT"];
                            entCliente.PostLongitud = (decimal)sqlReader["DIR_LONG"];
                            entCliente.ProvinciaId = (int)sqlReader["PROV_ID"];
                            entCliente.MunId = (int)sqlReader["MUN_ID"];                            

                            // Same DBNull check as in ConsultaCliente: empty text means no stored
                            // image.
                            if (sqlReader["CLNT_IMAGE"].ToString() != "")
                            {
                                entCliente.ClienteImagen = (byte[])sqlReader["CLNT_IMAGE"];
                            }

                        }
                        sqlReader.Close();
                    }
                  
                    return entCliente;
                }
                catch (Exception ex)
                {
                    entCliente.ClienteNombre = "Error   " + ex.Message;
                    return entCliente;
                }
            }
        }

        public String ActualizaCliente(Clientes entCliente)
        {
            // Captured before the call so the returned text always starts with the name as
            // submitted.
            string clien_nom = entCliente.ClienteNombre;
            string clnt_mens_err = string.Empty;

            Complementos comp = new Complementos();
            using (SqlConnection conn = new SqlConnection(comp.ConnString()))
            {
                try
                {
                    using (SqlCommand objCmd = new SqlCommand())
                    {
                        objCmd.Connection = conn;
                        objCmd.CommandText = actualizaCliente;
                        objCmd.CommandType = CommandType.StoredProcedure;
                        objCmd.Parameters.Add("@NOMBRE_CLNT", SqlDbType.VarChar).Value = entCliente.ClienteNombre;
                        objCmd.Parameters.Add("@TELEFONO_FIJO", SqlDbType.VarChar).Value = entCliente.TelefonoFijo;
                        objCmd.Parameters.Add("@CLNT_VALIDADO", SqlDbType.Bit).Value = entCliente.ClienteValidado;
                        objCmd.Parameters.Add("@DIRECCION_ID", SqlDbType.Int).Value = entCliente.DireccionId;
                        objCmd.Parameters.Add("@TELEFONO_MOV", SqlDbType.VarChar).Value = entCliente.TelefonoMovil;
                        objCmd.Parameters.Add("@WHATSAPP", SqlDbType.VarChar).Value = entCliente.WhatsappCode;
                        objCmd.Parameters.Add("@CLNT_IMAGE", SqlDbType.Image).Value = entCliente.ClienteImagen;                        
                        objCmd.Parameters.Add("@CLIENTE_ID", SqlDbType.Int).Value = entCliente.ClienteId;
                        // Unlike AgregarCliente, the update sends the real country, municipality
                        // and province ids and no location names.
                        objCmd.Parameters.Add("@PAIS_ID_EX", SqlDbType.Int).Value = entCliente.PaisId;
                        objCmd.Parameters.Add("@MUN_ID_EX", SqlDbType.Int).Value = entCliente.MunId;
                        objCmd.Parameters.Add("@PROV_ID_EX", SqlDbType.Int).Value = entCliente.ProvinciaId;
                        objCmd.Parameters.Add("@CALLE_EX", SqlDbType.VarChar).Value = entCliente.CalleNombre;
                        objCmd.Parameters.Add("@CALLE_1_EX", SqlDbType.VarChar).Value = entCliente.CalleEntre1;
                        objCmd.Parameters.Add("@CALLE_2_EX", SqlDbType.VarChar).Value = entCliente.CalleEntre2;
                        objCmd.Parameters.Add("@NUMERO_EX", SqlDbType.VarChar).Value = entCliente.Numero;
                        objCmd.Parameters.Add("@APTO_NUM_EX", SqlDbType.VarChar).Value = entCliente.AptoNum;
                        objCmd.Parameters.Add("@DIR_LAT_EX", SqlDbType.Decimal).Value = entCliente.PostLatitud;
                        objCmd.Parameters.Add("@DIR_LONG_EX", SqlDbType.Decimal).Value = entCliente.PostLongitud;
                        objCmd.Parameters.Add("@CLNT_PASS", SqlDbType.VarChar).Value = entCliente.ClientePass;
                        // This procedure's error output is named @ERR_EX, not @ERR as in the other
                        // procedures.
                        objCmd.Parameters.Add("@ERR_EX", SqlDbType.Int).Direction = ParameterDirection.Output;
                        conn.Open();
                        objCmd.ExecuteNonQuery();
                        clnt_mens_err = objCmd.Parameters["@ERR_EX"].Value.ToString();
                        clien_nom = clien_nom + clnt_mens_err;
                    }
                }
                catch (Exception ex)
                {
                    clien_nom = clien_nom + ex.Message + " Desde datos";
                }

                return clien_nom;
            }
        }


        /// <summary>
        /// Turns stored image bytes into a System.Drawing.Image. Null input returns null without
        /// creating a stream. Any exception while decoding also returns null, so a null result
        /// means either no bytes or unreadable bytes.
        /// </summary>
        private System.Drawing.Image GeneraImagen(byte[] imagenByte)
        {
            Image imagen = null;
            if (imagenByte != null)
            {
                try { 
                // The stream is built over the whole array. Write then copies the same bytes over
                // themselves and moves the position to the end before FromStream is called.
                using (MemoryStream memoryStream = new MemoryStream(imagenByte, 0, imagenByte.Length))
                {
                    memoryStream.Write(imagenByte, 0, imagenByte.Length);
                    // The true argument tells FromStream to use any color management data embedded
                    // in the image.
                    imagen = System.Drawing.Image.FromStream(memoryStream, true);
                }
            }catch(Exception)
                {
                    imagen = null;
                }
        }
            return imagen;
        }

        public string ActualizaClienteVerificado(int clienteId,bool esVerificado)
        {
            String error = "0";
            Complementos comp = new Complementos();
            using (SqlConnection conn = new SqlConnection(comp.ConnString()))
            {
                try
                {
                    using (SqlCommand objCmd = new SqlCommand())
                    {
                        objCmd.Connection = conn;
                        objCmd.CommandText = actualizaClienteVerificado;
                        objCmd.CommandType = CommandType.StoredProcedure;                        
                        objCmd.Parameters.Add("@CLIENTE_ID", SqlDbType.Int).Value = clienteId;
                        objCmd.Parameters.Add("@CLNT_VERIFICADO", SqlDbType.Bit).Value = esVerificado;
                        objCmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                        conn.Open();
                        objCmd.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                }
                return error;
            }


        }


        public bool ActualizaClienteDireccion(Clientes entCliente)
        {
            bool clnt_mens_err = true;
            

            Complementos comp = new Complementos();
            using (SqlConnection conn = new SqlConnection(comp.ConnString()))
            {
                try
                {
                    using (SqlCommand objCmd = new SqlCommand())
                    {
                        objCmd.Connection = conn;
                        objCmd.CommandText = actualizaClienteDirec;
                        objCmd.CommandType = CommandType.StoredProcedure;
                        objCmd.Parameters.Add("@DIRECCION_ID", SqlDbType.Int).Value = entCliente.DireccionId;
                        objCmd.Parameters.Add("@PAIS_ID", SqlDbType.Int).Value = entCliente.PaisId;
                        objCmd.Parameters.Add("@PROV_ID", SqlDbType.Int).Value = entCliente.ProvinciaId;
                        objCmd.Parameters.Add("@MUN_ID", SqlDbType.Int).Value = entCliente.MunId;
                        objCmd.Parameters.Add("@CALLE", SqlDbType.VarChar).Value = entCliente.CalleNombre;
                        objCmd.Parameters.Add("@CALLE_1", SqlDbType.VarChar).Value = entCliente.CalleEntre1;
                        objCmd.Parameters.Add("@CALLE_2", SqlDbType.VarChar).Value = entCliente.CalleEntre2;
                        objCmd.Parameters.Add("@NUMERO", SqlDbType.VarChar).Value = entCliente.Numero;
                        objCmd.Parameters.Add("@APTO_NUM", SqlDbType.VarChar).Value = entCliente.AptoNum;
                        objCmd.Parameters.Add("@DIR_LAT", SqlDbType.Decimal).Value = entCliente.PostLatitud;
                        objCmd.Parameters.Add("@DIR_LONG", SqlDbType.Decimal).Value = entCliente.PostLongitud;
                        objCmd.Parameters.Add("@DIR_CLNT_ID", SqlDbType.Int).Value = entCliente.ClienteId;
                        objCmd.Parameters.Add("@ERR",SqlDbType.Int).Direction = ParameterDirection.Output;
                        conn.Open();
                        objCmd.ExecuteNonQuery();
                    }
                }
                catch
                {
                    clnt_mens_err = false;
                }

                return clnt_mens_err;
            }
        }


        /// <summary>
        /// Looks up login data by email and password, both defaulting to empty strings. On a match
        /// it fills only the id, verification code, country id and province id. With no match, the
        /// Clientes is returned as constructed. On an exception, the message goes to
        /// ClienteRetError. A single return after the catch serves both paths.
        /// </summary>
        public Clientes ConsultaClienteLogin(string clienteEmail="",string clientePass="")
        {
            Clientes entCliente = new Clientes();
            Complementos comp = new Complementos();
            using (SqlConnection conn = new SqlConnection(comp.ConnString()))
            {
                try
                {
                    using (SqlCommand sqlCmd = new SqlCommand())
                    {
                        sqlCmd.Connection = conn;
                        sqlCmd.CommandText = consultaClntlogin;
                        sqlCmd.CommandType = CommandType.StoredProcedure;
                        sqlCmd.Parameters.Add("@EMAIL", SqlDbType.VarChar).Value = clienteEmail;
                        sqlCmd.Parameters.Add("@CLNT_PASS", SqlDbType.VarChar).Value = clientePass;
                        sqlCmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                        conn.Open();
                        SqlDataReader sqlReader = sqlCmd.ExecuteReader();
                        sqlReader.Read();
                        if (sqlReader.HasRows)
                        {
                            entCliente.ClienteId = (int)sqlReader["CLIENTE_ID"];
                            // ToString turns a NULL code into an empty string instead of throwing,
                            // unlike the int casts around it.
                            entCliente.ClientCodVer  = sqlReader["CODIGO_VALIDAR"].ToString();
                            entCliente.PaisId = (int)sqlReader["PAIS_ID"];
                            entCliente.ProvinciaId = (int)sqlReader["PROV_ID"];
                            
                        }
                        sqlReader.Close();
                        

                    }
                }
                catch (Exception ex)
                {
                    entCliente.ClienteRetError = "Error   " + ex.Message;
                }
                return entCliente;
            }
        }

        public Clientes ConsultaClienteEmail(String clienteEmail)
        {
            Clientes entCliente = new Clientes();
            Complementos comp = new Complementos();
            using (SqlConnection conn = new SqlConnection(comp.ConnString()))
            {
                try
                {
                    using (SqlCommand sqlCmd = new SqlCommand())
                    {
                        sqlCmd.Connection = conn;
                        sqlCmd.CommandText = consultaCliente;
                        sqlCmd.CommandType = CommandType.StoredProcedure;
                        sqlCmd.Parameters.Add("@EMAIL", SqlDbType.VarChar).Value = clienteEmail;
                        sqlCmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                        conn.Open();
                        SqlDataReader sqlReader = sqlCmd.ExecuteReader();
                        sqlReader.Read();
                        if (sqlReader.HasRows)
                        {
                            entCliente.ClienteNombre = sqlReader["NOMBRE_CLNT"].ToString();
                            entCliente.TelefonoMovil = sqlReader["TELEFONO_MOV"].ToString();
                            entCliente.TelefonoFijo = sqlReader["TELEFONO_FIJO"].ToString();
                            entCliente.ClienteValidado = (bool)sqlReader["CLNT_VALIDADO"];
                            entCliente.ClienteEmail = sqlReader["EMAIL"].ToString();
                            entCliente.ClienteId = (int)sqlReader["CLIENTE_ID"];
                            entCliente.WhatsappCode = sqlReader["WHATSAPP"].ToString();
                            entCliente.ClientePass = sqlReader["CLNT_PASS"].ToString();
                            entCliente.ClienteId = (int)sqlReader["CLIENTE_ID"];

                            entCliente.AptoNum = sqlReader["APTO_NUM"].ToString();
                            entCliente.CalleEntre1 = sqlReader["CALLE_1"].ToString();
                            entCliente.CalleEntre2 = sqlReader["CALLE_2"].ToString();
                            entCliente.CalleNombre = sqlReader["CALLE"].ToString();
                            entCliente.Numero = sqlReader["NUMERO"].ToString();
                            entCliente.PostLatitud = (decimal)sqlReader["DIR_LAT"];
                            entCliente.PostLongitud = (decimal)sqlReader["DIR_LONG"];
                            entCliente.ProvinciaId = (int)sqlReader["PROV_ID"];
                            entCliente.MunId = (int)sqlReader["MUN_ID"];
                        }
                        sqlReader.Close();

                    }
                    return entCliente;
                }
                catch (Exception ex)
                {
                    entCliente.ClienteNombre = "Error   " + ex.Message;
                    return entCliente;
                }
            }
        }


        /// <summary>
        /// Fetches password, email, name and mobile by email or by mobile number. Both arguments
        /// default to empty strings and both are always sent. ClientErrMes is set to "0" only when
        /// a row is found, so callers can test it to tell a match from an empty result. Exceptions
        /// are reported in ClienteNombre with the "Error   " prefix.
        /// </summary>
        public Clientes ConsultaClientePass(string clienteEmail = "", string movil = "")
        {
            Clientes entCliente = new Clientes();
            Complementos comp = new Complementos();
            using (SqlConnection conn = new SqlConnection(comp.ConnString()))
            {
                try
                {
                    using (SqlCommand sqlCmd = new SqlCommand())
                    {
                        sqlCmd.Connection = conn;
                        // The procedure name is a literal here rather than one of the class
                        // constants.
                        sqlCmd.CommandText = "sp_con_CLIENTE_PASS";
                        sqlCmd.CommandType = CommandType.StoredProcedure;
                        sqlCmd.Parameters.Add("@EMAIL", SqlDbType.VarChar).Value = clienteEmail;
                        sqlCmd.Parameters.Add("@TELEFONO_MOV", SqlDbType.VarChar).Value = movil;
                        sqlCmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                        conn.Open();
                        SqlDataReader sqlReader = sqlCmd.ExecuteReader();
                        sqlReader.Read();
                        if (sqlReader.HasRows)
                        {
                            entCliente.ClientePass = sqlReader["CLNT_PASS"].ToString();
                            entCliente.ClienteEmail = sqlReader["EMAIL"].ToString();
                            entCliente.ClienteNombre = sqlReader["NOMBRE_CLNT"].ToString();
                            entCliente.TelefonoMovil = sqlReader["TELEFONO_MOV"].ToString();
                            entCliente.ClientErrMes = "0";
                        }
                        sqlReader.Close();

                    }
                    return entCliente;
                }
                catch (Exception ex)
                {
                    entCliente.ClienteNombre = "Error   " + ex.Message;
                    return entCliente;
                }
            }
        }
        

        /// <summary>
        /// Returns every address row for a client, one Clientes per row. Each carries the contact
        /// phones and name along with the address and its province, country and municipality names.
        /// The bare catch returns whatever was read before the failure, so a partial or empty list
        /// looks the same as a client with fewer or no addresses.
        /// </summary>
        public List<Clientes> ConsultaClienteDireccion(int clntId)
        {
            List<Clientes> listcntDirec = new List<Clientes>();
            Complementos comp = new Complementos();
            using (SqlConnection conn = new SqlConnection(comp.ConnString()))
            {
                try
                {
                    using (SqlCommand sqlCmd = new SqlCommand())
                    {
                        sqlCmd.Connection = conn;
                        sqlCmd.CommandText = consultaClntDireccion;
                        sqlCmd.CommandType = CommandType.StoredProcedure;
                        // The int id is put in a VarChar parameter, so SqlClient sends its text
                        // form.
                        sqlCmd.Parameters.Add("@DIR_CLNT_ID", SqlDbType.VarChar).Value = clntId;
                        sqlCmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                        conn.Open();
                        SqlDataReader sqlReader = sqlCmd.ExecuteReader();                        
                        // Unlike the single-client lookups, this loop reads every row until Read
                        // returns false.
                        while (sqlReader.Read())
                        {
                            Clientes entCliente = new Clientes();
                            entCliente.TelefonoMovil = sqlReader["TELEFONO_MOV"].ToString();
                            entCliente.TelefonoFijo = sqlReader["TELEFONO_FIJO"].ToString();
                            entCliente.ClienteNombre = sqlReader["NOMBRE_CLNT"].ToString();

                            entCliente.AptoNum = sqlReader["APTO_NUM"].ToString();
                            entCliente.CalleEntre1 = sqlReader["CALLE_1"].ToString();
                            entCliente.CalleEntre2 = sqlReader["CALLE_2"].ToString();
                            entCliente.CalleNombre = sqlReader["CALLE"].ToString();
                            entCliente.Numero = sqlReader["NUMERO"].ToString();
                            entCliente.PostLatitud = (decimal)sqlReader["DIR_LAT"];
                            entCliente.PostLongitud = (decimal)sqlReader["DIR_LONG"];
                            entCliente.ProvinciaId = (int)sqlReader["PROV_ID"];
                            entCliente.MunId = (int)sqlReader["MUN_ID"];
                            // DireccionId is the value ActualizaClienteDireccion needs to target
                            // one of these rows.
                            entCliente.DireccionId = (int)sqlReader["DIRECCION_ID"];
                            entCliente.ProvinciaNombre = sqlReader["PROV_NOMBRE"].ToString();
                            entCliente.PaisNombre = sqlReader["PAIS_NOMB"].ToString();
                            entCliente.municipioNombre = sqlReader["MUNICIPIO_NOMBRE"].ToString();
                            listcntDirec.Add(entCliente);
                        }
                        sqlReader.Close();


                    }
                    return listcntDirec;
                }
                catch
                {
                    return listcntDirec;
                }
            }
        }


    }
}
