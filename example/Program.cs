using System;
using PrideTro;
using TelteNix;

namespace Ejemplo
{
    /// <summary>
    /// Ejemplo de uso de la biblioteca: los paises, las provincias del primero y la version de la
    /// app de clientes. La conexion sale de los ajustes DB_* (arranca.sh los pone).
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var paises = new DatosPais().ConsultaPaises();
            if (paises == null)
            {
                Console.WriteLine("No se pudieron leer los paises.");
                return;
            }
            foreach (Pais pais in paises)
            {
                Console.WriteLine("Pais " + pais.PaisId + ": " + pais.PaisNombre);
            }
            if (paises.Count > 0)
            {
                foreach (Provincia provincia in new DatosProviancias().ConsultapProvincias(paises[0].PaisId))
                {
                    Console.WriteLine("  Provincia " + provincia.ProvinciaId + ": " + provincia.ProvinciaNombre);
                }
            }
            EntidadesEverDatosApp version = new DatosErverVersion().ConsultaVersionProducto(1);
            Console.WriteLine("Version " + version.EverNombreApp + " " + version.EverVersion + " del " + version.EverFechaRel.ToString("yyyy-MM-dd"));
        }
    }
}
