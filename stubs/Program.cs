// Sustituto de SQL Server (stubs/). No es SQL Server ni parte de la biblioteca: existe sólo para que
// las llamadas reales de System.Data.SqlClient de la biblioteca puedan correr aquí, y entrega cada
// llamada a un procedimiento almacenado a la función de PostgreSQL del mismo nombre.
// Este archivo: el programa; escucha en 127.0.0.1:PUERTO y atiende cada conexión en su propia tarea.
// Uso: dotnet SustitutoSqlServer.dll PUERTO   (PostgreSQL en PG_HOST:PG_PORT, por omisión 127.0.0.1:5432)

using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace SustitutoSqlServer
{
    internal static class ServidorTds
    {
        private static async Task<int> Main(string[] args)
        {
            if (args.Length != 1 || !int.TryParse(args[0], out int puerto))
            {
                Console.Error.WriteLine("Uso: dotnet SustitutoSqlServer.dll PUERTO");
                return 2;
            }
            TcpListener escucha = new TcpListener(IPAddress.Loopback, puerto);
            escucha.Start();
            Console.WriteLine("Sustituto de SQL Server escuchando en 127.0.0.1:" + puerto);
            while (true)
            {
                TcpClient cliente = await escucha.AcceptTcpClientAsync();
                cliente.NoDelay = true;
                _ = Task.Run(() => new Sesion(cliente).Atiende());
            }
        }
    }
}
