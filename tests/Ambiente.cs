using System;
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
    }
}
