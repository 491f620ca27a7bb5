// Sustituto de SQL Server (stubs/). No es SQL Server ni parte de la biblioteca: existe sólo para que
// las llamadas reales de System.Data.SqlClient de la biblioteca puedan correr aquí, y entrega cada
// llamada a un procedimiento almacenado a la función de PostgreSQL del mismo nombre.
// Este archivo: los tipos de datos TDS (TYPE_INFO y valores), su lectura y su escritura.

using System;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Text;

namespace SustitutoSqlServer
{
    /// <summary>Códigos de tipo TDS que maneja el sustituto.</summary>
    internal static class TipoTds
    {
        public const byte Image = 0x22, Text = 0x23, IntN = 0x26, TimeN = 0x29, NText = 0x63, BitN = 0x68,
            DecimalN = 0x6A, NumericN = 0x6C, FltN = 0x6D, DateTimeN = 0x6F, BigVarBin = 0xA5,
            BigVarChar = 0xA7, NVarChar = 0xE7, Xml = 0xF1;

        public const int Max = 0xFFFF;

        /// <summary>Colación SQL_Latin1_General_CP1_CI_AS (LCID 0x0409, página de códigos 1252).</summary>
        public static readonly byte[] Colacion = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        public static readonly DateTime Base1900 = new DateTime(1900, 1, 1);

        private static Encoding latin;

        /// <summary>Codificación de los varchar: la página 1252 de la colación anunciada.</summary>
        public static Encoding Latin
        {
            get
            {
                if (latin == null)
                {
                    Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                    latin = Encoding.GetEncoding(1252);
                }
                return latin;
            }
        }
    }

    /// <summary>Un TYPE_INFO de TDS.</summary>
    internal sealed class InfoTipo
    {
        public byte Tipo;
        public int Longitud;      // longitud máxima declarada; 0xFFFF en los tipos (max) = PLP
        public byte Precision;
        public byte Escala;
        public byte[] Crudo;      // el TYPE_INFO tal como lo mandó el cliente

        public bool EsPlp
        {
            get
            {
                return Tipo == TipoTds.Xml || (Longitud == TipoTds.Max
                    && (Tipo == TipoTds.BigVarBin || Tipo == TipoTds.BigVarChar || Tipo == TipoTds.NVarChar));
            }
        }

        public bool EsLargoAntiguo => Tipo == TipoTds.Image || Tipo == TipoTds.Text || Tipo == TipoTds.NText;
    }

    /// <summary>Lee un mensaje TDS del cliente (little-endian).</summary>
    internal sealed class LectorTds
    {
        private readonly byte[] datos;
        public int Posicion;

        public LectorTds(byte[] datos)
        {
            this.datos = datos;
        }

        public bool Fin => Posicion >= datos.Length;

        public byte Mira() => datos[Posicion];

        public byte Byte() => datos[Posicion++];

        public ushort UShort() => (ushort)EnteroLE(2);

        public int Int() => (int)EnteroLE(4);

        public ulong ULong() => EnteroLE(8);

        public byte[] Bytes(int n)
        {
            byte[] b = datos.AsSpan(Posicion, n).ToArray();
            Posicion += n;
            return b;
        }

        public string Unicode(int caracteres) => Encoding.Unicode.GetString(Bytes(caracteres * 2));

        public string BVarChar() => Unicode(Byte());

        private ulong EnteroLE(int n)
        {
            ulong v = 0;
            for (int i = n - 1; i >= 0; i--)
            {
                v = (v << 8) | datos[Posicion + i];
            }
            Posicion += n;
            return v;
        }

        public InfoTipo LeeInfoTipo()
        {
            int inicio = Posicion;
            InfoTipo t = new InfoTipo { Tipo = Byte() };
            switch (t.Tipo)
            {
                case TipoTds.IntN:
                case TipoTds.BitN:
                case TipoTds.FltN:
                case TipoTds.DateTimeN:
                    t.Longitud = Byte();
                    break;
                case TipoTds.DecimalN:
                case TipoTds.NumericN:
                    t.Longitud = Byte();
                    t.Precision = Byte();
                    t.Escala = Byte();
                    break;
                case TipoTds.TimeN:
                    t.Escala = Byte();
                    break;
                case TipoTds.BigVarBin:
                    t.Longitud = UShort();
                    break;
                case TipoTds.BigVarChar:
                case TipoTds.NVarChar:
                    t.Longitud = UShort();
                    Bytes(5);
                    break;
                case TipoTds.Image:
                    t.Longitud = Int();
                    break;
                case TipoTds.Text:
                case TipoTds.NText:
                    t.Longitud = Int();
                    Bytes(5);
                    break;
                case TipoTds.Xml:
                    if (Byte() != 0)
                    {
                        BVarChar();
                        BVarChar();
                        Unicode(UShort());
                    }
                    break;
                default:
                    throw new NotSupportedException("Tipo TDS 0x" + t.Tipo.ToString("X2") + " no soportado por el sustituto.");
            }
            t.Crudo = datos[inicio..Posicion];
            return t;
        }

        /// <summary>Lee el valor de un parámetro RPC como tipo de C#; null si es NULL.</summary>
        public object LeeValor(InfoTipo t)
        {
            int n;
            switch (t.Tipo)
            {
                case TipoTds.IntN:
                    n = Byte();
                    if (n == 0)
                    {
                        return null;
                    }
                    long entero = (long)EnteroLE(n);
                    return n == 8 ? entero : n == 4 ? (int)entero : n == 2 ? (int)(short)entero : (object)(int)entero;
                case TipoTds.BitN:
                    n = Byte();
                    return n == 0 ? null : (object)(Byte() != 0);
                case TipoTds.FltN:
                    n = Byte();
                    if (n == 0)
                    {
                        return null;
                    }
                    return n == 4 ? BitConverter.Int32BitsToSingle(Int()) : BitConverter.Int64BitsToDouble((long)ULong());
                case TipoTds.DecimalN:
                case TipoTds.NumericN:
                    n = Byte();
                    if (n == 0)
                    {
                        return null;
                    }
                    bool positivo = Byte() == 1;
                    BigInteger magnitud = new BigInteger(Bytes(n - 1), isUnsigned: true);
                    return ADecimal(positivo ? magnitud : -magnitud, t.Escala);
                case TipoTds.DateTimeN:
                    n = Byte();
                    if (n == 0)
                    {
                        return null;
                    }
                    if (n == 4)
                    {
                        int diasCortos = UShort();
                        return TipoTds.Base1900.AddDays(diasCortos).AddMinutes(UShort());
                    }
                    int dias = Int();
                    long tercios = (uint)Int();
                    return TipoTds.Base1900.AddDays(dias).AddTicks((tercios * 100000 + 1) / 3);
                case TipoTds.TimeN:
                    n = Byte();
                    if (n == 0)
                    {
                        return null;
                    }
                    return TimeSpan.FromTicks((long)EnteroLE(n) * (long)Math.Pow(10, 7 - t.Escala));
                default:
                    byte[] b;
                    if (t.EsPlp)
                    {
                        b = LeePlp();
                    }
                    else if (t.EsLargoAntiguo)
                    {
                        n = Int();
                        b = n == -1 ? null : Bytes(n);
                    }
                    else
                    {
                        n = UShort();
                        b = n == 0xFFFF ? null : Bytes(n);
                    }
                    if (b == null || t.Tipo == TipoTds.BigVarBin || t.Tipo == TipoTds.Image)
                    {
                        return b;
                    }
                    if (t.Tipo == TipoTds.BigVarChar || t.Tipo == TipoTds.Text)
                    {
                        return TipoTds.Latin.GetString(b);
                    }
                    return Encoding.Unicode.GetString(b).TrimStart('\uFEFF');
            }
        }

        private byte[] LeePlp()
        {
            if (ULong() == ulong.MaxValue)
            {
                return null;
            }
            using (MemoryStream ms = new MemoryStream())
            {
                for (int trozo = Int(); trozo != 0; trozo = Int())
                {
                    ms.Write(datos, Posicion, trozo);
                    Posicion += trozo;
                }
                return ms.ToArray();
            }
        }

        private static decimal ADecimal(BigInteger valor, int escala)
        {
            bool negativo = valor.Sign < 0;
            BigInteger magnitud = BigInteger.Abs(valor);
            // An input with more digits than System.Decimal can hold loses its lowest digits
            // through rounding, or overflows, even though SQL Server keeps up to 38 digits.
            while (escala > 28 || magnitud.GetBitLength() > 96)
            {
                if (escala == 0)
                {
                    throw new OverflowException("Valor decimal fuera del rango de System.Decimal.");
                }
                magnitud = BigInteger.Divide(magnitud + 5, 10);
                escala--;
            }
            byte[] b = new byte[12];
            magnitud.TryWriteBytes(b, out _, isUnsigned: true);
            return new decimal(BitConverter.ToInt32(b, 0), BitConverter.ToInt32(b, 4), BitConverter.ToInt32(b, 8),
                negativo, (byte)escala);
        }
    }

    /// <summary>Escribe el flujo de tokens de una respuesta TDS.</summary>
    internal sealed class EscritorTds
    {
        private readonly MemoryStream ms = new MemoryStream();
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public byte[] ToArray() => ms.ToArray();

        public void Vacia() => ms.SetLength(0);

        public void Byte(int v) => ms.WriteByte((byte)v);

        public void UShort(int v) => EnteroLE(v, 2);

        public void Int(int v) => EnteroLE(v, 4);

        public void Long(long v) => EnteroLE(v, 8);

        public void Bytes(byte[] b) => ms.Write(b);

        public void BVarChar(string s)
        {
            s ??= "";
            Byte(s.Length);
            Bytes(Encoding.Unicode.GetBytes(s));
        }

        private void EnteroLE(long v, int n)
        {
            for (int i = 0; i < n; i++)
            {
                Byte((int)(v >> (8 * i)));
            }
        }

        /// <summary>Abre un token con longitud USHORT; devuelve dónde completarla con CierraToken.</summary>
        private int AbreToken(byte token)
        {
            Byte(token);
            UShort(0);
            return (int)ms.Position;
        }

        private void CierraToken(int inicio)
        {
            long fin = ms.Position;
            ms.Position = inicio - 2;
            UShort((int)(fin - inicio));
            ms.Position = fin;
        }

        public void EnvChange(byte tipo, string nuevo, string viejo)
        {
            int inicio = AbreToken(0xE3);
            Byte(tipo);
            BVarChar(nuevo);
            BVarChar(viejo);
            CierraToken(inicio);
        }

        public void EnvChangeColacion()
        {
            int inicio = AbreToken(0xE3);
            Byte(7);
            Byte(TipoTds.Colacion.Length);
            Bytes(TipoTds.Colacion);
            Byte(0);
            CierraToken(inicio);
        }

        public void LoginAck()
        {
            int inicio = AbreToken(0xAD);
            Byte(1);
            Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            // The login acknowledgement always presents the server as SQL Server with fixed
            // version bytes, whatever PostgreSQL server stands behind it.
            BVarChar("Microsoft SQL Server");
            Bytes(new byte[] { 16, 0, 0x03, 0xE8 });
            CierraToken(inicio);
        }

        public void Error(int numero, byte estado, byte clase, string mensaje, string procedimiento)
        {
            mensaje ??= "";
            int inicio = AbreToken(0xAA);
            Int(numero);
            Byte(estado);
            Byte(clase);
            UShort(mensaje.Length);
            Bytes(Encoding.Unicode.GetBytes(mensaje));
            // The server name is always SUSTITUTO and the line number is always 1. SQL Server
            // sends its instance name and the line that raised the error.
            BVarChar("SUSTITUTO");
            BVarChar(procedimiento);
            Int(1);
            CierraToken(inicio);
        }

        /// <summary>DONE (0xFD), DONEPROC (0xFE) o DONEINPROC (0xFF).</summary>
        public void Done(byte token, int estado, int comando, long filas)
        {
            Byte(token);
            UShort(estado);
            UShort(comando);
            Long(filas);
        }

        public void ReturnStatus(int valor)
        {
            Byte(0x79);
            Int(valor);
        }

        public void ReturnValue(int ordinal, string nombre, InfoTipo tipo, object valor)
        {
            Byte(0xAC);
            UShort(ordinal);
            BVarChar(nombre);
            Byte(0x01);
            Int(0);
            UShort(0x0001);
            if ((tipo.Tipo == TipoTds.DecimalN || tipo.Tipo == TipoTds.NumericN) && valor != null && valor is not DBNull)
            {
                // decimal de salida: la precisión y escala del valor, no las (quizá 0) que declaró el cliente
                decimal d = Convert.ToDecimal(valor, Inv);
                // The output type sent is always decimal of precision 38, whatever type the client
                // declared. SQL Server describes an output parameter with its declared type.
                tipo = new InfoTipo { Tipo = TipoTds.DecimalN, Longitud = 17, Precision = 38, Escala = Math.Max(tipo.Escala, d.Scale) };
                InfoTipoPropio(tipo);
            }
            else
            {
                Bytes(tipo.Crudo);
            }
            Valor(tipo, valor);
        }

        public void ColMetadata(string[] nombres, InfoTipo[] tipos)
        {
            Byte(0x81);
            UShort(nombres.Length);
            for (int i = 0; i < nombres.Length; i++)
            {
                Int(0);
                UShort(0x0001);
                InfoTipoPropio(tipos[i]);
                BVarChar(nombres[i]);
            }
        }

        public void Fila(InfoTipo[] tipos, object[] valores)
        {
            Byte(0xD1);
            for (int i = 0; i < tipos.Length; i++)
            {
                Valor(tipos[i], valores[i]);
            }
        }

        /// <summary>TYPE_INFO de las columnas que elige el sustituto.</summary>
        private void InfoTipoPropio(InfoTipo t)
        {
            Byte(t.Tipo);
            switch (t.Tipo)
            {
                case TipoTds.DecimalN:
                    Byte(t.Longitud);
                    Byte(t.Precision);
                    Byte(t.Escala);
                    break;
                case TipoTds.TimeN:
                    Byte(t.Escala);
                    break;
                case TipoTds.BigVarBin:
                    UShort(t.Longitud);
                    break;
                case TipoTds.NVarChar:
                    UShort(t.Longitud);
                    // Every nvarchar column is described with this one fixed collation, whatever
                    // the PostgreSQL column uses. SQL Server reports each column's own collation.
                    Bytes(TipoTds.Colacion);
                    break;
                default:
                    Byte(t.Longitud);
                    break;
            }
        }

        /// <summary>Escribe un valor con la forma del tipo dado (NULL si valor es null o DBNull).</summary>
        public void Valor(InfoTipo t, object valor)
        {
            if (valor is DBNull)
            {
                valor = null;
            }
            if (valor == null && !t.EsPlp && !t.EsLargoAntiguo && t.Tipo != TipoTds.BigVarBin
                && t.Tipo != TipoTds.BigVarChar && t.Tipo != TipoTds.NVarChar)
            {
                Byte(0);
                return;
            }
            switch (t.Tipo)
            {
                case TipoTds.IntN:
                    Byte(t.Longitud);
                    EnteroLE(Convert.ToInt64(valor, Inv), t.Longitud);
                    break;
                case TipoTds.BitN:
                    Byte(1);
                    Byte(Convert.ToBoolean(valor, Inv) ? 1 : 0);
                    break;
                case TipoTds.FltN:
                    Byte(t.Longitud);
                    if (t.Longitud == 4)
                    {
                        Int(BitConverter.SingleToInt32Bits(Convert.ToSingle(valor, Inv)));
                    }
                    else
                    {
                        Long(BitConverter.DoubleToInt64Bits(Convert.ToDouble(valor, Inv)));
                    }
                    break;
                case TipoTds.DecimalN:
                case TipoTds.NumericN:
                    int largo = t.Precision <= 9 ? 5 : t.Precision <= 19 ? 9 : t.Precision <= 28 ? 13 : 17;
                    BigInteger escalado = AEscala(Convert.ToDecimal(valor, Inv), t.Escala);
                    byte[] magnitud = new byte[largo - 1];
                    BigInteger.Abs(escalado).TryWriteBytes(magnitud, out _, isUnsigned: true);
                    Byte(largo);
                    Byte(escalado.Sign < 0 ? 0 : 1);
                    Bytes(magnitud);
                    break;
                case TipoTds.DateTimeN:
                    DateTime fecha = Convert.ToDateTime(valor, Inv);
                    int dias = (fecha.Date - TipoTds.Base1900).Days;
                    Byte(t.Longitud);
                    if (t.Longitud == 4)
                    {
                        UShort(dias);
                        UShort((int)Math.Round(fecha.TimeOfDay.TotalMinutes));
                        break;
                    }
                    long tercios = (fecha.TimeOfDay.Ticks * 3 + 50000) / 100000;
                    if (tercios >= 25920000)
                    {
                        dias++;
                        tercios = 0;
                    }
                    Int(dias);
                    Int((int)tercios);
                    break;
                case TipoTds.TimeN:
                    TimeSpan hora = valor is TimeSpan ts ? ts : TimeSpan.Parse(Convert.ToString(valor, Inv), Inv);
                    int bytesHora = t.Escala <= 2 ? 3 : t.Escala <= 4 ? 4 : 5;
                    Byte(bytesHora);
                    EnteroLE(hora.Ticks / (long)Math.Pow(10, 7 - t.Escala), bytesHora);
                    break;
                default:
                    ValorBinario(t, valor == null ? null : Codifica(t.Tipo, valor));
                    break;
            }
        }

        private void ValorBinario(InfoTipo t, byte[] b)
        {
            if (t.EsPlp)
            {
                Long(b == null ? -1 : b.Length);
                if (b != null && b.Length > 0)
                {
                    Int(b.Length);
                    Bytes(b);
                }
                if (b != null)
                {
                    Int(0);
                }
            }
            else if (t.EsLargoAntiguo)
            {
                if (b == null)
                {
                    Byte(0);
                    return;
                }
                Byte(16);
                Bytes(new byte[16 + 8]);
                Int(b.Length);
                Bytes(b);
            }
            else if (b == null)
            {
                UShort(0xFFFF);
            }
            else
            {
                Array.Resize(ref b, Math.Min(b.Length, 8000));
                UShort(b.Length);
                Bytes(b);
            }
        }

        private static byte[] Codifica(byte tipo, object valor)
        {
            if (tipo == TipoTds.BigVarBin || tipo == TipoTds.Image)
            {
                return valor as byte[] ?? Encoding.UTF8.GetBytes(Texto(valor));
            }
            if (tipo == TipoTds.BigVarChar || tipo == TipoTds.Text)
            {
                return TipoTds.Latin.GetBytes(Texto(valor));
            }
            return Encoding.Unicode.GetBytes(Texto(valor));
        }

        /// <summary>Un valor de PostgreSQL como texto (para columnas y salidas de tipo carácter).</summary>
        public static string Texto(object valor)
        {
            switch (valor)
            {
                case string s:
                    return s;
                case bool b:
                    return b ? "1" : "0";
                case DateTime d:
                    return d.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", Inv).TrimEnd('.');
                case byte[] bytes:
                    return "0x" + Convert.ToHexString(bytes);
                case IFormattable f:
                    return f.ToString(null, Inv);
                default:
                    return valor.ToString();
            }
        }

        private static BigInteger AEscala(decimal d, int escala)
        {
            d = Math.Round(d, Math.Min(escala, 28), MidpointRounding.AwayFromZero);
            int[] bits = decimal.GetBits(d);
            BigInteger magnitud = ((BigInteger)(uint)bits[2] << 64) | ((BigInteger)(uint)bits[1] << 32) | (uint)bits[0];
            magnitud *= BigInteger.Pow(10, escala - d.Scale);
            return d < 0 ? -magnitud : magnitud;
        }
    }
}
