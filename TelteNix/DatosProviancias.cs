/*
 * Loads the provinces of one country through the stored procedure named in the constant below. The
 * constructor creates a Prelogin with no arguments, which sets the static connection settings in
 * EntidadesUtiles. ConsultapProvincias then connects with the string from Complementos.ConnString
 * and maps each returned row to a Provincia.
 */
using PrideTro;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
namespace TelteNix
{
    public class DatosProviancias
    {
        #region "VARIABLES"

        private const string consultaProviancias = "sp_con_PROVINCIAS";
        #endregion


        public DatosProviancias()
        {
            // The object is discarded. Its constructor overwrites the EntidadesUtiles settings
            // each time a DatosProviancias is created.
            Prelogin prelogin = new Prelogin();
        }

        public List<Provincia> ConsultapProvincias(int PaisId)
        {
            List<Provincia> listaProvincias = new List<Provincia>();
            Complementos complementos = new Complementos();

            using (SqlConnection conn = new SqlConnection(complementos.ConnString()))
            {

                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;
                        cmd.CommandText = consultaProviancias;
                        cmd.CommandType = CommandType.StoredProcedure;

                        cmd.Parameters.Add("@PAIS_ID", SqlDbType.Int).Value = PaisId; //INT
                        cmd.Parameters.Add("@ERR", SqlDbType.Int).Direction = ParameterDirection.Output;
                        conn.Open();
                        SqlDataReader sqlReader = cmd.ExecuteReader();

                        while (sqlReader.Read())
                        {
                            Provincia objProv = new Provincia();
                            // A DBNull in PAIS_ID or PROVINCIA_ID makes these casts throw, which
                            // jumps to the catch below.
                            objProv.PaisId = (int)sqlReader["PAIS_ID"];
                            objProv.ProvinciaId = (int)sqlReader["PROVINCIA_ID"];
                            objProv.ProvinciaNombre = sqlReader["PROVINCIA_NOMBR"].ToString();

                            listaProvincias.Add(objProv);
                        }
                        sqlReader.Close();
                    }
                    return listaProvincias;
                }
                catch (Exception ex)
                {
                    // Any failure returns the rows read so far, possibly none, so callers cannot
                    // tell an error from a country without provinces.
                    return listaProvincias;
                }
            }
        }
    }
}
