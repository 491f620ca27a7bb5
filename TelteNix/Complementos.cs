/*
 * Builds SQL Server connection strings from server, database and login values, and turns lists of
 * products or order-detail lines into flat XML text. Each public XML method copies every item's
 * fields into parallel string arrays, plus a list of image byte arrays for products, all filled at
 * the same index. It then hands them to a private builder that walks the arrays by that index,
 * escapes each value and wraps each item in an "id" element under a root element. Any exception
 * while collecting or building makes the public method return an empty string.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PrideTro;
using System.Data.SqlClient;
using System.Security;
namespace TelteNix
{
    public class Complementos
    {
        /// <summary>
        /// Joins the parts with no escaping, so for "srv", "db", "u", "p" it yields
        /// "Server=srv;Database=db;User ID=u;Password=p; User Instance=false". Being static, it can
        /// be called by ConnString and by callers without an instance.
        /// </summary>
        public static string GeneraNuevaConnString(string svrName, string iniCatalog, string usrLog, string usrPas)
        {
            
          return "Server=" +
                   svrName + ";" +
                   "Database=" +
                   iniCatalog + ";" +
                   "User ID=" + usrLog + ";Password=" +
                   usrPas + "; User Instance=false";
        }
        /// <summary>
        /// Gives the same result as GeneraNuevaConnString but needs an instance of the class.
        /// </summary>
        public string GeneraNuevaConnStringold(string svrName, string iniCatalog, string usrLog, string usrPas)
        {
            return "Server=" +
                     svrName + ";" +
                     "Database=" +
                     iniCatalog + ";" +
                     "User ID=" + usrLog + ";Password=" +
                     usrPas + "; User Instance=false";
        }

        /// <summary>
        /// With no Database keyword, SqlClient opens the login's default database; both timeouts
        /// are set to 150 seconds.
        /// </summary>
        public string GeneraNuevaConnStringNoDb(string svrName, string usrLog, string usrPas)
        {

            return "Server=" +
                     svrName + ";" +
                     "User ID=" + usrLog + ";Password=" +
                     usrPas + ";Connect Timeout=150;User Instance=false; Load Balance Timeout=150";
        }

        /// <summary>
        /// Reads the four EntidadesUtiles values on every call, so it always reflects their current
        /// values.
        /// </summary>
        public string ConnString()
        {
            return GeneraNuevaConnString(EntidadesUtiles.SrvName, EntidadesUtiles.NombreBaseDatos, EntidadesUtiles.UsrLog, EntidadesUtiles.UsrPass);
        }

        /// <summary>
        /// Index i of every array and of items belongs to productos[i]; the builder depends on this
        /// alignment. An empty list yields "&lt;prodts&gt;&lt;/prodts&gt;".
        /// </summary>
        public string GeneraXmlProductos(List<Productos> productos)
        {
            List<byte[]> items = new List<byte[]>();
            string resp = string.Empty;
            int Igr;
            string xmlTabla = "prodts";
            string Id = "id";
            string[] ProductoDesc = new string[productos.Count];
            string[] ProductoNombre = new string[productos.Count];
            string[] ProdEstado = new string[productos.Count];
            string[] Pvp1 = new string[productos.Count];
            string[] Pvp2 = new string[productos.Count];
            string[] Pvp3 = new string[productos.Count];
            string[] Pvp4 = new string[productos.Count];
            string[] Pvp5 = new string[productos.Count];
            string[] ProductId = new string[productos.Count];
            try
            {
                // The bound Count - 1 is inclusive, so an empty list skips the loop and only the
                // root element is written.
                for (Igr = 0; Igr <= productos.Count - 1; Igr++)
                {
                    // The image is stored unchanged; a null image makes Convert.ToBase64String
                    // throw inside the builder, which the catch below turns into an empty result.
                    byte[] prodImagen = productos[Igr].ProdImagen;
                    items.Add(prodImagen);
                    // If a field holds a null reference, ToString throws and the whole list yields
                    // an empty string rather than partial XML.
                    ProductoDesc[Igr] = productos[Igr].ProductoDesc.ToString();
                    ProductoNombre[Igr] = productos[Igr].ProductoNombre.ToString();
                    ProdEstado[Igr] = productos[Igr].ProdEstado.ToString();
                    Pvp1[Igr] = productos[Igr].Pvp1.ToString();
                    Pvp2[Igr] = productos[Igr].Pvp2.ToString();
                    Pvp3[Igr] = productos[Igr].Pvp3.ToString();
                    Pvp4[Igr] = productos[Igr].Pvp4.ToString();
                    Pvp5[Igr] = productos[Igr].Pvp5.ToString();
                    ProductId[Igr] = productos[Igr].ProductoId.ToString();

                }
                // Passes "prodts" as the root element name and "id" as the per-item element name.
                resp = GeneraXmlStringProductos(xmlTabla, Id, items, ProductoDesc, ProductoNombre, ProdEstado, Pvp1, Pvp2, Pvp3, Pvp4, Pvp5, ProductId);
            }
            catch (Exception)
            {
                // The exception is dropped; callers can only tell failure from an empty string.
                resp = string.Empty;
            }
            return resp;
        }

        /// <summary>
        /// Writes only four fields per item: id, state, name and first price.
        /// </summary>
        public string GeneraXmlProductosEdit(List<Productos> productos)
        {
            List<byte[]> items = new List<byte[]>();
            string resp = string.Empty;
            int Igr;
            string xmlTabla = "prodts";
            string Id = "id";
            string[] Pvp1 = new string[productos.Count];
            string[] ProductoNombre = new string[productos.Count];
            string[] ProdEstado = new string[productos.Count];
            string[] ProductId = new string[productos.Count];
            try
            {
                for (Igr = 0; Igr <= productos.Count - 1; Igr++)
                {
                    byte[] prodImagen = productos[Igr].ProdImagen;
                    items.Add(prodImagen);
                    ProductoNombre[Igr] = productos[Igr].ProductoNombre.ToString();
                    ProdEstado[Igr] = productos[Igr].ProdEstado.ToString();
                    Pvp1[Igr] = productos[Igr].Pvp1.ToString();
                    ProductId[Igr] = productos[Igr].ProductoId.ToString();
                }
                resp = GeneraXmlStringProductosEdit(xmlTabla, Id, ProductoNombre, ProdEstado, Pvp1, ProductId);
            }
            catch (Exception)
            {
                resp = string.Empty;
            }
            return resp;
        }


        /// <summary>
        /// The loop length comes from productoNombre, so the other arrays must be at least that
        /// long; the caller makes them all the same size. Element names are written as given and
        /// only the values are escaped.
        /// </summary>
        private string GeneraXmlStringProductosEdit(string prodts, string id, string[] productoNombre, string[] prodEstado, string[] pvp1, string[] ProductId)
        {
            StringBuilder xmlStr = new StringBuilder();
            xmlStr.AppendFormat("<{0}>", prodts);

            for (int Igr = 0; Igr < productoNombre.Length; Igr++)
            {
                
                xmlStr.AppendFormat("<{0}>", id);
                // One item gives "<id><PRODUCTO_ID>7</PRODUCTO_ID>…<PVP1>…</PVP1></id>", in this
                // fixed field order.
                xmlStr.AppendFormat("<PRODUCTO_ID>{0}</PRODUCTO_ID>", EscapaTextoXml(ProductId[Igr]));
                xmlStr.AppendFormat("<PRODUCTO_ESTADO_ID>{0}</PRODUCTO_ESTADO_ID>", EscapaTextoXml(prodEstado[Igr]));
                xmlStr.AppendFormat("<PRODUCTO_NOMBRE>{0}</PRODUCTO_NOMBRE>", EscapaTextoXml(productoNombre[Igr]));
                xmlStr.AppendFormat("<PVP1>{0}</PVP1>", EscapaTextoXml(pvp1[Igr]));
                xmlStr.AppendFormat("</{0}>", id);

            }

            xmlStr.AppendFormat("</{0}>", prodts);
            return xmlStr.ToString();
        }


        /// <summary>
        /// Bounded by productoDesc.Length; prodImagen and the other arrays are filled in step by
        /// GeneraXmlProductos, so index Igr matches the same product in each.
        /// </summary>
        private string GeneraXmlStringProductos(string prodts, string id, List<byte[]> prodImagen, string[] productoDesc, string[] productoNombre, string[] prodEstado, string[] pvp1, string[] pvp2, string[] pvp3, string[] pvp4, string[] pvp5, string[] ProductId)
        {
            StringBuilder xmlStr = new StringBuilder();
            xmlStr.AppendFormat("<{0}>", prodts);

            for (int Igr = 0; Igr < productoDesc.Length; Igr++)
            {
                string PARAM_BASE64 = BytesToStringConverted(prodImagen[Igr]);
                xmlStr.AppendFormat("<{0}>", id);
                xmlStr.AppendFormat("<PRODUCTO_ID>{0}</PRODUCTO_ID>", EscapaTextoXml(ProductId[Igr]));
                xmlStr.AppendFormat("<PRODUCTO_ESTADO_ID>{0}</PRODUCTO_ESTADO_ID>", EscapaTextoXml(prodEstado[Igr]));
                xmlStr.AppendFormat("<PRODUCTO_NOMBRE>{0}</PRODUCTO_NOMBRE>", EscapaTextoXml(productoNombre[Igr]));
                // The image is written without escaping because Base64 text uses only letters,
                // digits, '+', '/' and '=', none of which need escaping in XML.
                xmlStr.AppendFormat("<PRODUCTO_IMAG>{0}</PRODUCTO_IMAG>", PARAM_BASE64);
                xmlStr.AppendFormat("<PRODUCTO_DESC>{0}</PRODUCTO_DESC>", EscapaTextoXml(productoDesc[Igr]));
                xmlStr.AppendFormat("<PVP1>{0}</PVP1>", EscapaTextoXml(pvp1[Igr]));
                xmlStr.AppendFormat("<PVP2>{0}</PVP2>", EscapaTextoXml(pvp2[Igr]));
                xmlStr.AppendFormat("<PVP3>{0}</PVP3>", EscapaTextoXml(pvp3[Igr]));
                xmlStr.AppendFormat("<PVP4>{0}</PVP4>", EscapaTextoXml(pvp4[Igr]));
                xmlStr.AppendFormat("<PVP5>{0}</PVP5>", EscapaTextoXml(pvp5[Igr]));
                xmlStr.AppendFormat("</{0}>", id);

            }

            xmlStr.AppendFormat("</{0}>", prodts);
            return xmlStr.ToString();
        }

        /// <summary>
        /// For example, bytes {1, 2, 3} become "AQID".
        /// </summary>
        private static string BytesToStringConverted(byte[] bytes)
        {
            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// Replaces &lt;, &gt;, &amp;, " and ' with XML entities, so "A&amp;B" becomes
        /// "A&amp;amp;B" and a value cannot break the element structure.
        /// </summary>
        private static string EscapaTextoXml(string valor)
        {
            return SecurityElement.Escape(valor);
        }


        /// <summary>
        /// Follows the same pattern as GeneraXmlProductos with four fields per line and root
        /// "PedidoDetalle". A null field or any other exception gives an empty string.
        /// </summary>
        public string GeneraXmlPedidoDetalle(List<PedidosDetalles> pedidoDetalle)
        {
            string resp = string.Empty;
            int Igr;
            string xmlTabla = "PedidoDetalle";
            string Id = "id";
            string[] ProductoCatidad = new string[pedidoDetalle.Count];
            string[] ProductoPrecio = new string[pedidoDetalle.Count];
            string[] ProductoId = new string[pedidoDetalle.Count];
            string[] ProductoNombrePedDet = new string[pedidoDetalle.Count];
       
            try
            {
                for (Igr = 0; Igr <= pedidoDetalle.Count - 1; Igr++)
                {
                    ProductoCatidad[Igr] = pedidoDetalle[Igr].ProductoCatidad.ToString();
                    ProductoPrecio[Igr] = pedidoDetalle[Igr].ProductoPrecio.ToString();                    
                    ProductoId[Igr] = pedidoDetalle[Igr].ProductoId.ToString();
                    ProductoNombrePedDet[Igr] = pedidoDetalle[Igr].ProductoNombrePedDet.ToString();
                }
                // The four arrays were filled in step, so index Igr refers to the same order line
                // in each.
                resp = GeneraXmlStringPedidoDetalle(xmlTabla, Id, ProductoCatidad, ProductoPrecio, ProductoId, ProductoNombrePedDet);
            }
            catch (Exception)
            {
                resp = string.Empty;
            }
            return resp;
        }


        /// <summary>
        /// Loops by ProductoCatidad.Length and reads the other arrays at the same index. Each line
        /// becomes an "id" element holding four child elements named after the fields.
        /// </summary>
        private string GeneraXmlStringPedidoDetalle(string xmlTabla, string Id, string[] ProductoCatidad, string[] ProductoPrecio, string[] ProductoId, string[] ProductoNombrePedDet)
        {
            StringBuilder xmlStr = new StringBuilder();
            xmlStr.AppendFormat("<{0}>", xmlTabla);

            for (int Igr = 0; Igr < ProductoCatidad.Length; Igr++)
            {
                xmlStr.AppendFormat("<{0}>", Id);
                xmlStr.AppendFormat("<ProductoCatidad>{0}</ProductoCatidad>", EscapaTextoXml(ProductoCatidad[Igr]));
                xmlStr.AppendFormat("<ProductoPrecio>{0}</ProductoPrecio>", EscapaTextoXml(ProductoPrecio[Igr]));                
                xmlStr.AppendFormat("<ProductoId>{0}</ProductoId>", EscapaTextoXml(ProductoId[Igr]));
                xmlStr.AppendFormat("<ProductoNombrePedDet>{0}</ProductoNombrePedDet>", EscapaTextoXml(ProductoNombrePedDet[Igr]));
                xmlStr.AppendFormat("</{0}>", Id);

            }

            // The root is closed after the loop, so an empty list yields
            // "<PedidoDetalle></PedidoDetalle>".
            xmlStr.AppendFormat("</{0}>", xmlTabla);
            return xmlStr.ToString();
        }

    }
}
