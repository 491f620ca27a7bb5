using System;
using PrideTro;
using Xunit;

// Prelogin escribe la conexion en miembros estaticos de EntidadesUtiles: las pruebas van una a una.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pruebas
{
    /// <summary>
    /// Lo comun a las pruebas: todas comparten la base fresca que arranca.sh carga, y cada una
    /// crea sus propios datos con nombres que no se repiten entre pruebas ni entre corridas.
    /// </summary>
    public static class Ambiente
    {
        public static string Unico(string prefijo)
        {
            return prefijo + Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        /// <summary>
        /// Corre la llamada con una clave que la base rechaza, y luego devuelve la buena. El objeto
        /// Datos* se crea antes: su constructor vuelve a poner la clave de los ajustes.
        /// </summary>
        public static T SinAcceso<T>(Func<T> llamada)
        {
            string clave = EntidadesUtiles.UsrPass;
            EntidadesUtiles.UsrPass = clave + "x";
            try
            {
                return llamada();
            }
            finally
            {
                EntidadesUtiles.UsrPass = clave;
            }
        }
    }
}
