// Sustituto de SQL Server (stubs/). No es SQL Server ni parte de la biblioteca: existe sólo para que
// las llamadas reales de System.Data.SqlClient de la biblioteca puedan correr aquí, y entrega cada
// llamada a un procedimiento almacenado a la función de PostgreSQL del mismo nombre.
// Este archivo: una conexión de cliente (paquetes TDS, PRELOGIN, LOGIN7, RPC) y su paso a PostgreSQL.

using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Npgsql;
using NpgsqlTypes;

namespace SustitutoSqlServer
{
    /// <summary>Un parámetro de una llamada RPC.</summary>
    internal sealed class ParametroRpc
    {
        public int Ordinal;
        public string Nombre;       // tal como lo mandó el cliente, p. ej. "@PAIS_ID"
        public bool EsSalida;
        public InfoTipo Tipo;
        public object Valor;        // null = NULL
    }

    /// <summary>Un argumento de la función de PostgreSQL.</summary>
    internal sealed class ArgumentoPg
    {
        public string Nombre;
        public string Tipo;
    }

    /// <summary>Atiende una conexión de cliente, de principio a fin.</summary>
    internal sealed class Sesion
    {
        private const byte PaqueteRespuesta = 0x04;
        private readonly TcpClient cliente;
        private NetworkStream flujo;
        private NpgsqlConnection conexion;
        private int tamPaquete = 4096;
        private byte numeroPaquete;

        public Sesion(TcpClient cliente)
        {
            this.cliente = cliente;
        }

        public void Atiende()
        {
            try
            {
                using (cliente)
                using (flujo = cliente.GetStream())
                {
                    while (true)
                    {
                        byte[] datos = LeeMensaje(out byte tipo);
                        if (datos == null)
                        {
                            return;
                        }
                        switch (tipo)
                        {
                            // The client's PRELOGIN options are never read: the reply always
                            // reports encryption as not supported and MARS as off. SQL Server
                            // negotiates encryption from what the client asks for.
                            case 0x12:
                                EnviaPrelogin();
                                break;
                            case 0x10:
                                // Credentials are checked only by opening a PostgreSQL connection
                                // with the same user, password and database. SQL Server checks
                                // them against its own logins.
                                if (!Login(datos))
                                {
                                    return;
                                }
                                break;
                            case 0x03:
                                Envia(AtiendeRpc(datos));
                                break;
                            // Attention is acknowledged at once with a DONE that carries the
                            // attention bit, and nothing is cancelled. Each RPC has already been
                            // answered in full before the next message is read.
                            case 0x06:
                                EscritorTds atencion = new EscritorTds();
                                atencion.Done(0xFD, 0x0020, 0, 0);
                                Envia(atencion);
                                break;
                            default:
                                // Every other message type gets an error, SQL batches included.
                                // SQL Server would run a batch.
                                EscritorTds error = new EscritorTds();
                                error.Error(50000, 1, 16, "El sustituto de SQL Server sólo atiende llamadas a procedimientos (RPC).", "");
                                error.Done(0xFD, 0x0002, 0, 0);
                                Envia(error);
                                break;
                        }
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
            {
                // el cliente cerró la conexión
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Sesión terminada por error: " + e);
            }
            finally
            {
                conexion?.Dispose();
            }
        }

        // ---------------------------------------------------------------- paquetes

        /// <summary>Lee un mensaje completo (varios paquetes hasta el bit EOM); null si el cliente cerró.</summary>
        private byte[] LeeMensaje(out byte tipo)
        {
            tipo = 0;
            byte[] cabecera = new byte[8];
            using (MemoryStream cuerpo = new MemoryStream())
            {
                while (true)
                {
                    if (flujo.ReadAtLeast(cabecera, 8, throwOnEndOfStream: false) < 8)
                    {
                        return null;
                    }
                    tipo = cabecera[0];
                    byte[] parte = new byte[BinaryPrimitives.ReadUInt16BigEndian(cabecera.AsSpan(2)) - 8];
                    if (flujo.ReadAtLeast(parte, parte.Length, throwOnEndOfStream: false) < parte.Length)
                    {
                        return null;
                    }
                    cuerpo.Write(parte);
                    if ((cabecera[1] & 0x01) != 0)
                    {
                        return cuerpo.ToArray();
                    }
                }
            }
        }

        /// <summary>Manda una respuesta partida en paquetes del tamaño negociado.</summary>
        private void Envia(EscritorTds escritor)
        {
            byte[] datos = escritor.ToArray();
            int porPaquete = tamPaquete - 8;
            int enviado = 0;
            do
            {
                int largo = Math.Min(porPaquete, datos.Length - enviado);
                bool ultimo = enviado + largo == datos.Length;
                byte[] paquete = new byte[largo + 8];
                paquete[0] = PaqueteRespuesta;
                paquete[1] = (byte)(ultimo ? 0x01 : 0x00);
                BinaryPrimitives.WriteUInt16BigEndian(paquete.AsSpan(2), (ushort)paquete.Length);
                BinaryPrimitives.WriteUInt16BigEndian(paquete.AsSpan(4), 51);
                paquete[6] = ++numeroPaquete;
                Buffer.BlockCopy(datos, enviado, paquete, 8, largo);
                flujo.Write(paquete);
                enviado += largo;
            }
            while (enviado < datos.Length);
        }

        // ---------------------------------------------------------------- PRELOGIN y LOGIN7

        private void EnviaPrelogin()
        {
            // opciones: VERSION, ENCRYPTION = ENCRYPT_NOT_SUP, INSTOPT, THREADID, MARS = 0
            byte[][] valores =
            {
                new byte[] { 16, 0, 0x03, 0xE8, 0, 0 },
                new byte[] { 0x02 },
                new byte[] { 0x00 },
                new byte[] { 0, 0, 0, 0 },
                new byte[] { 0x00 },
            };
            EscritorTds w = new EscritorTds();
            int desplazamiento = valores.Length * 5 + 1;
            for (int i = 0; i < valores.Length; i++)
            {
                w.Byte(i);
                w.Byte(desplazamiento >> 8);
                w.Byte(desplazamiento);
                w.Byte(0);
                w.Byte(valores[i].Length);
                desplazamiento += valores[i].Length;
            }
            w.Byte(0xFF);
            foreach (byte[] v in valores)
            {
                w.Bytes(v);
            }
            Envia(w);
        }

        private bool Login(byte[] d)
        {
            string Campo(int posicion)
            {
                int inicio = BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(posicion));
                int caracteres = BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(posicion + 2));
                return Encoding.Unicode.GetString(d, inicio, caracteres * 2);
            }

            int pedido = BinaryPrimitives.ReadInt32LittleEndian(d.AsSpan(8));
            string usuario = Campo(40);
            string baseDatos = Campo(68);
            // contraseña ofuscada: cada byte con los nibbles intercambiados y XOR 0xA5
            int inicioClave = BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(44));
            byte[] clave = new byte[BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(46)) * 2];
            for (int i = 0; i < clave.Length; i++)
            {
                int b = d[inicioClave + i] ^ 0xA5;
                clave[i] = (byte)((b << 4) | (b >> 4));
            }

            NpgsqlConnectionStringBuilder cadena = new NpgsqlConnectionStringBuilder
            {
                Host = Environment.GetEnvironmentVariable("PG_HOST") ?? "127.0.0.1",
                Port = int.Parse(Environment.GetEnvironmentVariable("PG_PORT") ?? "5432"),
                Username = usuario,
                Password = Encoding.Unicode.GetString(clave),
                Database = baseDatos.Length > 0 ? baseDatos : usuario,
                Pooling = true,
                ApplicationName = "SustitutoSqlServer",
            };
            EscritorTds w = new EscritorTds();
            try
            {
                conexion = new NpgsqlConnection(cadena.ConnectionString);
                conexion.Open();
            }
            catch (Exception e)
            {
                w.Error(18456, 1, 14, "Login failed for user '" + usuario + "'. " + e.Message, "");
                w.Done(0xFD, 0x0002, 0, 0);
                Envia(w);
                return false;
            }
            int tam = pedido >= 512 && pedido <= 32767 ? pedido : 4096;
            w.EnvChange(1, cadena.Database, "master");
            w.EnvChangeColacion();
            w.EnvChange(4, tam.ToString(), "4096");
            w.LoginAck();
            w.Done(0xFD, 0, 0, 0);
            Envia(w);
            tamPaquete = tam;
            return true;
        }

        // ---------------------------------------------------------------- RPC

        private EscritorTds AtiendeRpc(byte[] d)
        {
            EscritorTds w = new EscritorTds();
            string procedimiento = "";
            try
            {
                if (conexion == null)
                {
                    throw new InvalidOperationException("Llamada antes del login.");
                }
                LectorTds l = new LectorTds(d);
                l.Posicion = l.Int();   // ALL_HEADERS: su longitud total se incluye a sí misma
                int largoNombre = l.UShort();
                if (largoNombre == 0xFFFF)
                {
                    // Calls by procedure ID are refused here, while SQL Server accepts them.
                    throw new NotSupportedException("El sustituto no atiende procedimientos por número (ProcID).");
                }
                procedimiento = l.Unicode(largoNombre);
                // The option flags are read and ignored, while SQL Server acts on them.
                l.UShort();             // option flags
                List<ParametroRpc> parametros = new List<ParametroRpc>();
                // Parsing stops at the first batch separator, so only the first RPC of a batched
                // request runs. SQL Server runs every RPC in the batch.
                while (!l.Fin && l.Mira() != 0x80 && l.Mira() != 0xFF && l.Mira() != 0xFE)
                {
                    ParametroRpc p = new ParametroRpc { Ordinal = parametros.Count, Nombre = l.BVarChar() };
                    p.EsSalida = (l.Byte() & 0x01) != 0;
                    p.Tipo = l.LeeInfoTipo();
                    p.Valor = l.LeeValor(p.Tipo);
                    parametros.Add(p);
                }
                Ejecuta(procedimiento, parametros, w);
            }
            catch (Exception e)
            {
                string mensaje = e is PostgresException pg ? pg.MessageText : e.Message;
                Console.Error.WriteLine("Error en " + procedimiento + ": " + mensaje);
                w.Vacia();
                // Every PostgreSQL or parsing failure is reported as error 50000 with severity 16,
                // not with the number SQL Server would give that failure.
                w.Error(50000, 1, 16, mensaje, procedimiento);
                w.Done(0xFE, 0x0002, 0, 0);
            }
            return w;
        }

        private void Ejecuta(string procedimiento, List<ParametroRpc> parametros, EscritorTds w)
        {
            // Any schema or database prefix is dropped, and the function is always looked up
            // case-insensitively in the public schema. SQL Server resolves the name within the
            // schema it is given.
            string nombre = procedimiento.Split('.').Last().Trim('[', ']', '"');
            string funcion;
            bool esConjunto;
            List<ArgumentoPg> entradas = BuscaFuncion(nombre, out funcion, out esConjunto);

            using (NpgsqlCommand cmd = new NpgsqlCommand())
            {
                cmd.Connection = conexion;
                cmd.CommandTimeout = 0;
                StringBuilder sql = new StringBuilder("SELECT * FROM public.").Append(Cita(funcion)).Append('(');
                // NULL inputs are left out of the call, so the PostgreSQL function's own default
                // applies. In SQL Server an explicit NULL reaches the procedure as NULL.
                foreach (ParametroRpc p in parametros.Where(p => !p.EsSalida && p.Valor != null))
                {
                    string nombreArg = p.Nombre.TrimStart('@');
                    ArgumentoPg arg = entradas.FirstOrDefault(a => string.Equals(a.Nombre, nombreArg, StringComparison.OrdinalIgnoreCase));
                    if (arg == null)
                    {
                        throw new InvalidOperationException("La función " + funcion + " no tiene el argumento " + nombreArg + " (" + p.Nombre + ").");
                    }
                    cmd.Parameters.Add(ParametroNpgsql(p.Valor));
                    sql.Append(cmd.Parameters.Count > 1 ? ", " : "").Append(Cita(arg.Nombre))
                       .Append(" => $").Append(cmd.Parameters.Count).Append("::").Append(arg.Tipo);
                }
                cmd.CommandText = sql.Append(')').ToString();

                string[] columnas;
                Type[] tiposClr;
                string[] tiposPg;
                List<object[]> filas = new List<object[]>();
                using (NpgsqlDataReader lector = cmd.ExecuteReader())
                {
                    columnas = Enumerable.Range(0, lector.FieldCount).Select(lector.GetName).ToArray();
                    tiposClr = Enumerable.Range(0, lector.FieldCount).Select(lector.GetFieldType)
                        .Select(t => t == typeof(DateOnly) ? typeof(DateTime) : t == typeof(TimeOnly) ? typeof(TimeSpan) : t).ToArray();
                    tiposPg = Enumerable.Range(0, lector.FieldCount).Select(lector.GetDataTypeName).ToArray();
                    while (lector.Read())
                    {
                        object[] fila = new object[lector.FieldCount];
                        lector.GetValues(fila);
                        filas.Add(fila.Select(Normaliza).ToArray());
                    }
                }

                IEnumerable<ParametroRpc> salidas = parametros.Where(p => p.EsSalida);
                if (esConjunto)
                {
                    // Column types follow the PostgreSQL result: character columns are always
                    // nvarchar(max), and decimals are precision 38 with the largest scale seen in
                    // the rows. SQL Server reports the types the columns were declared with.
                    InfoTipo[] tipos = Enumerable.Range(0, columnas.Length).Select(i => TipoColumna(tiposClr[i], tiposPg[i], filas, i)).ToArray();
                    w.ColMetadata(columnas, tipos);
                    foreach (object[] fila in filas)
                    {
                        w.Fila(tipos, fila);
                    }
                    w.Done(0xFF, 0x0011, 0xC1, filas.Count);
                    // The return status is always 0, not the procedure's RETURN value. The output
                    // parameters of a set-returning function always come back NULL.
                    w.ReturnStatus(0);
                    foreach (ParametroRpc p in salidas)
                    {
                        w.ReturnValue(p.Ordinal, p.Nombre, p.Tipo, null);
                    }
                }
                else
                {
                    object[] fila = filas.FirstOrDefault();
                    w.ReturnStatus(0);
                    foreach (ParametroRpc p in salidas)
                    {
                        int i = Array.FindIndex(columnas, c => string.Equals(c, p.Nombre.TrimStart('@'), StringComparison.OrdinalIgnoreCase));
                        w.ReturnValue(p.Ordinal, p.Nombre, p.Tipo, fila != null && i >= 0 ? fila[i] : null);
                    }
                }
                w.Done(0xFE, 0, 0xE0, 0);
            }
        }

        /// <summary>Busca la función (esquema public, nombre sin distinguir mayúsculas) y sus argumentos de entrada.</summary>
        private List<ArgumentoPg> BuscaFuncion(string nombre, out string funcion, out bool esConjunto)
        {
            const string consulta =
                "SELECT p.proname, p.proretset, COALESCE(p.proargnames, '{}'::text[]), COALESCE(p.proargmodes::text[], '{}'::text[]), " +
                "ARRAY(SELECT format_type(t.oid_tipo, NULL) FROM unnest(COALESCE(p.proallargtypes, p.proargtypes::oid[])) " +
                "WITH ORDINALITY AS t(oid_tipo, n) ORDER BY t.n) " +
                "FROM pg_proc p JOIN pg_namespace s ON s.oid = p.pronamespace " +
                "WHERE s.nspname = 'public' AND lower(p.proname) = lower($1)";
            using (NpgsqlCommand cmd = new NpgsqlCommand(consulta, conexion))
            {
                cmd.Parameters.Add(new NpgsqlParameter { Value = nombre, NpgsqlDbType = NpgsqlDbType.Text });
                using (NpgsqlDataReader lector = cmd.ExecuteReader())
                {
                    if (!lector.Read())
                    {
                        throw new InvalidOperationException("Could not find stored procedure '" + nombre + "'.");
                    }
                    funcion = lector.GetString(0);
                    esConjunto = lector.GetBoolean(1);
                    string[] nombres = lector.GetFieldValue<string[]>(2);
                    string[] modos = lector.GetFieldValue<string[]>(3);
                    string[] tipos = lector.GetFieldValue<string[]>(4);
                    List<ArgumentoPg> entradas = new List<ArgumentoPg>();
                    for (int i = 0; i < tipos.Length && i < nombres.Length; i++)
                    {
                        string modo = modos.Length > i ? modos[i] : "i";
                        if (modo == "i" || modo == "b" || modo == "v")
                        {
                            entradas.Add(new ArgumentoPg { Nombre = nombres[i], Tipo = tipos[i] });
                        }
                    }
                    return entradas;
                }
            }
        }

        private static string Cita(string identificador)
        {
            return "\"" + identificador.Replace("\"", "\"\"") + "\"";
        }

        private static NpgsqlParameter ParametroNpgsql(object valor)
        {
            NpgsqlDbType tipo = valor switch
            {
                int => NpgsqlDbType.Integer,
                long => NpgsqlDbType.Bigint,
                bool => NpgsqlDbType.Boolean,
                decimal => NpgsqlDbType.Numeric,
                double => NpgsqlDbType.Double,
                DateTime => NpgsqlDbType.Timestamp,
                TimeSpan => NpgsqlDbType.Time,
                byte[] => NpgsqlDbType.Bytea,
                _ => NpgsqlDbType.Text,
            };
            return new NpgsqlParameter { Value = valor, NpgsqlDbType = tipo };
        }

        /// <summary>date y time llegan de Npgsql como DateOnly y TimeOnly: se pasan a DateTime y TimeSpan.</summary>
        private static object Normaliza(object valor)
        {
            return valor switch
            {
                DateOnly d => d.ToDateTime(TimeOnly.MinValue),
                TimeOnly t => t.ToTimeSpan(),
                _ => valor,
            };
        }

        /// <summary>El tipo TDS de una columna, elegido por el tipo de PostgreSQL para que los casts de C# valgan.</summary>
        private static InfoTipo TipoColumna(Type clr, string tipoPg, List<object[]> filas, int i)
        {
            return Type.GetTypeCode(clr) switch
            {
                TypeCode.Int16 or TypeCode.Int32 => new InfoTipo { Tipo = TipoTds.IntN, Longitud = 4 },
                TypeCode.Int64 => new InfoTipo { Tipo = TipoTds.IntN, Longitud = 8 },
                TypeCode.Boolean => new InfoTipo { Tipo = TipoTds.BitN, Longitud = 1 },
                TypeCode.DateTime => new InfoTipo { Tipo = TipoTds.DateTimeN, Longitud = 8 },
                TypeCode.Single or TypeCode.Double => new InfoTipo { Tipo = TipoTds.FltN, Longitud = 8 },
                TypeCode.Decimal => new InfoTipo
                {
                    Tipo = TipoTds.DecimalN, Longitud = 17, Precision = 38,
                    Escala = (byte)filas.Select(f => f[i] is decimal d ? d.Scale : 0).DefaultIfEmpty(0).Max(),
                },
                _ when clr == typeof(TimeSpan) && tipoPg.StartsWith("time", StringComparison.Ordinal)
                    => new InfoTipo { Tipo = TipoTds.TimeN, Escala = 7 },
                _ when clr == typeof(byte[]) => new InfoTipo { Tipo = TipoTds.BigVarBin, Longitud = TipoTds.Max },
                _ => new InfoTipo { Tipo = TipoTds.NVarChar, Longitud = TipoTds.Max },
            };
        }
    }
}
