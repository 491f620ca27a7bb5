/*
 * Reads place data (municipality, province and country names, and GPS registration ids) from SQL
 * Server through stored procedures. Each public method gets a connection string from Complementos,
 * opens its own connection, binds parameters and runs one procedure. It copies only the first
 * returned row into a new result object and turns any exception into a null result. The methods
 * share no state, so they can be called in any order; the constants only name the procedures.
 */
using System.Data.SqlClient;
using PrideTro;

namespace TelteNix
{
    public class DatosMunicipios
    {
        const string consultaMunicipios = "sp_con_MUNICIPO";
        const string consultaGpsLocalidad = "sp_con_LOCALIDA_GPS_MUNICIPIO_PROVMUNPAIS";
        const string consultaAgregaGpsLocalidad = "sp_con_LOCALIDA_GPS";

        /// <summary>
        /// The Prelogin built here is held only in a local that goes out of scope when the
        /// constructor returns; no method of this class reads it.
        /// </summary>
        public DatosMunicipios()
        {
            Prelogin preLog = new Prelogin("", "", "", "");
        }

        /// <summary>
        /// Both ids default to 0, so a call with no arguments still sends both parameters, each
        /// with value 0. Only the three names from the first row are copied. With no row, the
        /// result is a Municipio whose names were never set; null comes back only when an exception
        /// is thrown.
        /// </summary>
        public Municipio ConsultaMunicipios(int usrIdMens = 0, int clntId = 0)
        {
            Municipio mun = new Municipio();
            Complementos con = new Complementos();

            using (SqlConnection cnn = new SqlConnection(con.ConnString()))
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = cnn;
                        cmd.CommandText = consultaMunicipios;
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        cmd.Parameters.Add("@DIR_MENSJ_ID", System.Data.SqlDbType.Int).Value = usrIdMens;
                        cmd.Parameters.Add("@DIR_CLNT_ID", System.Data.SqlDbType.Int).Value = clntId;
                        cmd.Parameters.Add("@ERR", System.Data.SqlDbType.Int).Direction = System.Data.ParameterDirection.Output;
                        cnn.Open();

                        SqlDataReader dataSet = cmd.ExecuteReader();

                        // Read advances to the first row, and HasRows is true whenever the result
                        // has any row. The check therefore skips the column reads when the
                        // procedure returns nothing, so that case does not throw.
                        dataSet.Read();
                        if (dataSet.HasRows)
                        {
                            mun.MunicipioNombre = dataSet["MUN_NOMBRE"].ToString();
                            mun.PaisNombre = dataSet["PAIS_NOMB"].ToString();
                            mun.ProvinciaNombre = dataSet["PROV_NOMBRE"].ToString();
                        }
                        dataSet.Close();
                    }
                    return mun;
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Copies both the id and the name from the first row. Because of the missing row check
        /// below, an empty result gives null here, while ConsultaMunicipios gives an empty object.
        /// </summary>
        public Municipio ConsultaMunicipio(int munId)
        {
            Municipio mun = new Municipio();
            Complementos con = new Complementos();

            using (SqlConnection cnn = new SqlConnection(con.ConnString()))
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = cnn;
                        cmd.CommandText = consultaMunicipios;
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        cmd.Parameters.Add("@MUNICIPIO_ID", System.Data.SqlDbType.Int).Value = munId;
                        cmd.Parameters.Add("@ERR", System.Data.SqlDbType.Int).Direction = System.Data.ParameterDirection.Output;
                        cnn.Open();

                        SqlDataReader dataSet = cmd.ExecuteReader();
                        dataSet.Read();

                        // There is no HasRows check here. With no row, indexing the reader throws,
                        // and the catch returns null, as it does for a database error.
                        mun.MunicipioId = (int)dataSet["MUNICIPIO_ID"];
                        mun.MunicipioNombre = dataSet["MUNICIPIO_NOMBRE"].ToString();

                        dataSet.Close();
                    }
                    return mun;
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Sends the three names as VarChar parameters and copies back the first returned row,
        /// including REG_GPS_ID. With no row, the caller gets a fresh object with no fields set; on
        /// any exception the caller gets null.
        /// </summary>
        public UbicacionGpsPaisProvMun AgregaUbicacionGps(UbicacionGpsPaisProvMun ubicacionGpsPaisProvMun)
        {
            UbicacionGpsPaisProvMun ubicacionGps = new UbicacionGpsPaisProvMun();
            Complementos con = new Complementos();

            using (SqlConnection cnn = new SqlConnection(con.ConnString()))
            {
                try
                {                    
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = cnn;
                        cmd.CommandText = consultaAgregaGpsLocalidad;
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        cmd.Parameters.Add("@MUNICIPIO", System.Data.SqlDbType.VarChar).Value = ubicacionGpsPaisProvMun.Municipio;
                        cmd.Parameters.Add("@PROVINCIA", System.Data.SqlDbType.VarChar).Value = ubicacionGpsPaisProvMun.Provincia;
                        cmd.Parameters.Add("@PAIS", System.Data.SqlDbType.VarChar).Value = ubicacionGpsPaisProvMun.Pais;
                        cmd.Parameters.Add("@ERR", System.Data.SqlDbType.Int).Direction = System.Data.ParameterDirection.Output;

                        cnn.Open();
                        SqlDataReader dataSet = cmd.ExecuteReader();
                        dataSet.Read();
                        if (dataSet.HasRows)
                        {
                            ubicacionGps.Municipio = dataSet["MUNICIPIO"].ToString();
                            ubicacionGps.Provincia = dataSet["PROVINCIA"].ToString();
                            ubicacionGps.Pais = dataSet["PAIS"].ToString();
                            // The direct int cast throws if REG_GPS_ID comes back as DBNull. The
                            // catch then sets the whole result to null, even though the three
                            // names were already copied.
                            ubicacionGps.RegGpsId = (int)dataSet["REG_GPS_ID"];
                        }
                    }
                }
                catch
                {
                    // Setting the variable to null, rather than returning here, lets the single
                    // return below serve both the success and the failure path. The using block
                    // still closes the connection either way.
                    ubicacionGps = null;
                }
                return ubicacionGps;
            }
        }

        /// <summary>
        /// Takes the same inputs and returns the same result shape as AgregaUbicacionGps, but runs
        /// the GPS lookup procedure instead. Callers can tell not found (an object with unset
        /// fields) from failed (null).
        /// </summary>
        public UbicacionGpsPaisProvMun ConsultaUbicacionGpsMunicipios(UbicacionGpsPaisProvMun ubicacionGpsPaisProvMun)
        {
            UbicacionGpsPaisProvMun ubicacionGpsMunicipios = new UbicacionGpsPaisProvMun();
            Complementos con = new Complementos();

            using (SqlConnection cnn = new SqlConnection(con.ConnString()))
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = cnn;
                        cmd.CommandText = consultaGpsLocalidad;
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        cmd.Parameters.Add("@MUNICIPIO", System.Data.SqlDbType.VarChar).Value = ubicacionGpsPaisProvMun.Municipio;
                        cmd.Parameters.Add("@PROVINCIA", System.Data.SqlDbType.VarChar).Value = ubicacionGpsPaisProvMun.Provincia;
                        cmd.Parameters.Add("@PAIS", System.Data.SqlDbType.VarChar).Value = ubicacionGpsPaisProvMun.Pais;
                        cmd.Parameters.Add("@ERR", System.Data.SqlDbType.Int).Direction = System.Data.ParameterDirection.Output;

                        cnn.Open();
                        SqlDataReader dataSet = cmd.ExecuteReader();
                        dataSet.Read();
                        if (dataSet.HasRows)
                        {
                            ubicacionGpsMunicipios.Municipio = dataSet["MUNICIPIO"].ToString();
                            ubicacionGpsMunicipios.Provincia = dataSet["PROVINCIA"].ToString();
                            ubicacionGpsMunicipios.Pais = dataSet["PAIS"].ToString();
                            // As in AgregaUbicacionGps, a DBNull REG_GPS_ID makes this cast throw,
                            // and the method then returns null.
                            ubicacionGpsMunicipios.RegGpsId = (int)dataSet["REG_GPS_ID"];
                        }
                    }
                }
                catch
                {
                    ubicacionGpsMunicipios = null;
                }
                return ubicacionGpsMunicipios;
            }
        }
    }
}
