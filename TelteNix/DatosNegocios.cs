/*
 * Reads and writes business records, their images, category types, opening hours, messages and
 * sales totals through SQL Server stored procedures. Every public method stands alone: it builds a
 * Complementos to get the connection string, opens its own SqlConnection inside a using block,
 * runs one stored procedure named by a constant or an inline literal, and maps reader columns or
 * output parameters onto entity objects. No state is shared between calls and no call order is
 * required. Failures never reach the caller as exceptions: each method catches them and returns a
 * null, an empty or partial result, a sentinel number or the exception text, and which one it
 * returns differs from method to method.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using PrideTro;


namespace TelteNix
{
    /// <summary>
    /// Data-access class with no instance fields, only constant procedure names, so an instance can
    /// be created per use or shared freely. Each method opens and disposes its own connection, so
    /// calls on one instance don't depend on each other and can run on separate threads without
    /// shared state in this class.
    /// </summary>
    public class DatosNegocios
    {
        /// <summary>
        /// Stored procedure names, each assigned to CommandText with CommandType.StoredProcedure.
        /// SqlClient sends the name as written, so every string must match the server's procedure
        /// name character for character. Several constants are shared by more than one method with
        /// different parameter sets, so changing one name changes every method that uses it.
        /// </summary>
        const string agregaNegocio = "sp_add_NEGOCIOS";
        const string actualizaNegocio = "sp_upd_NEGOCIOS";
        /// <summary>
        /// Shared by the parameterless ConsultaNegocios, the name or municipality overload, the id
        /// overload, ConsultaUnNegocio and ConsultaNegociosExtend; which rows come back depends
        /// only on which parameters each method adds to the call.
        /// </summary>
        const string consultaNegocio = "sp_con_NEGOCIOS";
        const string consultaNegocioLite = "sp_con_NEGOCIOS_LITE";
        const string agregaImagenesNegocio = "sp_add_NEGOCIOS_IMAGENES";
        const string consultaImagenesNegocio = "sp_con_NEGOCIOS_IMAGENES";
        const string actualizaImagenesNegocio = "sp_upd_NEGOCIOS_IMAGENES";
        const string eliminaImagenesNegocio = "sp_del_NEGOCIOS_IMAGENES";
        const string consultaTipoCategoria = "sp_con_TIPO_CATEGORIA";
        const string consultaNegocioCodVer = "sp_con_NEGOCIOS_COD_VER";
        const string actualizaNegocioCodVer = "sp_udp_NEGOCIOS_COD_VER";
        const string consultaNegocioLogin = "sp_con_LOGIN_NEGOCIOS";
        const string actualizaNegocioEstado = "sp_upd_NEGOCIOS_ESTADO";
        /// <summary>
        /// Used by both ConsultaNegociosBanner overloads; the overload that takes only names always
        /// sends zero for both id parameters.
        /// </summary>
        const string consultaNegocioBanner = "sp_con_NEGOCIOS_BANNER";
        const string consultaNegocioProvPais = "sp_con_NEGOCIOS_PROV_PAIS";
        const string actualizaNegocioRating = "sp_upd_NEGOCIO_RATING";
        const string actualizaNegocioCostoAsocVent = "sp_udp_NEGOCIO_IMPRT_ASOC_VENTA";
        const string consultaNegocioNuevos = "sp_con_NEGOCIOS_NUEVOS";
        const string consultaNegocioConcilia = "sp_con_PEDIDOS_NEGOCIOS_CONCILIA";
        /// <summary>
        /// The four procedures from here to agregaHorarioAbreCierraNegocio work on per-business
        /// schedule rows, keyed by NEG_HORA_ID, while abreCierraNegocio takes only a time of day
        /// and no business id.
        /// </summary>
        const string consultaAbrirCerrarNegocio = "sp_con_ABRIR_CERRAR_NEGOCIOS";
        const string eliminaCerrarNegocio = "sp_del_ABRIR_CERRAR_NEGOCIOS";
        const string actualizaCerrarNegocio = "sp_upd_ABRIR_CERRAR_NEGOCIOS";
        const string abreCierraNegocio = "sp_upd_ABRE_CIERRA_NEGOCIO";
        const string agregaHorarioAbreCierraNegocio = "sp_add_ABRIR_CERRAR_NEGOCIOS";
        const string consultaNegociosProvinciasSinLogo = "sp_con_NEGOCIOS_PROVINCIAS";
        const string consultaVentasDiariaMensual = "sp_con_PEDIDOS_VENTAS_DIARIOS_MENSUALES";

        /// <summary>
        /// Builds a Prelogin from four empty strings each time an instance is created; the instance
        /// keeps no reference to it, so only the side effects of Prelogin's constructor remain
        /// after this returns.
        /// </summary>
        public DatosNegocios()
        {
            Prelogin preLogin = new Prelogin("", "", "", "");
        }

        /// <summary>
        /// Returns businesses for reconciliation over a whole-day date range, optionally for one
        /// business. With negId left at 0 only name, id, phone and email are mapped per row; with a
        /// non-zero negId each row also carries order amounts, dates, distance and an address
        /// string. Returns null on any exception, so callers must check for null before iterating.
        /// </summary>
        public List<Negocios> ConsultaNegociosConcilia(DateTime fechaDesde, DateTime fechaHasta, int negId = 0)
        {
            // Drops the time part by printing only the date in the current culture and parsing it
            // back, so a start of 14:30 on some day becomes 00:00:00 that same day. The round trip
            // relies on ToShortDateString and DateTime.Parse using the same culture.
            fechaDesde = DateTime.Parse(fechaDesde.ToShortDateString());
            // Stretches the end to the last second of its day: 09:10 on some day becomes 23:59:59
            // on that day, so orders at any time on the end date fall inside the range. Values
            // with fractions of a second after 23:59:59 fall outside it.
            fechaHasta = DateTime.Parse(fechaHasta.ToShortDateString() + " 23:59:59");
            List<Negocios> lEntNegocios = new List<Negocios>();

            Complementos _DatosComplementos = new Complementos();

            using (SqlConnection conn = new SqlConnection(_DatosComplementos.ConnString()))
            {
                try
                {
                    using (SqlCommand myCommand = new SqlCommand())
                    {
                        myCommand.Connection = conn;
                        myCommand.CommandText = consultaNegocioConcilia;
                        myCommand.CommandType = CommandType.StoredProcedure;

                        // The id is always sent, including 0, so the procedure itself decides what
                        // 0 means; the mapping below only changes shape based on whether negId is
                        // 0.
                        myCommand.Parameters.Add("@NEGOCIO_ID", SqlDbType.Int).Value = negId;
                        myCommand.Parameters.Add("@FECHA_DESDE", SqlDbType.DateTime).Value = fechaDesde;
                        myCommand.Parameters.Add("@FECHA_HASTA", SqlDbType.DateTime).Value = fechaHasta;

                        // Declared as output but never read in this method; with a data reader,
                        // output values only become available after the reader is closed.
                        myCommand.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;

                        conn.Open();

                        // The reader is closed explicitly after the loop; if an exception is
                        // thrown first, the using block on the connection still disposes the
                        // connection on the way to the catch.
                        SqlDataReader drResult = myCommand.ExecuteReader();

                        while (drResult.Read())
                        {
                            Negocios entNegocio = new Negocios();

                            entNegocio.NegocioNombre = drResult["NEG_NOMBRE"].ToString();
                            // A direct unboxing cast: if the column is NULL or not stored as int,
                            // this throws and the method returns null instead of a partial list.
                            entNegocio.NegocioId = (int)drResult["NEGOCIO_ID"];
                            entNegocio.Telefono = drResult["NEG_TELEFONO"].ToString();
                            entNegocio.Email = drResult["NEG_EMAIL"].ToString();

                            // The extra columns are read only for a single business, which
                            // suggests the procedure returns them only in that case; reading them
                            // with negId 0 would throw if they are absent.
                            if (negId != 0)
                            {
                                entNegocio.ImportePedido = (decimal)drResult["IMPORTE"];
                                entNegocio.FechaSolicitado = (DateTime)drResult["FECHA_SOLICITADO"];
                                entNegocio.PedidoImporteTransport = (decimal)drResult["PEDIDO_IMPORTE_TRSPORT"];
                                entNegocio.PedidoDireccionEntrega = drResult["DIRECC_ENTREGA"].ToString();
                                // Adds the row amount to whatever SumaImportePedido a fresh
                                // Negocios already holds, so the total covers this one row only
                                // and is not carried across rows of the loop.
                                entNegocio.SumaImportePedido = entNegocio.SumaImportePedido + entNegocio.ImportePedido;
                                if (entNegocio.SumaImportePedido != 0)
                                {
                                    // Five percent of the row's summed amount in decimal
                                    // arithmetic: a sum of 250.00 gives 250.00 * 5 / 100 = 12.50.
                                    // When the sum is zero the percentage field keeps its default.
                                    entNegocio.PorcientoSumaImportePedido = entNegocio.SumaImportePedido * 5 / 100;
                                }
                                entNegocio.PedidoDistanciaRecorrida = (decimal)drResult["DISTANCIA"];
                                // Joins the location and street columns with ", " in the fixed
                                // order shown; NULL columns become empty text, so a missing street
                                // still leaves its separators in place, for example "Country, ,
                                // Province, ...".
                                entNegocio.NegocioDireccion = drResult["PAIS_NOMB"].ToString() + ", " +
                                                              drResult["MUN_NOMBRE"].ToString() + ", " +
                                                              drResult["PROV_NOMBRE"].ToString() + ", " +
                                                              drResult["NUMERO"].ToString() + ", " +
                                                              drResult["CALLE"].ToString() + ", " +
                                                              drResult["CALLE_1"].ToString() + ", " +
                                                              drResult["CALLE_2"].ToString() + ", " +
                                                              drResult["NUMERO"].ToString();
                            }

                            lEntNegocios.Add(entNegocio);
                        }

                        drResult.Close();
                    }
                    return lEntNegocios;
                }
                catch (Exception)
                {
                    // Any failure, including a bad cast partway through, discards the rows already
                    // read and yields null.
                    return null;
                }
            }
        }
        /// <summary>
        /// Lists businesses through the shared consulta procedure, filtering by name or, failing
        /// that, by municipality id. Returns null on any exception, unlike several other list
        /// methods here that return whatever was read before the failure.
        /// </summary>
        public List<Negocios> ConsultaNegocios(string negNombre = "", int municipioId = 0)
        {
            List<Negocios> lEntNegocios = new List<Negocios>();

            Complementos _DatosComplementos = new Complementos();

            using (SqlConnection conn = new SqlConnection(_DatosComplementos.ConnString()))
            {
                try
                {
                    using (SqlCommand myCommand = new SqlCommand())
                    {
                        myCommand.Connection = conn;
                        myCommand.CommandText = consultaNegocio;
                        myCommand.CommandType = CommandType.StoredProcedure;
                        // Only one filter is ever sent: a non-empty name wins, so ("x", 5) sends
                        // only @NEG_NOMBRE. With ("", 5) only @NEG_MUNICIPIO is sent, and with
                        // ("", 0) neither, which makes the call identical to the parameterless
                        // ConsultaNegocios apart from how rows are mapped.
                        if (negNombre != "")
                        {
                            myCommand.Parameters.Add("@NEG_NOMBRE", SqlDbType.VarChar).Value = negNombre;
                        }
                        else if (municipioId != 0)
                        {
                            myCommand.Parameters.Add("@NEG_MUNICIPIO", SqlDbType.Int).Value = municipioId;
                        }
                        myCommand.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;

                        conn.Open();

                        SqlDataReader drResult = myCommand.ExecuteReader();

                        while (drResult.Read())
                        {
                            Negocios entNegocio = new Negocios();

                            entNegocio.NegocioNombre = drResult["NEG_NOMBRE"].ToString();
                            entNegocio.NegocioPosLong = (decimal)drResult["NEG_POSITION_LONG"];
                            entNegocio.NegocioposLat = (decimal)drResult["NEG_POSITION_LAT"];
                            entNegocio.NegocioDescrip = drResult["NEG_DESCRIPCION"].ToString();
                            entNegocio.Token = drResult["TOKEN"].ToString();
                            // A NULL logo converts to empty text through ToString, which skips the
                            // byte-array cast that would otherwise throw; a stored logo prints as
                            // the array type name, so it passes the check and is copied.
                            if (drResult["NEG_LOGO"].ToString() != "")
                            {
                                entNegocio.NegocioLogo = (byte[])drResult["NEG_LOGO"];
                            }
                            entNegocio.TipoCatId = (int)drResult["TIPO_CAT_ID"];
                            entNegocio.Rating = (decimal)drResult["NEG_RATING"];
                            entNegocio.Telefono = drResult["NEG_TELEFONO"].ToString();
                            entNegocio.Email = drResult["NEG_EMAIL"].ToString();
                            entNegocio.FbWapp = drResult["NEG_FB_WAPP"].ToString();
                            entNegocio.AptoNum = drResult["APTO_NUM"].ToString();
                            entNegocio.CalleEntre1 = drResult["CALLE_1"].ToString();
                            entNegocio.CalleEntre2 = drResult["CALLE_2"].ToString();
                            entNegocio.CalleNombre = drResult["CALLE"].ToString();
                            entNegocio.Numero = drResult["NUMERO"].ToString();
                            entNegocio.PostLatitud = (decimal)drResult["DIR_LAT"];
                            entNegocio.PostLongitud = (decimal)drResult["DIR_LONG"];
                            // The column name is read exactly as the procedure returns it;
                            // renaming it on either side breaks every method here that reads it.
                            entNegocio.NegocioImporteAsosciadoVenta = (decimal)drResult["NEG_IMPORTE_ASOCIADO_VANTA"];

                            lEntNegocios.Add(entNegocio);
                        }

                        drResult.Close();
                    }
                    return lEntNegocios;
                }
                catch
                {
                    // Any exception, including an invalid cast on one row, discards the rows
                    // already read and returns null.
                    return null;
                }
            }
        }
        /// <summary>
        /// Fetches name, phone and address coordinates for one business. Returns a Negocios in all
        /// cases: filled from the first row if one exists, left at its defaults when there is no
        /// row or when an exception occurs, so callers cannot tell "not found" from "failed" by the
        /// result alone.
        /// </summary>
        public Negocios ConsultaNegocioLite(int negId)
        {
            Negocios entNegocio = new Negocios();

            Complementos _DatosComplementos = new Complementos();

            using (SqlConnection conn = new SqlConnection(_DatosComplementos.ConnString()))
            {
                try
                {
                    using (SqlCommand myCommand = new SqlCommand())
                    {
                        myCommand.Connection = conn;
                        myCommand.CommandText = consultaNegocioLite;
                        myCommand.CommandType = CommandType.StoredProcedure;
                        myCommand.Parameters.Add("@NEGOCIO_ID", SqlDbType.Int).Value = negId;
                        myCommand.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;

                        conn.Open();

                        SqlDataReader drResult = myCommand.ExecuteReader();
                        // Moves to the first row if any; only that row is used even if the
                        // procedure returns more.
                        drResult.Read();

                        // HasRows is true whenever the result set has at least one row, and after
                        // the Read above the reader is positioned on it, so the field reads are
                        // valid; with zero rows the entity stays empty.
                        if (drResult.HasRows)
                        {
                            entNegocio.NegocioNombre = drResult["NEG_NOMBRE"].ToString();
                            entNegocio.Telefono = drResult["NEG_TELEFONO"].ToString();
                            entNegocio.PostLatitud = (decimal)drResult["DIR_LAT"];
                            entNegocio.PostLongitud = (decimal)drResult["DIR_LONG"];
                        }

                        drResult.Close();
                    }
                    return entNegocio;
                }
                catch
                {
                    // Returns the same entity as on success; if a cast fails midway, fields
                    // assigned before the failure stay set.
                    return entNegocio;
                }
            }
        }
        /// <summary>
        /// Lists businesses by country and province, given as ids, names or both, with an optional
        /// name search and a services-only flag. Every parameter is always sent, with 0, empty text
        /// and false as the neutral values the procedure receives when a caller omits them. On an
        /// exception it returns the rows mapped before the failure, not null.
        /// </summary>
        public List<Negocios> ConsultaNegociosProvPais(int negPais = 0, int negProv = 0,
                                                        string negNombre = "",
                                                        string paisNombre = "", string provNombre = "", bool soloServicio = false)
        {
            List<Negocios> lEntNegocios = new List<Negocios>();

            Complementos _DatosComplementos = new Complementos();

            using (SqlConnection conn = new SqlConnection(_DatosComplementos.ConnString()))
            {
                try
                {
                    using (SqlCommand myCommand = new SqlCommand())
                    {
                        myCommand.Connection = conn;
                        myCommand.CommandText = consultaNegocioProvPais;
                        myCommand.CommandType = CommandType.StoredProcedure;
                        myCommand.Parameters.Add("@PAIS_ID", SqlDbType.Int).Value = negPais;
                        myCommand.Parameters.Add("@PROV_ID", SqlDbType.Int).Value = negProv;
                        myCommand.Parameters.Add("@PAIS_NOMB", SqlDbType.VarChar).Value = paisNombre;
                        myCommand.Parameters.Add("@PROV_NOMBRE", SqlDbType.VarChar).Value = provNombre;
                        myCommand.Parameters.Add("@NEG_NOMBRE", SqlDbType.VarChar).Value = negNombre;
                        // Sent as a SQL bit, so false becomes 0 and true becomes 1.
                        myCommand.Parameters.Add("@SOLO_SERVICIOS", SqlDbType.Bit).Value = soloServicio;

                        conn.Open();

                        SqlDataReader drResult = myCommand.ExecuteReader();

                        while (drResult.Read())
                        {
                            Negocios entNegocio = new Negocios();

                            entNegocio.NegocioNombre = drResult["NEG_NOMBRE"].ToString();
                            entNegocio.NegocioId = (int)drResult["NEGOCIO_ID"];
                            entNegocio.NegocioPosLong = (decimal)drResult["NEG_POSITION_LONG"];
                            entNegocio.NegocioposLat = (decimal)drResult["NEG_POSITION_LAT"];
                            entNegocio.NegocioDescrip = drResult["NEG_DESCRIPCION"].ToString();
                            if (drResult["NEG_LOGO"].ToString() != "")
                            {
                                entNegocio.NegocioLogo = (byte[])drResult["NEG_LOGO"];
                            }
                            entNegocio.TipoCatId = (int)drResult["TIPO_CAT_ID"];
                            entNegocio.Rating = (decimal)drResult["NEG_RATING"];
                            entNegocio.Telefono = drResult["NEG_TELEFONO"].ToString();
                            entNegocio.Email = drResult["NEG_EMAIL"].ToString();
                            entNegocio.FbWapp = drResult["NEG_FB_WAPP"].ToString();
                            entNegocio.NegocioImporteAsosciadoVenta = (decimal)drResult["NEG_IMPORTE_ASOCIADO_VANTA"];
                            // Shipping-related amounts are read as decimals here and in the
                            // single-business lookups; a NULL in any of them throws and ends the
                            // list at the previous row.
                            entNegocio.NegocioImpCantInicialKmSinCostoExt = (decimal)drResult["NEG_IMPORT_INI_KM_SINCOSTO_EXT"];
                            entNegocio.NegocioImporteInicioEnvio = (decimal)drResult["NEG_IMPORTE_INICIO_ENVIO"];
                            entNegocio.AptoNum = drResult["APTO_NUM"].ToString();
                            entNegocio.CalleEntre1 = drResult["CALLE_1"].ToString();
                            entNegocio.CalleEntre2 = drResult["CALLE_2"].ToString();
                            entNegocio.CalleNombre = drResult["CALLE"].ToString();
                            entNegocio.Numero = drResult["NUMERO"].ToString();
                            entNegocio.PostLatitud = (decimal)drResult["DIR_LAT"];
                            entNegocio.PostLongitud = (decimal)drResult["DIR_LONG"];

                            entNegocio.NegocioEstadoNombre = drResult["ESTADO_NOMBRE"].ToString();

                            lEntNegocios.Add(entNegocio);
                        }

                        drResult.Close();
                    }
                    return lEntNegocios;
                }
                catch
                {
                    // Returns the partial list: rows already added before an exception stay in it,
                    // so a short list can mean either fewer matches or a failure on a later row.
                    return lEntNegocios;
                }
            }
        }
        /// <summary>
        /// Loads every image row for a business, each with its own image id, description and bytes.
        /// Unlike logos, IMAGEN is cast without a NULL check, so a NULL image throws and the method
        /// returns the images read up to that row.
        /// </summary>
        public List<NegocioImagenes> ConsultaNegociosImagenes(int negicioId)
        {
            List<NegocioImagenes> lEntNegImagenes = new List<NegocioImagenes>();

            Complementos _DatosComplementos = new Complementos();

            using (SqlConnection conn = new SqlConnection(_DatosComplementos.ConnString()))
            {
                try
                {
                    using (SqlCommand myCommand = new SqlCommand())
                    {
                        myCommand.Connection = conn;
                        myCommand.CommandText = consultaImagenesNegocio;
                        myCommand.CommandType = CommandType.StoredProcedure;
                        myCommand.Parameters.Add("@NEGOCIO_ID", SqlDbType.Int).Value = negicioId;
                        myCommand.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;

                        conn.Open();

                        SqlDataReader drResult = myCommand.ExecuteReader();

                        while (drResult.Read())
                        {
                            NegocioImagenes entNegImagenes = new NegocioImagenes();

                            entNegImagenes.ImagenDescripcion = drResult["IMAGEN_DESC"].ToString();
                            // Direct cast to byte[]; a NULL image value throws here and stops the
                            // loop.
                            entNegImagenes.NegocioImagen = (byte[])drResult["IMAGEN"];
                            entNegImagenes.NegocioImagenId = (int)drResult["NEG_IMAG_ID"];
                            entNegImagenes.NegocioId = (int)drResult["NEGOCIO_ID"];

                            lEntNegImagenes.Add(entNegImagenes);
                        }

                        drResult.Close();
                    }
                    return lEntNegImagenes;
                }
                catch
                {
                    return lEntNegImagenes;
                }
            }
        }
        /// <summary>
        /// Loads one business by id with the full set of fields, including state, category,
        /// location names, password and shipping amounts. Returns an empty Negocios when no row
        /// matches and null when an exception occurs, so callers can tell the two apart.
        /// </summary>
        public Negocios ConsultaNegocios(int negocioId)
        {
            Negocios entNegocio = new Negocios();

            Complementos _DatosComplementos = new Complementos();

            using (SqlConnection conn = new SqlConnection(_DatosComplementos.ConnString()))
            {
                try
                {
                    using (SqlCommand myCommand = new SqlCommand())
                    {
                        myCommand.Connection = conn;
                        myCommand.CommandText = consultaNegocio;
                        myCommand.CommandType = CommandType.StoredProcedure;
                        myCommand.Parameters.Add("@NEGOCIO_ID", SqlDbType.Int).Value = negocioId;
                        myCommand.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;

                        conn.Open();

                        SqlDataReader drResult = myCommand.ExecuteReader();
                        drResult.Read();

                        if (drResult.HasRows)
                        {
                            // State id and name are read twice, into the "actual" fields here and
                            // into NegocioEstadoId and NegocioEstadoNombre below, so both pairs
                            // start equal after loading.
                            entNegocio.NegocioEstadoActualId = (int)drResult["NEG_ESTADO_ID"];
                            entNegocio.NegocioEstadoActualNombre = drResult["ESTADO_NOMBRE"].ToString();
                            entNegocio.NegocioNombre = drResult["NEG_NOMBRE"].ToString();
                            entNegocio.NegocioPosLong = (decimal)drResult["NEG_POSITION_LONG"];
                            entNegocio.NegocioposLat = (decimal)drResult["NEG_POSITION_LAT"];
                            entNegocio.NegocioDescrip = drResult["NEG_DESCRIPCION"].ToString();
                            if (drResult["NEG_LOGO"].ToString() != "")
                            {
                                entNegocio.NegocioLogo = (byte[])drResult["NEG_LOGO"];
                            }
                            entNegocio.TipoCatId = (int)drResult["TIPO_CAT_ID"];
                            entNegocio.Rating = (decimal)drResult["NEG_RATING"];
                            entNegocio.Telefono = drResult["NEG_TELEFONO"].ToString();
                            entNegocio.Email = drResult["NEG_EMAIL"].ToString();
                            entNegocio.FbWapp = drResult["NEG_FB_WAPP"].ToString();
                            entNegocio.NegicioPassword = drResult["NEG_PASSWORD"].ToString();
                            entNegocio.NegocioCategNombre = drResult["TIPO_CAT_NOMBRE"].ToString();
                            entNegocio.NegocioMunNombre = drResult["MUNICIPIO_NOMBRE"].ToString();
                            entNegocio.NegocioPaisNombre = drResult["PAIS_NOMBR"].ToString();
                            entNegocio.NegocioProvNombre = drResult["PROVINCIA_NOMBR"].ToString();
                            entNegocio.NegocioImporteAsosciadoVenta = (decimal)drResult["NEG_IMPORTE_ASOCIADO_VANTA"];
                            entNegocio.NegocioImpCantInicialKmSinCostoExt = (decimal)drResult["NEG_IMPORT_INI_KM_SINCOSTO_EXT"];
                            entNegocio.NegocioImporteInicioEnvio = (decimal)drResult["NEG_IMPORTE_INICIO_ENVIO"];
                            // The EX fields receive the same three columns as the fields just
                            // above, so after a load each EX value equals its counterpart; any
                            // difference between them can only come from code that changes one of
                            // them later.
                            entNegocio.NegocioImporteAsosciadoVentaEX = (decimal)drResult["NEG_IMPORTE_ASOCIADO_VANTA"];
                            entNegocio.NegocioImpCantInicialKmSinCostoExtEX = (decimal)drResult["NEG_IMPORT_INI_KM_SINCOSTO_EXT"];
                            entNegocio.NegocioImporteInicioEnvioEX = (decimal)drResult["NEG_IMPORTE_INICIO_ENVIO"];
                            entNegocio.NegocioEstadoId = (int)drResult["NEG_ESTADO_ID"];
                            entNegocio.NegocioEstadoNombre = drResult["ESTADO_NOMBRE"].ToString();
                            entNegocio.Token = drResult["TOKEN"].ToString();
                            entNegocio.AptoNum = drResult["APTO_NUM"].ToString();
                            entNegocio.CalleEntre1 = drResult["CALLE_1"].ToString();
                            entNegocio.CalleEntre2 = drResult["CALLE_2"].ToString();
                            entNegocio.CalleNombre = drResult["CALLE"].ToString();
                            entNegocio.Numero = drResult["NUMERO"].ToString();
                            entNegocio.PostLatitud = (decimal)drResult["DIR_LAT"];
                            entNegocio.PostLongitud = (decimal)drResult["DIR_LONG"];
                        }

                        drResult.Close();
                    }
                    return entNegocio;
                }
                catch
                {
                    // An exception discards the partly filled entity and returns null, unlike the
                    // "not found" case, which returns an empty object.
                    entNegocio = null;
                    return entNegocio;
                }
            }
        }
        /// <summary>
        /// Loads only the three shipping amounts and the token for one business into a
        /// NegociosExtend, using the same procedure as the full lookup. Empty object when no row,
        /// null on exception.
        /// </summary>
        public NegociosExtend ConsultaNegociosExtend(int negocioId)
        {
            NegociosExtend entNegocio = new NegociosExtend();

            Complementos _DatosComplementos = new Complementos();

            using (SqlConnection conn = new SqlConnection(_DatosComplementos.ConnString()))
            {
                try
                {
                    using (SqlCommand myCommand = new SqlCommand())
                    {
                        myCommand.Connection = conn;
                        myCommand.CommandText = consultaNegocio;
                        myCommand.CommandType = CommandType.StoredProcedure;
                        myCommand.Parameters.Add("@NEGOCIO_ID", SqlDbType.Int).Value = negocioId;
                        myCommand.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;

                        conn.Open();

                        SqlDataReader drResult = myCommand.ExecuteReader();
                        drResult.Read();

                        if (drResult.HasRows)
                        {
                            entNegocio.NegocioImporteAsosciadoVenta = (decimal)drResult["NEG_IMPORTE_ASOCIADO_VANTA"];
                            entNegocio.NegocioImporteInicioEnvio = (decimal)drResult["NEG_IMPORTE_INICIO_ENVIO"];
                            entNegocio.NegocioImpCantInicialKmSinCostoExt = (decimal)drResult["NEG_IMPORT_INI_KM_SINCOSTO_EXT"];
                            entNegocio.Token = drResult["TOKEN"].ToString();
                        }                        

                        drResult.Close();
                    }
                    return entNegocio;
                }
                catch
                {
                    entNegocio = null;
                    return entNegocio;
                }
            }
        }

        /// <summary>
        /// Fetches one message for a user id and a type code through an inline procedure name.
        /// Returns null both when no row matches and when an exception occurs, so a null result
        /// alone doesn't say which happened; otherwise the message text, ids, visibility flag and
        /// an optional image are filled from the first row.
        /// </summary>
        public Mensajes ConsultaMensaje(int userId, int everTipo)
        {
            Mensajes entMensaje = null;

            Complementos _DatosComplementos = new Complementos();

            using (SqlConnection conn = new SqlConnection(_DatosComplementos.ConnString()))
            {
                try
                {
                    using (SqlCommand myCommand = new SqlCommand())
                    {
                        myCommand.Connection = conn;
                        myCommand.CommandText = "sp_con_MENSAJE_VISTO";
                        myCommand.CommandType = CommandType.StoredProcedure;
                        myCommand.Parameters.Add("@USR_NEG_CLN_MNS_ID", SqlDbType.Int).Value = userId;
                        myCommand.Parameters.Add("@EVER_TIPO", SqlDbType.Int).Value = everTipo;
                        myCommand.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;

                        conn.Open();

                        SqlDataReader drResult = myCommand.ExecuteReader();
                        drResult.Read();

                        if (drResult.HasRows)
                        {
                            // The entity is created only after a row is confirmed, which is what
                            // keeps the no-row result null.
                            entMensaje = new Mensajes();
                            entMensaje.MensajeId = (int)drResult["MENSAJE_ID"];
                            entMensaje.MensajeTexto= drResult["MENSAJE_TEXT"].ToString();
                            entMensaje.MensajeEverTip = (int)drResult["EVER_TIPO"];
                            entMensaje.MensajeUsserId = (int)drResult["USR_NEG_CLN_MNS_ID"];
                            // Unboxed as bool, which matches a bit column; a NULL here throws and
                            // the method returns null.
                            entMensaje.MensajeVisto = (bool)drResult["MENSAJE_VISIBLE"];
                            // A NULL image prints as empty text and is skipped, leaving
                            // MensajeImagen at its default.
                            if (drResult["MENSAJE_IMAGEN"].ToString() != "") {
                                entMensaje.MensajeImagen = (byte[])drResult["MENSAJE_IMAGEN"];
                            }
                        }

                        drResult.Close();
                    }
                    return entMensaje;
                }
                catch
                {
                    entMensaje = null;
                    return entMensaje;
                }
            }
        }
        /// <summary>
        /// Another full single-business load over the same procedure as ConsultaNegocios(int),
        /// mapping nearly the same fields but without country name or the EX copies. Empty object
        /// for no row, null on exception.
        /// </summary>
        public Negocios ConsultaUnNegocio(int negocioId)
        {
            Negocios entNegocio = new Negocios();

            Complementos _DatosComplementos = new Complementos();

            using (SqlConnection conn = new SqlConnection(_DatosComplementos.ConnString()))
            {
                try
                {
                    using (SqlCommand myCommand = new SqlCommand())
                    {
                        myCommand.Connection = conn;
                        myCommand.CommandText = consultaNegocio;
                        myCommand.CommandType = CommandType.StoredProcedure;
                        myCommand.Parameters.Add("@NEGOCIO_ID", SqlDbType.Int).Value = negocioId;
                        myCommand.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;

                        conn.Open();

                        SqlDataReader drResult = myCommand.ExecuteReader();
                        drResult.Read();

                        if (drResult.HasRows)
                        {
                            // The "actual" state pair and NegocioEstadoId/NegocioEstadoNombre
                            // below come from the same two columns, so they match on load.
                            entNegocio.NegocioEstadoActualId = (int)drResult["NEG_ESTADO_ID"];
                            entNegocio.NegocioEstadoActualNombre = drResult["ESTADO_NOMBRE"].ToString();
                            entNegocio.NegocioNombre = drResult["NEG_NOMBRE"].ToString();
                            entNegocio.NegocioPosLong = (decimal)drResult["NEG_POSITION_LONG"];
                            entNegocio.NegocioposLat = (decimal)drResult["NEG_POSITION_LAT"];
                            entNegocio.NegocioDescrip = drResult["NEG_DESCRIPCION"].ToString();
                            if (drResult["NEG_LOGO"].ToString() != "")
                            {
                                entNegocio.NegocioLogo = (byte[])drResult["NEG_LOGO"];
                            }
                            entNegocio.Rating = (decimal)drResult["NEG_RATING"];
                            entNegocio.Telefono = drResult["NEG_TELEFONO"].ToString();
                            entNegocio.Email = drResult["NEG_EMAIL"].ToString();
                            entNegocio.FbWapp = drResult["NEG_FB_WAPP"].ToString();
                            entNegocio.NegicioPassword = drResult["NEG_PASSWORD"].ToString();
                            entNegocio.NegocioImporteInicioEnvio = (decimal)drResult["NEG_IMPORTE_INICIO_ENVIO"];
                            entNegocio.NegocioImporteAsosciadoVenta = (decimal)drResult["NEG_IMPORTE_ASOCIADO_VANTA"];
                            entNegocio.NegocioImpCantInicialKmSinCostoExt = (decimal)drResult["NEG_IMPORT_INI_KM_SINCOSTO_EXT"];
                            entNegocio.Token = drResult["TOKEN"].ToString();
                            entNegocio.NegocioEstadoId = (int)drResult["NEG_ESTADO_ID"];
                            entNegocio.NegocioEstadoNombre = drResult["ESTADO_NOMBRE"].ToString();
                            entNegocio.NegocioMunNombre = drResult["MUNICIPIO_NOMBRE"].ToString();
                            entNegocio.NegocioProvNombre = drResult["PROVINCIA_NOMBR"].ToString();

                            entNegocio.AptoNum = drResult["APTO_NUM"].ToString();
                            entNegocio.CalleEntre1 = drResult["CALLE_1"].ToString();
                            entNegocio.CalleEntre2 = drResult["CALLE_2"].ToString();
                            entNegocio.CalleNombre = drResult["CALLE"].ToString();
                            entNegocio.Numero = drResult["NUMERO"].ToString();

                            entNegocio.PostLatitud = (decimal)drResult["DIR_LAT"];
                            entNegocio.PostLongitud = (decimal)drResult["DIR_LONG"];

                            entNegocio.TipoCatId = (int)drResult["TIPO_CAT_ID"];
                            entNegocio.NegocioCategNombre = drResult["TIPO_CAT_NOMBRE"].ToString();
                        }

                        drResult.Close();
                    }
                    return entNegocio;
                }
                catch
                {
                    entNegocio = null;
                    return entNegocio;
                }
            }
        }
        
        /// <summary>
        /// Reads just the state id and state name for one business through an inline procedure
        /// name. Returns a NegocioEstao with defaults when there is no row, filled from the first
        /// row otherwise, and null if an exception occurs.
        /// </summary>
        public NegocioEstao PalaPinga(int negocioId)
        {
            NegocioEstao entNegocio = new NegocioEstao();

            Complementos _DatosComplementos = new Complementos();

            using (SqlConnection conn = new SqlConnection(_DatosComplementos.ConnString()))
            {
                try
                {
                    using (SqlCommand myCommand = new SqlCommand())
                    {
                        myCommand.Connection = conn;
                        myCommand.CommandText = "sp_con_NEGOCIOS_PALAPINGA";
                        myCommand.CommandType = CommandType.StoredProcedure;
                        myCommand.Parameters.Add("@NEGOCIO_ID", SqlDbType.Int).Value = negocioId;
                        myCommand.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;

                        conn.Open();

                        SqlDataReader drResult = myCommand.ExecuteReader();
                        drResult.Read();

                        if (drResult.HasRows)
                        {
                            entNegocio.NegocioEstadoId = (int)drResult["NEG_ESTADO_ID"];
                            entNegocio.NegocioEstadoNombre = drResult["ESTADO_NOMBRE"].ToString();
                        }

                        drResult.Close();
                    }
                    return entNegocio;
                }
                catch
                {
                    entNegocio = null;
                    return entNegocio;
                }
            }
        }


        /// <summary>
        /// Lists businesses filtered by a municipality name, returning summary fields, rating,
        /// state name and id per row. On an exception the list is replaced with null, so callers
        /// get either a complete list or null.
        /// </summary>
        public List<Negocios> ConsultaNegociosNuevos(string munNomb = "")
        {
            List<Negocios> lEntNegocios = new List<Negocios>();

            Complementos _DatosComplementos = new Complementos();

            using (SqlConnection conn = new SqlConnection(_DatosComplementos.ConnString()))
            {
                try
                {
                    using (SqlCommand myCommand = new SqlCommand())
                    {
                        myCommand.Connection = conn;
                        myCommand.CommandText = consultaNegocioNuevos;
                        myCommand.CommandType = CommandType.StoredProcedure;
                        // The municipality is sent by name as text here, whereas ConsultaNegocios
                        // sends a parameter of the same name as an int; the two calls go to
                        // different procedures, each with its own parameter type.
                        myCommand.Parameters.Add("@NEG_MUNICIPIO", SqlDbType.VarChar).Value = munNomb;
                        myCommand.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;

                        conn.Open();

                        SqlDataReader drResult = myCommand.ExecuteReader();
                        while (drResult.Read())
                        {
                            Negocios entNegocio = new Negocios();
                            entNegocio.NegocioNombre = drResult["NEG_NOMBRE"].ToString();
                            entNegocio.Rating = (decimal)drResult["NEG_RATING"];
                            entNegocio.Telefono = drResult["NEG_TELEFONO"].ToString();
                            entNegocio.Email = drResult["NEG_EMAIL"].ToString();
                            entNegocio.NegocioMunNombre = drResult["MUNICIPIO_NOMBRE"].ToString();
                            entNegocio.NegocioProvNombre = drResult["PROVINCIA_NOMBR"].ToString();

                            entNegocio.NegocioImporteAsosciadoVenta = (decimal)drResult["NEG_IMPORTE_ASOCIADO_VANTA"];

                            entNegocio.NegocioEstadoNombre = drResult["ESTADO_NOMBRE"].ToString();
                            entNegocio.NegocioId = (int)drResult["NEGOCIO_ID"];

                            lEntNegocios.Add(entNegocio);
                        }

                        drResult.Close();
                    }
                }
                catch
                {
                    // Discards any rows already read; the single return after the catch then
                    // yields null.
                    lEntNegocios = null;
                }
                return lEntNegocios;
            }
        }
        /// <summary>
        /// Looks up a business by email and password and returns it with profile, address, state
        /// and verification code. Returns null when no row matches or an exception occurs before
        /// the entity is created.
        /// </summary>
        public Negocios ConsultaNegociosLogin(string email, string pass)
        {
            Negocios entNegocio = null;

            Complementos _DatosComplementos = new Complementos();

            using (SqlConnection conn = new SqlConnection(_DatosComplementos.ConnString()))
            {
                try
                {
                    using (SqlCommand myCommand = new SqlCommand())
                    {
                        myCommand.Connection = conn;
                        myCommand.CommandText = consultaNegocioLogin;
                        myCommand.CommandType = CommandType.StoredProcedure;
                        // Password and email go to the procedure as typed parameters, so matching
                        // happens in the procedure; this method only checks whether any row came
                        // back.
                        myCommand.Parameters.Add("@NEG_PASSWORD", SqlDbType.VarChar).Value = pass;
                        myCommand.Parameters.Add("@NEG_EMAIL", SqlDbType.VarChar).Value = email;
                        myCommand.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;

                        conn.Open();

                        SqlDataReader drResult = myCommand.ExecuteReader();
                        drResult.Read();

                        if (drResult.HasRows)
                        {
                            // Created only after a row is confirmed, so the no-match result stays
                            // null; an exception after this point returns the object with only the
                            // fields set before the failure.
                            entNegocio = new Negocios();

                            entNegocio.NegocioNombre = drResult["NEG_NOMBRE"].ToString();
                            entNegocio.NegocioPosLong = (decimal)drResult["NEG_POSITION_LONG"];
                            entNegocio.NegocioposLat = (decimal)drResult["NEG_POSITION_LAT"];
                            entNegocio.NegocioDescrip = drResult["NEG_DESCRIPCION"].ToString();
                            entNegocio.NegocioEstadoId = (int)drResult["NEG_ESTADO_ID"];
                            entNegocio.NegocioId = (int)drResult["NEGOCIO_ID"];
                            if (drResult["NEG_LOGO"].ToString() != "")
                            {
                                entNegocio.NegocioLogo = (byte[])drResult["NEG_LOGO"];
                            }
                            entNegocio.TipoCatId = (int)drResult["TIPO_CAT_ID"];
                            entNegocio.Rating = (decimal)drResult["NEG_RATING"];
                            entNegocio.Telefono = drResult["NEG_TELEFONO"].ToString();
                            entNegocio.Email = drResult["NEG_EMAIL"].ToString();
                            entNegocio.FbWapp = drResult["NEG_FB_WAPP"].ToString();

                            entNegocio.AptoNum = drResult["APTO_NUM"].ToString();
                            entNegocio.CalleEntre1 = drResult["CALLE_1"].ToString();
                            entNegocio.CalleEntre2 = drResult["CALLE_2"].ToString();
                            entNegocio.CalleNombre = drResult["CALLE"].ToString();
                            entNegocio.Numero = drResult["NUMERO"].ToString();

                            entNegocio.PostLatitud = (decimal)drResult["DIR_LAT"];
                            entNegocio.PostLongitud = (decimal)drResult["DIR_LONG"];

                            entNegocio.NegocioEstadoId = (int)drResult["NEG_ESTADO_ID"];
                            entNegocio.NegocioEstadoNombre = drResult["ESTADO_NOMBRE"].ToString();
                            // The verification code is read as int and turned into its decimal
                            // text, so a stored 4821 becomes "4821"; leading zeros cannot survive
                            // this conversion.
                            entNegocio.NegicioCodigoVerfic = ((int)drResult["NEG_VER_CODE"]).ToString();

                        }

                        drResult.Close();
                    }
                    return entNegocio;
                }
                catch (Exception)
                {
                    return entNegocio;
                }
            }
        }
        /// <summary>
        /// Returns the stored verification code for a business as an int. Both "no row" and
        /// "exception" return 0, so 0 is also what a failed lookup looks like to the caller.
        /// </summary>
        public int ConsultaNegociosCodigoVerif(int negocioId)
        {
            int negCodVer = 0;

            Complementos _DatosComplementos = new Complementos();

            using (SqlConnection conn = new SqlConnection(_DatosComplementos.ConnString()))
            {
                try
                {
                    using (SqlCommand myCommand = new SqlCommand())
                    {
                        myCommand.Connection = conn;
                        myCommand.CommandText = consultaNegocioCodVer;
                        myCommand.CommandType = CommandType.StoredProcedure;
                        // No @ERR parameter is added here, unlike most calls in this class.
                        myCommand.Parameters.Add("@NEGOCIO_ID", SqlDbType.Int).Value = negocioId;

                        conn.Open();

                        SqlDataReader drResult = myCommand.ExecuteReader();
                        drResult.Read();

                        if (drResult.HasRows)
                        {
                            negCodVer = (int)drResult["NEG_VER_CODE"];
                        }

                        drResult.Close();
                    }
                    return negCodVer;
                }
                catch
                {
                    return negCodVer;
                }
            }
        }
        /// <summary>
        /// Lists every business the shared procedure returns when no filter parameters are sent,
        /// with profile, address and both copies of the state fields. On an exception it returns
        /// the rows read before the failure.
        /// </summary>
        public List<Negocios> ConsultaNegocios()
        {
            List<Negocios> lEntNegocios = new List<Negocios>();

            Complementos _DatosComplementos = new Complementos();

            using (SqlConnection conn = new SqlConnection(_DatosComplementos.ConnString()))
            {
                try
                {
                    using (SqlCommand myCommand = new SqlCommand())
                    {
                        myCommand.Connection = conn;
                        myCommand.CommandText = consultaNegocio;
                        myCommand.CommandType = CommandType.StoredProcedure;
                        myCommand.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;

                        conn.Open();

                        SqlDataReader drResult = myCommand.ExecuteReader();

                        while (drResult.Read())
                        {
                            Negocios entNegocio = new Negocios();

                            entNegocio.NegocioNombre = drResult["NEG_NOMBRE"].ToString();
                            entNegocio.NegocioPosLong = (decimal)drResult["NEG_POSITION_LONG"];
                            entNegocio.NegocioposLat = (decimal)drResult["NEG_POSITION_LAT"];
                            entNegocio.NegocioDescrip = drResult["NEG_DESCRIPCION"].ToString();
                            if (drResult["NEG_LOGO"].ToString() != "")
                            {
                                entNegocio.NegocioLogo = (byte[])drResult["NEG_LOGO"];
                            }
                            entNegocio.TipoCatId = (int)drResult["TIPO_CAT_ID"];
                            entNegocio.Rating = (decimal)drResult["NEG_RATING"];
                            entNegocio.Telefono = drResult["NEG_TELEFONO"].ToString();
                            entNegocio.Email = drResult["NEG_EMAIL"].ToString();
                            entNegocio.FbWapp = drResult["NEG_FB_WAPP"].ToString();
                            entNegocio.Token = drResult["TOKEN"].ToString();
                            entNegocio.AptoNum = drResult["APTO_NUM"].ToString();
                            entNegocio.CalleEntre1 = drResult["CALLE_1"].ToString();
                            entNegocio.CalleEntre2 = drResult["CALLE_2"].ToString();
                            entNegocio.CalleNombre = drResult["CALLE"].ToString();
                            entNegocio.Numero = drResult["NUMERO"].ToString();
                            entNegocio.PostLatitud = (decimal)drResult["DIR_LAT"];
                            entNegocio.PostLongitud = (decimal)drResult["DIR_LONG"];
                            entNegocio.NegocioEstadoId = (int)drResult["NEG_ESTADO_ID"];
                            entNegocio.NegocioEstadoNombre = drResult["ESTADO_NOMBRE"].ToString();

                            // Fills the "actual" state pair from the same columns as the pair
                            // above, so both are identical on load.
                            entNegocio.NegocioEstadoActualId = (int)drResult["NEG_ESTADO_ID"];
                            entNegocio.NegocioEstadoActualNombre = drResult["ESTADO_NOMBRE"].ToString();

                            lEntNegocios.Add(entNegocio);
                        }

                        drResult.Close();
                    }
                    return lEntNegocios;
                }
                catch
                {
                    return lEntNegocios;
                }
            }
        }
        /// <summary>
        /// Builds banner entries from rows that each pair a business with one image, keeping at
        /// most three images per business. Counting works on runs of consecutive rows with the same
        /// NegocioId, so it depends on the procedure returning each business's images next to each
        /// other. On an exception it returns the entries collected so far.
        /// </summary>
        public List<Negocios> ConsultaNegociosBanner(int paisId = 0, int provId = 0, string paisNombre = "", string provNombre = "")
        {
            List<Negocios> lEntNegocios = new List<Negocios>();

            Complementos _DatosComplementos = new Complementos();

            // cantImagenes counts images seen in the current run, negocioIdLeido is the id of the
            // row just read, and negocioIdControl is the id of the current run, with 0 meaning no
            // run has started yet.
            int cantImagenes = 0;
            int negocioIdLeido = 0;
            int negocioIdControl = 0;


            using (SqlConnection conn = new SqlConnection(_DatosComplementos.ConnString()))
            {
                try
                {
                    using (SqlCommand myCommand = new SqlCommand())
                    {
                        myCommand.Connection = conn;
                        myCommand.CommandText = consultaNegocioBanner;
                        myCommand.CommandType = CommandType.StoredProcedure;
                        myCommand.Parameters.Add("@PAIS_ID", SqlDbType.Int).Value = paisId;
                        myCommand.Parameters.Add("@PROV_ID", SqlDbType.Int).Value = provId;
                        myCommand.Parameters.Add("@PAIS_NOMB", SqlDbType.VarChar).Value = paisNombre;
                        myCommand.Parameters.Add("@PROV_NOMBRE", SqlDbType.VarChar).Value = provNombre;

                        conn.Open();

                        SqlDataReader drResult = myCommand.ExecuteReader();

                        while (drResult.Read())
                        {
                            Negocios entNegGeneral = new Negocios();

                            entNegGeneral.NegocioNombre = drResult["NEG_NOMBRE"].ToString();
                            entNegGeneral.NegocioId = (int)drResult["NEGOCIO_ID"];
                            entNegGeneral.Rating = (decimal)drResult["NEG_RATING"];
                            entNegGeneral.NegocioEstadoActualNombre = drResult["ESTADO_NOMBRE"].ToString();
                            // A NULL image prints as empty text and is skipped, so the entry is
                            // still added, only without image bytes.
                            if (drResult["IMAGEN"].ToString() != "")
                            {
                                entNegGeneral.NegocioImagen = (byte[])drResult["IMAGEN"];
                            }

                            negocioIdLeido = entNegGeneral.NegocioId;
                            // Stays in the current run when this is the first row or the id
                            // repeats. Trace for ids 7,7,7,7,9: the four 7s give counts 0,1,2,3,
                            // so the first three are added and the fourth is skipped; 9 goes to
                            // the else branch.
                            if (negocioIdControl == 0 || negocioIdControl == negocioIdLeido)
                            {
                                negocioIdControl = negocioIdLeido;
                                
                                if (cantImagenes < 3)
                                {
                                    // Rows beyond the third in a run are still read and counted,
                                    // just not added.
                                    lEntNegocios.Add(entNegGeneral);                                  
                                }

                                cantImagenes++;
                              
                            }
                            else
                            {
                                // A new id starts a new run: the counter resets to 0, so the first
                                // row of every run is always added and the count becomes 1. For
                                // ids 7,9,7 each 7 starts its own run, because only adjacent rows
                                // are grouped.
                                cantImagenes = 0;
                                negocioIdControl = negocioIdLeido;

                                if (cantImagenes < 3)
                                {
                                    lEntNegocios.Add(entNegGeneral);
                                }

                                cantImagenes++;
                            }


                        }

                        drResult.Close();
                    }
                    return lEntNegocios;
                }
                catch (Exception)
                {
                    return lEntNegocios;
                }
            }
        }
        /// <summary>
        /// Banner overload that takes only country and province names and returns NegociosBanner
        /// items, one per row, with no cap per business. Both id parameters go out as 0; on an
        /// exception it returns the items read so far.
        /// </summary>
        public List<NegociosBanner> ConsultaNegociosBanner(string paisNombre = "", string provNombre = "")
        {

            List<NegociosBanner> lEntNegocios = new List<NegociosBanner>();

            Complementos _DatosComplementos = new Complementos();

            using (SqlConnection conn = new SqlConnection(_DatosComplementos.ConnString()))
            {
                try
                {
                    using (SqlCommand myCommand = new SqlCommand())
                    {
                        myCommand.Connection = conn;
                        myCommand.CommandText = consultaNegocioBanner;
                        myCommand.CommandType = CommandType.StoredProcedure;
                        myCommand.Parameters.Add("@PAIS_ID", SqlDbType.Int).Value = 0;
                        myCommand.Parameters.Add("@PROV_ID", SqlDbType.Int).Value = 0;
                        myCommand.Parameters.Add("@PAIS_NOMB", SqlDbType.VarChar).Value = paisNombre;
                        myCommand.Parameters.Add("@PROV_NOMBRE", SqlDbType.VarChar).Value = provNombre;

                        conn.Open();

                        SqlDataReader drResult = myCommand.ExecuteReader();

                        while (drResult.Read())
                        {
                            NegociosBanner entNegocio = new NegociosBanner();

                            entNegocio.NegocioNombre = drResult["NEG_NOMBRE"].ToString();
                            entNegocio.NegocioId = (int)drResult["NEGOCIO_ID"];
                            entNegocio.Rating = (decimal)drResult["NEG_RATING"];
                            if (drResult["IMAGEN"].ToString() != "")
                            {
                                entNegocio.NegocioImagen = (byte[])drResult["IMAGEN"];
                            }

                            lEntNegocios.Add(entNegocio);
                        }

                        drResult.Close();
                    }
                    return lEntNegocios;
                }
                catch (Exception)
                {
                    return lEntNegocios;
                }
            }
        }
        /// <summary>
        /// Lists all category types with id, name and description. On an exception it returns the
        /// items read before the failure.
        /// </summary>
        public List<TipoCategoria> ConsultaTipoCategoria()
        {
            List<TipoCategoria> lTipoCat = new List<TipoCategoria>();

            Complementos _DatosComplementos = new Complementos();

            using (SqlConnection conn = new SqlConnection(_DatosComplementos.ConnString()))
            {
                try
                {
                    using (SqlCommand myCommand = new SqlCommand())
                    {
                        myCommand.Connection = conn;
                        myCommand.CommandText = consultaTipoCategoria;
                        myCommand.CommandType = CommandType.StoredProcedure;
                        myCommand.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;

                        conn.Open();

                        SqlDataReader drResult = myCommand.ExecuteReader();

                        while (drResult.Read())
                        {
                            TipoCategoria entTipoCategoria = new TipoCategoria();

                            entTipoCategoria.TipoCategoriaId = (int)drResult["TIPO_CAT_ID"];
                            entTipoCategoria.TipoCategoriaNombre = drResult["TIPO_CAT_NOMBRE"].ToString();
                            entTipoCategoria.TipoCategoriaDescr = drResult["TIPO_CAT_DESC"].ToString();

                            lTipoCat.Add(entTipoCategoria);
                        }

                        drResult.Close();
                    }
                    return lTipoCat;
                }
                catch
                {
                    return lTipoCat;
                }
            }
        }
        /// <summary>
        /// Loads one category type by id from the same procedure as the list overload. Returns an
        /// empty TipoCategoria when no row matches or when an exception occurs, filled from the
        /// first row otherwise.
        /// </summary>
        public TipoCategoria ConsultaTipoCategoria(int tipCatId)
        {
            TipoCategoria entTipoCategoria = new TipoCategoria();

            Complementos _DatosComplementos = new Complementos();

            using (SqlConnection conn = new SqlConnection(_DatosComplementos.ConnString()))
            {
                try
                {
                    using (SqlCommand myCommand = new SqlCommand())
                    {
                        myCommand.Connection = conn;
                        myCommand.CommandText = consultaTipoCategoria;
                        myCommand.CommandType = CommandType.StoredProcedure;
                        myCommand.Parameters.Add("@TIPO_CAT_ID", SqlDbType.Int).Value = tipCatId;
                        myCommand.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;

                        conn.Open();

                        SqlDataReader drResult = myCommand.ExecuteReader();
                        drResult.Read();
                        if (drResult.HasRows)
                        {
                            entTipoCategoria.TipoCategoriaId = (int)drResult["TIPO_CAT_ID"];
                            entTipoCategoria.TipoCategoriaNombre = drResult["TIPO_CAT_NOMBRE"].ToString();
                            entTipoCategoria.TipoCategoriaDescr = drResult["TIPO_CAT_DESC"].ToString();
                        }

                        drResult.Close();
                    }
                    return entTipoCategoria;
                }
                catch
                {
                    return entTipoCategoria;
                }
            }
        }

        /// <summary>
        /// Looks up the stored password and business name for an email. Returns an empty Negocios
        /// when there is no match or an exception occurs; otherwise Email is copied from the
        /// argument rather than from a column, so it keeps the caller's exact spelling.
        /// </summary>
        public Negocios ConsultaNegocioPass(string email)
        {
            Negocios entNegocio = new Negocios();

            Complementos _DatosComplementos = new Complementos();

            using (SqlConnection conn = new SqlConnection(_DatosComplementos.ConnString()))
            {
                try
                {
                    using (SqlCommand myCommand = new SqlCommand())
                    {
                        myCommand.Connection = conn;
                        myCommand.CommandText = "sp_con_NEGOCIOS_PASS";
                        myCommand.CommandType = CommandType.StoredProcedure;
                        myCommand.Parameters.Add("@NEG_EMAIL", SqlDbType.VarChar).Value = email;

                        conn.Open();

                        SqlDataReader drResult = myCommand.ExecuteReader();
                        drResult.Read();

                        if (drResult.HasRows)
                        {
                            entNegocio.NegicioPassword = drResult["NEG_PASSWORD"].ToString();
                            entNegocio.NegocioNombre = drResult["NEG_NOMBRE"].ToString();
                            entNegocio.Email = email;
                        }

                        drResult.Close();
                    }
                    return entNegocio;
                }
                catch (Exception)
                {
                    return entNegocio;
                }
            }
        }

        public int AgregarNegocio(Negocios entNegocio)
        {
            string error = string.Empty;
            int NegocioId = 0;

            Complementos _DatosComplementos = new Complementos();

            using (SqlConnection conn = new SqlConnection(_DatosComplementos.ConnString()))
            {
                try
                {
                    using (SqlCommand myCommand = new SqlCommand())
                    {
                        myCommand.Connection = conn;
                        myCommand.CommandText = agregaNegocio;
                        myCommand.CommandType = CommandType.StoredProcedure;
                        myCommand.Parameters.Add("@NEG_NOMBRE", SqlDbType.VarChar).Value = entNegocio.NegocioNombre;
                        // If NegocioLogo is null the parameter Value is null, which SqlClient
                        // sends as the parameter's default rather than as SQL NULL, so the call
                        // then depends on the procedure declaring a default for @NEG_LOGO.
                        myCommand.Parameters.Add("@NEG_LOGO", SqlDbType.Image).Value = entNegocio.NegocioLogo;
                        myCommand.Parameters.Add("@NEG_POSITION_LONG", SqlDbType.Decimal).Value = entNegocio.NegocioPosLong;
                        myCommand.Parameters.Add("@NEG_POSITION_LAT", SqlDbType.Decimal).Value = entNegocio.NegocioposLat;
                        myCommand.Parameters.Add("@NEG_DESCRIPCION", SqlDbType.VarChar).Value = entNegocio.NegocioDescrip;
                        myCommand.Parameters.Add("@TIPO_CAT_ID", SqlDbType.Int).Value = entNegocio.TipoCatId;
                        myCommand.Parameters.Add("@NEG_RATING", SqlDbType.Decimal).Value = entNegocio.Rating;
                        myCommand.Parameters.Add("@NEG_TELEFONO", SqlDbType.VarChar).Value = entNegocio.Telefono;
                        myCommand.Parameters.Add("@NEG_EMAIL", SqlDbType.VarChar).Value = entNegocio.Email;
                        myCommand.Parameters.Add("@NEG_FB_WAPP", SqlDbType.VarChar).Value = entNegocio.FbWapp;
                        myCommand.Parameters.Add("@NEG_PASSWORD", SqlDbType.VarChar).Value = entNegocio.NegicioPassword;
                        myCommand.Parameters.Add("@NEG_ESTADO_ID", SqlDbType.Int).Value = entNegocio.NegocioEstadoId;
                        myCommand.Parameters.Add("@NEG_IMPORTE_ASOCIADO_VANTA", SqlDbType.Decimal).Value = entNegocio.NegocioImporteAsosciadoVenta;
                        myCommand.Parameters.Add("@NEG_IMPORTE_INICIO_ENVIO", SqlDbType.Decimal).Value = entNegocio.NegocioImporteInicioEnvio;
                        myCommand.Parameters.Add("@NEG_IMPORT_INI_KM_SINCOSTO_EXT", SqlDbType.Decimal).Value = entNegocio.NegocioImpCantInicialKmSinCostoExt;
                        // The three location ids are always 0 and the location is passed by the
                        // name parameters below; the procedure receives both.
                        myCommand.Parameters.Add("@PAIS_ID_EX", SqlDbType.Int).Value = 0;
                        myCommand.Parameters.Add("@MUN_ID_EX", SqlDbType.Int).Value = 0;
                        myCommand.Parameters.Add("@PROV_ID_EX", SqlDbType.Int).Value = 0;
                        myCommand.Parameters.Add("@CALLE_EX", SqlDbType.VarChar).Value = entNegocio.CalleNombre;
                        myCommand.Parameters.Add("@CALLE_1_EX", SqlDbType.VarChar).Value = entNegocio.CalleEntre1;
                        myCommand.Parameters.Add("@CALLE_2_EX", SqlDbType.VarChar).Value = entNegocio.CalleEntre2;
                        myCommand.Parameters.Add("@NUMERO_EX", SqlDbType.VarChar).Value = entNegocio.Numero;
                        myCommand.Parameters.Add("@APTO_NUM_EX", SqlDbType.VarChar).Value = entNegocio.AptoNum;
                        myCommand.Parameters.Add("@DIR_LAT_EX", SqlDbType.Decimal).Value = entNegocio.PostLatitud;
                        myCommand.Parameters.Add("@DIR_LONG_EX", SqlDbType.Decimal).Value = entNegocio.PostLongitud;

                        myCommand.Parameters.Add("@PAIS_NOMB_EX", SqlDbType.VarChar).Value = entNegocio.PaisNombre;
                        myCommand.Parameters.Add("@MUN_NOMBRE_EX", SqlDbType.VarChar).Value = entNegocio.municipioNombre;
                        myCommand.Parameters.Add("@PROV_NOMBRE_EX", SqlDbType.VarChar).Value = entNegocio.ProvinciaNombre;

                        myCommand.Parameters.Add("@NEGOCIO_ID", SqlDbType.Int).Direction = ParameterDirection.Output;
                        myCommand.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;

                        conn.Open();
                        myCommand.ExecuteNonQuery();

                        error = myCommand.Parameters["@ERR"].Value.ToString();
                        // Unboxed directly from the output value: if the procedure leaves the id
                        // NULL the cast throws and the catch leaves the result at 0.
                        NegocioId = (int)myCommand.Parameters["@NEGOCIO_ID"].Value;
                    }
                }
                catch (SqlException ex)
                {
                    string dbError = ex.Message;
                }
                catch (Exception ex)
                {
                    string err = ex.Message;
                }
                return NegocioId;
            }
        }
        /// <summary>
        /// Inserts one image for a business and returns the new image id as text. On an exception
        /// it returns the exception message in the same string, so callers must check whether the
        /// result is numeric to tell a new id from an error.
        /// </summary>
        public string AgregaImagenesNegocios(NegocioImagenes negImagenes)
        {
            string error = string.Empty;
            string NegocioImagenId = string.Empty;

            Complementos _DatosComplementos = new Complementos();

            using (SqlConnection conn = new SqlConnection(_DatosComplementos.ConnString()))
            {
                try
                {
                    using (SqlCommand myCommand = new SqlCommand())
                    {
                        myCommand.Connection = conn;
                        myCommand.CommandText = agregaImagenesNegocio;
                        myCommand.CommandType = CommandType.StoredProcedure;
                        myCommand.Parameters.Add("@IMAGEN_DESC", SqlDbType.VarChar).Value = negImagenes.ImagenDescripcion;
                        myCommand.Parameters.Add("@IMAGEN", SqlDbType.Image).Value = negImagenes.NegocioImagen;
                        myCommand.Parameters.Add("@NEGOCIO_ID", SqlDbType.Int).Value = negImagenes.NegocioId;

                        myCommand.Parameters.Add("@NEG_IMAG_ID", SqlDbType.Int).Direction = ParameterDirection.Output;
                        myCommand.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;

                        conn.Open();
                        myCommand.ExecuteNonQuery();

                        error = myCommand.Parameters["@ERR"].Value.ToString();
                        // The output id is turned into text, so 15 becomes "15"; a NULL id prints
                        // as empty text without throwing.
                        NegocioImagenId = myCommand.Parameters["@NEG_IMAG_ID"].Value.ToString();
                    }
                }
                catch (SqlException ex)
                {
                    NegocioImagenId = ex.Message;
                }
                catch (Exception ex)
                {
                    NegocioImagenId = ex.Message;
                }
                return NegocioImagenId;
            }
        }
        public string ActualizaImagenesNegocios(NegocioImagenes negImagenes)
        {
            string error = string.Empty;

            Complementos _DatosComplementos = new Complementos();

            using (SqlConnection conn = new SqlConnection(_DatosComplementos.ConnString()))
            {
                try
                {
                    using (SqlCommand myCommand = new SqlCommand())
                    {
                        myCommand.Connection = conn;
                        myCommand.CommandText = actualizaImagenesNegocio;
                        myCommand.CommandType = CommandType.StoredProcedure;
                        myCommand.Parameters.Add("@IMAGEN_DESC", SqlDbType.VarChar).Value = negImagenes.ImagenDescripcion;
                        myCommand.Parameters.Add("@IMAGEN", SqlDbType.Image).Value = negImagenes.NegocioImagen;
                        myCommand.Parameters.Add("@NEGOCIO_ID", SqlDbType.Int).Value = negImagenes.NegocioId;
                        myCommand.Parameters.Add("@NEG_IMAG_ID", SqlDbType.Int).Value = negImagenes.NegocioImagenId;
                        myCommand.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;

                        conn.Open();
                        myCommand.ExecuteNonQuery();

                        error = myCommand.Parameters["@ERR"].Value.ToString();
                    }
                }
                catch (SqlException ex)
                {
                    error = ex.Message;
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                }
                return error;
            }
        }
        public string ActualizaNegocioRating(int negId, decimal rating)
        {
            string error = string.Empty;

            Complementos _DatosComplementos = new Complementos();

            using (SqlConnection conn = new SqlConnection(_DatosComplementos.ConnString()))
            {
                try
                {
                    using (SqlCommand myCommand = new SqlCommand())
                    {
                        myCommand.Connection = conn;
                        myCommand.CommandText = actualizaNegocioRating;
                        myCommand.CommandType = CommandType.StoredProcedure;
                        myCommand.Parameters.Add("@NEGOCIO_ID", SqlDbType.Int).Value = negId;
                        // The decimal goes out with no explicit precision or scale set on the
                        // parameter.
                        myCommand.Parameters.Add("@NEG_RATING", SqlDbType.Decimal).Value = rating;
                        myCommand.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;

                        conn.Open();
                        myCommand.ExecuteNonQuery();

                        error = myCommand.Parameters["@ERR"].Value.ToString();
                    }
                }
                catch (SqlException ex)
                {
                    error = ex.Message;
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                }
                return error;
            }
        }
        /// <summary>
        /// Stores a new verification code for a business. Returns 0 after the procedure runs and -1
        /// on any exception; there is no output parameter, so 0 only means no exception was thrown.
        /// </summary>
        public int ActulizaNegocioCodVerif(int negId, int codVer)
        {
            string error = string.Empty;
            int negCodVer = 0;

            Complementos _DatosComplementos = new Complementos();

            using (SqlConnection conn = new SqlConnection(_DatosComplementos.ConnString()))
            {
                try
                {
                    using (SqlCommand myCommand = new SqlCommand())
                    {
                        myCommand.Connection = conn;
                        myCommand.CommandText = actualizaNegocioCodVer;
                        myCommand.CommandType = CommandType.StoredProcedure;
                        myCommand.Parameters.Add("@NEGOCIO_ID", SqlDbType.Int).Value = negId;
                        myCommand.Parameters.Add("@NEG_VER_CODE", SqlDbType.Int).Value = codVer;

                        conn.Open();
                        myCommand.ExecuteNonQuery();
                    }
                }
                catch (SqlException ex)
                {
                    error = ex.Message;
                    negCodVer = -1;
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                    negCodVer = -1;
                }
                return negCodVer;
            }
        }
        public string ActulizaCostoAsocVent(int negId, decimal impAsocVent)
        {
            string error = string.Empty;

            Complementos _DatosComplementos = new Complementos();

            using (SqlConnection conn = new SqlConnection(_DatosComplementos.ConnString()))
            {
                try
                {
                    using (SqlCommand myCommand = new SqlCommand())
                    {
                        myCommand.Connection = conn;
                        myCommand.CommandText = actualizaNegocioCostoAsocVent;
                        myCommand.CommandType = CommandType.StoredProcedure;
                        myCommand.Parameters.Add("@NEGOCIO_ID", SqlDbType.Int).Value = negId;
                        myCommand.Parameters.Add("@NEG_IMPORTE_ASOCIADO_VANTA", SqlDbType.Decimal).Value = impAsocVent;
                        myCommand.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;

                        conn.Open();
                        myCommand.ExecuteNonQuery();

                        error = myCommand.Parameters["@ERR"].Value.ToString();
                    }
                }
                catch (SqlException ex)
                {
                    error = ex.Message;
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                }
                return error;
            }
        }
        public string ActulizaNegocio(Negocios entNegocio)
        {
            string error = string.Empty;
            string errorCommit = "";

            Complementos _DatosComplementos = new Complementos();

            using (SqlConnection conn = new SqlConnection(_DatosComplementos.ConnString()))
            {
                try
                {
                    using (SqlCommand myCommand = new SqlCommand())
                    {
                        myCommand.Connection = conn;
                        myCommand.CommandText = actualizaNegocio;
                        myCommand.CommandType = CommandType.StoredProcedure;
                        myCommand.Parameters.Add("@NEG_NOMBRE", SqlDbType.VarChar).Value = entNegocio.NegocioNombre;
                        // As on insert, a null logo leaves Value null, which SqlClient sends as
                        // the parameter default rather than SQL NULL.
                        myCommand.Parameters.Add("@NEG_LOGO", SqlDbType.Image).Value = entNegocio.NegocioLogo;
                        myCommand.Parameters.Add("@NEG_POSITION_LONG", SqlDbType.Decimal).Value = entNegocio.NegocioPosLong;
                        myCommand.Parameters.Add("@NEG_POSITION_LAT", SqlDbType.Decimal).Value = entNegocio.NegocioposLat;
                        myCommand.Parameters.Add("@NEG_DESCRIPCION", SqlDbType.VarChar).Value = entNegocio.NegocioDescrip;
                        myCommand.Parameters.Add("@TIPO_CAT_ID", SqlDbType.Int).Value = entNegocio.TipoCatId;
                        myCommand.Parameters.Add("@NEG_RATING", SqlDbType.Decimal).Value = entNegocio.Rating;
                        myCommand.Parameters.Add("@NEG_TELEFONO", SqlDbType.VarChar).Value = entNegocio.Telefono;
                        myCommand.Parameters.Add("@NEG_EMAIL", SqlDbType.VarChar).Value = entNegocio.Email;
                        myCommand.Parameters.Add("@NEG_FB_WAPP", SqlDbType.VarChar).Value = entNegocio.FbWapp;
                        myCommand.Parameters.Add("@NEG_IMPORTE_ASOCIADO_VANTA", SqlDbType.Decimal).Value = entNegocio.NegocioImporteAsosciadoVenta;
                        myCommand.Parameters.Add("@NEG_IMPORTE_INICIO_ENVIO", SqlDbType.Decimal).Value = entNegocio.NegocioImporteInicioEnvio;
                        myCommand.Parameters.Add("@NEG_IMPORT_INI_KM_SINCOSTO_EXT", SqlDbType.Decimal).Value = entNegocio.NegocioImpCantInicialKmSinCostoExt;
                        myCommand.Parameters.Add("@PAIS_ID_EX", SqlDbType.Int).Value = 0;
                        myCommand.Parameters.Add("@MUN_ID_EX", SqlDbType.Int).Value = 0;
                        myCommand.Parameters.Add("@PROV_ID_EX", SqlDbType.Int).Value = 0;
                        myCommand.Parameters.Add("@CALLE_EX", SqlDbType.VarChar).Value = entNegocio.CalleNombre;
                        myCommand.Parameters.Add("@CALLE_1_EX", SqlDbType.VarChar).Value = entNegocio.CalleEntre1;
                        myCommand.Parameters.Add("@CALLE_2_EX", SqlDbType.VarChar).Value = entNegocio.CalleEntre2;
                        myCommand.Parameters.Add("@NUMERO_EX", SqlDbType.VarChar).Value = entNegocio.Numero;
                        myCommand.Parameters.Add("@APTO_NUM_EX", SqlDbType.VarChar).Value = entNegocio.AptoNum;
                        myCommand.Parameters.Add("@DIR_LAT_EX", SqlDbType.Decimal).Value = entNegocio.PostLatitud;
                        myCommand.Parameters.Add("@DIR_LONG_EX", SqlDbType.Decimal).Value = entNegocio.PostLongitud;
                        myCommand.Parameters.Add("@NEG_PASSWORD", SqlDbType.VarChar).Value = entNegocio.NegicioPassword;

                        myCommand.Parameters.Add("@PAIS_NOMB_EX", SqlDbType.VarChar).Value = entNegocio.PaisNombre;
                        myCommand.Parameters.Add("@MUN_NOMBRE_EX", SqlDbType.VarChar).Value = entNegocio.municipioNombre;
                        myCommand.Parameters.Add("@PROV_NOMBRE_EX", SqlDbType.VarChar).Value = entNegocio.ProvinciaNombre;

                        myCommand.Parameters.Add("@NEGOCIO_ID", SqlDbType.Int).Value = entNegocio.NegocioId;
                        // This procedure reports through @ERR_EX, not @ERR like most calls here;
                        // the name must match the procedure's declared parameter.
                        myCommand.Parameters.Add("@ERR_EX", SqlDbType.Int).Direction = ParameterDirection.Output;

                        conn.Open();
                        myCommand.ExecuteNonQuery();

                        error = myCommand.Parameters["@ERR_EX"].Value.ToString();
                        // Maps "0" to success by leaving errorCommit empty; a returned 3, for
                        // example, becomes "3".
                        if (error != "0")
                        {
                            errorCommit = error;                            
                        }
                    }
                }
                catch (SqlException ex)
                {
                   error = ex.Message;
                   errorCommit = error;
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                    errorCommit = error;                    
                }
                return errorCommit;
            }
        }
        public string AbrirCerrarNegocio(DateTime ahora)
        {
            string error = "0";

            Complementos _DatosComplementos = new Complementos();

            using (SqlConnection conn = new SqlConnection(_DatosComplementos.ConnString()))
            {
                try
                {
                    using (SqlCommand myCommand = new SqlCommand())
                    {
                        myCommand.Connection = conn;
                        myCommand.CommandText = abreCierraNegocio;
                        myCommand.CommandType = CommandType.StoredProcedure;
                        // Only the time part is sent as a SQL time: 18:45:10 on any day becomes
                        // 18:45:10, so the date of ahora has no effect.
                        myCommand.Parameters.Add("@AHORA", SqlDbType.Time).Value = ahora.TimeOfDay;
                        myCommand.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;

                        conn.Open();
                        myCommand.ExecuteNonQuery();

                    }
                }
                catch (SqlException ex)
                {
                    error = ex.Message;
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                }
                return error;
            }
        }
        /// <summary>
        /// Adds an open and close schedule row for a business. Returns "0" when no exception
        /// occurs, the exception message otherwise.
        /// </summary>
        public string AgregoHorarioAbrirCerrarNegocio(EntidadesAbrirCerrarNegocios entAbrCerr)
        {
            string error = "0";

            Complementos _DatosComplementos = new Complementos();

            using (SqlConnection conn = new SqlConnection(_DatosComplementos.ConnString()))
            {
                try
                {
                    using (SqlCommand myCommand = new SqlCommand())
                    {
                        myCommand.Connection = conn;
                        myCommand.CommandText = agregaHorarioAbreCierraNegocio;
                        myCommand.CommandType = CommandType.StoredProcedure;
                        // Both times go out as full SQL datetime values, date included, whereas
                        // the update method below sends only the time of day as SQL time; the
                        // procedures receive different types for the same parameter names.
                        myCommand.Parameters.Add("@HORA_ACTIVAR", SqlDbType.DateTime).Value = entAbrCerr.AbrirTime;
                        myCommand.Parameters.Add("@HORA_DESACTIVAR", SqlDbType.DateTime).Value = entAbrCerr.CerrarTime;
                        myCommand.Parameters.Add("@NEGOCIO_ID", SqlDbType.Int).Value = entAbrCerr.NegocioId;

                        conn.Open();
                        myCommand.ExecuteNonQuery();
                    }
                }
                catch (SqlException ex)
                {
                    error = ex.Message;
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                }
                return error;
            }
        }
        /// <summary>
        /// Updates one schedule row, identified by NEG_HORA_ID, with new open and close times.
        /// Returns "0" when no exception occurs, the exception message otherwise.
        /// </summary>
        public string ActualizaHorarioAbrirCerrarNegocio(EntidadesAbrirCerrarNegocios entAbrCerr)
        {
            string error = "0";

            Complementos _DatosComplementos = new Complementos();

            using (SqlConnection conn = new SqlConnection(_DatosComplementos.ConnString()))
            {
                try
                {
                    using (SqlCommand myCommand = new SqlCommand())
                    {
                        myCommand.Connection = conn;
                        myCommand.CommandText = actualizaCerrarNegocio;
                        myCommand.CommandType = CommandType.StoredProcedure;
                        myCommand.Parameters.Add("@NEG_HORA_ID", SqlDbType.Int).Value = entAbrCerr.NegocioHoraId;
                        // TimeOfDay drops the date, so 08:00 on any day is stored as 08:00:00.
                        myCommand.Parameters.Add("@HORA_ACTIVAR", SqlDbType.Time).Value = entAbrCerr.AbrirTime.TimeOfDay;
                        myCommand.Parameters.Add("@HORA_DESACTIVAR", SqlDbType.Time).Value = entAbrCerr.CerrarTime.TimeOfDay;
                        myCommand.Parameters.Add("@NEGOCIO_ID", SqlDbType.Int).Value = entAbrCerr.NegocioId;

                        conn.Open();
                        myCommand.ExecuteNonQuery();
                    }
                }
                catch (SqlException ex)
                {
                    error = ex.Message;
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                }
                return error;
            }
        }

        /// <summary>
        /// Sets the state of a business and returns 0 when the procedure runs and -1 on any
        /// exception; this overload shares its name with the full update, differing only in its
        /// parameters and int result.
        /// </summary>
        public int ActulizaNegocio(int negId, int negEstadoId)
        {
            string error = string.Empty;
            int retVal = 0;

            Complementos _DatosComplementos = new Complementos();

            using (SqlConnection conn = new SqlConnection(_DatosComplementos.ConnString()))
            {
                try
                {
                    using (SqlCommand myCommand = new SqlCommand())
                    {
                        myCommand.Connection = conn;
                        myCommand.CommandText = actualizaNegocioEstado;
                        myCommand.CommandType = CommandType.StoredProcedure;
                        myCommand.Parameters.Add("@NEGOCIO_ID", SqlDbType.Int).Value = negId;
                        myCommand.Parameters.Add("@NEG_ESTADO_ID", SqlDbType.Int).Value = negEstadoId;

                        conn.Open();
                        myCommand.ExecuteNonQuery();
                    }
                }
                catch (SqlException ex)
                {
                    error = ex.Message;
                    retVal = -1;
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                    retVal = -1;               
                }
                return retVal;
            }
        }
        public int EliminaImagenesNegocio(int imagenId)
        {
            string error = string.Empty;
            int retVal = 0;

            Complementos _DatosComplementos = new Complementos();

            using (SqlConnection conn = new SqlConnection(_DatosComplementos.ConnString()))
            {
                try
                {
                    using (SqlCommand myCommand = new SqlCommand())
                    {
                        myCommand.Connection = conn;
                        myCommand.CommandText = eliminaImagenesNegocio;
                        myCommand.CommandType = CommandType.StoredProcedure;
                        myCommand.Parameters.Add("@NEG_IMAG_ID", SqlDbType.Int).Value = imagenId;
                        myCommand.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;

                        conn.Open();
                        myCommand.ExecuteNonQuery();

                        retVal = (int)myCommand.Parameters["@ERR"].Value;
                    }
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                    retVal = -1;

                }
                return retVal;
            }
        }
        public string EliminaHorario(int horarioId)
        {
            string error = string.Empty;

            Complementos _DatosComplementos = new Complementos();

            using (SqlConnection conn = new SqlConnection(_DatosComplementos.ConnString()))
            {
                try
                {
                    using (SqlCommand myCommand = new SqlCommand())
                    {
                        myCommand.Connection = conn;
                        myCommand.CommandText = eliminaCerrarNegocio;
                        myCommand.CommandType = CommandType.StoredProcedure;
                        myCommand.Parameters.Add("@NEG_HORA_ID", SqlDbType.Int).Value = horarioId;
                        myCommand.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;

                        conn.Open();
                        myCommand.ExecuteNonQuery();

                        error = myCommand.Parameters["@ERR"].Value.ToString();
                    }
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                }
                return error;
            }
        }

        /// <summary>
        /// Lists schedule rows with business name, phone and state, filtered by province name and
        /// business id, both always sent with empty text and 0 as their neutral values. On an
        /// exception it returns the rows read so far.
        /// </summary>
        public List<EntidadesAbrirCerrarNegocios> ConsultaHorariosNegocios(string provinciaNombre = "", int negocioId = 0)
        {
            List<EntidadesAbrirCerrarNegocios> lEntAbrCerr = new List<EntidadesAbrirCerrarNegocios>();

            Complementos _DatosComplementos = new Complementos();

            using (SqlConnection conn = new SqlConnection(_DatosComplementos.ConnString()))
            {
                try
                {
                    using (SqlCommand myCommand = new SqlCommand())
                    {
                        myCommand.Connection = conn;
                        myCommand.CommandText = consultaAbrirCerrarNegocio;
                        myCommand.CommandType = CommandType.StoredProcedure;
                        myCommand.Parameters.Add("@NEGOCIO_ID", SqlDbType.Int).Value = negocioId;
                        myCommand.Parameters.Add("@PROV_NOMBRE", SqlDbType.VarChar).Value = provinciaNombre;
                        myCommand.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;

                        conn.Open();

                        SqlDataReader drResult = myCommand.ExecuteReader();

                        while (drResult.Read())
                        {
                            EntidadesAbrirCerrarNegocios entAbrCerr = new EntidadesAbrirCerrarNegocios();

                            entAbrCerr.NegocioNombre = drResult["NEG_NOMBRE"].ToString();
                            // The time column is printed to text and parsed back: a value printing
                            // as 08:30:00 parses to 08:30 on the current date, so the date part of
                            // AbrirTime and CerrarTime is whatever day the query runs, not stored
                            // data. Text DateTime.Parse can't read throws and ends the list.
                            entAbrCerr.AbrirTime = DateTime.Parse(drResult["HORA_ACTIVAR"].ToString());
                            entAbrCerr.CerrarTime = DateTime.Parse(drResult["HORA_DESACTIVAR"].ToString());
                            entAbrCerr.NegocioId = (int)drResult["NEGOCIO_ID"];
                            entAbrCerr.NegocioHoraId = (int)drResult["NEG_HORA_ID"];
                            entAbrCerr.NegocioTelefono = drResult["NEG_TELEFONO"].ToString();
                            entAbrCerr.EstadoId = (int)drResult["NEG_ESTADO_ID"];
                            entAbrCerr.EstadoNombre = drResult["ESTADO_NOMBRE"].ToString();

                            lEntAbrCerr.Add(entAbrCerr);
                        }

                        drResult.Close();
                    }
                    return lEntAbrCerr;
                }
                catch (Exception)
                {
                    return lEntAbrCerr;
                }
            }
        }
          
        /// <summary>
        /// Lists businesses without logos, filtered by province name, business id, name search and
        /// a services-only flag, with shipping amounts and token per row. On an exception it
        /// returns the rows read before the failure.
        /// </summary>
        public List<Negocios> ConsultaNegociosProvinciasSinLogo(string provinciaNombre = "", int negocioId = 0, string busquedaNeg = "", bool soloServicios = false)
        {
            List<Negocios> lEntNegocios = new List<Negocios>();

            Complementos _DatosComplementos = new Complementos();

            using (SqlConnection conn = new SqlConnection(_DatosComplementos.ConnString()))
            {
                try
                {
                    using (SqlCommand myCommand = new SqlCommand())
                    {
                        myCommand.Connection = conn;
                        myCommand.CommandText = consultaNegociosProvinciasSinLogo;
                        myCommand.CommandType = CommandType.StoredProcedure;
                        myCommand.Parameters.Add("@NEGOCIO_ID", SqlDbType.Int).Value = negocioId;
                        myCommand.Parameters.Add("@PROV_NOMBRE", SqlDbType.VarChar).Value = provinciaNombre;
                        myCommand.Parameters.Add("@NEGOCIO_NOMBRE", SqlDbType.VarChar).Value = busquedaNeg;
                        myCommand.Parameters.Add("@SOLO_SERVICIOS", SqlDbType.Bit).Value = soloServicios;
                        myCommand.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;

                        conn.Open();

                        SqlDataReader drResult = myCommand.ExecuteReader();

                        while (drResult.Read())
                        {
                            Negocios entNegocio = new Negocios();

                            entNegocio.NegocioNombre = drResult["NEG_NOMBRE"].ToString();
                            entNegocio.NegocioId = (int)drResult["NEGOCIO_ID"];
                            entNegocio.NegocioEstadoActualId = (int)drResult["NEG_ESTADO_ID"];
                            entNegocio.NegocioEstadoActualNombre = drResult["ESTADO_NOMBRE"].ToString();
                            entNegocio.Telefono = drResult["NEG_TELEFONO"].ToString();
                            // ProvinciaNombre and PaisNombre are filled from PROV_NOMBRE and
                            // PAIS_NOMB here, not the NegocioProvNombre or NegocioPaisNombre
                            // fields the other lookups use.
                            entNegocio.ProvinciaNombre = drResult["PROV_NOMBRE"].ToString();
                            entNegocio.PaisNombre = drResult["PAIS_NOMB"].ToString();
                            // The position fields are filled from the address coordinates DIR_LAT
                            // and DIR_LONG here, while the other lookups fill them from
                            // NEG_POSITION_LAT and NEG_POSITION_LONG, so the same properties carry
                            // different sources depending on which method loaded them.
                            entNegocio.NegocioposLat = (decimal)drResult["DIR_LAT"];
                            entNegocio.NegocioPosLong = (decimal)drResult["DIR_LONG"];
                            entNegocio.NegocioImporteAsosciadoVenta = (decimal)drResult["NEG_IMPORTE_ASOCIADO_VANTA"];
                            entNegocio.NegocioImpCantInicialKmSinCostoExt = (decimal)drResult["NEG_IMPORT_INI_KM_SINCOSTO_EXT"];
                            entNegocio.NegocioImporteInicioEnvio = (decimal)drResult["NEG_IMPORTE_INICIO_ENVIO"];
                            entNegocio.Token = drResult["TOKEN"].ToString();
                        
                            lEntNegocios.Add(entNegocio);
                        }

                        drResult.Close();
                    }
                    return lEntNegocios;
                }
                catch (Exception)
                {
                    return lEntNegocios;
                }
            }
        }

        /// <summary>
        /// Returns sales totals for one business as rows of an int FECHA value and a decimal
        /// amount, with the esDiaria flag sent as a SQL bit to choose the grouping. On an exception
        /// it returns the rows read so far.
        /// </summary>
        public List<NegociosVentas> ConsultaVentasDiariosMensuale(int negocioId, bool esDiaria = false)
        {
            List<NegociosVentas> lEntNegocios = new List<NegociosVentas>();

            Complementos _DatosComplementos = new Complementos();

            using (SqlConnection conn = new SqlConnection(_DatosComplementos.ConnString()))
            {
                try
                {
                    using (SqlCommand myCommand = new SqlCommand())
                    {
                        myCommand.Connection = conn;
                        myCommand.CommandText = consultaVentasDiariaMensual;
                        myCommand.CommandType = CommandType.StoredProcedure;
                        myCommand.Parameters.Add("@NEGOCIO_ID", SqlDbType.Int).Value = negocioId;
                        myCommand.Parameters.Add("@ES_DIARIA", SqlDbType.Bit).Value = esDiaria;
                        myCommand.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;

                        conn.Open();

                        SqlDataReader drResult = myCommand.ExecuteReader();

                        while (drResult.Read())
                        {
                            NegociosVentas negVentas = new NegociosVentas();

                            // FECHA is unboxed as int, so the procedure must return an integer in
                            // that column; a date or NULL there throws and ends the list at the
                            // previous row.
                            negVentas.HoraDia = (int)drResult["FECHA"];
                            negVentas.Importe = (decimal)drResult["IMPORTE"];

                            lEntNegocios.Add(negVentas);
                        }

                        drResult.Close();
                    }
                    return lEntNegocios;
                }
                catch (Exception)
                {
                    return lEntNegocios;
                }
            }
        }
    }
}
