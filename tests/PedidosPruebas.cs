/*
 * Checks payment orders (Ordenes), creating orders with detail lines and replacing them, and the
 * order queries in full and "check" form, by client dates, by state with photos and by manager
 * search. The helpers create a business in La Habana, Playa with rating and logo, a client with an
 * image and a courier with a cell number and photo. NuevoPedido fills every order field with fixed
 * values that the asserts read back. Agrega adds one default "Pizza" line when none are given and
 * parses the id that AgregaPedido returns as text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrideTro;
using TelteNix;
using Xunit;

namespace Pruebas
{
    /// <summary>
    /// Ordenes de pago, alta de pedidos con sus lineas y consultas de pedidos.
    /// </summary>
    public class PedidosPruebas
    {
        /// <summary>
        /// One DatosPedidos per test, since xUnit creates a new instance for every fact.
        /// </summary>
        private readonly DatosPedidos datos = new DatosPedidos();
        /// <summary>
        /// Orders default to this date, and FechaEntregado lands one hour later.
        /// </summary>
        private static readonly DateTime Dia = new DateTime(2024, 3, 10, 12, 30, 0);

        private static int NuevoNegocio()
        {
            return new DatosNegocios().AgregarNegocio(new Negocios
            {
                NegocioNombre = Ambiente.Unico("neg"), Telefono = "7800100", Rating = 4.5m, NegocioLogo = new byte[] { 9, 8 },
                PostLatitud = 23.14m, PostLongitud = -82.38m, PaisNombre = "Cuba", ProvinciaNombre = "La Habana", municipioNombre = "Playa"
            });
        }

        /// <summary>
        /// The image {1, 2, 3} comes back as ClienteImage; the mobile number is what the manager
        /// search matches.
        /// </summary>
        private static int NuevoCliente(string nombre, string movil)
        {
            return int.Parse(new DatosClientes().AgregarCliente(new Clientes
            {
                ClienteNombre = nombre, TelefonoMovil = movil, ClienteImagen = new byte[] { 1, 2, 3 }
            }));
        }

        /// <summary>
        /// The cell number 5350001 and photo {7} are asserted by the order-state query.
        /// </summary>
        private static int NuevoMensajero(string nombre)
        {
            return int.Parse(new DatosMensajero().AgregarMensajero(new Mensajero
            {
                MensajeroNombre = nombre, MensNumCell = "5350001", MensFoto = new byte[] { 7 }, MensEstadoId = 1, MensTipoVehiculoId = 1
            }));
        }

        /// <summary>
        /// Every field gets a distinct value, such as distance 2.5, transport 5 and municipality id
        /// 3, so one full-row assert can tell them apart.
        /// </summary>
        private static Pedidos NuevoPedido(int negocio, int cliente, int mensajero, DateTime fecha, string direccion, int estado = 1)
        {
            return new Pedidos
            {
                NegocioId = negocio, ClienteId = cliente, MensajeroId = mensajero, PedidoEstadoId = estado,
                FechaSolicitado = fecha, FechaEntregado = fecha.AddHours(1), PedidoImporte = 25m, DireccionEntrega = direccion,
                DirEntregaLat = 23.11m, DirEntregaLong = -82.41m, DirccRecogidad = "Tienda", DirRecogLat = 23.1m, DirRecogLong = -82.4m,
                DistanciaTotal = 2.5m, PedidoEntregaDirClint = true, TipoEntregaId = 2, MunEntregaId = 3, PedidoImporteTransp = 5m
            };
        }

        /// <summary>
        /// Turns (id, quantity, price, name) tuples into detail lines, keeping their order.
        /// </summary>
        private static List<PedidosDetalles> Lineas(params (int id, decimal cant, decimal precio, string nombre)[] lineas)
        {
            return lineas.Select(l => new PedidosDetalles
            {
                ProductoId = l.id, ProductoCatidad = l.cant, ProductoPrecio = l.precio, ProductoNombrePedDet = l.nombre
            }).ToList();
        }

        private int Agrega(Pedidos pedido, List<PedidosDetalles> lineas = null)
        {
            // With no lines given, one line for product id 1 at 25 is used, matching PedidoImporte
            // 25.
            return int.Parse(datos.AgregaPedido(pedido, lineas ?? Lineas((1, 1m, 25m, "Pizza"))));
        }

        [Fact]
        public void OrdenesDePagoSeAgreganCambianYConsultan()
        {
            int negocio = NuevoNegocio(), otroNegocio = NuevoNegocio();
            int cliente = NuevoCliente(Ambiente.Unico("cli"), "5311");
            // AgregaOrden answers with the new order id as text.
            int orden1 = int.Parse(datos.AgregaOrden(new Ordenes { ClienteId = cliente, NegocioId = negocio, Estado = 1, Monto = 120.5m }));
            int orden2 = int.Parse(datos.AgregaOrden(new Ordenes { ClienteId = cliente, NegocioId = otroNegocio, Estado = 1, Monto = 30m }));

            List<Ordenes> delCliente = datos.ConsultaOrdenes(clienteId: cliente);
            // The client's orders come in creation order with their amounts.
            Assert.Equal(new[] { (orden1, 120.5m), (orden2, 30m) }, delCliente.Select(o => (o.OrdenId, o.Monto)));
            // The date is set on insert, and only its recency is checked.
            Assert.All(delCliente, o => Assert.True(o.fecha > DateTime.Now.AddDays(-2)));

            // The full update answers "0" and rewrites state and amount.
            Assert.Equal("0", datos.ActualizaOrden(new Ordenes { OrdenId = orden1, ClienteId = cliente, NegocioId = negocio, Estado = 2, Monto = 99m }));
            // The overload with only an id and a state changes the state alone.
            Assert.Equal("0", datos.ActualizaOrden(orden2, 3));
            // An id that does not exist answers "1".
            Assert.Equal("1", datos.ActualizaOrden(int.MaxValue, 3));
            Ordenes o1 = Assert.Single(datos.ConsultaOrdenes(ordenId: orden1));
            Assert.Equal((2, 99m, negocio), (o1.Estado, o1.Monto, o1.NegocioId));
            // Searching by business finds only orden2, with its new state 3 and its original
            // amount.
            Ordenes o2 = Assert.Single(datos.ConsultaOrdenes(negocioId: otroNegocio));
            Assert.Equal((orden2, 3, 30m, cliente), (o2.OrdenId, o2.Estado, o2.Monto, o2.ClienteId));
        }

        [Fact]
        public void PedidoSeAgregaConSusLineasYEstasSeReemplazan()
        {
            int negocio = NuevoNegocio();
            int categoria = int.Parse(new DatosCategoriaProductos().AgregarCategorias(negocio, "Comidas"));
            DatosProductos productos = new DatosProductos();
            // AgregarProductos does not return an id, so each product is read back by name to get
            // it.
            int[] ids = new[] { "Pan", "Cafe" }.Select(n =>
            {
                productos.AgregarProductos(new Productos { ProductoNombre = n, ProdEstado = 1, Pvp1 = 4m }, negocio, categoria);
                return productos.ConsultaProductos(negocio, prodNombr: n).Single().ProductoId;
            }).ToArray();
            int pan = ids[0], cafe = ids[1];
            int cliente = NuevoCliente(Ambiente.Unico("cli"), "5312");

            // The first name holds &, < and >, to check that such characters survive when the
            // lines are stored.
            int id = Agrega(NuevoPedido(negocio, cliente, 0, Dia, "Calle 1"), Lineas((pan, 2m, 10.5m, "Pan & queso <grande>"), (cafe, 1.5m, 4m, "Cafe")));
            List<PedidosDetalles> lineas = datos.ConsultaPedidosDetalles(id, negocio);
            Assert.Equal(new[] { pan, cafe }, lineas.Select(l => l.ProductoId));
            // ProdDetImporteTotal is a running total. The first line gives 2 × 10.5 = 21, and the
            // second 21 + 1.5 × 4 = 27.
            Assert.Equal(new[] { (id, 2m, "Pan & queso <grande>", 21m), (id, 1.5m, "Cafe", 27m) },
                lineas.Select(l => (l.PedidoId, l.ProductoCatidad, l.ProductoNombre, l.ProdDetImporteTotal)));

            // Replacing lines answers "0" and drops the old lines instead of adding to them.
            Assert.Equal("0", datos.ActualizaPedidoPedido(id, Lineas((cafe, 3m, 4.25m, "Cafe doble"), (pan, 1m, 2m, "Pan"))));
            // Replacing lines on an id that does not exist answers "1".
            Assert.Equal("1", datos.ActualizaPedidoPedido(int.MaxValue, Lineas((pan, 1m, 2m, "Pan"))));
            lineas = datos.ConsultaPedidosDetalles(id, negocio);
            // The lines come back in the order they were sent, Cafe doble before Pan, even though
            // Pan has the lower id.
            Assert.Equal(new[] { ("Cafe doble", 3m), ("Pan", 1m) }, lineas.Select(l => (l.ProductoNombre, l.ProductoCatidad)));
            // The order total is recomputed from the new lines: 3 × 4.25 + 1 × 2 = 14.75.
            Assert.Equal(14.75m, Assert.Single(datos.ConsultaPedidos(pedidoId: id)).PedidoImporte);
        }

        [Fact]
        public void PedidosSeConsultanCompletosYEnFormaCheck()
        {
            string nombre = Ambiente.Unico("ana");
            int negocio = NuevoNegocio(), cliente = NuevoCliente(nombre, "5313");
            // Marks the client verified, which the check form reports as ClienteVerificadoEstado
            // true.
            new DatosClientes().ActualizaClienteVerificado(cliente, true);
            string mensajeroNombre = Ambiente.Unico("men");
            int mensajero = NuevoMensajero(mensajeroNombre), sinMensajero = Agrega(NuevoPedido(negocio, cliente, 0, Dia, "Calle 1"));
            int entregando = Agrega(NuevoPedido(negocio, cliente, mensajero, Dia.AddDays(1), "Calle 2", 3));

            List<Pedidos> todos = datos.ConsultaPedidos(clienteId: cliente);
            // Newest request first: the order for Dia+1 comes before the one for Dia.
            Assert.Equal(new[] { entregando, sinMensajero }, todos.Select(p => p.PedidoId));
            Pedidos p2 = todos[0];
            Assert.Equal((mensajero, mensajeroNombre, 3, "Entregando"), (p2.MensajeroId, p2.MensajeroNombre, p2.PedidoEstadoId, p2.PedidoEstadoNombre));
            // InicialNombre is expected as an upper-case "A" for a name built from "ana".
            Assert.Equal((nombre, "A", negocio, cliente), (p2.ClienteNombre, p2.InicialNombre, p2.NegocioId, p2.ClienteId));
            Assert.Equal((Dia.AddDays(1), Dia.AddDays(1).AddHours(1), "Calle 2"), (p2.FechaSolicitado, p2.FechaEntregado, p2.DireccionEntrega));
            Assert.Equal((25m, 5m, 2.5m, 23.11m, -82.4m), (p2.PedidoImporte, p2.PedidoImporteTransp, p2.DistanciaTotal, p2.DirEntregaLat, p2.DirRecogLong));
            Assert.Equal((4.5m, "7800100", 23.14m, -82.38m), (p2.Rating, p2.Telefono, p2.NegocioPosLat, p2.NegocioPosLong));
            Assert.Equal(("Playa", 3, 2, true), (p2.MunicipioNombre, p2.MunEntregaId, p2.TipoEntregaId, p2.PedidoEntregaDirClint));
            Assert.Equal(new byte[] { 1, 2, 3 }, p2.ClienteImage);
            Assert.StartsWith("neg", p2.NegocioNombre);
            // An order with no courier gives id 0 and an empty name, not null.
            Assert.Equal((0, ""), (todos[1].MensajeroId, todos[1].MensajeroNombre));

            List<Pedidos> check = datos.ConsultaPedidos(clienteId: cliente, check: true);
            // The check form carries the state name and the client's verified flag.
            Assert.Equal(new[] { (entregando, "Entregando", true), (sinMensajero, "Solicitado", true) },
                check.Select(p => (p.PedidoId, p.PedidoEstadoNombre, p.ClienteVerificadoEstado)));

            // State and business filters combine, leaving only the order in state 3.
            Assert.Equal(new[] { entregando }, datos.ConsultaPedidos(pedidoEstadoId: 3, negocioId: negocio).Select(p => p.PedidoId));
        }

        [Fact]
        public void PedidosDelClienteSeAcotanPorFechas()
        {
            int negocio = NuevoNegocio();
            int cliente = NuevoCliente(Ambiente.Unico("eva"), "5314"), otro = NuevoCliente(Ambiente.Unico("luis"), "5315");
            // The other client's order on 5 March sits between these two dates and must never show
            // up.
            int marzo1 = Agrega(NuevoPedido(negocio, cliente, 0, new DateTime(2024, 3, 1), "Calle 1"));
            int marzo20 = Agrega(NuevoPedido(negocio, cliente, 0, new DateTime(2024, 3, 20), "Calle 2"));
            Agrega(NuevoPedido(negocio, otro, 0, new DateTime(2024, 3, 5), "Calle 3"));

            List<Pedidos> todos = datos.ConsultaPedidosCientes(cliente);
            // Newest first: 20 March, then 1 March.
            Assert.Equal(new[] { marzo20, marzo1 }, todos.Select(p => p.PedidoId));
            Assert.All(todos, p => Assert.Equal(("Playa", "E"), (p.MunicipioNombre, p.InicialNombre)));
            // From 10 to 31 March only the 20 March order remains.
            Assert.Equal(new[] { marzo20 }, datos.ConsultaPedidosCientes(cliente, new DateTime(2024, 3, 10), new DateTime(2024, 3, 31)).Select(p => p.PedidoId));
            // A null start leaves the range open below, so up to 10 March only 1 March remains.
            Assert.Equal(new[] { marzo1 }, datos.ConsultaPedidosCientes(cliente, null, new DateTime(2024, 3, 10)).Select(p => p.PedidoId));
        }

        [Fact]
        public void EstadoDeUnPedidoTraeNombresYFotosYLosEstadosVienenDelEsquema()
        {
            int negocio = NuevoNegocio(), cliente = NuevoCliente(Ambiente.Unico("rosa"), "5316");
            string mensajeroNombre = Ambiente.Unico("men");
            int mensajero = NuevoMensajero(mensajeroNombre), conMensajero = Agrega(NuevoPedido(negocio, cliente, mensajero, Dia, "Calle 1", 3));
            int sinMensajero = Agrega(NuevoPedido(negocio, cliente, 0, Dia, "Calle 2"));

            Pedidos p = datos.ConsultaPedidoEstadoPedido(conMensajero);
            Assert.Equal((mensajero, mensajeroNombre, "5350001", 3, "Entregando"), (p.MensajeroId, p.MensajeroNombre, p.MensajeroCellNum, p.PedidoEstadoId, p.PedidoEstadoNombre));
            Assert.Equal(new byte[] { 1, 2, 3, 9, 8, 7 }, p.ClienteImage.Concat(p.NegocioLogo).Concat(p.MensajeroImage));
            Pedidos s = datos.ConsultaPedidoEstadoPedido(sinMensajero);
            // With no courier the id is 0, the name is empty and the photo is null.
            Assert.Equal((0, "", 1, "Solicitado", (byte[])null), (s.MensajeroId, s.MensajeroNombre, s.PedidoEstadoId, s.PedidoEstadoNombre, s.MensajeroImage));
            // Under Ambiente.SinAcceso the state query yields null.
            Assert.Null(Ambiente.SinAcceso(() => datos.ConsultaPedidoEstadoPedido(conMensajero)));

            // The state list holds exactly these five ids and names, in id order.
            Assert.Equal(new[] { (1, "Solicitado"), (2, "Aceptado"), (3, "Entregando"), (4, "Entregado"), (5, "Cancelado") },
                datos.ConsultaPedidosEstado().Select(e => (e.PedidoEstadoId, e.PedidoEstadoNombre)));
        }

        [Fact]
        public void BusquedaGestorDaLasDireccionesDeEntregaDeLosClientesQueCoinciden()
        {
            int negocio = NuevoNegocio();
            // Substring(0, 8) needs the value to have at least 8 characters; "59" gives the number
            // a prefix no other client here uses.
            string nombre = Ambiente.Unico("Marta"), movil = "59" + Ambiente.Unico("").Substring(0, 8);
            int cliente = NuevoCliente(nombre, movil), otro = NuevoCliente(Ambiente.Unico("Pedro"), "5317");
            Agrega(NuevoPedido(negocio, cliente, 0, Dia, "Calle A"));
            Agrega(NuevoPedido(negocio, cliente, 0, Dia, "Calle B"));
            Agrega(NuevoPedido(negocio, otro, 0, Dia, "Calle C"));

            // Searching by mobile number gives only this client's delivery addresses, A and B,
            // each with its coordinates; Pedro's order is left out.
            Assert.Equal(new[] { ("Calle A", 23.11m, -82.41m), ("Calle B", 23.11m, -82.41m) },
                datos.ConsultaPedClienteDatosBusqueda(movil).Select(p => (p.DireccionEntrega, p.DirEntregaLat, p.DirEntregaLong)));
            // Part of the name in upper case finds the same addresses, so the match is partial and
            // ignores case.
            Assert.Equal(new[] { "Calle A", "Calle B" }, datos.ConsultaPedClienteDatosBusqueda(nombre.Substring(2).ToUpper()).Select(p => p.DireccionEntrega));
        }

        [Fact]
        public void ReglasFiltroDeNegocioPedidoSinLineasYDetalleQueNoSePuedeGenerar()
        {
            int negocio = NuevoNegocio(), otroNegocio = NuevoNegocio(), cliente = NuevoCliente(Ambiente.Unico("teo"), "5318");
            // An empty line list is accepted and the order is still saved.
            int vacio = Agrega(NuevoPedido(negocio, cliente, 0, Dia, "Calle 1"), new List<PedidosDetalles>());

            // Las lineas solo se dan al negocio del pedido (0: a cualquiera).
            Assert.Empty(datos.ConsultaPedidosDetalles(vacio, negocio));
            // conLinea gets the single default Pizza line.
            int conLinea = Agrega(NuevoPedido(negocio, cliente, 0, Dia, "Calle 2"));
            // Business 0 sees the lines of any business's order.
            Assert.Single(datos.ConsultaPedidosDetalles(conLinea, 0));
            Assert.Empty(datos.ConsultaPedidosDetalles(conLinea, otroNegocio));
            // otroNegocio has no orders, since every order here belongs to negocio.
            Assert.Empty(datos.ConsultaPedidos(negocioId: otroNegocio));

            // Una linea sin nombre deja el XML vacio: el pedido no se guarda y no hay id.
            Assert.Equal("", datos.AgregaPedido(NuevoPedido(negocio, cliente, 0, Dia, "Calle 3"), Lineas((1, 1m, 1m, null))));
            // The client has only the two saved orders. Both share Dia, so they come back with the
            // newer id first.
            Assert.Equal(new[] { conLinea, vacio }, datos.ConsultaPedidos(clienteId: cliente).Select(p => p.PedidoId));
        }
    }
}
