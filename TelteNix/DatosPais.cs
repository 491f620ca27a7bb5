/*
 * Reads countries from the database through one stored procedure and turns each row into a Pais
 * with an id, a name and an optional flag image. Both ConsultaPaises overloads open their own
 * connection using the string from Complementos and run the same procedure. They read the columns
 * PAIS_ID, PAIS_NOMBRE and BANDERA_ICO from each row. The list overload sends no country id, while
 * the single overload sends @PAIS_ID and reads only the first row. Either overload returns null
 * when anything throws, so callers must check for null.
 */
using PrideTro;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace TelteNix
{
    public class DatosPais
    {
        private const string consultaPais = "sp_con_PAIS";

        public DatosPais()
        {
            Prelogin prelogin = new Prelogin("", "", "", "");
        }

        public List<Pais> ConsultaPaises()
        {
            var listaPaises = new List<Pais>();
            var complemento = new Complementos();
            using (var conn = new SqlConnection(complemento.ConnString()))
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn; cmd.CommandText = consultaPais;
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        cmd.Parameters.Add("@ERR", System.Data.SqlDbType.Int).Direction
                            = System.Data.ParameterDirection.Output;
                        conn.Open();
                        SqlDataReader dr = cmd.ExecuteReader();
                        // Each row becomes a new Pais, added to the list in the order the reader
                        // returns the rows.
                        while (dr.Read())
                        {
                            var Pais = new Pais();
                            Pais.PaisId = (int)dr["PAIS_ID"];
                            Pais.PaisNombre = dr["PAIS_NOMBRE"].ToString();
                            // A NULL column arrives as DBNull, whose ToString is empty, so the
                            // byte[] cast is skipped and PaisBandera keeps its default.
                            if (dr["BANDERA_ICO"].ToString() != "")
                            {
                                Pais.PaisBandera = (byte[])dr["BANDERA_ICO"];
                            }
                            listaPaises.Add(Pais);
                        }
                        dr.Close();
                    }//cierra using command
                    return listaPaises;
                }
                catch (System.Exception)
                {

                    // Any failure, including a bad cast in the middle of the loop, returns null,
                    // so a failure is told apart from a complete list.
                    return null;
                }
            }//Cierra conn
        }

        /// <summary>
        /// Looks up one country by id and returns a default Pais when no row matches.
        /// </summary>
        public Pais ConsultaPaises(int paisId)
        {
            var Pais = new Pais();
            var complemento = new Complementos();
            using (var conn = new SqlConnection(complemento.ConnString()))
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn; cmd.CommandText = consultaPais;
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        cmd.Parameters.Add("@PAIS_ID", System.Data.SqlDbType.Int).Value = paisId;
                        cmd.Parameters.Add("@ERR", System.Data.SqlDbType.Int).Direction
                            = System.Data.ParameterDirection.Output;
                        conn.Open();
                        SqlDataReader dr = cmd.ExecuteReader();
                        // Read moves to the first row, and any further rows are ignored.
                        dr.Read();
                        // With no rows the new Pais is returned untouched, so a caller tells "not
                        // found" (an unfilled object) apart from failure (null).
                        if (!dr.HasRows) { return Pais; }

                        Pais.PaisId = (int)dr["PAIS_ID"];
                        Pais.PaisNombre = dr["PAIS_NOMBRE"].ToString();
                        // Same NULL check as in the list overload, so a country without a flag
                        // still loads.
                        if (dr["BANDERA_ICO"].ToString() != "")
                        {
                            Pais.PaisBandera = (byte[])dr["BANDERA_ICO"];
                        };

                        dr.Close();
                    }//cierra using command
                    return Pais;
                }
                catch (System.Exception)
                {

                    // On failure the caller gets null, not an object filled only in part.
                    return null;
                }
            }//Cierra conn
        }
    }
}
