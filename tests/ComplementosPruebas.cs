/*
 * Covers the parts of Complementos and EntidadesUtiles that need no database: building connection
 * strings from environment variables or fixed values, building XML for product lists and order
 * lines, and reading a file into bytes. The XML tests compare whole strings, so element order,
 * escaping and Base64 images are all fixed by these expectations.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PrideTro;
using TelteNix;
using Xunit;

namespace Pruebas
{
    /// <summary>
    /// Lo que la biblioteca hace sin base de datos.
    /// </summary>
    public class ComplementosPruebas
    {
        /// <summary>
        /// These are the environment variables the connection string is read from, in the same
        /// order as the values assigned in the first test.
        /// </summary>
        private static readonly string[] Ajustes = { "DB_SERVER", "DB_USER", "DB_PASSWORD", "DB_NAME" };

        [Fact]
        public void CadenaDeConexionSaleDeLosAjustesODeLosValoresDelCodigo()
        {
            // The current values are saved first and restored in the finally block, so that other
            // tests that reach the database keep their settings even if an assertion fails.
            var guardados = Array.ConvertAll(Ajustes, Environment.GetEnvironmentVariable);
            try
            {
                string[] valores = { "127.0.0.1,1500", "usuario_a", "clave_a", "base_a" };
                for (int i = 0; i < Ajustes.Length; i++) { Environment.SetEnvironmentVariable(Ajustes[i], valores[i]); }
                // A data class is constructed after the variables change and before ConnString is
                // read, and the expected string follows the new values.
                new DatosPais();
                Assert.Equal("Server=127.0.0.1,1500;Database=base_a;User ID=usuario_a;Password=clave_a; User Instance=false",
                    new Complementos().ConnString());

                // With all four variables removed, the expected string falls back to a fixed
                // server name with bracketed placeholders for the database, user and password.
                foreach (string ajuste in Ajustes) { Environment.SetEnvironmentVariable(ajuste, null); }
                new DatosNegocios();
                Assert.Equal("Server=SQL5075.site4now.net;Database=<DB_NAME>;User ID=<DB_USER>;Password=<DB_PASSWORD>; User Instance=false",
                    new Complementos().ConnString());

                Assert.Equal("Server=s;Database=b;User ID=u;Password=p; User Instance=false", Complementos.GeneraNuevaConnString("s", "b", "u", "p"));
                Assert.Equal("Server=s;Database=b;User ID=u;Password=p; User Instance=false", new Complementos().GeneraNuevaConnStringold("s", "b", "u", "p"));
                // The variant without a database leaves out Database and adds connect and
                // load-balance timeouts of 150.
                Assert.Equal("Server=s;User ID=u;Password=p;Connect Timeout=150;User Instance=false; Load Balance Timeout=150",
                    new Complementos().GeneraNuevaConnStringNoDb("s", "u", "p"));
            }
            finally
            {
                for (int i = 0; i < Ajustes.Length; i++) { Environment.SetEnvironmentVariable(Ajustes[i], guardados[i]); }
            }
        }

        /// <summary>
        /// The first product has XML special characters in its name and description, so the
        /// expected output shows them escaped as &amp;amp;, &amp;lt; and &amp;gt;. The decimal
        /// price is joined with + so that its text follows the current culture, as the method's
        /// output does.
        /// </summary>
        [Fact]
        public void XmlDeProductosLlevaImagenEnBase64YElDeEdicionElPrecio()
        {
            var productos = new List<Productos>
            {
                new Productos { ProductoId = 7, ProdEstado = 1, ProductoNombre = "Pan & queso", ProductoDesc = "<fresco>",
                    ProdImagen = new byte[] { 1, 2, 3 }, Pvp1 = 2.5m, Pvp2 = 3, Pvp3 = 4, Pvp4 = 5, Pvp5 = 6 },
                new Productos { ProductoId = 8, ProdEstado = 2, ProductoNombre = "Cafe", ProductoDesc = "",
                    ProdImagen = new byte[] { 255 }, Pvp1 = 1, Pvp2 = 0, Pvp3 = 0, Pvp4 = 0, Pvp5 = 0 },
            };
            var complemento = new Complementos();

            // The images appear as standard Base64, where bytes 1, 2, 3 become "AQID" and the
            // single byte 255 becomes "/w==".
            Assert.Equal("<prodts><id><PRODUCTO_ID>7</PRODUCTO_ID><PRODUCTO_ESTADO_ID>1</PRODUCTO_ESTADO_ID>"
                + "<PRODUCTO_NOMBRE>Pan &amp; queso</PRODUCTO_NOMBRE><PRODUCTO_IMAG>AQID</PRODUCTO_IMAG>"
                + "<PRODUCTO_DESC>&lt;fresco&gt;</PRODUCTO_DESC><PVP1>" + 2.5m + "</PVP1><PVP2>3</PVP2><PVP3>4</PVP3>"
                + "<PVP4>5</PVP4><PVP5>6</PVP5></id><id><PRODUCTO_ID>8</PRODUCTO_ID><PRODUCTO_ESTADO_ID>2</PRODUCTO_ESTADO_ID>"
                + "<PRODUCTO_NOMBRE>Cafe</PRODUCTO_NOMBRE><PRODUCTO_IMAG>/w==</PRODUCTO_IMAG><PRODUCTO_DESC></PRODUCTO_DESC>"
                + "<PVP1>1</PVP1><PVP2>0</PVP2><PVP3>0</PVP3><PVP4>0</PVP4><PVP5>0</PVP5></id></prodts>",
                complemento.GeneraXmlProductos(productos));
            // The edit variant writes only the id, the state, the name and PVP1 for each product.
            Assert.Equal("<prodts><id><PRODUCTO_ID>7</PRODUCTO_ID><PRODUCTO_ESTADO_ID>1</PRODUCTO_ESTADO_ID>"
                + "<PRODUCTO_NOMBRE>Pan &amp; queso</PRODUCTO_NOMBRE><PVP1>" + 2.5m + "</PVP1></id>"
                + "<id><PRODUCTO_ID>8</PRODUCTO_ID><PRODUCTO_ESTADO_ID>2</PRODUCTO_ESTADO_ID>"
                + "<PRODUCTO_NOMBRE>Cafe</PRODUCTO_NOMBRE><PVP1>1</PVP1></id></prodts>",
                complemento.GeneraXmlProductosEdit(productos));

            // A single product with a null image makes the whole result an empty string, not a
            // partial document.
            productos[1].ProdImagen = null;
            Assert.Equal(string.Empty, complemento.GeneraXmlProductos(productos));
        }

        [Fact]
        public void XmlDeDetalleDePedidoLlevaUnaLineaPorProducto()
        {
            var lineas = new List<PedidosDetalles>
            {
                new PedidosDetalles { ProductoId = 3, ProductoCatidad = 2, ProductoPrecio = 1.5m, ProductoNombrePedDet = "Te" },
                new PedidosDetalles { ProductoId = 4, ProductoCatidad = 1, ProductoPrecio = 10, ProductoNombrePedDet = "Ron \"anejo\"" },
            };

            // Each line is written as quantity, price, id and name in that order, and the double
            // quotes in the name become &quot;.
            Assert.Equal("<PedidoDetalle><id><ProductoCatidad>2</ProductoCatidad><ProductoPrecio>" + 1.5m + "</ProductoPrecio>"
                + "<ProductoId>3</ProductoId><ProductoNombrePedDet>Te</ProductoNombrePedDet></id>"
                + "<id><ProductoCatidad>1</ProductoCatidad><ProductoPrecio>10</ProductoPrecio><ProductoId>4</ProductoId>"
                + "<ProductoNombrePedDet>Ron &quot;anejo&quot;</ProductoNombrePedDet></id></PedidoDetalle>",
                new Complementos().GeneraXmlPedidoDetalle(lineas));
        }

        [Fact]
        public void ReadFileDevuelveLosBytesDelArchivo()
        {
            string ruta = Path.GetTempFileName();
            try
            {
                // The content includes 0 and 255, so the read must return raw bytes without any
                // text decoding.
                byte[] contenido = { 0, 1, 254, 255, 65 };
                File.WriteAllBytes(ruta, contenido);
                Assert.Equal(contenido, EntidadesUtiles.ReadFile(ruta));
            }
            finally
            {
                File.Delete(ruta);
            }
        }
    }
}
