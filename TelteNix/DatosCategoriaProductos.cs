/*
 * Wraps three stored procedures for product categories: adding one, listing them for a business
 * id, and deleting one by id. Each call gets a connection string from Complementos, opens its own
 * SqlConnection, runs one procedure and disposes the connection, so the class keeps no state
 * between calls beyond the procedure names. Failures are reported differently by each method:
 * adding returns the id text ("0" if it fails), listing returns null, and deleting returns the
 * exception message in place of the @ERR value.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using PrideTro;

namespace TelteNix
{
    public class DatosCategoriaProductos
    {
        /// <summary>
        /// Procedure names, one per public method; they must match the procedures defined in the
        /// database.
        /// </summary>
        private const string agregaProdCategoria = "sp_add_PRODUCTOS_CATEGORIA";
        private const string consultaProdCategoria = "sp_con_PRODUCTOS_CATEGORIA";
        private const string eliminaCategoria = "sp_del_PRODUCTOS_CATEGORIA";


        public DatosCategoriaProductos()
        {
            Prelogin pre = new Prelogin("", "", "", "");
        }
        public string AgregarCategorias(int CatNegId, string CatProdNombre)
        {
            string Err = string.Empty;
            // Starts as "0" so the caller gets "0" when opening, executing or reading the outputs
            // throws before the id is read.
            string id = "0";
            Complementos complemento = new Complementos();
            string connectionString = complemento.ConnString();
            using (SqlConnection dbConnection = new SqlConnection(connectionString))
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = dbConnection;
                        cmd.CommandText = agregaProdCategoria;
                        cmd.CommandType = CommandType.StoredProcedure;
                        // The name is upper-cased in the current culture before it is stored, so
                        // "bebidas" is saved as "BEBIDAS"; a null name throws here and the method
                        // returns "0".
                        cmd.Parameters.Add("@CATEGORIA_NOMBRE", SqlDbType.VarChar).Value = CatProdNombre.ToUpper();
                        cmd.Parameters.Add("@CATEGORIA_NEG_ID", SqlDbType.Int).Value = CatNegId;
                        cmd.Parameters.Add("@CATEGORIA_ID", SqlDbType.Int).Direction = ParameterDirection.Output;
                        cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;

                        dbConnection.Open();
                        cmd.ExecuteNonQuery();
                        Err = cmd.Parameters["@ERR"].Value.ToString();
                        // If the procedure leaves the output unset its value is DBNull, whose
                        // ToString gives an empty string rather than "0".
                        id = cmd.Parameters["@CATEGORIA_ID"].Value.ToString();
                    }
                }
                catch (SqlException DbEx)
                {
                    // Database errors are caught and not rethrown, so control falls through to
                    // return id.
                    var error = DbEx.Message;
                }
                catch (Exception ex)
                {
                    var error = ex.Message;
                }
                return id;
            }
        }
        /// <summary>
        /// Obtiene las categorias
        /// </summary>
        public List<ProductosCategorias> ConsultaProdCategorias(int negId, int catId = 0, bool soloMonitor = false)
        {
            // Gets one element per row read, so a query with no matches returns an empty list, not
            // null.
            List<ProductosCategorias> ConsultaCatProd = new List<ProductosCategorias>();
            Complementos complemento = new Complementos();
            string connectionString = complemento.ConnString();
            using (SqlConnection dbConnection = new SqlConnection(connectionString))
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = dbConnection;
                        cmd.CommandText = consultaProdCategoria;
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@CATEGORIA_NEG_ID", SqlDbType.Int).Value = negId;
                        cmd.Parameters.Add("@CATEGORIA_ID", SqlDbType.Int).Value = catId;
                        cmd.Parameters.Add("@SOLO_MONITOR", SqlDbType.Bit).Value = soloMonitor;
                        cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                        dbConnection.Open();
                        SqlDataReader rdr = cmd.ExecuteReader();
                        while (rdr.Read())
                        {
                            ProductosCategorias ProdCat = new ProductosCategorias();
                            // Direct casts need non-null int columns; a DBNull throws, the catch
                            // below runs, and the whole result becomes null even if earlier rows
                            // were read.
                            ProdCat.CatgoriaProdId = (int)rdr["CATEGORIA_ID"];
                            ProdCat.CatProdNombre = rdr["CATEGORIA_NOMBRE"].ToString();
                            ProdCat.CatNegId = (int)rdr["CATEGORIA_NEG_ID"];
                            ConsultaCatProd.Add(ProdCat);
                            
                        }
                        // @ERR is declared as an output but its value is not read in this method.
                        rdr.Close();
                    }
                    return ConsultaCatProd;
                }
                catch
                {
                    // Any failure, including a failed connection, yields null, so callers must
                    // tell null apart from an empty list.
                    return null;
                }
            }
        }
        /// <summary>
        /// Elimina una categoria
        /// </summary>
        public string EliminaProdCategorias(int catId)
        {
            string Err = string.Empty;
            Complementos complemento = new Complementos();
            string connectionString = complemento.ConnString();
            using (SqlConnection dbConnection = new SqlConnection(connectionString))
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = dbConnection;
                        cmd.CommandText = eliminaCategoria;
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@CATEGORIA_ID", SqlDbType.Int).Value = catId;
                        cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                        dbConnection.Open();
                        cmd.ExecuteNonQuery();
                        // The @ERR output is returned as text on success; if the procedure leaves
                        // it unset this is an empty string.
                        Err = cmd.Parameters["@ERR"].Value.ToString();
                    }
                }
                catch (Exception e )
                {

                    // On an exception the message text is returned through the same string as the
                    // error code, so callers receive either the code or a message.
                    return  e.Message;
                }
                return Err;
            }
        }

    }
}
