using System;
using System.Text;

using System.IO;

namespace PrideTro
{
    /// <summary>
    /// Static process-wide settings. Every caller shares one value per property, and nothing guards
    /// concurrent writes.
    /// </summary>
    public static class EntidadesUtiles
    {
        private static string connString;
        private static string srvName;
        private static string usrLog;
        private static string usrPass;
        private static string nombreBaseDatos;

        /// <summary>
        /// ConnString is held apart from SrvName, UsrLog, UsrPass and NombreBaseDatos. None of
        /// these setters builds it from the others.
        /// </summary>
        public static string ConnString { get => connString; set => connString = value; }
        public static string SrvName { get => srvName; set => srvName = value; }
        public static string UsrLog { get => usrLog; set => usrLog = value; }
        public static string UsrPass { get => usrPass; set => usrPass = value; }
        public static string NombreBaseDatos { get => nombreBaseDatos; set => nombreBaseDatos = value; }
        public static int NegocioId { get; set; }
        public static string UrlBase { get; set; }
     



        /// <summary>
        /// Reads the whole content of a file into a byte array
        /// </summary>
        /// <param name="sPath"></param>
        /// <returns></returns>
        public static Byte[] ReadFile(string sPath)
        {
            //Initialize byte array with a null value initially.
            byte[] data = null;

            //Use FileInfo object to get file size.
            FileInfo fInfo = new FileInfo(sPath);
            // Throws FileNotFoundException here if the path does not exist, before the stream is
            // opened.
            long numBytes = fInfo.Length;

            //Open FileStream to read file
            using (System.IO.FileStream fStream = new
              System.IO.FileStream(sPath, System.IO.FileMode.Open,
              System.IO.FileAccess.Read))
            {
                //Use BinaryReader to read file stream into byte array.
                System.IO.BinaryReader br = new System.IO.BinaryReader(fStream);

                //When you use BinaryReader, you need to supply number of bytes 
                //to read from file.
                //In this case we want to read entire file. 
                //So supplying total number of bytes.
                data = br.ReadBytes((int)numBytes);
                // Returned inside the using block. The stream is still disposed when the method
                // exits.
                return data;
            }
        }
        /// <summary>
        /// Converts a fixed byte array through UTF-8, hex and Base64 and keeps none of the results.
        /// </summary>
        public static void fabrica()
        {
            //Create our bytes.
            byte[] array = new byte[] { 130, 200, 234, 23 };
            //First convert to a string using ENCODING.
            string result = System.Text.Encoding.UTF8.GetString(array); 
            //Then convert back to bytes with same ENCODING.
            byte[] original = System.Text.Encoding.UTF8.GetBytes(result); 
            //Convert the bytes into a string.
            string value = BitConverter.ToString(array);
            //Convert the string into an array and then you will have the same original array.
            string[] splitValues = value.Split('-');
            byte[] newArray = new byte[splitValues.Length];
            for (int i = 0; i < splitValues.Length; i++)
            {
                // Parses each two-digit hex pair that BitConverter produced, for example "82"
                // gives 130.
                newArray[i] = Convert.ToByte(splitValues[i], 16); // convert each hex value to a byte
            }
            //Convert the array of bytes to a Base64 string
            string base64String = Convert.ToBase64String(array);
            //Convert back to byte[]
            byte[] backToByteArray = Convert.FromBase64String(base64String);
        }
    }
}
