/*
 * Maps delivery-messenger records between SQL Server stored procedures and the Mensajero,
 * TipoVehiculo and MensajeroEstado objects. Every public method works the same way: it opens its
 * own connection from Complementos.ConnString(), runs one stored procedure, and reads result
 * columns by name or reads output parameters. The class keeps no state between calls except the
 * constant procedure names, so methods can be called in any order. Failures never leave a method
 * as exceptions. List queries return the rows gathered so far, single lookups put the exception
 * text in MensajeroErrMessg, and write methods return an error code or the message text. The only
 * internal call is the business listing, which appends the rows from its two-argument overload.
 */
using PrideTro;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;

namespace TelteNix
{
    /// <summary>
    /// Holds no fields besides the procedure-name constants, so one instance can serve many calls,
    /// and every method disposes its own connection and command.
    /// </summary>
    public class DatosMensajero
    {
        private const string agregaMensajero = "sp_add_MENSAJERO";
        private const string consultaMensajero = "sp_con_MENSAJERO";
        private const string actualizaMensajero = "sp_udp_MENSAJERO";
        private const string agregaMensajeroEstado = "sp_add_MENSAJERO_ESTADO";
        private const string actualizaMensajeroEstado = "sp_upd_MENSAJERO_ESTADO";
        private const string consultaMensajeroEstado = "sp_con_MENSAJERO_ESTADO";
        private const string actualizaMensajeroNegocio = "sp_udp_MENSAJERO_NEG_ID";
        private const string consultaMensajeroLogin = "sp_con_MENSAJERO_LOGIN";
        private const string actualizaMensajeroPosition = "sp_udp_MENSAJERO_POSITION";
        private const string consultaMensajeroPosition = "sp_con_MENSAJERO_POSITION";
        private const string actualizaMensjCodVer = "sp_udp_MENSAJERO_COD_VER";
        private const string consultaTipoVehiculo = "sp_con_TIPO_VEHICULO";
        /// <summary>
        /// Used only by the two-argument ConsultaMensajeroNegocio, which filters by both business
        /// and order state.
        /// </summary>
        private const string consultaMensajeroEntregando = "sp_con_MENSAJERO_ENTREGANDO";
        /// <summary>
        /// The constructor's only work is building a Prelogin with four empty arguments and holding
        /// it in a local variable, so any effect comes from Prelogin's own constructor.
        /// </summary>
        public DatosMensajero()
        {
            Prelogin prelogin = new Prelogin("", "", "", "");
        }
        public List<Mensajero> ConsultaMensajeroNegocio(int negocioId)
        {
            List<Mensajero> mensajerosList = new List<Mensajero>();
            Complementos compl = new Complementos();
            // The using block closes the connection even when the catch returns, so no connection
            // outlives the call.
            using (SqlConnection conexion = new SqlConnection(compl.ConnString()))
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conexion;
                        cmd.CommandText = consultaMensajero;
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@NEGOCIO_ID", SqlDbType.Int).Value = negocioId;
                        // @ERR is registered as an output but is never read here; success or
                        // failure shows only through the rows or the catch.
                        cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                        conexion.Open();
                        
                        SqlDataReader dataReader;
                        // The reader is consumed fully before the nested overload call below, and
                        // that call opens a second, separate connection.
                        dataReader = cmd.ExecuteReader();
                        while (dataReader.Read())
                        {
                            Mensajero mensajero = new Mensajero();
                            mensajero.MensajeroNombre = dataReader["MENSAJERO_NOMBRE"].ToString();
                            mensajero.MensajeroId = (int)dataReader["MENSAJERO_ID"];
                            mensajero.MensNumContribucion = dataReader["NUMERO_CONTRIB"].ToString();
                            mensajero.MensNumCell = dataReader["NUM_CELL"].ToString();
                            // A NULL photo arrives as DBNull, whose text form is empty, so the
                            // byte[] cast runs only for a stored image; otherwise MensFoto keeps
                            // its default.
                            if (dataReader["MENSAJERO_FOTO"].ToString() != "") { mensajero.MensFoto = (byte[])dataReader["MENSAJERO_FOTO"]; }
                            // These direct (int) casts throw InvalidCastException on a NULL
                            // column, and the catch then turns the whole result into null.
                            mensajero.MensEstadoId = (int)dataReader["MENSAJERO_ESTADO_ID"];
                            mensajero.MensTipoVehiculoId = (int)dataReader["TIPO_VEHICULO_ID"];
                            mensajero.DireccionId = (int)dataReader["DIRECCION_ID"];
                            mensajero.Email = dataReader["MENSAJERO_EMAIL"].ToString();
                            mensajero.MensEstadoNombre = dataReader["MENS_ESTADO_NOMB"].ToString();
                            mensajero.MensTipoVehiculoNombre = dataReader["TIP_VEH_NOMBRE"].ToString();
                            mensajero.AptoNum = dataReader["APTO_NUM"].ToString();
                            mensajero.CalleEntre1 = dataReader["CALLE_1"].ToString();
                            mensajero.CalleEntre2 = dataReader["CALLE_2"].ToString();
                            mensajero.CalleNombre = dataReader["CALLE"].ToString();
                            mensajero.Numero = dataReader["NUMERO"].ToString();
                            // PostLatitud and PostLongitud are filled here from the live position
                            // columns MENS_POS_LAT/LONG. ConsultaMensajeros, ConsultaMensajero and
                            // ConsultaMensajeroEstado fill the same properties from the address
                            // columns DIR_LAT/LONG instead.
                            mensajero.PostLatitud = (decimal)dataReader["MENS_POS_LAT"];
                            mensajero.PostLongitud = (decimal)dataReader["MENS_POS_LONG"];
                            mensajero.PaisNombre = dataReader["PAIS_NOMB"].ToString();
                            mensajero.ProvinciaNombre = dataReader["PROV_NOMBRE"].ToString();
                            mensajero.municipioNombre = dataReader["MUN_NOMBRE"].ToString();
                            mensajerosList.Add(mensajero);
                        }
                        dataReader.Close();
                    }
                    // The overload catches its own exceptions and returns a partial list, so this
                    // second pass cannot trigger the null return below; only the first pass can.
                    List<Mensajero> mensajerosEntregandoList = ConsultaMensajeroNegocio(negocioId, 3);
                    // Appends the second list in order. For example, 4 rows from the first pass
                    // plus 2 from the second return 6 items, with the second pass's rows last.
                    for (int i = 0; i <= mensajerosEntregandoList.Count-1; i++)
                    {
                        mensajerosList.Add(mensajerosEntregandoList[i]);
                    }
                    return mensajerosList;
                }
                catch (Exception ex)
                {
                    // This method differs from the other list methods here, which return an empty
                    // or partial list on failure. Callers must check for null.
                    return null;
                }
            }
        }
        /// <summary>
        /// Lists messengers from sp_con_MENSAJERO_ENTREGANDO for a business and one order-state id.
        /// The rows are mapped with the same columns as the one-argument overload, so the two lists
        /// can be merged without gaps in the properties.
        /// </summary>
        public List<Mensajero> ConsultaMensajeroNegocio(int negocioId, int pedidoEstado)
        {
            List<Mensajero> mensajerosList = new List<Mensajero>();
            Complementos compl = new Complementos();
            using (SqlConnection conexion = new SqlConnection(compl.ConnString()))
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conexion;
                        cmd.CommandText = consultaMensajeroEntregando;
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@NEGOCIO_ID", SqlDbType.Int).Value = negocioId;
                        // pedidoEstado is passed straight through. The one-argument overload
                        // always supplies 3.
                        cmd.Parameters.Add("@PEDIDO_ESTADO_ID", SqlDbType.Int).Value = pedidoEstado;
                        cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                        conexion.Open();

                        SqlDataReader dataReader;
                        dataReader = cmd.ExecuteReader();
                        while (dataReader.Read())
                        {
                            Mensajero mensajero = new Mensajero();
                            mensajero.MensajeroNombre = dataReader["MENSAJERO_NOMBRE"].ToString();
                            mensajero.MensajeroId = (int)dataReader["MENSAJERO_ID"];
                            mensajero.MensNumContribucion = dataReader["NUMERO_CONTRIB"].ToString();
                            mensajero.MensNumCell = dataReader["NUM_CELL"].ToString();
                            if (dataReader["MENSAJERO_FOTO"].ToString() != "") { mensajero.MensFoto = (byte[])dataReader["MENSAJERO_FOTO"]; }
                            mensajero.MensEstadoId = (int)dataReader["MENSAJERO_ESTADO_ID"];
                            mensajero.MensTipoVehiculoId = (int)dataReader["TIPO_VEHICULO_ID"];
                            mensajero.DireccionId = (int)dataReader["DIRECCION_ID"];
                            mensajero.Email = dataReader["MENSAJERO_EMAIL"].ToString();
                            mensajero.MensEstadoNombre = dataReader["MENS_ESTADO_NOMB"].ToString();
                            mensajero.MensTipoVehiculoNombre = dataReader["TIP_VEH_NOMBRE"].ToString();
                            mensajero.AptoNum = dataReader["APTO_NUM"].ToString();
                            mensajero.CalleEntre1 = dataReader["CALLE_1"].ToString();
                            mensajero.CalleEntre2 = dataReader["CALLE_2"].ToString();
                            mensajero.CalleNombre = dataReader["CALLE"].ToString();
                            mensajero.Numero = dataReader["NUMERO"].ToString();
                            mensajero.PostLatitud = (decimal)dataReader["MENS_POS_LAT"];
                            mensajero.PostLongitud = (decimal)dataReader["MENS_POS_LONG"];
                            mensajero.PaisNombre = dataReader["PAIS_NOMB"].ToString();
                            mensajero.ProvinciaNombre = dataReader["PROV_NOMBRE"].ToString();
                            mensajero.municipioNombre = dataReader["MUN_NOMBRE"].ToString();
                            mensajerosList.Add(mensajero);
                        }
                        dataReader.Close();
                    }
                    return mensajerosList;
                }
                catch (Exception ex)
                {
                    // Returns whatever rows were added before the failure. For example, if a NULL
                    // MENSAJERO_ID is hit on the third row, the first two rows are returned.
                    return mensajerosList;
                }
            }
        }
        /// <summary>
        /// Reads the current position of messengers for a business. Only name, phone, live
        /// coordinates and business id/name are filled, so other Mensajero properties keep their
        /// defaults.
        /// </summary>
        public List<Mensajero> ConsultaMensajeroPosisition(int negocioId, int mensId=0)
        {
            List<Mensajero> mensajerosList = new List<Mensajero>();
            Complementos compl = new Complementos();
            using (SqlConnection conexion = new SqlConnection(compl.ConnString()))
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conexion;
                        cmd.CommandText = consultaMensajeroPosition;
                        cmd.CommandType = CommandType.StoredProcedure;
                        // negocioId is sent as @MENSAJERO_NEG_ID, not @NEGOCIO_ID as in the
                        // listing methods above.
                        cmd.Parameters.Add("@MENSAJERO_NEG_ID", SqlDbType.Int).Value = negocioId;
                        // mensId defaults to 0 when omitted. The procedure alone decides how 0 is
                        // treated.
                        cmd.Parameters.Add("@MENS_ID", SqlDbType.Int).Value = mensId;
                        cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                        conexion.Open();

                        SqlDataReader dataReader;
                        dataReader = cmd.ExecuteReader();
                        while (dataReader.Read())
                        {
                            Mensajero mensajero = new Mensajero();
                            mensajero.MensajeroNombre = dataReader["MENSAJERO_NOMBRE"].ToString();
                            mensajero.MensNumCell = dataReader["NUM_CELL"].ToString();
                            mensajero.PostLatitud = (decimal)dataReader["MENS_POS_LAT"];
                            mensajero.PostLongitud = (decimal)dataReader["MENS_POS_LONG"];
                            mensajero.MensNegocioId = (int)dataReader["NEGOCIO_ID"];
                            mensajero.MensNegNomb = dataReader["NEG_NOMBRE"].ToString();
                            mensajerosList.Add(mensajero);
                        }
                        dataReader.Close();
                    }
                    return mensajerosList;
                }
                catch (Exception ex)
                {
                    // A failure at any point yields the rows already read; a failure before the
                    // first row yields an empty list.
                    return mensajerosList;
                }
            }
        }
        public List<Mensajero> ConsultaMensajeros(string busqueda)
        {
            List<Mensajero> mensajerosList = new List<Mensajero>();
            Complementos compl = new Complementos();
            using (SqlConnection conexion = new SqlConnection(compl.ConnString()))
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conexion;
                        cmd.CommandText = consultaMensajero;
                        cmd.CommandType = CommandType.StoredProcedure;
                        // The VarChar parameter has no size set, so SqlClient infers the length
                        // from the string passed in.
                        cmd.Parameters.Add("@BUSQ", SqlDbType.VarChar).Value = busqueda;
                        cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                        conexion.Open();

                        SqlDataReader dataReader;
                        dataReader = cmd.ExecuteReader();
                        while (dataReader.Read())
                        {
                            Mensajero mensajero = new Mensajero();
                            mensajero.MensajeroNombre = dataReader["MENSAJERO_NOMBRE"].ToString();
                            mensajero.MensajeroId = (int)dataReader["MENSAJERO_ID"];
                            mensajero.MensNumContribucion = dataReader["NUMERO_CONTRIB"].ToString();
                            mensajero.MensNumCell = dataReader["NUM_CELL"].ToString();
                            if (dataReader["MENSAJERO_FOTO"].ToString() != "") { mensajero.MensFoto = (byte[])dataReader["MENSAJERO_FOTO"]; }
                            mensajero.MensEstadoId = (int)dataReader["MENSAJERO_ESTADO_ID"];
                            mensajero.MensTipoVehiculoId = (int)dataReader["TIPO_VEHICULO_ID"];
                            mensajero.DireccionId = (int)dataReader["DIRECCION_ID"];
                            // A column missing from the result makes the name indexer throw
                            // IndexOutOfRangeException, which the catch turns into a truncated
                            // list.
                            mensajero.MensMunId = (int)dataReader["MUNICIPIO_ID"];
                            mensajero.Email = dataReader["MENSAJERO_EMAIL"].ToString();
                            mensajero.MensEstadoNombre = dataReader["MENS_ESTADO_NOMB"].ToString();
                            mensajero.MensTipoVehiculoNombre = dataReader["TIP_VEH_NOMBRE"].ToString();
                            mensajero.MensNegocioId = (int)dataReader["MENSAJERO_NEG_ID"];
                            mensajero.AptoNum = dataReader["APTO_NUM"].ToString();
                            mensajero.CalleEntre1 = dataReader["CALLE_1"].ToString();
                            mensajero.CalleEntre2 = dataReader["CALLE_2"].ToString();
                            mensajero.CalleNombre = dataReader["CALLE"].ToString();
                            mensajero.Numero = dataReader["NUMERO"].ToString();
                            // Here the coordinates come from the address (DIR_LAT/DIR_LONG), not
                            // the live position.
                            mensajero.PostLatitud = (decimal)dataReader["DIR_LAT"];
                            mensajero.PostLongitud = (decimal)dataReader["DIR_LONG"];
                            mensajero.ProvinciaId = (int)dataReader["PROV_ID"];
                            mensajero.MunId = (int)dataReader["MUN_ID"];
                            mensajerosList.Add(mensajero);
                        }
                        dataReader.Close();
                    }
                    return mensajerosList;
                }
                catch (Exception ex)
                {
                    return mensajerosList;
                }
            }
        }
        /// <summary>
        /// Loads a single messenger by id, including the stored password and address names. The
        /// caller always gets an object back. If the id is not found, the object is blank; if an
        /// error occurs, MensajeroErrMessg holds the exception text.
        /// </summary>
        public Mensajero ConsultaMensajero(int mensajeroId)
        {
            Mensajero mensajero = new Mensajero();
            Complementos compl = new Complementos();
            using (SqlConnection conexion = new SqlConnection(compl.ConnString()))
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conexion;
                        cmd.CommandText = consultaMensajero;
                        cmd.CommandType = CommandType.StoredProcedure;
                        // A third input for the shared sp_con_MENSAJERO procedure. Only the first
                        // row of its result is used.
                        cmd.Parameters.Add("@MENSAJERO_ID", SqlDbType.Int).Value = mensajeroId;
                        cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                        conexion.Open();

                        SqlDataReader dataReader;
                        dataReader = cmd.ExecuteReader();
                        // Read() is called once and its result ignored. HasRows then reports
                        // whether the result had any row, which guards the column reads below.
                        dataReader.Read();
                        if (dataReader.HasRows)
                        {
                            mensajero.MensajeroNombre = dataReader["MENSAJERO_NOMBRE"].ToString();
                            mensajero.MensajeroId = (int)dataReader["MENSAJERO_ID"];
                            mensajero.MensNumContribucion = dataReader["NUMERO_CONTRIB"].ToString();
                            mensajero.MensNumCell = dataReader["NUM_CELL"].ToString();
                            if (dataReader["MENSAJERO_FOTO"].ToString() != "") { mensajero.MensFoto = (byte[])dataReader["MENSAJERO_FOTO"]; }
                            mensajero.MensEstadoId = (int)dataReader["MENSAJERO_ESTADO_ID"];
                            mensajero.MensTipoVehiculoId = (int)dataReader["TIPO_VEHICULO_ID"];
                            mensajero.DireccionId = (int)dataReader["DIRECCION_ID"];
                            mensajero.PaisId = (int)dataReader["PAIS_ID"];
                            mensajero.MensMunId = (int)dataReader["MUNICIPIO_ID"];
                            mensajero.Email = dataReader["MENSAJERO_EMAIL"].ToString();
                            mensajero.MensEstadoNombre = dataReader["MENS_ESTADO_NOMB"].ToString();
                            mensajero.MensTipoVehiculoNombre = dataReader["TIP_VEH_NOMBRE"].ToString();
                            mensajero.MensPass = dataReader["MENSAJERO_PASS"].ToString();
                            mensajero.AptoNum = dataReader["APTO_NUM"].ToString();
                            mensajero.CalleEntre1 = dataReader["CALLE_1"].ToString();
                            mensajero.CalleEntre2 = dataReader["CALLE_2"].ToString();
                            mensajero.CalleNombre = dataReader["CALLE"].ToString();
                            mensajero.Numero = dataReader["NUMERO"].ToString();
                            mensajero.PostLatitud = (decimal)dataReader["DIR_LAT"];
                            mensajero.PostLongitud = (decimal)dataReader["DIR_LONG"];
                            mensajero.ProvinciaId = (int)dataReader["PROV_ID"];
                            mensajero.MunId = (int)dataReader["MUN_ID"];
                            mensajero.PaisNombre = dataReader["PAIS_NOMB"].ToString();
                            // The names come from PROVINCIA_NOMBR and MUNICIPIO_NOMBRE here, while
                            // the list queries use PROV_NOMBRE and MUN_NOMBRE. Each call shape
                            // therefore depends on its own column naming.
                            mensajero.ProvinciaNombre = dataReader["PROVINCIA_NOMBR"].ToString();
                            mensajero.municipioNombre = dataReader["MUNICIPIO_NOMBRE"].ToString();
                        }
                        dataReader.Close();
                    }
                    return mensajero;
                }
                catch (Exception ex)
                {
                    // Fields assigned before the failing column keep their values, so a caller may
                    // see a partly filled object alongside the message.
                    mensajero.MensajeroErrMessg = ex.Message;
                    return mensajero;
                }
            }
        }
        public List<TipoVehiculo> ConsultaMnjTipVeh(int tipVehId)
        {
            List<TipoVehiculo> tipoVehList = new List<TipoVehiculo>();
            Complementos compl = new Complementos();
            using (SqlConnection conexion = new SqlConnection(compl.ConnString()))
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conexion;
                        cmd.CommandText = consultaTipoVehiculo;
                        cmd.CommandType = CommandType.StoredProcedure;
                        // The id is sent unchanged, including 0 or negative values; how the
                        // procedure treats them is its own logic.
                        cmd.Parameters.Add("@TIPO_VEHICULO_ID", SqlDbType.Int).Value = tipVehId;
                        cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                        conexion.Open();

                        SqlDataReader dataReader;
                        dataReader = cmd.ExecuteReader();
                        while (dataReader.Read())
                        {
                            TipoVehiculo tipoVeh = new TipoVehiculo();
                            tipoVeh.TipoVehiculoId = (int)dataReader["TIPO_VEHICULO_ID"];
                            tipoVeh.TipoVehiculoNombre = dataReader["TIP_VEH_NOMBRE"].ToString();
                            tipoVeh.TipoVehiculoDescr = dataReader["TIP_VEH_DESC"].ToString();
                            tipoVehList.Add(tipoVeh);
                        }
                        dataReader.Close();
                    }
                    return tipoVehList;
                }
                catch (Exception)
                {
                    return tipoVehList;
                }
            }
        }
        public List<TipoVehiculo> ConsultaMnjTipVeh()
        {
            List<TipoVehiculo> tipoVehList = new List<TipoVehiculo>();
            Complementos compl = new Complementos();
            using (SqlConnection conexion = new SqlConnection(compl.ConnString()))
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conexion;
                        cmd.CommandText = consultaTipoVehiculo;
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                        conexion.Open();

                        SqlDataReader dataReader;
                        dataReader = cmd.ExecuteReader();
                        while (dataReader.Read())
                        {
                            TipoVehiculo tipoVeh = new TipoVehiculo();
                            tipoVeh.TipoVehiculoId = (int)dataReader["TIPO_VEHICULO_ID"];
                            tipoVeh.TipoVehiculoNombre = dataReader["TIP_VEH_NOMBRE"].ToString();
                            tipoVeh.TipoVehiculoDescr = dataReader["TIP_VEH_DESC"].ToString();
                            tipoVehList.Add(tipoVeh);
                        }
                        dataReader.Close();
                    }
                    return tipoVehList;
                }
                catch (Exception ex)
                {
                    return tipoVehList;
                }
            }
        }
        /// <summary>
        /// Looks up a messenger by email and password through the login procedure. An empty,
        /// non-error object means no matching row. This is the only lookup that also fills the
        /// verification code, rating and business id.
        /// </summary>
        public Mensajero ConsultaMensajero(string mensEmail, string menPass)
        {
            Mensajero mensajero = new Mensajero();
            Complementos compl = new Complementos();
            using (SqlConnection conexion = new SqlConnection(compl.ConnString()))
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conexion;
                        cmd.CommandText = consultaMensajeroLogin;
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@MENSAJERO_EMAIL", SqlDbType.VarChar).Value = mensEmail;
                        // Both credentials travel as parameters, not as text inside the command,
                        // so their contents cannot change the command itself.
                        cmd.Parameters.Add("@MENSAJERO_PASS", SqlDbType.VarChar).Value = menPass;
                        cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                        conexion.Open();

                        SqlDataReader dataReader;
                        dataReader = cmd.ExecuteReader();
                        // Only the first matching row is mapped; any further rows are ignored.
                        dataReader.Read();
                        if (dataReader.HasRows)
                        {
                            mensajero.MensajeroNombre = dataReader["MENSAJERO_NOMBRE"].ToString();
                            mensajero.MensajeroId = (int)dataReader["MENSAJERO_ID"];
                            mensajero.MensNumContribucion = dataReader["NUMERO_CONTRIB"].ToString();
                            mensajero.MensNumCell = dataReader["NUM_CELL"].ToString();
                            if (dataReader["MENSAJERO_FOTO"].ToString() != "") { mensajero.MensFoto = (byte[])dataReader["MENSAJERO_FOTO"]; }
                            mensajero.MensEstadoId = (int)dataReader["MENSAJERO_ESTADO_ID"];
                            mensajero.MensTipoVehiculoId = (int)dataReader["TIPO_VEHICULO_ID"];
                            mensajero.DireccionId = (int)dataReader["DIRECCION_ID"];
                            mensajero.MensMunId = (int)dataReader["MUNICIPIO_ID"];
                            mensajero.Email = dataReader["MENSAJERO_EMAIL"].ToString();
                            mensajero.MensEstadoNombre = dataReader["MENS_ESTADO_NOMB"].ToString();
                            mensajero.MensTipoVehiculoNombre = dataReader["TIP_VEH_NOMBRE"].ToString();
                            // CODIGO_VALIDAR is read as text, although ActulizaMensajeroCodVerif
                            // stores it through an Int parameter.
                            mensajero.MensCodVer = dataReader["CODIGO_VALIDAR"].ToString();
                            mensajero.MensPass = dataReader["MENSAJERO_PASS"].ToString();
                            // A NULL rating makes this decimal cast throw, and the catch then
                            // returns the object with MensajeroErrMessg set.
                            mensajero.MensRating = (decimal)dataReader["MENSAJERO_RATING"];
                            mensajero.MensNegocioId = (int)dataReader["MENSAJERO_NEG_ID"];
                            mensajero.AptoNum = dataReader["APTO_NUM"].ToString();
                            mensajero.CalleEntre1 = dataReader["CALLE_1"].ToString();
                            mensajero.CalleEntre2 = dataReader["CALLE_2"].ToString();
                            mensajero.CalleNombre = dataReader["CALLE"].ToString();
                            mensajero.Numero = dataReader["NUMERO"].ToString();
                            mensajero.PostLatitud = (decimal)dataReader["DIR_LAT"];
                            mensajero.PostLongitud = (decimal)dataReader["DIR_LONG"];
                            mensajero.ProvinciaId = (int)dataReader["PROV_ID"];
                            mensajero.MunId = (int)dataReader["MUN_ID"];
                            mensajero.PaisId = (int)dataReader["PAIS_ID"];
                            mensajero.PaisNombre = dataReader["PAIS_NOMB"].ToString();
                            mensajero.ProvinciaNombre = dataReader["PROVINCIA_NOMBR"].ToString();
                            mensajero.municipioNombre = dataReader["MUNICIPIO_NOMBRE"].ToString();
                        }
                        dataReader.Close();
                    }
                    return mensajero;
                }
                catch (Exception ex)
                {
                    mensajero.MensajeroErrMessg = ex.Message;
                    return mensajero;
                }
            }
        }
        /// <summary>
        /// Fetches email, upper-cased name, password and state for one email. MensajeroErrMessg
        /// carries the outcome: "0" when a row was found, the exception text on failure, and the
        /// Mensajero default when no row matched.
        /// </summary>
        public Mensajero ConsultaMensajeroPass(string mensEmail)
        {
            Mensajero mensajero = new Mensajero();
            Complementos compl = new Complementos();
            using (SqlConnection conexion = new SqlConnection(compl.ConnString()))
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conexion;
                        // This procedure name is written inline rather than taken from the
                        // constants above.
                        cmd.CommandText = "sp_con_MENSSAJEROS_PASS";
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@MENSAJERO_EMAIL", SqlDbType.VarChar).Value = mensEmail;
                        cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                        conexion.Open();

                        SqlDataReader dataReader;
                        dataReader = cmd.ExecuteReader();
                        dataReader.Read();
                        if (dataReader.HasRows)
                        {
                            mensajero.Email = dataReader["MENSAJERO_EMAIL"].ToString();
                            // ToUpper uses the current culture, so the result for accented letters
                            // follows the server's culture settings.
                            mensajero.MensajeroNombre = dataReader["MENSAJERO_NOMBRE"].ToString().ToUpper();
                            mensajero.MensPass = dataReader["MENSAJERO_PASS"].ToString();
                            mensajero.MensEstadoId = (int)dataReader["MENSAJERO_ESTADO_ID"];
                            // Set only after every column read succeeds, so "0" means a complete
                            // record.
                            mensajero.MensajeroErrMessg = "0";
                        }
                        dataReader.Close();
                    }
                    return mensajero;
                }
                catch (Exception ex)
                {
                    mensajero.MensajeroErrMessg = ex.Message;
                    return mensajero;
                }
            }
        }
        /// <summary>
        /// Lists messengers in one state id. Estado and vehicle names and business id are not read
        /// here, so those properties stay at their defaults.
        /// </summary>
        public List<Mensajero> ConsultaMensajeroEstado(int estadoId)
        {
            List<Mensajero> mensajerosList = new List<Mensajero>();
            Complementos compl = new Complementos();
            using (SqlConnection conexion = new SqlConnection(compl.ConnString()))
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conexion;
                        cmd.CommandText = consultaMensajeroEstado;
                        cmd.CommandType = CommandType.StoredProcedure;
                        // The state id is sent as given; the mapping below expects address and
                        // location columns in the result.
                        cmd.Parameters.Add("@MENSAJERO_ESTADO_ID", SqlDbType.Int).Value = estadoId;
                        cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                        conexion.Open();

                        SqlDataReader dataReader;
                        dataReader = cmd.ExecuteReader();
                        while (dataReader.Read())
                        {
                            Mensajero mensajero = new Mensajero();
                            mensajero.MensajeroNombre = dataReader["MENSAJERO_NOMBRE"].ToString();
                            mensajero.MensajeroId = (int)dataReader["MENSAJERO_ID"];
                            mensajero.MensNumContribucion = dataReader["NUMERO_CONTRIB"].ToString();
                            mensajero.MensNumCell = dataReader["NUM_CELL"].ToString();
                            if (dataReader["MENSAJERO_FOTO"].ToString() != "") { mensajero.MensFoto = (byte[])dataReader["MENSAJERO_FOTO"]; }
                            mensajero.MensEstadoId = (int)dataReader["MENSAJERO_ESTADO_ID"];
                            mensajero.MensTipoVehiculoId = (int)dataReader["TIPO_VEHICULO_ID"];
                            mensajero.DireccionId = (int)dataReader["DIRECCION_ID"];
                            mensajero.MensMunId = (int)dataReader["MUNICIPIO_ID"];
                            mensajero.Email = dataReader["MENSAJERO_EMAIL"].ToString();
                            mensajero.AptoNum = dataReader["APTO_NUM"].ToString();
                            mensajero.CalleEntre1 = dataReader["CALLE_1"].ToString();
                            mensajero.CalleEntre2 = dataReader["CALLE_2"].ToString();
                            mensajero.CalleNombre = dataReader["CALLE"].ToString();
                            mensajero.Numero = dataReader["NUMERO"].ToString();
                            // Coordinates come from the address columns, as in the search and
                            // single lookups.
                            mensajero.PostLatitud = (decimal)dataReader["DIR_LAT"];
                            mensajero.PostLongitud = (decimal)dataReader["DIR_LONG"];
                            mensajero.ProvinciaId = (int)dataReader["PROV_ID"];
                            mensajero.MunId = (int)dataReader["MUN_ID"];
                            mensajerosList.Add(mensajero);
                        }
                        dataReader.Close();
                    }
                    return mensajerosList;
                }
                catch (Exception)
                {
                    // An empty list can mean either no messengers in that state or a failure
                    // before the first row; the two are indistinguishable to the caller.
                    return mensajerosList;
                }
            }
        }
        public string AgregarMensajero(Mensajero entMens)
        {
            string err = string.Empty;
            string resultado = string.Empty;
            Complementos compl = new Complementos();
            using (SqlConnection conexion = new SqlConnection(compl.ConnString()))
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conexion;
                        cmd.CommandText = agregaMensajero;
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@MENSAJERO_NOMBRE", SqlDbType.VarChar).Value = entMens.MensajeroNombre;
                        cmd.Parameters.Add("@NUMERO_CONTRIB", SqlDbType.VarChar).Value = entMens.MensNumContribucion;
                        cmd.Parameters.Add("@NUM_CELL", SqlDbType.VarChar).Value = entMens.MensNumCell;
                        // The photo goes as an Image parameter. A null MensFoto is passed through
                        // unchanged, with no conversion to DBNull here.
                        cmd.Parameters.Add("@MENSAJERO_FOTO", SqlDbType.Image).Value = entMens.MensFoto;
                        cmd.Parameters.Add("@MENSAJERO_ESTADO_ID", SqlDbType.Int).Value = entMens.MensEstadoId;
                        cmd.Parameters.Add("@TIPO_VEHICULO_ID", SqlDbType.Int).Value = entMens.MensTipoVehiculoId;
                        // The address id is sent from MensDireccionId. The query methods fill
                        // DireccionId instead, so an object loaded by a query does not carry its
                        // address id in this property.
                        cmd.Parameters.Add("@DIRECCION_ID", SqlDbType.Int).Value = entMens.MensDireccionId;
                        cmd.Parameters.Add("@MUNICIPIO_ID", SqlDbType.Int).Value = entMens.MensMunId;
                        cmd.Parameters.Add("@EMAIL", SqlDbType.VarChar).Value = entMens.Email;
                        cmd.Parameters.Add("@MENSAJERO_PASS", SqlDbType.VarChar).Value = entMens.MensPass;
                        // Address details travel alongside the messenger, letting the procedure
                        // work with the address in the same call.
                        cmd.Parameters.Add("@PAIS_ID_EX", SqlDbType.Int).Value = entMens.PaisId;
                        cmd.Parameters.Add("@MUN_ID_EX", SqlDbType.Int).Value = entMens.MunId;
                        cmd.Parameters.Add("@PROV_ID_EX", SqlDbType.Int).Value = entMens.ProvinciaId;
                        cmd.Parameters.Add("@CALLE_EX", SqlDbType.VarChar).Value = entMens.CalleNombre;
                        cmd.Parameters.Add("@CALLE_1_EX", SqlDbType.VarChar).Value = entMens.CalleEntre1;
                        cmd.Parameters.Add("@CALLE_2_EX", SqlDbType.VarChar).Value = entMens.CalleEntre2;
                        cmd.Parameters.Add("@NUMERO_EX", SqlDbType.VarChar).Value = entMens.Numero;
                        cmd.Parameters.Add("@APTO_NUM_EX", SqlDbType.VarChar).Value = entMens.AptoNum;
                        // The Decimal parameters have no precision or scale set; SqlClient derives
                        // them from each value.
                        cmd.Parameters.Add("@DIR_LAT_EXT", SqlDbType.Decimal).Value = entMens.PostLatitud;
                        cmd.Parameters.Add("@DIR_LONG_EX", SqlDbType.Decimal).Value = entMens.PostLongitud;
                        cmd.Parameters.Add("@PAIS_NOMB_EX", SqlDbType.VarChar).Value = entMens.PaisNombre;
                        cmd.Parameters.Add("@PROV_NOMBRE_EX", SqlDbType.VarChar).Value = entMens.ProvinciaNombre;
                        cmd.Parameters.Add("@MUN_NOMBRE_EX", SqlDbType.VarChar).Value = entMens.municipioNombre;
                        // @MENSAJERO_ID is output-only here and receives the new record's id.
                        cmd.Parameters.Add("@MENSAJERO_ID", SqlDbType.Int).Direction = ParameterDirection.Output;
                        cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                        conexion.Open();
                        cmd.ExecuteNonQuery();
                        // Output values are available only after ExecuteNonQuery completes.
                        // Reading them before execution gives no procedure result.
                        err = cmd.Parameters["@ERR"].Value.ToString();
                        resultado = cmd.Parameters["@MENSAJERO_ID"].Value.ToString();
                        // Worked cases: @ERR 0 with id 57 returns "57"; @ERR 2 returns "-2". An
                        // unset @ERR comes back as DBNull, whose empty text differs from "0", so
                        // the result is just "-".
                        if (err != "0") { resultado = "-" + err; }
                        
                    }
                }
                catch (SqlException ex)
                {
                    // The message text replaces the id, so a numeric parse of the result fails on
                    // this path.
                    resultado = ex.Message;
                }
                catch (Exception ex)
                {
                    resultado = ex.Message;
                }
                // The return sits inside the using block but after both catches, so every path
                // returns a string and the connection is still disposed.
                return resultado;
            }
        }
        /// <summary>
        /// Updates a messenger's profile and address by id. State and email are not sent, so this
        /// call cannot change them; ActualizaMensajeroEstado handles state. Return values follow
        /// AgregarMensajero's scheme, except that the id on success is the one passed in.
        /// </summary>
        public string ActualizaMensajero(Mensajero entMens)
        {
            string err = string.Empty;
            string resultado = string.Empty;
            Complementos compl = new Complementos();
            using (SqlConnection conexion = new SqlConnection(compl.ConnString()))
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conexion;
                        cmd.CommandText = actualizaMensajero;
                        cmd.CommandType = CommandType.StoredProcedure;
                        // Parameters are added in the same order as in AgregarMensajero, but state
                        // and email are omitted and the id appears later in the list.
                        cmd.Parameters.Add("@MENSAJERO_NOMBRE", SqlDbType.VarChar).Value = entMens.MensajeroNombre;
                        cmd.Parameters.Add("@NUMERO_CONTRIB", SqlDbType.VarChar).Value = entMens.MensNumContribucion;
                        cmd.Parameters.Add("@NUM_CELL", SqlDbType.VarChar).Value = entMens.MensNumCell;
                        cmd.Parameters.Add("@MENSAJERO_FOTO", SqlDbType.Image).Value = entMens.MensFoto;
                        cmd.Parameters.Add("@TIPO_VEHICULO_ID", SqlDbType.Int).Value = entMens.MensTipoVehiculoId;
                        cmd.Parameters.Add("@DIRECCION_ID", SqlDbType.Int).Value = entMens.MensDireccionId;
                        cmd.Parameters.Add("@MUNICIPIO_ID", SqlDbType.Int).Value = entMens.MensMunId;
                        cmd.Parameters.Add("@MENSAJERO_PASS", SqlDbType.VarChar).Value = entMens.MensPass;
                        cmd.Parameters.Add("@PAIS_ID_EX", SqlDbType.Int).Value = entMens.PaisId;
                        cmd.Parameters.Add("@MUN_ID_EX", SqlDbType.Int).Value = entMens.MunId;
                        cmd.Parameters.Add("@PROV_ID_EX", SqlDbType.Int).Value = entMens.ProvinciaId;
                        cmd.Parameters.Add("@CALLE_EX", SqlDbType.VarChar).Value = entMens.CalleNombre;
                        cmd.Parameters.Add("@CALLE_1_EX", SqlDbType.VarChar).Value = entMens.CalleEntre1;
                        cmd.Parameters.Add("@CALLE_2_EX", SqlDbType.VarChar).Value = entMens.CalleEntre2;
                        cmd.Parameters.Add("@NUMERO_EX", SqlDbType.VarChar).Value = entMens.Numero;
                        cmd.Parameters.Add("@APTO_NUM_EX", SqlDbType.VarChar).Value = entMens.AptoNum;
                        cmd.Parameters.Add("@DIR_LAT_EXT", SqlDbType.Decimal).Value = entMens.PostLatitud;
                        cmd.Parameters.Add("@DIR_LONG_EX", SqlDbType.Decimal).Value = entMens.PostLongitud;
                        // Here @MENSAJERO_ID is an input. Reading it back after execution returns
                        // entMens.MensajeroId unchanged.
                        cmd.Parameters.Add("@MENSAJERO_ID", SqlDbType.Int).Value = entMens.MensajeroId;
                        cmd.Parameters.Add("@PAIS_NOMB_EX", SqlDbType.VarChar).Value = entMens.PaisNombre;
                        cmd.Parameters.Add("@PROV_NOMBRE_EX", SqlDbType.VarChar).Value = entMens.ProvinciaNombre;
                        cmd.Parameters.Add("@MUN_NOMBRE_EX", SqlDbType.VarChar).Value = entMens.municipioNombre;
                        // The error output is named @ERR_EX for this procedure, unlike @ERR
                        // elsewhere; the parameter name must match the procedure's declaration.
                        cmd.Parameters.Add("@ERR_EX", SqlDbType.Int).Direction = ParameterDirection.Output;
                        conexion.Open();
                        cmd.ExecuteNonQuery();
                        err = cmd.Parameters["@ERR_EX"].Value.ToString();
                        resultado = cmd.Parameters["@MENSAJERO_ID"].Value.ToString();
                        // For example, id 12 with error 0 returns "12"; error 5 returns "-5".
                        if (err != "0") { resultado = "-" + err; }
                        
                    }
                }
                catch (SqlException ex)
                {
                    resultado = ex.Message;
                }
                catch (Exception ex)
                {
                    resultado = ex.Message;
                }
                return resultado;
            }
        }
        public string ActulizaMensajeroCodVerif(int menId, int codVer)
        {
            string resultado = string.Empty;
            string err = string.Empty;
            Complementos compl = new Complementos();
            using (SqlConnection conexion = new SqlConnection(compl.ConnString()))
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conexion;
                        cmd.CommandText = actualizaMensjCodVer;
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@MENSAJERO_ID", SqlDbType.Int).Value = menId;
                        // The code is sent as Int, so leading zeros in a code are not kept.
                        cmd.Parameters.Add("@CODIGO_VALIDAR", SqlDbType.Int).Value = codVer;
                        conexion.Open();
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (SqlException ex)
                {
                    err = ex.Message;
                }
                catch (Exception ex)
                {
                    err = ex.Message;
                }
                // Empty text is the only success signal a caller can test for.
                return err;
            }
        }
        /// <summary>
        /// Writes a new rating value for one messenger and returns an empty string, or the
        /// exception message if the call fails.
        /// </summary>
        public string ActulizaMensajeroRating(int menId, decimal rating)
        {
            string resultado = string.Empty;
            string err = string.Empty;
            Complementos compl = new Complementos();
            using (SqlConnection conexion = new SqlConnection(compl.ConnString()))
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conexion;
                        cmd.CommandText = "sp_upd_MENSAJERO_RATING";
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@MENSAJERO_ID", SqlDbType.Int).Value = menId;
                        // The decimal is passed without an explicit precision or scale, so
                        // SqlClient derives them from the value.
                        cmd.Parameters.Add("@MENSAJERO_RATING", SqlDbType.Decimal).Value = rating;
                        cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                        conexion.Open();
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (SqlException ex)
                {
                    err = ex.Message;
                }
                catch (Exception ex)
                {
                    err = ex.Message;
                }
                // @ERR is not consulted, so a procedure-level error code that raises no exception
                // still returns empty text.
                return err;
            }
        }
        public int ActualizaMensajeroNegocio(int mensaId, int mensaNegId)
        {
            string resultado = string.Empty;
            int err = 0;
            Complementos compl = new Complementos();
            using (SqlConnection conexion = new SqlConnection(compl.ConnString()))
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conexion;
                        cmd.CommandText = actualizaMensajeroNegocio;
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@MENSAJERO_NEG_ID", SqlDbType.VarChar).Value = mensaNegId;
                        cmd.Parameters.Add("@MENSAJERO_ID", SqlDbType.Int).Value = mensaId;
                        cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                        conexion.Open();
                        cmd.ExecuteNonQuery();
                        // The unboxing cast requires @ERR to come back as an int. A DBNull value
                        // throws here and is reported as -1.
                        err = (int)cmd.Parameters["@ERR"].Value;
                    }
                }
                catch (SqlException ex)
                {
                    resultado = ex.Message;
                    // -1 is the only exception code. The message is stored in resultado but not
                    // returned, so the caller sees just the number.
                    err = -1;
                }
                catch (Exception ex)
                {
                    resultado = ex.Message;
                    err = -1;
                }
                return err;
            }
        }
        public string ActualizaMensajeroEstado(int mensaId, int estadoId)
        {
            string err = string.Empty;
            Complementos compl = new Complementos();
            using (SqlConnection conexion = new SqlConnection(compl.ConnString()))
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conexion;
                        cmd.CommandText = actualizaMensajeroEstado;
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@MENSAJERO_ID", SqlDbType.VarChar).Value = mensaId;
                        cmd.Parameters.Add("@MENSAJERO_ESTADO_ID", SqlDbType.VarChar).Value = estadoId;
                        cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                        conexion.Open();
                        cmd.ExecuteNonQuery();

                        // If the procedure leaves @ERR unset, DBNull's text form is empty and the
                        // method returns an empty string.
                        err = cmd.Parameters["@ERR"].Value.ToString();
                    }
                }
                catch (SqlException ex)
                {
                    err = ex.Message;
                }
                catch (Exception ex)
                {
                    err = ex.Message;
                }
                return err;
            }
        }
        public int ActualizaMensajeroPositio(Mensajero entMens)
        {
            string resultado = string.Empty;
            int err = 0;
            Complementos compl = new Complementos();
            using (SqlConnection conexion = new SqlConnection(compl.ConnString()))
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conexion;
                        cmd.CommandText = actualizaMensajeroPosition;
                        cmd.CommandType = CommandType.StoredProcedure;
                        // The parameter names here (@MENS_NEG_ID, @MENS_ID) differ from the
                        // @MENSAJERO_ prefixes used by the other procedures and must match this
                        // procedure's declaration.
                        cmd.Parameters.Add("@MENS_NEG_ID", SqlDbType.Int).Value = entMens.MensNegocioId;
                        cmd.Parameters.Add("@MENS_NEG_ID_EXT", SqlDbType.Int).Value = entMens.MensNegocioIdExts;
                        cmd.Parameters.Add("@MENS_ID", SqlDbType.Int).Value = entMens.MensajeroId;
                        // These feed the MENS_POS_LAT/LONG values that the listing and position
                        // queries read back into PostLatitud/PostLongitud.
                        cmd.Parameters.Add("@MENS_POS_LAT", SqlDbType.Decimal).Value = entMens.PostLatitud;
                        cmd.Parameters.Add("@MENS_POS_LONG", SqlDbType.Decimal).Value = entMens.PostLongitud;
                        cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                        conexion.Open();
                        cmd.ExecuteNonQuery();
                        // A non-int or DBNull @ERR throws on this cast and ends up as -1.
                        err = (int)cmd.Parameters["@ERR"].Value;
                    }
                }
                catch (SqlException ex)
                {
                    resultado = ex.Message;
                    err = -1;
                }
                catch (Exception ex)
                {
                    resultado = ex.Message;
                    err = -1;
                }
                return err;
            }
        }
        /// <summary>
        /// Creates a messenger state by name and returns its new id. On any exception it returns 0,
        /// the initial value, so 0 signals failure to the caller.
        /// </summary>
        public int AgregarMensajeroEstado(MensajeroEstado entMensaEst)
        {
            string err = string.Empty;
            int mensEstId = 0;
            Complementos compl = new Complementos();
            using (SqlConnection conexion = new SqlConnection(compl.ConnString()))
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conexion;
                        cmd.CommandText = agregaMensajeroEstado;
                        cmd.CommandType = CommandType.StoredProcedure;
                        // The field mensEstadoNombre is read with its lower-case name as declared
                        // on MensajeroEstado.
                        cmd.Parameters.Add("@MENS_ESTADO_NOMB", SqlDbType.VarChar).Value = entMensaEst.mensEstadoNombre;
                        cmd.Parameters.Add("@MENSAJERO_ESTADO_ID", SqlDbType.Int).Direction = ParameterDirection.Output;
                        cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                        conexion.Open();
                        cmd.ExecuteNonQuery();

                        err = cmd.Parameters["@ERR"].Value.ToString();
                        // @ERR is read before the id. If the id output is DBNull, this cast throws
                        // and the method returns 0 with no other indication.
                        mensEstId = (int)cmd.Parameters["@MENSAJERO_ESTADO_ID"].Value;
                    }
                }
                catch (SqlException ex)
                {
                    err = ex.Message;
                }
                catch (Exception ex)
                {
                    err = ex.Message;
                }
                // Only the id leaves the method; the error text gathered in err is not returned.
                return mensEstId;
            }
        }
    }
}
