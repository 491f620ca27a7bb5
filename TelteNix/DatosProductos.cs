/*
 * Reads and changes product data in SQL Server through stored procedures, turning each result row
 * into a Productos object. The constructor first runs Prelogin, which writes the shared connection
 * settings. Every method then builds a new Complementos for the connection string and opens its
 * own connection for a single procedure call. The query methods fill a list row by row and return
 * whatever was read when an error stops them. The write methods return the procedure's @ERR output
 * as text, or the exception message when the call fails, so callers get a string either way. The
 * list update turns its products into one XML document with Complementos.GeneraXmlProductosEdit
 * and sends that document in a single call.
 */
using PrideTro;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
namespace TelteNix
{
    /// <summary>
    /// Each public method opens its own connection, runs one stored procedure and closes it again,
    /// so one instance can be shared and called in any order.
    /// </summary>
    public class DatosProductos
    {
        #region "VARIABLES"

        /// <summary>
        /// Each constant is the exact name of a stored procedure. With CommandType.StoredProcedure
        /// the text is sent as a procedure name, so each name must match the database spelling as
        /// it stands, or the call fails with a SqlException.
        /// </summary>
        private const string agregaProductos = "sp_add_PRODUCTOS";
        private const string actualizaProductos = "sp_upd_PRODUCTOS";
        private const string consultaProductos = "sp_con_PRODUCTOS";
        private const string consultaProductosEstado = "sp_con_PRODUCTO_ESTADO";
        private const string eliminaProductos = "sp_del_PRODUCTOS";
        private const string consultaMasVendido = "sp_con_PRODUCTO_MAS_VENDIDOS";
        private const string consultaProductosBus = "sp_con_PRODUCTOS_BUQUEDA";
        private const string actualizaProductosEstado = "sp_upd_PRODUCTOS_ESTADO";
        private const string actualizaProductosXml = "sp_upd_PRODUCTOS_XML";
        #endregion


        /// <summary>
        /// Creating the Prelogin writes the connection settings into EntidadesUtiles before any
        /// method runs. It is called with no arguments, so every new instance puts the default
        /// settings back, even if other settings were applied earlier.
        /// </summary>
        public DatosProductos()
        {
            // Only the constructor's side effect is needed here. The object is not stored, and no
            // field of this class refers to it.
            Prelogin prelogin = new Prelogin();
        }

        #region "CONSULTAS"
        /// <summary>
        /// A zero id or an empty name is passed to the procedure as given; the C# side applies no
        /// filter of its own. The method never returns null: if the connection, the call or any
        /// row's cast fails, it returns the rows read before the failure, which may be an empty
        /// list.
        /// </summary>
        public List<Productos> ConsultaProductos(int negicioId = 0, int prodCategoria = 0, int productoId = 0, string prodNombr = "", Boolean sinImagen = true)
        {
            // The list is created before the try so that the catch block can return the same
            // object with the rows already added.
            List<Productos> listaProductos = new List<Productos>();
            // A new Complementos is made on each call to supply the connection string, so no
            // connection or helper object is shared between calls.
            Complementos complementos = new Complementos();

            // The using block disposes the connection on every path, including the return from
            // inside the catch, so no call leaves its connection open.
            using (SqlConnection conn = new SqlConnection(complementos.ConnString()))
            {

                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;
                        cmd.CommandText = consultaProductos;
                        cmd.CommandType = CommandType.StoredProcedure;

                        // SqlClient binds stored procedure parameters by name, so each name must
                        // match the procedure's declaration. The order in which they are added
                        // does not matter.
                        cmd.Parameters.Add("@NEGOCIO_ID", SqlDbType.Int).Value = negicioId;
                        cmd.Parameters.Add("@PRODUCTO_ID", SqlDbType.Int).Value = productoId;
                        // No Size is set on this VarChar parameter, so SqlClient takes the length
                        // from the string it is given.
                        cmd.Parameters.Add("@PRODUCTO_NOMBRE", SqlDbType.VarChar).Value = prodNombr;
                        cmd.Parameters.Add("@PRODUC_CAT_ID", SqlDbType.Int).Value = prodCategoria;
                        cmd.Parameters.Add("@SIN_IMAGEN", SqlDbType.Bit).Value = sinImagen;
                        // @ERR is declared only because the procedure's signature requires it. It
                        // is never read here, because output values are only filled in after the
                        // reader is closed.
                        cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;

                        // The connection opens only after every parameter is in place, so it is
                        // held just for the execution and the read.
                        conn.Open();
                        // The reader is closed explicitly after the loop. If a cast throws first,
                        // the reader stays open until the enclosing using block disposes the
                        // connection.
                        SqlDataReader sqlReader = cmd.ExecuteReader();

                        // Read moves to the next row and returns false after the last one. When
                        // the procedure returns no rows, the loop never runs and an empty list is
                        // returned.
                        while (sqlReader.Read())
                        {
                            Productos productos = new Productos();
                            // The direct (int) and (decimal) casts throw InvalidCastException on a
                            // DBNull value, which ends the whole read. These columns are therefore
                            // assumed to be non-null for every row.
                            productos.ProductoId = (int)sqlReader["PRODUCTO_ID"];
                            productos.ProdCat = (int)sqlReader["PRODUC_CAT_ID"];
                            // Text columns go through ToString, which turns DBNull into "". A null
                            // category or state name therefore gives an empty string instead of an
                            // exception.
                            productos.ProdCatNomb = sqlReader["CATEGORIA_NOMBRE"].ToString();
                            productos.ProdEstado = (int)sqlReader["PRODUCTO_ESTADO_ID"];
                            productos.ProdEstadoNombre = sqlReader["PRODUCTO_ESTADO_NOMBRE"].ToString();
                            productos.ProductoNombre = sqlReader["PRODUCTO_NOMBRE"].ToString();
                            productos.ProductoNegocioId = (int)sqlReader["PRODUCTO_NEGOCIO_ID"];
                            productos.NegocioId = (int)sqlReader["NEGOCIO_ID"];
                            // DBNull.ToString() returns "", so this test skips null images before
                            // the byte[] cast. sinImagen (true by default) asks the procedure to
                            // leave the image out, so it is loaded only when sinImagen is false.
                            if (sinImagen == false && sqlReader["PRODUCTO_IMAG"].ToString() != "")
                            {
                                productos.ProdImagen = (byte[])sqlReader["PRODUCTO_IMAG"];
                            }
                            productos.ProductoDesc = sqlReader["PRODUCTO_DESC"].ToString();
                            // Unboxing with (decimal) needs the column to arrive as a .NET
                            // decimal. A column of SQL type decimal or money does, but a float
                            // column would throw InvalidCastException and end the read.
                            productos.Pvp1 = (decimal)sqlReader["PVP1"];
                            productos.Pvp2 = (decimal)sqlReader["PVP2"];
                            productos.Pvp3 = (decimal)sqlReader["PVP3"];
                            productos.Pvp4 = (decimal)sqlReader["PVP4"];
                            productos.Pvp5 = (decimal)sqlReader["PVP5"];

                            // A product is added only after all its fields are set, so a row whose
                            // cast fails never appears in the list.
                            listaProductos.Add(productos);
                        }
                        sqlReader.Close();
                    }
                    return listaProductos;
                }
                catch (Exception ex)
                {
                    // The exception is neither rethrown nor logged. For example, if the third row
                    // has a null PVP1, the cast throws and the caller receives the first two
                    // products, with nothing to show that the read stopped early.
                    return listaProductos;
                }
            }
        }

        /// <summary>
        /// This returns only the business name, product name, PVP1 and description. The other
        /// Productos fields stay at their defaults, so callers must not rely on ids or state from
        /// this result.
        /// </summary>
        public List<Productos> ConsultaProductosMenu(int negId = 0, decimal posLat = 0, int prodEstado = 1, int negEstado = 1)
        {
            List<Productos> listaProductos = new List<Productos>();
            Complementos complementos = new Complementos();

            using (SqlConnection conn = new SqlConnection(complementos.ConnString()))
            {

                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;
                        // The procedure name is written inline here instead of coming from the
                        // constants, so renaming the procedure means changing this literal.
                        cmd.CommandText = "sp_con_PRODUCTOS_MENU";
                        cmd.CommandType = CommandType.StoredProcedure;

                        cmd.Parameters.Add("@NEGOCIO_ID", SqlDbType.Int).Value = negId;
                        // posLat is sent as @POSITION with SqlDbType.Decimal and no precision or
                        // scale set on the parameter.
                        cmd.Parameters.Add("@POSITION", SqlDbType.Decimal).Value = posLat;
                        // prodEstado and negEstado default to 1 and are sent as given. Which rows
                        // those values select is decided by the procedure.
                        cmd.Parameters.Add("@PRODUCTO_ESTADO_ID", SqlDbType.Int).Value = prodEstado;
                        cmd.Parameters.Add("@NEG_ESTADO_ID", SqlDbType.Int).Value = negEstado;
                        cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;

                        conn.Open();
                        SqlDataReader sqlReader = cmd.ExecuteReader();

                        // Only the four menu columns are read, so the procedure may return others
                        // without affecting this loop. Each of the four must be present by this
                        // exact name, because a missing column makes the indexer throw
                        // IndexOutOfRangeException and ends the read.
                        while (sqlReader.Read())
                        {
                            Productos productos = new Productos();

                            // The business name is upper-cased with the current culture's rules. A
                            // DBNull name becomes "".
                            productos.NegocioNombre = (sqlReader["NEG_NOMBRE"].ToString()).ToUpper();
                            productos.ProductoNombre = sqlReader["PRODUCTO_NOMBRE"].ToString();
                            // PVP1 is unboxed directly, so a null price in any row ends the read
                            // at that row, and the products before it are returned.
                            productos.Pvp1 = (decimal)sqlReader["PVP1"];
                            productos.ProductoDesc = sqlReader["PRODUCTO_DESC"].ToString();
                            listaProductos.Add(productos);
                        }
                        sqlReader.Close();
                    }
                    return listaProductos;
                }
                catch (Exception ex)
                {
                    // On failure the caller gets the menu items read so far, or an empty list if
                    // opening the connection or running the call failed.
                    return listaProductos;
                }
            }
        }

        /// <summary>
        /// The province and country can each be given by id or by name. Both are always sent, so
        /// the procedure decides which one applies; the defaults send 0 and "".
        /// </summary>
        public List<Productos> ConsultaProductosBusquedaProv(string prodNombr = "", int ProvId = 0, int PaisId = 0, string provNombre = "", string paisNombre = "")
        {
            List<Productos> listaProductos = new List<Productos>();
            Complementos complementos = new Complementos();

            using (SqlConnection conn = new SqlConnection(complementos.ConnString()))
            {

                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;
                        cmd.CommandText = consultaProductosBus;
                        cmd.CommandType = CommandType.StoredProcedure;

                        cmd.Parameters.Add("@PROV_ID", SqlDbType.Int).Value = ProvId;
                        cmd.Parameters.Add("@PAIS_ID", SqlDbType.Int).Value = PaisId;
                        cmd.Parameters.Add("@PROV_NOMBRE", SqlDbType.VarChar).Value = provNombre;
                        cmd.Parameters.Add("@PAIS_NOMB", SqlDbType.VarChar).Value = paisNombre;
                        // The product name is the search text. The default "" is passed unchanged,
                        // and the procedure decides how an empty search is handled.
                        cmd.Parameters.Add("@PRODUCTO_NOMBRE", SqlDbType.VarChar).Value = prodNombr;
                        cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;

                        conn.Open();
                        SqlDataReader sqlReader = cmd.ExecuteReader();

                        while (sqlReader.Read())
                        {
                            Productos productos = new Productos();

                            productos.ProductoId = (int)sqlReader["PRODUCTO_ID"];
                            productos.ProdCat = (int)sqlReader["PRODUC_CAT_ID"];
                            productos.ProdCatNomb = sqlReader["CATEGORIA_NOMBRE"].ToString();
                            productos.ProdEstado = (int)sqlReader["PRODUCTO_ESTADO_ID"];
                            productos.ProdEstadoNombre = sqlReader["PRODUCTO_ESTADO_NOMBRE"].ToString();
                            productos.ProductoNombre = sqlReader["PRODUCTO_NOMBRE"].ToString();
                            productos.ProductoNegocioId = (int)sqlReader["PRODUCTO_NEGOCIO_ID"];
                            productos.NegocioId = (int)sqlReader["NEGOCIO_ID"];
                            // Unlike the menu query, this search keeps the business name in its
                            // stored case.
                            productos.NegocioNombre = sqlReader["NEG_NOMBRE"].ToString();
                            // MUN_NOMBRE and PROV_NOMBRE must both be in this procedure's result
                            // set. A null in either becomes "" through ToString.
                            productos.NegocioMunNombre = sqlReader["MUN_NOMBRE"].ToString();
                            productos.ProvinciaNombre = sqlReader["PROV_NOMBRE"].ToString();

                            // NEG_LOGO goes through the same DBNull check as the product image. A
                            // business without a logo leaves NegocioLogo unset instead of
                            // throwing.
                            if (sqlReader["NEG_LOGO"].ToString() != "")
                            {
                                // The byte[] cast needs a binary column such as image or
                                // varbinary. The value fills NegocioLogo, not ProdImagen, so rows
                                // from this search carry the business logo but no product image.
                                productos.NegocioLogo = (byte[])sqlReader["NEG_LOGO"];
                            }
                            productos.ProductoDesc = sqlReader["PRODUCTO_DESC"].ToString();
                            // This search reads only PVP1. Pvp2 to Pvp5 stay at their defaults in
                            // each returned product.
                            productos.Pvp1 = (decimal)sqlReader["PVP1"];

                            listaProductos.Add(productos);
                        }
                        sqlReader.Close();
                    }
                    return listaProductos;
                }
                catch (Exception ex)
                {
                    // As in the other queries, the rows read before a failure are returned, and an
                    // error before the first row gives an empty list.
                    return listaProductos;
                }
            }


        }

        public List<Productos> ConsultaProductosProvPaisNuevoRand(string provNombre = "", string paisNombre = "",bool aleatorio = false)
        {
            List<Productos> listaProductos = new List<Productos>();
            Complementos complementos = new Complementos();

            using (SqlConnection conn = new SqlConnection(complementos.ConnString()))
            {

                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;
                        // The procedure name is written inline here, as in the menu query, so
                        // renaming the procedure means changing this literal.
                        cmd.CommandText = "sp_con_PRODUCTOS_NUEVOS";
                        cmd.CommandType = CommandType.StoredProcedure;

                        cmd.Parameters.Add("@RANDOM", SqlDbType.Bit).Value = aleatorio;
                        cmd.Parameters.Add("@PAIS_NOMB", SqlDbType.VarChar).Value = paisNombre;
                        cmd.Parameters.Add("@PROV_NOMBRE", SqlDbType.VarChar).Value = provNombre;
                        cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;

                        conn.Open();
                        SqlDataReader sqlReader = cmd.ExecuteReader();

                        while (sqlReader.Read())
                        {
                            Productos productos = new Productos();

                            productos.ProductoId = (int)sqlReader["PRODUCTO_ID"];
                            productos.ProdCat = (int)sqlReader["PRODUC_CAT_ID"];
                            productos.ProdCatNomb = sqlReader["CATEGORIA_NOMBRE"].ToString();
                            productos.ProdEstado = (int)sqlReader["PRODUCTO_ESTADO_ID"];
                            productos.ProdEstadoNombre = sqlReader["PRODUCTO_ESTADO_NOMBRE"].ToString();
                            productos.ProductoNombre = sqlReader["PRODUCTO_NOMBRE"].ToString();
                            productos.ProductoNegocioId = (int)sqlReader["PRODUCTO_NEGOCIO_ID"];
                            productos.NegocioId = (int)sqlReader["NEGOCIO_ID"];
                            productos.NegocioNombre = sqlReader["NEG_NOMBRE"].ToString();
                            productos.ProvinciaNombre = sqlReader["PROV_NOMBRE"].ToString();
                            productos.ProductoDesc = sqlReader["PRODUCTO_DESC"].ToString();
                            productos.Pvp1 = (decimal)sqlReader["PVP1"];
                            // Here the image is always read when it is present, because this
                            // method has no parameter to leave it out.
                            if (sqlReader["PRODUCTO_IMAG"].ToString() != "")
                            {
                                productos.ProdImagen = (byte[])sqlReader["PRODUCTO_IMAG"];
                            }

                            listaProductos.Add(productos);
                        }
                        sqlReader.Close();
                    }
                    return listaProductos;
                }
                catch (Exception ex)
                {
                    // Any failure, including a missing column in the result set, ends here with
                    // the products read up to that point.
                    return listaProductos;
                }
            }


        }

      

        public List<Productos> ConsultaProductosTopTen(int paisId = 0, int provId = 0, string paisNombre="", string provNombre="")
        {
            List<Productos> listaProductos = new List<Productos>();
            Complementos complementos = new Complementos();

            using (SqlConnection conn = new SqlConnection(complementos.ConnString()))
            {

                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;
                        cmd.CommandText = consultaMasVendido;
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@PAIS_ID", SqlDbType.Int).Value = paisId;
                        cmd.Parameters.Add("@PROV_ID", SqlDbType.Int).Value = provId;
                        cmd.Parameters.Add("@PAIS_NOMB", SqlDbType.VarChar).Value = paisNombre;
                        cmd.Parameters.Add("@PROV_NOMBRE", SqlDbType.VarChar).Value = provNombre;

                        conn.Open();
                        SqlDataReader sqlReader = cmd.ExecuteReader();

                        while (sqlReader.Read())
                        {
                            Productos productos = new Productos();
                            productos.ProductoId = (int)sqlReader["PRODUCTO_ID"];
                            productos.NegocioId = (int)sqlReader["NEGOCIO_ID"];
                            // PRODUCTO_CANT is read as a decimal, so the quantity sold can be
                            // fractional.
                            productos.ProductoCantidad = (decimal)sqlReader["PRODUCTO_CANT"];
                            productos.NegocioNombre = (sqlReader["NEG_NOMBRE"].ToString());
                            productos.ProductoNombre = sqlReader["PRODUCTO_NOMBRE"].ToString();
                            productos.ProdEstadoNombre = sqlReader["PRODUCTO_ESTADO_NOMBRE"].ToString();
                            productos.ProdEstado = (int)sqlReader["PRODUCTO_ESTADO_ID"];
                            if (sqlReader["PRODUCTO_IMAG"].ToString() != "")
                            {
                                productos.ProdImagen = (byte[])sqlReader["PRODUCTO_IMAG"];
                            }
                            // PVP1 is the only price read here. The other price fields stay at
                            // their defaults.
                            productos.Pvp1 = (decimal)sqlReader["PVP1"];

                            listaProductos.Add(productos);
                        }
                        sqlReader.Close();
                    }
                    return listaProductos;
                }
                catch (Exception ex)
                {
                    // The products read before the failure are returned, or an empty list if the
                    // call itself failed.
                    return listaProductos;
                }
            }
        }

        #endregion

        /*AGREGAR PRODUCTOS*/
        public string AgregarProductos(Productos entProd, int negocioId, int categoriaId)
        {
            // Returns a string in every case: the @ERR value when the procedure runs, or the
            // exception's message when opening the connection or executing fails. Both come back
            // through the same string, so a caller has to tell a status code from an error message
            // by its content.
            string mensajeError = string.Empty;
            // This starts as "", where the update and delete methods start with "0". It is
            // overwritten on the success path and on each catch path before the return.
            string resulTransaccion = "";
            Complementos complementos = new Complementos();

            using (SqlConnection conn = new SqlConnection(complementos.ConnString()))
            {

                try
                {

                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;
                        cmd.CommandText = agregaProductos;
                        cmd.CommandType = CommandType.StoredProcedure;

                        // The business and category come from the arguments, not from entProd. Any
                        // value in entProd's ProductoNegocioId or ProdCat is not sent by this
                        // method.
                        cmd.Parameters.Add("@PRODUCTO_NEGOCIO_ID", SqlDbType.Int).Value = negocioId;
                        cmd.Parameters.Add("@PRODUC_CAT_ID", SqlDbType.Int).Value = categoriaId;
                        // ProductoId is sent even when adding a new product. How that value is
                        // used is up to sp_add_PRODUCTOS.
                        cmd.Parameters.Add("@PRODUCTO_ID", SqlDbType.Int).Value = entProd.ProductoId;
                        cmd.Parameters.Add("@PRODUCTO_ESTADO_ID", SqlDbType.Int).Value = entProd.ProdEstado;
                        cmd.Parameters.Add("@PRODUCTO_NOMBRE", SqlDbType.VarChar).Value = entProd.ProductoNombre;
                        // SqlDbType.Image takes a byte[]. If ProdImagen is null, the parameter is
                        // sent with no value, and what happens then depends on the server.
                        cmd.Parameters.Add("@PRODUCTO_IMAG", SqlDbType.Image).Value = entProd.ProdImagen;
                        cmd.Parameters.Add("@PRODUCTO_DESC", SqlDbType.VarChar).Value = entProd.ProductoDesc;
                        cmd.Parameters.Add("@PVP1", SqlDbType.Decimal).Value = entProd.Pvp1;
                        cmd.Parameters.Add("@PVP2", SqlDbType.Decimal).Value = entProd.Pvp2;
                        cmd.Parameters.Add("@PVP3", SqlDbType.Decimal).Value = entProd.Pvp3;
                        cmd.Parameters.Add("@PVP4", SqlDbType.Decimal).Value = entProd.Pvp4;
                        cmd.Parameters.Add("@PVP5", SqlDbType.Decimal).Value = entProd.Pvp5;
                        cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;

                        conn.Open();
                        // ExecuteNonQuery runs the procedure and its row count is discarded. The
                        // outcome reaches the caller only through @ERR.
                        cmd.ExecuteNonQuery();

                        // @ERR can be read only after ExecuteNonQuery has finished. If the
                        // procedure never sets it, Value is DBNull and ToString gives "".
                        resulTransaccion = cmd.Parameters["@ERR"].Value.ToString();
                    }
                }
                catch (SqlException ex)
                {
                    // SqlException is caught before Exception because C# requires the more
                    // specific catch to come first. Both branches store the message the same way,
                    // and mensajeError only passes it on.
                    mensajeError = ex.Message;
                    resulTransaccion = mensajeError;
                }
                catch (Exception ex)
                {
                    mensajeError = ex.Message;
                    resulTransaccion = mensajeError;
                }

                // The return sits after the try and catch blocks but inside the using, so the
                // connection is disposed once the result string is set.
                return resulTransaccion;
            }

        }


        /// <summary>
        /// Sends a whole list in one call. The products are written into XML, and
        /// sp_upd_PRODUCTOS_XML receives that XML as one parameter, so one connection and one round
        /// trip serve every product in the list.
        /// </summary>
        public string ActualizaProductos(List<Productos> entProd)
        {
            string mensajeError = string.Empty;
            // The "0" start value is replaced on every path below before it is returned.
            string resulTransaccion = "0";
            Complementos complementos = new Complementos();
            // The XML is built before the try block. An exception thrown while generating it
            // therefore reaches the caller instead of being turned into a returned message.
            string xml = complementos.GeneraXmlProductosEdit(entProd);
            using (SqlConnection conn = new SqlConnection(complementos.ConnString()))
            {

                try
                {

                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;
                        cmd.CommandText = actualizaProductosXml;
                        cmd.CommandType = CommandType.StoredProcedure;

                        // The XML text is passed as a string under SqlDbType.Xml, so it must be
                        // well formed or the server rejects the call.
                        cmd.Parameters.Add("@PRODUCTOS_XML", SqlDbType.Xml).Value = xml;
                        cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;

                        conn.Open();
                        cmd.ExecuteNonQuery();

                        resulTransaccion = cmd.Parameters["@ERR"].Value.ToString();
                    }
                }
                catch (SqlException ex)
                {
                    // Errors raised by the server, including a rejected XML document, come back as
                    // the SqlException's message.
                    resulTransaccion = ex.Message;
                }
                catch (Exception ex)
                {
                    resulTransaccion = ex.Message;
                }

                return resulTransaccion;
            }

        }


        /// <summary>
        /// This is the single-product overload. It sends every column, so any field left at its
        /// default on entProd overwrites the stored value.
        /// </summary>
        public string ActualizaProductos(Productos entProd, int negocioId, int categoriaId)
        {
            // The business and category again come from the arguments, not from entProd. The
            // result follows the same contract as the insert: @ERR as text, or the exception's
            // message.
            string mensajeError = string.Empty;
            string resulTransaccion = "0";
            Complementos complementos = new Complementos();

            using (SqlConnection conn = new SqlConnection(complementos.ConnString()))
            {

                try
                {

                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;
                        cmd.CommandText = actualizaProductos;
                        cmd.CommandType = CommandType.StoredProcedure;
                        
                        cmd.Parameters.Add("@PRODUCTO_NEGOCIO_ID", SqlDbType.Int).Value = negocioId;
                        cmd.Parameters.Add("@PRODUC_CAT_ID", SqlDbType.Int).Value = categoriaId;
                        cmd.Parameters.Add("@PRODUCTO_ID", SqlDbType.Int).Value = entProd.ProductoId;
                        cmd.Parameters.Add("@PRODUCTO_ESTADO_ID", SqlDbType.Int).Value = entProd.ProdEstado;
                        cmd.Parameters.Add("@PRODUCTO_NOMBRE", SqlDbType.VarChar).Value = entProd.ProductoNombre;
                        // ProdImagen is sent as it stands. A product loaded by ConsultaProductos
                        // with sinImagen left at true has no ProdImagen set, so updating it here
                        // sends no image value, and the server decides what is then stored.
                        cmd.Parameters.Add("@PRODUCTO_IMAG", SqlDbType.Image).Value = entProd.ProdImagen;
                        cmd.Parameters.Add("@PRODUCTO_DESC", SqlDbType.VarChar).Value = entProd.ProductoDesc;
                        cmd.Parameters.Add("@PVP1", SqlDbType.Decimal).Value = entProd.Pvp1;
                        cmd.Parameters.Add("@PVP2", SqlDbType.Decimal).Value = entProd.Pvp2;
                        cmd.Parameters.Add("@PVP3", SqlDbType.Decimal).Value = entProd.Pvp3;
                        cmd.Parameters.Add("@PVP4", SqlDbType.Decimal).Value = entProd.Pvp4;
                        cmd.Parameters.Add("@PVP5", SqlDbType.Decimal).Value = entProd.Pvp5;
                        cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;

                        conn.Open();
                        cmd.ExecuteNonQuery();

                        resulTransaccion = cmd.Parameters["@ERR"].Value.ToString();
                    }
                }
                catch (SqlException ex)
                {
                    resulTransaccion = ex.Message;
                }
                catch (Exception ex)
                {
                    resulTransaccion = ex.Message;
                }

                return resulTransaccion;
            }

        }


        /*ACTUALIZA SOLO EL ESTADO DEL PRODUCTO*/
        public string ActualizaProductosEstado(Productos entProd, int negocioId)
        {
            // Sends only the business id, product id, state, PVP1 and name to
            // sp_upd_PRODUCTOS_ESTADO. Category, image, description and the other prices are not
            // passed, so this method cannot change them.
            string mensajeError = string.Empty;
            string resulTransaccion = "0";
            Complementos complementos = new Complementos();

            using (SqlConnection conn = new SqlConnection(complementos.ConnString()))
            {

                try
                {

                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;
                        cmd.CommandText = actualizaProductosEstado;
                        cmd.CommandType = CommandType.StoredProcedure;

                        // negocioId comes from the argument, and entProd supplies the remaining
                        // values.
                        cmd.Parameters.Add("@PRODUCTO_NEGOCIO_ID", SqlDbType.Int).Value = negocioId;
                        cmd.Parameters.Add("@PRODUCTO_ID", SqlDbType.Int).Value = entProd.ProductoId;
                        cmd.Parameters.Add("@PRODUCTO_ESTADO_ID", SqlDbType.Int).Value = entProd.ProdEstado;
                        cmd.Parameters.Add("@PVP1", SqlDbType.Decimal).Value = entProd.Pvp1;
                        cmd.Parameters.Add("@PRODUCTO_NOMBRE", SqlDbType.VarChar).Value = entProd.ProductoNombre;
                        cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;

                        conn.Open();
                        cmd.ExecuteNonQuery();

                        // As in the other write methods, @ERR is read only after the call has
                        // finished, and a DBNull value becomes "".
                        resulTransaccion = cmd.Parameters["@ERR"].Value.ToString();
                    }
                }
                catch (SqlException ex)
                {
                    resulTransaccion = ex.Message;
                }
                catch (Exception ex)
                {
                    resulTransaccion = ex.Message;
                }

                return resulTransaccion;
            }

        }



        /*ELIMINAR PRODUCTOS*/
        public string EliminaProductos(int entProdId, int negocioId)
        {
            // This method keeps no separate message variable. The "0" start value is replaced
            // either by @ERR or by the exception's message.
            string resulTransaccion = "0";
            Complementos complementos = new Complementos();

            using (SqlConnection conn = new SqlConnection(complementos.ConnString()))
            {

                try
                {

                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;
                        cmd.CommandText = eliminaProductos;
                        cmd.CommandType = CommandType.StoredProcedure;

                        // Both the business id and the product id are passed, so the procedure
                        // receives which business the product belongs to.
                        cmd.Parameters.Add("@PRODUCTO_NEGOCIO_ID", SqlDbType.Int).Value = negocioId;
                        cmd.Parameters.Add("@PRODUCTO_ID", SqlDbType.Int).Value = entProdId;
                        cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;

                        conn.Open();
                        cmd.ExecuteNonQuery();
                        // The returned text is the procedure's @ERR value, and sp_del_PRODUCTOS
                        // decides what each code means.
                        resulTransaccion = cmd.Parameters["@ERR"].Value.ToString();

                    }
                }
                catch (SqlException ex)
                {

                    resulTransaccion = ex.Message;
                }
                catch (Exception ex)
                {
                    // Any other exception, such as a failure to open the connection, also comes
                    // back as its message instead of being thrown.
                    resulTransaccion = ex.Message;
                }

                // The return is inside the using block, so the connection is disposed right after
                // the result string is handed back.
                return resulTransaccion;
            }



        }

    }
}
