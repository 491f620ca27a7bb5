/*
 * Reads and writes delivery orders (pedidos), their detail lines, payment orders (ordenes) and
 * order states through SQL Server stored procedures. Each method builds its own SqlConnection from
 * Complementos.ConnString inside a using block, binds typed parameters to one procedure, always
 * registers an @ERR output parameter, and opens the connection only once the parameters are bound.
 * Write methods return text: the @ERR code, a new id or a small string array, or the exception
 * message when something throws. Read methods map each reader row onto a Pedidos, Ordenes,
 * PedidosDetalles or PedidoEstado entity and, except for the int-returning visto query, give back
 * null on any exception. No connection, command or reader is shared between calls, so the methods
 * can be called in any order. The resultado field is written only by AgregaPedido.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using PrideTro;

namespace TelteNix
{
    public class DatosPedidos
    {

        private string resultado = string.Empty;
        /// <summary>
        /// Stored procedure names used as CommandText with CommandType.StoredProcedure; each must
        /// match a procedure in the database exactly, and renaming one here changes which procedure
        /// the matching method runs.
        /// </summary>
        private const string agregaPedido = "sp_add_PEDIDOS";
        private const string consultaPedido = "sp_con_PEDIDOS";
        private const string consultaPedidoDetalle = "sp_con_PEDIDO_DETALLE";
        private const string actualizaPedidoEstado = "sp_udp_PEDIDOS_PEDIDO_ESTADO";
        private const string actualizaPedidoImporteExtra = "sp_udp_PEDIDOS_IMPORTE_EXTRA";
        private const string consultaPedidoClientes = "sp_con_PEDIDOS_CLIENTE";
        private const string consultaPedidoMensajeros = "sp_con_PEDIDOS_MENSAJERO";
        private const string consultaPedidoPendienteMensajeros = "sp_con_PEDIDOS_MENSAJERO_ESTADO";
        private const string actualizaPedidoMensajeros = "sp_udp_MENSAJERO_ACEPTA_PEDIDO";
        private const string consultaPedidoVistoMensajeros = "sp_con_PEDIDOS_VISTO_MENSAJERO";
        private const string actualizaPedidoVistoMensajeros = "sp_upd_PEDIDOS_VISTO_MENSAJERO";
        private const string consultaPedidoEstadoPedido = "sp_con_PEDIDO_ESTADO_PEDIDO";
        private const string consultaPedidoEstado = "sp_con_PEDIDO_ESTADO";
        private const string consultaPedidoClienteDatos = "sp_con_CLIENTES_BUSQUEDA_GESTOR";
        private const string consultaOrden = "sp_CON_ORDEN";
        private const string agregaOrden = "sp_add_ORDEN";
        private const string actualizaOrden = "sp_UPD_ORDEN";
        private const string consultaMensajeroConcilia = "sp_con_PEDIDOS_MENSAJEROS_CONCILIA";
        private const string consultaPedidosReporteFecha = "sp_con_PEDIDOS_REPORTE_FECHA";

        private Prelogin objPrel = new Prelogin("", "", "", "");

        /// <summary>
        /// Agrega un pedido 
        /// </summary>
        /// <param name="entPedido"></param>
        /// <returns></returns>
        public string AgregaPedido(Pedidos entPedido, List<PedidosDetalles> entPedidosDetalle)
        {

            // Returned to the caller; it stays empty when the insert throws, so an empty string is
            // the only failure signal a caller of this method gets.
            string PedidoId = string.Empty;
            
            // Complementos supplies both the detail XML and the connection string used below.
            Complementos objC = new Complementos();
            // All detail lines are serialized into one XML value so that the procedure can insert
            // the order header and its lines in a single call.
            string pedidosDetallesXml = objC.GeneraXmlPedidoDetalle(entPedidosDetalle);
            // Every comma in the XML text becomes a period, so a decimal that appears in the XML
            // as 12,5 reaches the procedure as 12.5.
            pedidosDetallesXml = pedidosDetallesXml.Replace(",", ".");

            // The return sits inside the using block, so the connection is disposed on every path,
            // including after either catch block.
            using (SqlConnection cn = new SqlConnection(objC.ConnString()))
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = cn;
                        cmd.CommandText = agregaPedido;
                        cmd.CommandType = CommandType.StoredProcedure;
                        // Each entity member is bound to one procedure parameter by name; the
                        // procedure matches on these names, not on the order in which they are
                        // added.
                        cmd.Parameters.Add("@MENSAJERO_ID", SqlDbType.Int).Value = entPedido.MensajeroId;
                        cmd.Parameters.Add("@NEGOCIO_ID", SqlDbType.Int).Value = entPedido.NegocioId;
                        cmd.Parameters.Add("@CLIENTE_ID", SqlDbType.Int).Value = entPedido.ClienteId;
                        cmd.Parameters.Add("@PEDIDO_ESTADO_ID", SqlDbType.Int).Value = entPedido.PedidoEstadoId;
                        // SqlDbType.DateTime accepts dates only from the year 1753 on, so a date
                        // such as DateTime.MinValue makes ExecuteNonQuery throw; the message then
                        // goes to the resultado field and an empty id is returned.
                        cmd.Parameters.Add("@FECHA_SOLICITADO", SqlDbType.DateTime).Value = entPedido.FechaSolicitado;
                        cmd.Parameters.Add("@FECHA_ENTREGADO", SqlDbType.DateTime).Value = entPedido.FechaEntregado;
                        cmd.Parameters.Add("@IMPORTE", SqlDbType.Decimal).Value = entPedido.PedidoImporte;
                        cmd.Parameters.Add("@DIRECC_ENTREGA", SqlDbType.VarChar).Value = entPedido.DireccionEntrega;
                        cmd.Parameters.Add("@DIR_ENT_LONG", SqlDbType.Decimal).Value = entPedido.DirEntregaLong;
                        cmd.Parameters.Add("@DIR_ENT_LAT", SqlDbType.Decimal).Value = entPedido.DirEntregaLat;
                        cmd.Parameters.Add("@DIRECC_RECOG", SqlDbType.VarChar).Value = entPedido.DirccRecogidad;
                        cmd.Parameters.Add("@DIR_RECOG_LONG", SqlDbType.Decimal).Value = entPedido.DirRecogLong;
                        cmd.Parameters.Add("@DIR_RECOG_LAT", SqlDbType.Decimal).Value = entPedido.DirRecogLat;
                        cmd.Parameters.Add("@DISTANCIA", SqlDbType.Decimal).Value = entPedido.DistanciaTotal;
                        cmd.Parameters.Add("@ENTRGA_DIR_CLNT", SqlDbType.Bit).Value = entPedido.PedidoEntregaDirClint;
                        cmd.Parameters.Add("@TIPO_ENTREGA_ID", SqlDbType.Int).Value = entPedido.TipoEntregaId;
                        // The expected delivery date is always sent as SQL NULL on insert,
                        // whatever the entity holds.
                        cmd.Parameters.Add("@FECHA_ENTREGA_PREVISTA", SqlDbType.DateTime).Value = System.Data.SqlTypes.SqlDateTime.Null;
                        cmd.Parameters.Add("@MUN_ENTREGA_ID", SqlDbType.Int).Value = entPedido.MunEntregaId;
                        // municipioNombre, in lower case, is the member inherited from Negocios,
                        // not Pedidos.MunicipioNombre.
                        cmd.Parameters.Add("@MUN_ENTREGA_NOMBRE", SqlDbType.VarChar).Value = entPedido.municipioNombre;
                        cmd.Parameters.Add("@PEDIDO_IMPORTE_TRSPORT", SqlDbType.Decimal).Value = entPedido.PedidoImporteTransp;
                        cmd.Parameters.Add("@ORDEN_ID", SqlDbType.Int).Value = entPedido.OrdenPagoId;
                        // The XML travels as a string; SQL Server parses it as xml when the
                        // command runs, so malformed XML surfaces as a SqlException.
                        cmd.Parameters.Add("@PEDIDOS_DETALLES_XML", SqlDbType.Xml).Value = pedidosDetallesXml;
                        // Both output parameters are filled by the procedure and read back only
                        // after ExecuteNonQuery returns: @PEDIDOS_ID with the new order id, @ERR
                        // with the procedure's error code.
                        cmd.Parameters.Add("@PEDIDOS_ID", SqlDbType.Int).Direction = ParameterDirection.Output;
                        cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                        // Opening inside the try means a failed connection is caught and handled
                        // like any SQL error.
                        cn.Open();
                        cmd.ExecuteNonQuery();
                        // The error code is kept in the field rather than returned; a caller that
                        // needs it must read the field after the call.
                        resultado = cmd.Parameters["@ERR"].Value.ToString();
                        // If the procedure leaves @PEDIDOS_ID unset its value is DBNull, and
                        // ToString yields an empty string, which looks the same as a failure.
                        PedidoId = cmd.Parameters["@PEDIDOS_ID"].Value.ToString();
                    }
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    // Both handlers do the same thing: the message goes to the field and PedidoId
                    // keeps whatever it held, which is empty unless the id was already read.
                    resultado = ex.Message;
                }
                catch (Exception ex)
                {
                    resultado = ex.Message;
                }

                // Returns the new id as text, for example "57" if the procedure set @PEDIDOS_ID to
                // 57.
                return PedidoId;
            }

        }

        /// <summary>
        /// Actualiza los datos de pedidos cuando se solicita cotizacion
        /// </summary>
        /// <param name="pedidoId"></param>
        /// <param name="entPedidosDetalle"></param>
        /// <returns></returns>
        public string ActualizaPedidoPedido(int pedidoId, List<PedidosDetalles> entPedidosDetalle)
        {
            // Local variable that shadows the field, so this method reports its own @ERR code or
            // exception message and leaves the field untouched.
            string resultado = string.Empty;

            Complementos objC = new Complementos();
            // The new detail lines go through the same XML serialization and comma-to-period
            // replacement as in AgregaPedido.
            string pedidosDetallesXml = objC.GeneraXmlPedidoDetalle(entPedidosDetalle);
            pedidosDetallesXml = pedidosDetallesXml.Replace(",", ".");

            using (SqlConnection cn = new SqlConnection(objC.ConnString()))
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = cn;
                        // The procedure gets only the detail XML and the order id; header values
                        // such as amounts or addresses are not sent from here.
                        cmd.CommandText = "sp_udp_PEDIDO_PEDIDO";
                        cmd.CommandType = CommandType.StoredProcedure;
          
                        cmd.Parameters.Add("@PEDIDOS_DETALLES_XML", SqlDbType.Xml).Value = pedidosDetallesXml;
                        cmd.Parameters.Add("@PEDIDO_ID", SqlDbType.Int).Value = pedidoId;

                        cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                        cn.Open();
                        cmd.ExecuteNonQuery();
                        // The @ERR value comes back as text; a DBNull output gives an empty
                        // string.
                        resultado = cmd.Parameters["@ERR"].Value.ToString();
                       
                    }
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    resultado = ex.Message;
                }
                catch (Exception ex)
                {
                    resultado = ex.Message;
                }

                // The caller receives either the @ERR text or, on any exception, the exception
                // message, and can tell the two apart only by their content.
                return resultado;
            }

        }

        /// <summary>
        /// Agrega la orden 
        /// </summary>
        /// <param name="entOrden"></param>
        /// <returns></returns>
        public string AgregaOrden(Ordenes entOrden)
        {
            // Receives @ERR or the exception message, but only ordenId is returned, so a failed
            // insert reaches the caller as an empty string.
            string resultado = string.Empty;
            string ordenId = string.Empty;
            // A new Complementos instance is created per call, as in every method here, to obtain
            // the connection string.
            Complementos objC = new Complementos();

            using (SqlConnection cn = new SqlConnection(objC.ConnString()))
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = cn;
                        cmd.CommandText = agregaOrden;
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@CLIENTE_ID", SqlDbType.Int).Value = entOrden.ClienteId;
                        // Ordenes.Estado is bound as the @ESTADO_ID integer.
                        cmd.Parameters.Add("@ESTADO_ID", SqlDbType.Int).Value = entOrden.Estado;
                        cmd.Parameters.Add("@NEGOCIO_ID", SqlDbType.Int).Value = entOrden.NegocioId;
                        // The amount is bound as SqlDbType.Decimal without an explicit precision
                        // or scale, so SqlClient derives them from the value.
                        cmd.Parameters.Add("@MONTO", SqlDbType.Decimal).Value = entOrden.Monto;
                        // @ORDEN_ID is output here because the procedure generates the id; in the
                        // ActualizaOrden overloads the same name is an input.
                        cmd.Parameters.Add("@ORDEN_ID", SqlDbType.Int).Direction = ParameterDirection.Output;
                        cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                        cn.Open();
                        cmd.ExecuteNonQuery();
                        resultado = cmd.Parameters["@ERR"].Value.ToString();
                        // A DBNull output id converts to an empty string, matching the failure
                        // result.
                        ordenId = cmd.Parameters["@ORDEN_ID"].Value.ToString();
                    }
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    resultado = ex.Message;
                }
                catch (Exception ex)
                {
                    resultado = ex.Message;
                }

                // Returns the generated order id as text, for example "12" if the procedure set
                // @ORDEN_ID to 12.
                return ordenId;
            }

        }
        /// <summary>
        /// Actualiza una orden
        /// </summary>
        /// <param name="entOrden"></param>
        /// <returns></returns>
        public string ActualizaOrden(Ordenes entOrden)
        {
            // Shadows the field; holds @ERR or the exception message and is what this method
            // returns.
            string resultado = string.Empty;
            Complementos objC = new Complementos();

            using (SqlConnection cn = new SqlConnection(objC.ConnString()))
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = cn;
                        cmd.CommandText = actualizaOrden;
                        cmd.CommandType = CommandType.StoredProcedure;
                        // Every field of the order is sent, including its id, so the caller must
                        // pass an Ordenes that carries the existing OrdenId.
                        cmd.Parameters.Add("@CLIENTE_ID", SqlDbType.Int).Value = entOrden.ClienteId;
                        cmd.Parameters.Add("@ESTADO_ID", SqlDbType.Int).Value = entOrden.Estado;
                        cmd.Parameters.Add("@NEGOCIO_ID", SqlDbType.Int).Value = entOrden.NegocioId;
                        cmd.Parameters.Add("@MONTO", SqlDbType.Decimal).Value = entOrden.Monto;
                        // Here @ORDEN_ID is an input that identifies the order to update.
                        cmd.Parameters.Add("@ORDEN_ID", SqlDbType.Int).Value = entOrden.OrdenId;
                        cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                        cn.Open();
                        cmd.ExecuteNonQuery();
                        // The @ERR code is returned as text; its meaning is defined by the
                        // procedure.
                        resultado = cmd.Parameters["@ERR"].Value.ToString();
                    }
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    resultado = ex.Message;
                }
                catch (Exception ex)
                {
                    resultado = ex.Message;
                }

                // Returns the @ERR text or, on any exception, the exception message.
                return resultado;
            }

        }
        /// <summary>
        /// Actualiza una orden
        /// </summary>
        /// <param name="entOrdenId"></param>
        /// <param name="ordenEstado"></param>
        /// <returns></returns>
        public string ActualizaOrden(int entOrdenId, int ordenEstado)
        {
            // Shadows the field; holds the @ERR text or the exception message for this overload.
            string resultado = string.Empty;
            Complementos objC = new Complementos();

            using (SqlConnection cn = new SqlConnection(objC.ConnString()))
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = cn;
                        // Same procedure as the full update, but only the id and the state are
                        // added; SQL Server raises an error for any procedure parameter that has
                        // no default and is not supplied, in which case the message is returned.
                        cmd.CommandText = actualizaOrden;
                        cmd.CommandType = CommandType.StoredProcedure;
                        // Only these two inputs are bound, so the other columns depend entirely on
                        // how the procedure treats missing parameters.
                        cmd.Parameters.Add("@ORDEN_ID", SqlDbType.Int).Value = entOrdenId;
                        cmd.Parameters.Add("@ESTADO_ID", SqlDbType.Int).Value = ordenEstado;
                        cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                        cn.Open();
                        cmd.ExecuteNonQuery();
                        // Read after ExecuteNonQuery, when output values are available.
                        resultado = cmd.Parameters["@ERR"].Value.ToString();
                    }
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    resultado = ex.Message;
                }
                catch (Exception ex)
                {
                    resultado = ex.Message;
                }

                // Returns the @ERR text or, on any exception, the exception message.
                return resultado;
            }

        }


        /// <summary>
        /// Se ingresa por parametros el pedido y mensajero que va ligado a dicho pedido
        /// </summary>
        /// <param name="pedidoId"></param>
        /// <param name="mensajeroId"></param>
        /// <returns></returns>
        public string[] ActualizaPedidoMensajero(int pedidoId, int mensajeroId, bool miMensajeroId = false)
        {
            // Stays empty unless @ERR is read; its only use is to be appended to the exception
            // message in the catch.
            string resultado = string.Empty;
            // Three slots: [0] is ACEPTADO, [1] is the delivery latitude and [2] the delivery
            // longitude, all as text.
            string[] posPedido = new string[3];
            Complementos objC = new Complementos();
            using (SqlConnection cn = new SqlConnection(objC.ConnString()))
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = cn;
                        cmd.CommandText = actualizaPedidoMensajeros;
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@PEDIDOS_ID", SqlDbType.Int).Value = pedidoId;
                        cmd.Parameters.Add("@MENSAJERO_ID", SqlDbType.Int).Value = mensajeroId;
                        // miMensajeroId defaults to false and is sent as a bit.
                        cmd.Parameters.Add("@MI_MENSAJERO", SqlDbType.Bit).Value = miMensajeroId;
                        cmd.Parameters.Add("@ACEPTADO", SqlDbType.Int).Direction = ParameterDirection.Output;
                        cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                        cn.Open();
                        // ExecuteReader is used because the procedure returns a row as well as the
                        // output parameters.
                        SqlDataReader iRead = cmd.ExecuteReader();
                        // Only the first row is read; the return value of Read is ignored and
                        // HasRows decides whether the columns are read.
                        iRead.Read();
                        // All three slots are cleared before the row check, so a call that returns
                        // no row gives back three empty strings rather than nulls.
                        posPedido[0] = string.Empty;
                        posPedido[1] = string.Empty;
                        posPedido[2] = string.Empty;
                        if (iRead.HasRows)
                        {
                            // Columns are read through ToString, so a NULL column yields an empty
                            // string instead of throwing.
                            posPedido[0] = iRead["ACEPTADO"].ToString();
                            posPedido[1] = iRead["DIR_ENT_LAT"].ToString();
                            posPedido[2] = iRead["DIR_ENT_LONG"].ToString();

                        }
                        // Closing the reader here is what makes the @ERR output value readable on
                        // the next line.
                        iRead.Close();
                        // Output parameters are filled only once the reader is closed.
                        resultado = cmd.Parameters["@ERR"].Value.ToString();
                    }
                }
                catch (Exception ex)
                {
                    // On failure, slot 0 holds the exception message, a space and resultado; if
                    // the exception came before the slots were cleared, slots 1 and 2 are still
                    // null.
                    posPedido[0] = ex.Message + " " + resultado;
                }

                // The caller must check slot 0 for either the ACEPTADO value or an error message,
                // since both arrive in the same position.
                return posPedido;
            }
        }

        /// <summary>
        /// Consulta el estado del pedido en cuyo estado está en  este caso el 
        /// estado que se ingrese por parametros , es para relizar  búsqueda de pedidos 
        /// asociados a un mensajero 
        /// </summary>
        /// <param name="pedidoEstadoId"></param>
        /// <param name="mensajeroId"></param>
        /// <returns></returns>
        public Pedidos ConsultaPedidoPendienteMensajero(int pedidoEstadoId, int mensajeroId)
        {
            // Not read anywhere in this method.
            string resultado = string.Empty;
            // Created before the query, so it is the value returned when no row comes back.
            Pedidos oEntidad = new Pedidos();

            Complementos objC = new Complementos();
            using (SqlConnection cn = new SqlConnection(objC.ConnString()))
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = cn;
                        cmd.CommandText = consultaPedidoPendienteMensajeros;
                        cmd.CommandType = CommandType.StoredProcedure;
                        // Both the state and the courier id are sent as filters.
                        cmd.Parameters.Add("@PEDIDO_ESTADO_ID", SqlDbType.Int).Value = pedidoEstadoId;
                        cmd.Parameters.Add("@MENSAJERO_ID", SqlDbType.Int).Value = mensajeroId;
                        cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                        cn.Open();
                        // Only the first row is mapped; any further rows the procedure returns are
                        // ignored.
                        SqlDataReader iRead = cmd.ExecuteReader();
                        iRead.Read();
                        if(iRead.HasRows)
                        {
                            // The result columns are cast directly, so a NULL in any of them
                            // throws. The catch then returns null.
                            oEntidad.PedidoId = (int)iRead["PEDIDOS_ID"];
                            // The business position is read from DIR_LAT and DIR_LONG into
                            // NegocioPosLat and NegocioPosLong.
                            oEntidad.NegocioPosLat = (decimal)iRead["DIR_LAT"];
                            oEntidad.NegocioPosLong = (decimal)iRead["DIR_LONG"];

                        }
                        // The reader is closed before the using blocks end.
                        iRead.Close();
                      
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including a cast error on a single column, turns the result
                    // into null.
                    oEntidad = null;
                }

                // When there are no rows, a fresh Pedidos comes back with default values; when
                // the call fails, null.
                return oEntidad;
            }
        }

        /// <summary>
        /// Consulta el estado de un pedido con los datos del cliente, negocio y mensajero
        /// </summary>
        /// <param name="pedidoId"></param>
        /// <returns></returns>
        public Pedidos ConsultaPedidoEstadoPedido(int pedidoId = 0) {
            // Not read anywhere in this method.
            string resultado = string.Empty;
            Pedidos oEntidad = new Pedidos();

            Complementos objC = new Complementos();
            using (SqlConnection cn = new SqlConnection(objC.ConnString())) {
                try {
                    using (SqlCommand cmd = new SqlCommand()) {
                        cmd.Connection = cn;
                        cmd.CommandText = consultaPedidoEstadoPedido;
                        cmd.CommandType = CommandType.StoredProcedure;
                        // pedidoId defaults to 0 and is passed on as 0 when omitted.
                        cmd.Parameters.Add("@PEDIDOS_ID", SqlDbType.Int).Value = pedidoId;
                        cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                        cn.Open();
                        SqlDataReader iRead = cmd.ExecuteReader();
                        // Only the first row is read.
                        iRead.Read();
                        if (iRead.HasRows) {
                            // Image columns are tested through ToString: DBNull gives an empty
                            // string, so the byte[] cast runs only when a value exists, while a
                            // real byte array's ToString is its type name and never empty.
                            if (iRead["CLNT_IMAGE"].ToString() != "") {
                                oEntidad.ClienteImage = (byte[])iRead["CLNT_IMAGE"];
                            }
                            // Same empty-string test for the business logo.
                            if (iRead["NEG_LOGO"].ToString() != "") {
                                oEntidad.NegocioLogo = (byte[])iRead["NEG_LOGO"];
                            }
                            // Same empty-string test for the courier photo.
                            if (iRead["MENSAJERO_FOTO"].ToString() != "") {
                                oEntidad.MensajeroImage = (byte[])iRead["MENSAJERO_FOTO"];
                            }
                            // MENSAJERO_ID is cast to int without a NULL check, so a NULL here
                            // fails and the catch returns null.
                            oEntidad.MensajeroId = (int)iRead["MENSAJERO_ID"];
                            oEntidad.MensajeroNombre = iRead["MENSAJERO_NOMBRE"].ToString();
                            oEntidad.NegocioNombre = iRead["NEG_NOMBRE"].ToString();
                            // The state id is cast directly, so it must be a non-null int column.
                            oEntidad.PedidoEstadoId = (int)iRead["PEDIDO_ESTADO_ID"];
                            oEntidad.PedidoEstadoNombre = iRead["ESTADO_NOMBRE"].ToString();  
                            // Text columns use ToString, so a NULL phone number becomes an empty
                            // string rather than an error.
                            oEntidad.MensajeroCellNum = iRead["NUM_CELL"].ToString();
                            
                            // The reader is closed here when a row was found and again just below;
                            // closing an already closed SqlDataReader has no effect.
                            iRead.Close();
                        }
                        iRead.Close();

                    }
                } catch (Exception ex) {
                    oEntidad = null;
                }

                // A missing order gives a default entity, and a failure gives null.
                return oEntidad;
            }
        }

        /// <summary>
        /// Consulta si el mensajero ha visto el pedido
        /// </summary>
        /// <param name="pedidoId"></param>
        /// <param name="mensajeroId"></param>
        /// <returns></returns>
        public int ConsultaPedidoVistoMensajero(int pedidoId, int mensajeroId)
        {
            string resultado = string.Empty;
            // Starts at 0 and changes only when a row is read or an exception occurs.
            int estado = 0;

            Complementos objC = new Complementos();
            using (SqlConnection cn = new SqlConnection(objC.ConnString()))
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = cn;
                        cmd.CommandText = consultaPedidoVistoMensajeros;
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@PEDIDOS_ID", SqlDbType.Int).Value = pedidoId;
                        cmd.Parameters.Add("@MENSAJERO_ID", SqlDbType.Int).Value = mensajeroId;
                        cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                        cn.Open();
                        SqlDataReader iRead = cmd.ExecuteReader();
                        // Only the first row's ESTADO is used.
                        iRead.Read();
                        if (iRead.HasRows)
                        {
                            // ESTADO must be a non-null int; anything else makes the cast throw,
                            // and the method returns -1.
                            estado = (int)iRead["ESTADO"];
                        }
                        iRead.Close();

                    }
                }
                catch (Exception ex)
                {
                    // The exception is swallowed and -1 signals failure to the caller.
                    estado = -1;
                }

                // A return of 0 covers no row and a real state of 0; an error gives -1.
                return estado;
            }
        }

        /// <summary>
        /// Actualiza el estado del pedido
        /// </summary>
        /// <param name="pedidoId"></param>
        /// <param name="estadoId"></param>
        /// <returns></returns>
        public string ActualizaPedidoEstado(int pedidoId, int estadoId, int mensajeroId = 1)
        {
            // Shadows the field; holds the @ERR text or the exception message.
            string resultado = string.Empty;

            Complementos objC = new Complementos();
            using (SqlConnection cn = new SqlConnection(objC.ConnString()))
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = cn;
                        cmd.CommandText = actualizaPedidoEstado;
                        cmd.CommandType = CommandType.StoredProcedure;
                        // mensajeroId defaults to 1 when the caller omits it, and that value is
                        // sent as @MENSAJERO_ID.
                        cmd.Parameters.Add("@MENSAJERO_ID", SqlDbType.Int).Value = mensajeroId;
                        cmd.Parameters.Add("@PEDIDO_ESTADO_ID", SqlDbType.Int).Value = estadoId;
                        cmd.Parameters.Add("@PEDIDOS_ID", SqlDbType.Int).Value = pedidoId;
                        cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                        cn.Open();
                        cmd.ExecuteNonQuery();
                        // Read after ExecuteNonQuery, once the output is available.
                        resultado = cmd.Parameters["@ERR"].Value.ToString();
                    }
                }
                catch (Exception ex)
                {
                    // A single handler covers SQL and other exceptions alike; the returned string
                    // is either the @ERR text or this message.
                    resultado = ex.Message;
                }

                return resultado;
            }
        }

        /// <summary>
        /// Actualiza el estado del pedido de visto o no visto del mensajero
        /// </summary>
        /// <param name="pedidoId"></param>
        /// <param name="estado"></param>
        /// <param name="mensajeroId"></param>
        /// <returns></returns>
        public string ActualizaPedidoVistoMensajero(int pedidoId, int estado, int mensajeroId)
        {
            // Shadows the field; holds the @ERR text or the exception message.
            string resultado = string.Empty;

            Complementos objC = new Complementos();
            using (SqlConnection cn = new SqlConnection(objC.ConnString()))
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = cn;
                        cmd.CommandText = actualizaPedidoVistoMensajeros;
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@MENSAJERO_ID", SqlDbType.Int).Value = mensajeroId;
                        // The visto flag goes in as an int; its allowed values are defined by the
                        // procedure, and ConsultaPedidoVistoMensajero reads it back as ESTADO.
                        cmd.Parameters.Add("@ESTADO", SqlDbType.Int).Value = estado;
                        cmd.Parameters.Add("@PEDIDOS_ID", SqlDbType.Int).Value = pedidoId;
                        cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                        cn.Open();
                        cmd.ExecuteNonQuery();
                        // Returns the procedure's @ERR value as text.
                        resultado = cmd.Parameters["@ERR"].Value.ToString();
                    }
                }
                catch (Exception ex)
                {
                    resultado = ex.Message;
                }

                return resultado;
            }
        }

        /// <summary>
        /// Actualiza importen extra de un pedido
        /// </summary>
        /// <param name="pedidoId"></param>
        /// <param name="pctAsociadoVent"></param>
        /// <param name="pedidoImporteExtr"></param>
        /// <param name="mensajeroId"></param>
        /// <returns></returns>
        public string ActualizaPedidoImporteExtra(int pedidoId, decimal pctAsociadoVent, decimal pedidoImporteExtr, int mensajeroId = 0)
        {
            // Shadows the field; holds the @ERR text or the exception message.
            string resultado = string.Empty;
            Complementos objC = new Complementos();
            using (SqlConnection cn = new SqlConnection(objC.ConnString()))
                {
                    try
                    {
                        using (SqlCommand cmd = new SqlCommand())
                        {
                            cmd.Connection = cn;
                            cmd.CommandText = actualizaPedidoImporteExtra;
                            cmd.CommandType = CommandType.StoredProcedure;
                            // mensajeroId defaults to 0 when omitted.
                            cmd.Parameters.Add("@MENSAJERO_ID", SqlDbType.Int).Value = mensajeroId;
                            // The percentage and the extra amount are sent as decimals with
                            // precision and scale inferred from each value.
                            cmd.Parameters.Add("@PCT_ASOCIADO_VENT", SqlDbType.Decimal).Value = pctAsociadoVent;
                            cmd.Parameters.Add("@PEDIDO_IMPORTE_EXTRA", SqlDbType.Decimal).Value = pedidoImporteExtr;
                            cmd.Parameters.Add("@PEDIDOS_ID", SqlDbType.Int).Value = pedidoId;
                            cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                            cn.Open();
                            cmd.ExecuteNonQuery();
                            // Read after ExecuteNonQuery, once the output is available.
                            resultado = cmd.Parameters["@ERR"].Value.ToString();
                        }
                    }
                    catch (Exception ex)
                    {
                        resultado = ex.Message;
                    }

                    return resultado;
                }
            }

        /// <summary>
        /// Consulta todos los pedidos
        /// </summary>
        /// <param name="pedidoEstadoId"></param>
        /// <param name="clienteId"></param>
        /// <param name="negocioId"></param>
        /// <param name="pedidoId"></param>
        /// <returns></returns>
        public List<Pedidos> ConsultaPedidos(int pedidoEstadoId = 0, int clienteId = 0, int negocioId = 0, int pedidoId = 0, bool check = false)
        {
            // Stays an empty list when the procedure returns no rows, and becomes null only on an
            // exception.
            List<Pedidos> lstPedidos = new List<Pedidos>();

            Complementos objC = new Complementos();
            using (SqlConnection cn = new SqlConnection(objC.ConnString()))
                {
                    try
                    {
                        using (SqlCommand cmd = new SqlCommand())
                        {
                            cmd.Connection = cn;
                            cmd.CommandText = consultaPedido;
                            cmd.CommandType = CommandType.StoredProcedure;
                            // Every filter defaults to 0 and all four are always sent, so the
                            // procedure receives 0 for any filter the caller leaves out.
                            cmd.Parameters.Add("@PEDIDO_ESTADO_ID", SqlDbType.Int).Value = pedidoEstadoId;
                            cmd.Parameters.Add("@PEDIDOS_ID", SqlDbType.Int).Value = pedidoId;
                            cmd.Parameters.Add("@NEGOCIO_ID", SqlDbType.Int).Value = negocioId;
                            cmd.Parameters.Add("@CLIENTE_ID", SqlDbType.Int).Value = clienteId;
                            cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                            cn.Open();
                            // Rows are mapped in the order the procedure returns them.
                            SqlDataReader iRead = cmd.ExecuteReader();
                            while (iRead.Read())
                            {
                                Pedidos oEntidad = new Pedidos();
                                // When check is true, only id, courier id, state id and name and
                                // the client-verified flag are mapped, and CLNT_VERIFICADO is read
                                // only in this branch; every other member keeps its default.
                                if (check)
                                {
                                    oEntidad.PedidoId = (int)iRead["PEDIDOS_ID"];
                                    oEntidad.MensajeroId = (int)iRead["MENSAJERO_ID"];
                                    oEntidad.PedidoEstadoId = (int)iRead["PEDIDO_ESTADO_ID"];
                                    oEntidad.PedidoEstadoNombre = iRead["ESTADO_NOMBRE"].ToString();
                                    // The verified flag is cast to bool, so the column must be a
                                    // non-null bit.
                                    oEntidad.ClienteVerificadoEstado = (bool)iRead["CLNT_VERIFICADO"];
                                }
                                else
                                {
                                    // The full mapping casts most columns directly, so any NULL
                                    // among them throws and the whole call returns null.
                                    oEntidad.PedidoId = (int)iRead["PEDIDOS_ID"];
                                    oEntidad.MensajeroId = (int)iRead["MENSAJERO_ID"];

                                    oEntidad.NegocioId = (int)iRead["NEGOCIO_ID"];
                                    oEntidad.ClienteId = (int)iRead["CLIENTE_ID"];
                                    oEntidad.PedidoEstadoId = (int)iRead["PEDIDO_ESTADO_ID"];
                                    oEntidad.PedidoEstadoNombre = iRead["ESTADO_NOMBRE"].ToString();
                                    // Both dates are cast without a NULL test, unlike
                                    // FECHA_ENTREGA_PREVISTA further down.
                                    oEntidad.FechaSolicitado = (DateTime)iRead["FECHA_SOLICITADO"];
                                    oEntidad.FechaEntregado = (DateTime)iRead["FECHA_ENTREGADO"];
                                    oEntidad.PedidoImporte = (decimal)iRead["IMPORTE"];
                                    oEntidad.DireccionEntrega = iRead["DIRECC_ENTREGA"].ToString();
                                    oEntidad.DirEntregaLong = (decimal)iRead["DIR_ENT_LONG"];
                                    oEntidad.DirEntregaLat = (decimal)iRead["DIR_ENT_LAT"];
                                    oEntidad.DirccRecogidad = iRead["DIRECC_RECOG"].ToString();
                                    oEntidad.DirRecogLong = (decimal)iRead["DIR_RECOG_LONG"];
                                    oEntidad.DirRecogLat = (decimal)iRead["DIR_RECOG_LAT"];
                                    oEntidad.DistanciaTotal = (decimal)iRead["DISTANCIA"];
                                    oEntidad.PorcientAsociadoVenta = (decimal)iRead["PCT_ASOCIADO_VENT"];
                                    oEntidad.PedidoImporteExtra = (decimal)iRead["PEDIDO_IMPORTE_EXTRA"];
                                    oEntidad.PedidoImporteTransp = (decimal)iRead["PEDIDO_IMPORTE_TRSPORT"];
                                    oEntidad.TipoEntregaId = (int)iRead["TIPO_ENTREGA_ID"];
                                    oEntidad.ClienteNombre = iRead["NOMBRE_CLNT"].ToString();
                                    oEntidad.NegocioNombre = iRead["NEG_NOMBRE"].ToString();
                                    oEntidad.PedidoEntregaDirClint = (bool)iRead["ENTRGA_DIR_CLNT"];
                                    // The business and courier ratings are cast as decimals, so
                                    // those columns must be non-null decimal values.
                                    oEntidad.Rating = (decimal)iRead["NEG_RATING"];
                                    oEntidad.RatingMensj = (decimal)iRead["MENSAJERO_RATING"];
                                    // The same column fills both MunicipioNombre and the lowercase
                                    // municipioNombre, so either member holds the name after this
                                    // call.
                                    oEntidad.MunicipioNombre = iRead["MUN_ENTREGA_NOMBRE"].ToString();
                                    oEntidad.municipioNombre = iRead["MUN_ENTREGA_NOMBRE"].ToString();
                                    oEntidad.Telefono = iRead["NEG_TELEFONO"].ToString();

                                    // DBNull gives an empty string, so the byte[] cast runs only
                                    // when an image exists.
                                    if (iRead["CLNT_IMAGE"].ToString() != "")
                                    {
                                        oEntidad.ClienteImage = (byte[])iRead["CLNT_IMAGE"];
                                    }

                                    oEntidad.MensajeroNombre = iRead["MENSAJERO_NOMBRE"].ToString();

                                    // Takes the first character of the client name in upper case,
                                    // so a name starting with "p" gives "P"; an empty NOMBRE_CLNT
                                    // makes Substring throw and the whole call return null.
                                    oEntidad.InicialNombre = oEntidad.ClienteNombre.Substring(0, 1).ToUpper();

                                    // The business coordinates are converted through text and
                                    // decimal.Parse rather than cast, so any numeric column type
                                    // works as long as its text parses; ToString and Parse both
                                    // use the current culture, and a NULL gives an empty string
                                    // that Parse rejects.
                                    oEntidad.NegocioPosLat = decimal.Parse(iRead["DIR_LAT"].ToString());
                                    oEntidad.NegocioPosLong = decimal.Parse(iRead["DIR_LONG"].ToString());
                                    // The courier position is cast directly and must be a non-null
                                    // decimal.
                                    oEntidad.MensajeroPosLat = (decimal)iRead["MENSA_POS_LAT"];
                                    oEntidad.MensajeroPosLong = (decimal)iRead["MENSA_POS_LONG"];
                                    // This date may be NULL: DBNull converts to an empty string,
                                    // so the cast runs only for a real date and the member
                                    // otherwise keeps its default.
                                    if (!string.IsNullOrEmpty(iRead["FECHA_ENTREGA_PREVISTA"].ToString()))
                                    {
                                        oEntidad.FechaEntregaPrevista = (DateTime)iRead["FECHA_ENTREGA_PREVISTA"];
                                    }

                                    oEntidad.MunEntregaId = (int)iRead["MUN_ENTREGA_ID"];
                                }


                                // Each row becomes one entity in the list.
                                lstPedidos.Add(oEntidad);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception on any row discards the rows already mapped, so null means
                        // failure and an empty list means no matching orders.
                        lstPedidos = null;
                    }

                    return lstPedidos;
                }
            }

        /// <summary>
        /// Consulta todas las ordenes
        /// </summary>
        /// <param name="ordenId"></param>
        /// <param name="clienteId"></param>
        /// <param name="negocioId"></param>
        /// <returns></returns>
        public List<Ordenes> ConsultaOrdenes(int ordenId = 0, int clienteId = 0, int negocioId = 0)
        {
            // Id, client, business, state, amount and date are mapped.
            List<Ordenes> lstOrdenes = new List<Ordenes>();

            // Creates the connection-string provider for this call.
            Complementos objC = new Complementos();
            using (SqlConnection cn = new SqlConnection(objC.ConnString()))
                {
                    try
                    {
                        using (SqlCommand cmd = new SqlCommand())
                        {
                            cmd.Connection = cn;
                            cmd.CommandText = consultaOrden;
                            cmd.CommandType = CommandType.StoredProcedure;
                            // All three filters are always sent, as 0 when the caller leaves them
                            // out.
                            cmd.Parameters.Add("@NEGOCIO_ID", SqlDbType.Int).Value = negocioId;
                            cmd.Parameters.Add("@CLIENTE_ID", SqlDbType.Int).Value = clienteId;
                            cmd.Parameters.Add("@ORDEN_ID", SqlDbType.Int).Value = ordenId;
                            cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                            cn.Open();
                            SqlDataReader iRead = cmd.ExecuteReader();
                            while (iRead.Read())
                            {
                                Ordenes oEntidad = new Ordenes();
                                // Every column is cast directly, so a NULL in any of them makes
                                // the whole call return null.
                                oEntidad.OrdenId = (int)iRead["ORDEN_ID"];
                                oEntidad.ClienteId = (int)iRead["CLIENTE_ID"];
                                oEntidad.NegocioId = (int)iRead["NEGOCIO_ID"];
                                oEntidad.Estado = (int)iRead["ESTADO_ID"];
                                oEntidad.Monto = (decimal)iRead["MONTO"];
                                // The date goes into the lowercase fecha member.
                                oEntidad.fecha = (DateTime)iRead["FECHA"];

                                lstOrdenes.Add(oEntidad);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure discards the rows already read and returns null; an empty
                        // list means no rows.
                        lstOrdenes = null;
                    }

                    return lstOrdenes;
                }
            }

        /// <summary>
        /// Consulta los pedidos asociados al cliente en una fecha en específica.
        /// </summary>
        /// <param name="clienteId"></param>
        /// <param name="fechaInicio"></param>
        /// <param name="fechaFinal"></param>
        /// <returns></returns>
        public List<Pedidos> ConsultaPedidosCientes(int clienteId, DateTime? fechaInicio = null, DateTime? fechaFinal = null)
        {
            // Stays empty for no rows and becomes null only on an exception.
            List<Pedidos> lstPedidos = new List<Pedidos>();
            Complementos objC = new Complementos();
            using (SqlConnection cn = new SqlConnection(objC.ConnString()))
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = cn;
                        cmd.CommandText = consultaPedidoClientes;
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@CLIENTE_ID", SqlDbType.Int).Value = clienteId;

                        // A missing start date is sent as SqlDateTime.Null, which is SQL NULL,
                        // instead of leaving the parameter out; the procedure decides what a NULL
                        // bound means.
                        if (!fechaInicio.HasValue)
                        {
                            cmd.Parameters.Add("@FECHA_INICIO", SqlDbType.DateTime).Value = System.Data.SqlTypes.SqlDateTime.Null;
                        }
                        else
                        {
                            // A nullable DateTime that holds a value is assigned boxed as that
                            // DateTime.
                            cmd.Parameters.Add("@FECHA_INICIO", SqlDbType.DateTime).Value = fechaInicio;
                        }

                        // The end date follows the same rule: no value means SQL NULL.
                        if (!fechaFinal.HasValue)
                        {
                            cmd.Parameters.Add("@FECHA_FINAL", SqlDbType.DateTime).Value = System.Data.SqlTypes.SqlDateTime.Null;
                        }
                        else
                        {
                            cmd.Parameters.Add("@FECHA_FINAL", SqlDbType.DateTime).Value = fechaFinal;
                        }

                        cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                        cn.Open();
                        SqlDataReader iRead = cmd.ExecuteReader();
                        // Rows are mapped in the order the procedure returns them.
                        while (iRead.Read())
                        {
                            Pedidos oEntidad = new Pedidos();

                            // The dates, amounts and coordinates below are cast without NULL
                            // tests, so a NULL in any of them makes the call return null.
                            oEntidad.PedidoId = (int)iRead["PEDIDOS_ID"];
                            oEntidad.MensajeroId = (int)iRead["MENSAJERO_ID"];

                            oEntidad.NegocioId = (int)iRead["NEGOCIO_ID"];
                            oEntidad.ClienteId = (int)iRead["CLIENTE_ID"];
                            oEntidad.PedidoEstadoId = (int)iRead["PEDIDO_ESTADO_ID"];
                            oEntidad.PedidoEstadoNombre = iRead["ESTADO_NOMBRE"].ToString();
                            oEntidad.FechaSolicitado = (DateTime)iRead["FECHA_SOLICITADO"];
                            oEntidad.FechaEntregado = (DateTime)iRead["FECHA_ENTREGADO"];
                            oEntidad.PedidoImporte = (decimal)iRead["IMPORTE"];
                            oEntidad.DireccionEntrega = iRead["DIRECC_ENTREGA"].ToString();
                            oEntidad.DirEntregaLong = (decimal)iRead["DIR_ENT_LONG"];
                            oEntidad.DirEntregaLat = (decimal)iRead["DIR_ENT_LAT"];
                            oEntidad.DirccRecogidad = iRead["DIRECC_RECOG"].ToString();
                            oEntidad.DirRecogLong = (decimal)iRead["DIR_RECOG_LONG"];
                            oEntidad.DirRecogLat = (decimal)iRead["DIR_RECOG_LAT"];
                            oEntidad.DistanciaTotal = (decimal)iRead["DISTANCIA"];
                            oEntidad.PorcientAsociadoVenta = (decimal)iRead["PCT_ASOCIADO_VENT"];
                            oEntidad.TipoEntregaId = (int)iRead["TIPO_ENTREGA_ID"];
                            oEntidad.ClienteNombre = iRead["NOMBRE_CLNT"].ToString();
                            oEntidad.PedidoEntregaDirClint = (bool)iRead["ENTRGA_DIR_CLNT"];

                            // DBNull gives an empty string, so the cast runs only when an image
                            // exists.
                            if (iRead["CLNT_IMAGE"].ToString() != "")
                            {
                                oEntidad.ClienteImage = (byte[])iRead["CLNT_IMAGE"];
                            }
                            // The name is read from MUNICIPIO_NOMBRE, not MUN_ENTREGA_NOMBRE as in
                            // ConsultaPedidos, and only MunicipioNombre is set here, not the
                            // lowercase member.
                            oEntidad.MunicipioNombre = iRead["MUNICIPIO_NOMBRE"].ToString();

                            oEntidad.MensajeroNombre = iRead["MENSAJERO_NOMBRE"].ToString();

                            // An empty client name makes Substring throw, and the call returns
                            // null.
                            oEntidad.InicialNombre = oEntidad.ClienteNombre.Substring(0, 1).ToUpper();
                            // A NULL expected-delivery date leaves the member at its default.
                            if (!string.IsNullOrEmpty(iRead["FECHA_ENTREGA_PREVISTA"].ToString()))
                            {
                                oEntidad.FechaEntregaPrevista = (DateTime)iRead["FECHA_ENTREGA_PREVISTA"];
                            }
                            oEntidad.MunEntregaId = (int)iRead["MUN_ENTREGA_ID"];
                            lstPedidos.Add(oEntidad);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Rows mapped before the failure are discarded.
                    lstPedidos = null;
                }
                return lstPedidos;
            }
        }

        /// <summary>
        /// Consulta los pedidos del mensajero en pedidos pendientes para que él los apruebe
        /// </summary>
        /// <param name="provId"></param>
        /// <param name="paisId"></param>
        /// <returns></returns>
        public List<Pedidos> ConsultaPedidosMensajeros(int provId = 0, int paisId = 0, string provNombre = "", string paisNombre = "")
        {
            // Stays empty for no rows and becomes null only on an exception.
            List<Pedidos> lstPedidos = new List<Pedidos>();

            Complementos objC = new Complementos();
            
            using (SqlConnection cn = new SqlConnection(objC.ConnString()))
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                        {
                            cmd.Connection = cn;
                            cmd.CommandText = consultaPedidoMensajeros;
                            cmd.CommandType = CommandType.StoredProcedure;
                            // Ids default to 0 and names to empty strings, and all four are always
                            // sent; the empty strings go as empty VarChar values, not NULL.
                            cmd.Parameters.Add("@PROV_ID", SqlDbType.Int).Value = provId;
                            cmd.Parameters.Add("@PAIS_ID", SqlDbType.Int).Value = paisId;
                            cmd.Parameters.Add("@PROV_NOMBRE", SqlDbType.VarChar).Value = provNombre;
                            cmd.Parameters.Add("@PAIS_NOMB", SqlDbType.VarChar).Value = paisNombre;
                            cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                            cn.Open();
                            SqlDataReader iRead = cmd.ExecuteReader();
                            while (iRead.Read())
                            {
                                Pedidos oEntidad = new Pedidos();

                                // Only id, region, extra amount and business position are mapped;
                                // every other member keeps its default.
                                oEntidad.PedidoId = (int)iRead["PEDIDOS_ID"];
                                oEntidad.PedidoRegion = iRead["REGION_NOMBRE"].ToString();
                                oEntidad.PedidoImporteExtra = (decimal)iRead["PEDIDO_IMPORTE_EXTRA"];
                                // C# is case-sensitive, so NegocioposLat with a lowercase p is a
                                // different member from the NegocioPosLat set in
                                // ConsultaPedidoPendienteMensajero; this method sets NegocioposLat
                                // together with NegocioPosLong.
                                oEntidad.NegocioposLat = (decimal)iRead["DIR_LAT"];
                                oEntidad.NegocioPosLong = (decimal)iRead["DIR_LONG"];

                                lstPedidos.Add(oEntidad);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure returns null instead of the rows read so far.
                        lstPedidos = null;
                    }

                return lstPedidos;
            }
        }

        /// <summary>
        /// consulta los estados de los pedidos que hay en la base de datos
        /// </summary>
        /// <returns></returns>
        public List<PedidoEstado> ConsultaPedidosEstado()
        {
            // Stays empty for no rows and becomes null only on an exception.
            List<PedidoEstado> lstPedidos = new List<PedidoEstado>();

            Complementos objC = new Complementos();
            
            using (SqlConnection cn = new SqlConnection(objC.ConnString()))
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = cn;
                        cmd.CommandText = consultaPedidoEstado;
                        cmd.CommandType = CommandType.StoredProcedure;
                        // The procedure takes no inputs; only @ERR is registered.
                        cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                        cn.Open();
                        SqlDataReader iRead = cmd.ExecuteReader();
                        while (iRead.Read())
                        {
                            PedidoEstado oEntidad = new PedidoEstado();
                            
                            // The id is cast directly and must be a non-null int.
                            oEntidad.PedidoEstadoId = (int)iRead["PEDIDO_ESTADO_ID"];
                            oEntidad.PedidoEstadoNombre = iRead["ESTADO_NOMBRE"].ToString();

                            lstPedidos.Add(oEntidad);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure returns null.
                    lstPedidos = null;
                }

                return lstPedidos;
            }
        }


        /// <summary>
        /// Consulta las direcciones de entrega de un cliente a partir del dato de búsqueda
        /// </summary>
        /// <param name="NombreTelefoBusq"></param>
        /// <returns></returns>
        public List<Pedidos> ConsultaPedClienteDatosBusqueda(string NombreTelefoBusq = "")
        {
            // Stays empty for no matches and becomes null only on an exception.
            List<Pedidos> lstPedidos = new List<Pedidos>();
         
            Complementos objC = new Complementos();

            using (SqlConnection cn = new SqlConnection(objC.ConnString()))
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = cn;
                        cmd.CommandText = consultaPedidoClienteDatos;
                        cmd.CommandType = CommandType.StoredProcedure;
                        // The search text is bound to @CLIENTE_TELEFONO as given; the default
                        // empty string is sent as an empty VarChar, not NULL.
                        cmd.Parameters.Add("@CLIENTE_TELEFONO", SqlDbType.VarChar).Value = NombreTelefoBusq;
                        cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                        cn.Open();
                        SqlDataReader iRead = cmd.ExecuteReader();
                        while (iRead.Read())
                        {
                            Pedidos oEntidad = new Pedidos();

                            // Only the delivery coordinates and address are set; every other
                            // Pedidos member keeps its default.
                            oEntidad.DirEntregaLat = (decimal)iRead["DIR_ENT_LAT"];
                            oEntidad.DirEntregaLong = (decimal)iRead["DIR_ENT_LONG"];
                            oEntidad.DireccionEntrega = iRead["DIRECC_ENTREGA"].ToString();

                            lstPedidos.Add(oEntidad);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including a NULL coordinate, returns null.
                    lstPedidos = null;
                }

                return lstPedidos;
            }
        }

        /// <summary>
        /// Consulta todos los pedidos detalles del pedido solicitado
        /// </summary>
        /// <param name="pedidoId"></param>
        /// <param name="negocioId"></param>
        /// <returns></returns>
        public List<PedidosDetalles> ConsultaPedidosDetalles(int pedidoId, int negocioId) {
            // Stays empty for no lines and becomes null only on an exception.
            List<PedidosDetalles> lstPedidos = new List<PedidosDetalles>();

            Complementos objC = new Complementos();
            
            using (SqlConnection cn = new SqlConnection(objC.ConnString())) {
                try {
                    using (SqlCommand cmd = new SqlCommand()) {
                        cmd.Connection = cn;
                        cmd.CommandText = consultaPedidoDetalle;
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@PEDIDO_ID", SqlDbType.Int).Value = pedidoId;
                        cmd.Parameters.Add("@NEGOCIO_ID", SqlDbType.Int).Value = negocioId;
                        cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                        cn.Open();
                        SqlDataReader iRead = cmd.ExecuteReader();
                        // Running sum of line amounts, carried from row to row.
                        decimal prodDetImporteTotal;                       
                        prodDetImporteTotal = 0;
                        while (iRead.Read()) {
                            PedidosDetalles oEntidad = new PedidosDetalles();

                            // Ids, quantity and price are cast directly, so a NULL in any of them
                            // makes the call return null.
                            oEntidad.PedidoDetalleId = (int)iRead["PEDIDO_DETALLE_ID"];
                            oEntidad.PedidoId = (int)iRead["PEDIDO_ID"];
                            oEntidad.ProductoId = (int)iRead["PRODUCTO_ID"];
                            oEntidad.ProductoCatidad = (decimal)iRead["PRODUCTO_CANT"];
                            oEntidad.ProductoNombre = iRead["PRODUCTO_NOMBRE_PEDIDO_DETALLE"].ToString();
                            oEntidad.ProductoPrecio = (decimal)iRead["PRODUCTO_PRECIO"];
                            // Line amount is price times quantity, so a price of 2.50 with a
                            // quantity of 3 gives 7.50.
                            oEntidad.ProdDetImprote = oEntidad.ProductoPrecio * oEntidad.ProductoCatidad;
                            // This is a running total, not the order total: with line amounts
                            // 7.50, 4.00 and 1.25 the rows carry 7.50, 11.50 and 12.75, so only
                            // the last row holds the full sum and the figures depend on the row
                            // order the procedure returns.
                            prodDetImporteTotal += oEntidad.ProdDetImprote;
                            oEntidad.ProdDetImporteTotal = prodDetImporteTotal;


                            lstPedidos.Add(oEntidad);
                        }
                    }
                } catch {
                    // The bare catch swallows every exception and returns null in place of the
                    // lines read so far.
                    lstPedidos = null;
                }

                return lstPedidos;
            }
        }


        /// <summary>
        /// Consulta los pedidos de un mensajero entre dos fechas para su conciliación
        /// </summary>
        /// <param name="fechaDesde"></param>
        /// <param name="fechaHasta"></param>
        /// <param name="mensajeroId"></param>
        /// <returns></returns>
        public List<Pedidos> ConsultaMensajeroConcilia(DateTime fechaDesde, DateTime fechaHasta, int mensajeroId = 0)
        {
            // Round-tripping through the short date string drops the time of day, so a value at
            // 14:30 becomes the same day at 00:00:00; ToShortDateString and Parse both use the
            // current culture, so the text parses back to the same date.
            fechaDesde = DateTime.Parse(fechaDesde.ToShortDateString());
            // Sets the upper bound to the last second of the end day, so an end value at 09:00
            // becomes 23:59:59 on that day and the whole day is included.
            fechaHasta = DateTime.Parse(fechaHasta.ToShortDateString() + " 23:59:59");

            List<Pedidos> lstPedidos = new List<Pedidos>();

            Complementos objC = new Complementos();
         
            using (SqlConnection cn = new SqlConnection(objC.ConnString()))
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = cn;
                        cmd.CommandText = consultaMensajeroConcilia;
                        cmd.CommandType = CommandType.StoredProcedure;
                        // mensajeroId defaults to 0 when omitted.
                        cmd.Parameters.Add("@MENSAJERO_ID", SqlDbType.Int).Value = mensajeroId;
                        cmd.Parameters.Add("@FECHA_DESDE", SqlDbType.DateTime).Value = fechaDesde;
                        cmd.Parameters.Add("@FECHA_HASTA", SqlDbType.DateTime).Value = fechaHasta;
                        cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                        cn.Open();
                        SqlDataReader iRead = cmd.ExecuteReader();
                        while (iRead.Read())
                        {
                            Pedidos oEntidad = new Pedidos();
                            // Only the columns needed for reconciliation are mapped; the casts
                            // require non-null values.
                            oEntidad.NegocioNombre = iRead["NEG_NOMBRE"].ToString();
                            oEntidad.NegocioId = (int)iRead["NEGOCIO_ID"];
                            // The same column names that ConsultaPedidos puts into PedidoImporte,
                            // PedidoImporteTransp, DireccionEntrega and DistanciaTotal go here
                            // into ImportePedido, PedidoImporteTransport, PedidoDireccionEntrega
                            // and PedidoDistanciaRecorrida.
                            oEntidad.ImportePedido = (decimal)iRead["IMPORTE"];
                            oEntidad.FechaSolicitado = (DateTime)iRead["FECHA_SOLICITADO"];
                            oEntidad.PedidoImporteTransport = (decimal)iRead["PEDIDO_IMPORTE_TRSPORT"];
                            oEntidad.PedidoDireccionEntrega = iRead["DIRECC_ENTREGA"].ToString();
                            oEntidad.PedidoDistanciaRecorrida = (decimal)iRead["DISTANCIA"];
                            oEntidad.MensajeroNombre = iRead["MENSAJERO_NOMBRE"].ToString();
                        

                            lstPedidos.Add(oEntidad);
                        }
                        // The reader is closed before the command and connection are disposed.
                        iRead.Close();
                    }
                }
                catch (Exception ex)
                {
                    // On failure this returns null, not the rows mapped before the exception.
                    return null;
                }

                // Reached only when every row mapped without an exception.
                return lstPedidos;
            }
        }

        /// <summary>
        /// Consulta los pedidos entre dos fechas para el reporte
        /// </summary>
        /// <param name="fechaDesde"></param>
        /// <param name="fechaHasta"></param>
        /// <returns></returns>
        public List<Pedidos> ConsultaPedidosReporteFecha(DateTime fechaDesde, DateTime fechaHasta)
        {
            // Drops the time of day through a culture-dependent round trip, as in
            // ConsultaMensajeroConcilia.
            fechaDesde = DateTime.Parse(fechaDesde.ToShortDateString());
            // Moves the end to 23:59:59 of its day, so the whole last day is included.
            fechaHasta = DateTime.Parse(fechaHasta.ToShortDateString() + " 23:59:59");

            List<Pedidos> lstPedidos = new List<Pedidos>();

            Complementos objC = new Complementos();
            
            using (SqlConnection cn = new SqlConnection(objC.ConnString()))
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = cn;
                        cmd.CommandText = consultaPedidosReporteFecha;
                        cmd.CommandType = CommandType.StoredProcedure;
                        // Both bounds are always sent; there is no optional or NULL case here.
                        cmd.Parameters.Add("@FECHA_DESDE", SqlDbType.DateTime).Value = fechaDesde;
                        cmd.Parameters.Add("@FECHA_HASTA", SqlDbType.DateTime).Value = fechaHasta;
                        cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                        cn.Open();
                        SqlDataReader iRead = cmd.ExecuteReader();
                        while (iRead.Read())
                        {
                            Pedidos oEntidad = new Pedidos();
                            // FECHA_SOLICITADO, IMPORTE, DISTANCIA and the transport amount are
                            // cast directly, so NULLs in them make the call return null.
                            oEntidad.FechaSolicitado = (DateTime)iRead["FECHA_SOLICITADO"];
                            oEntidad.ImportePedido = (decimal)iRead["IMPORTE"];
                            oEntidad.PedidoDistanciaRecorrida = (decimal)iRead["DISTANCIA"];
                            oEntidad.PedidoImporteTransport = (decimal)iRead["PEDIDO_IMPORTE_TRSPORT"];
                            oEntidad.ClienteNombre = iRead["NOMBRE_CLNT"].ToString();
                            // ESTADO_NOMBRE goes into NegocioEstadoActualNombre here, whereas
                            // ConsultaPedidos puts the same column into PedidoEstadoNombre.
                            oEntidad.NegocioEstadoActualNombre = iRead["ESTADO_NOMBRE"].ToString();
                            oEntidad.MensajeroNombre = iRead["MENSAJERO_NOMBRE"].ToString();
                            oEntidad.NegocioNombre = iRead["NEG_NOMBRE"].ToString();
                            lstPedidos.Add(oEntidad);
                        }
                        iRead.Close();
                    }
                    // Returns from inside the try once the reader is closed; the using blocks
                    // still dispose the command and the connection.
                    return lstPedidos;
                }
                catch (Exception ex)
                {
                    // On failure the caller gets null, so an empty list means no orders.
                    return null;
                }
            }
        }

        /// <summary>
        /// Consulta los pedidos entre dos fechas para el reporte de importes de la plataforma
        /// </summary>
        /// <param name="fechaDesde"></param>
        /// <param name="fechaHasta"></param>
        /// <returns></returns>
        public List<Pedidos> ConsultaPedidosReporteFechaSoloConPlataforma(DateTime fechaDesde, DateTime fechaHasta)
        {
            // Drops the time of day, as in ConsultaPedidosReporteFecha.
            fechaDesde = DateTime.Parse(fechaDesde.ToShortDateString());
            // Extends the end date to its last second so the whole day is included.
            fechaHasta = DateTime.Parse(fechaHasta.ToShortDateString() + " 23:59:59");

            List<Pedidos> lstPedidos = new List<Pedidos>();

            Complementos objC = new Complementos();
            
            using (SqlConnection cn = new SqlConnection(objC.ConnString()))
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = cn;
                        // The procedure name is written inline; the method sends the same date
                        // parameters and maps the same columns as ConsultaPedidosReporteFecha, so
                        // the two reports differ only in which procedure selects the rows.
                        cmd.CommandText = "sp_con_PEDIDOS_REPORTE_FECHA_IMPORTE_EVER";
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@FECHA_DESDE", SqlDbType.DateTime).Value = fechaDesde;
                        cmd.Parameters.Add("@FECHA_HASTA", SqlDbType.DateTime).Value = fechaHasta;
                        cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                        cn.Open();
                        SqlDataReader iRead = cmd.ExecuteReader();
                        while (iRead.Read())
                        {
                            Pedidos oEntidad = new Pedidos();
                            // The mapping matches the other date report field for field, with the
                            // same direct casts.
                            oEntidad.FechaSolicitado = (DateTime)iRead["FECHA_SOLICITADO"];
                            oEntidad.ImportePedido = (decimal)iRead["IMPORTE"];
                            oEntidad.PedidoDistanciaRecorrida = (decimal)iRead["DISTANCIA"];
                            oEntidad.PedidoImporteTransport = (decimal)iRead["PEDIDO_IMPORTE_TRSPORT"];
                            oEntidad.ClienteNombre = iRead["NOMBRE_CLNT"].ToString();
                            oEntidad.NegocioEstadoActualNombre = iRead["ESTADO_NOMBRE"].ToString();
                            oEntidad.MensajeroNombre = iRead["MENSAJERO_NOMBRE"].ToString();
                            oEntidad.NegocioNombre = iRead["NEG_NOMBRE"].ToString();
                            lstPedidos.Add(oEntidad);
                        }
                        iRead.Close();
                    }
                    // Returned only when every row mapped successfully, after the reader is
                    // closed.
                    return lstPedidos;
                }
                catch (Exception ex)
                {
                    // As in the other date report, a failure returns null rather than the partial
                    // list.
                    return null;
                }
            }
        }


    }
}
