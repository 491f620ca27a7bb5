/*
 * Runs the order data layer through a whole delivery cycle and checks each step. The cycle covers
 * orders waiting for a courier, acceptance and the "seen" flag, state and extra-amount changes,
 * the courier and business reconciliation reports, sales by hour and by day, and top sellers in a
 * province. NuevoNegocio, NuevoCliente, NuevoMensajero and Pedido create rows through the data
 * classes and return the ids parsed from their string answers. Each test then filters by its own
 * province or business name, so rows left by other tests stay out of its results. Orders dated in
 * 2033 keep the date-range reports apart, while the sales test uses today's date because those
 * queries work from the current day and month.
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
    /// Flujo del pedido con el mensajero, reportes, ventas y conciliacion, mas vendidos.
    /// Cada prueba pone sus negocios en una provincia propia y sus pedidos en fechas de 2033 o de hoy.
    /// </summary>
    public class PedidosFlujoPruebas
    {
        /// <summary>
        /// xUnit builds a new class instance for every fact, so each test gets its own
        /// DatosPedidos; Pedido and the asserts share it.
        /// </summary>
        private readonly DatosPedidos datos = new DatosPedidos();
        /// <summary>
        /// A fixed date at 9:00, so ranges such as Dia to Dia.AddDays(1) catch only orders these
        /// tests create, and AddHours offsets stay on the same day.
        /// </summary>
        private static readonly DateTime Dia = new DateTime(2033, 5, 10, 9, 0, 0);

        /// <summary>
        /// Creates an active business in the given province, municipality "Centro", at 22.4 /
        /// -80.1. Tests compare those coordinates against order rows, and the returned name lets
        /// the reports be filtered to this business.
        /// </summary>
        private static (int id, string nombre) NuevoNegocio(string provincia)
        {
            // The name also forms the email, so each business gets its own email.
            string nombre = Ambiente.Unico("neg");
            int id = new DatosNegocios().AgregarNegocio(new Negocios
            {
                NegocioNombre = nombre, Telefono = "7800200", Email = nombre + "@n.cu", NegocioEstadoId = 1, CalleNombre = "23",
                Numero = "9", PostLatitud = 22.4m, PostLongitud = -80.1m, PaisNombre = "Cuba", ProvinciaNombre = provincia, municipioNombre = "Centro"
            });
            // AgregarNegocio already returns an int, unlike the client and courier helpers, which
            // parse a string.
            return (id, nombre);
        }

        private static int NuevoCliente(string nombre)
        {
            // AgregarCliente answers with the new id as text; int.Parse throws on anything else,
            // so a failed insert stops the test here.
            return int.Parse(new DatosClientes().AgregarCliente(new Clientes
            {
                ClienteNombre = nombre, TelefonoMovil = "5320", ClienteEmail = nombre + "@c.cu", ClientePass = "c"
            }));
        }

        private static int NuevoMensajero(string nombre)
        {
            // The courier always lives in La Habana, Playa, with vehicle type 2; the flow test
            // reads it back with vehicle name MOTO and municipality Playa.
            return int.Parse(new DatosMensajero().AgregarMensajero(new Mensajero
            {
                MensajeroNombre = nombre, MensEstadoId = 1, MensTipoVehiculoId = 2, Email = nombre + "@m.cu", MensPass = "c",
                PaisNombre = "Cuba", ProvinciaNombre = "La Habana", municipioNombre = "Playa"
            }));
        }

        /// <summary>
        /// Defaults give an order with no courier (0) in state 1, which is the kind the waiting
        /// list returns. Transport 4 and distance 1.5 are later asserted in the courier
        /// reconciliation.
        /// </summary>
        private int Pedido(int negocio, int cliente, DateTime fecha, decimal importe, int mensajero = 0, int estado = 1,
            params (int id, decimal cant)[] lineas)
        {
            // FechaEntregado starts equal to FechaSolicitado, and DireccionEntrega embeds the
            // amount. For example, 100m gives "Entrega 100", which the business reconciliation
            // rebuilds with (int)ImportePedido.
            var pedido = new Pedidos
            {
                NegocioId = negocio, ClienteId = cliente, MensajeroId = mensajero, PedidoEstadoId = estado, FechaSolicitado = fecha,
                FechaEntregado = fecha, PedidoImporte = importe, DireccionEntrega = "Entrega " + importe, DirEntregaLat = 23.11m,
                DirEntregaLong = -82.41m, DirccRecogidad = "T", DistanciaTotal = 1.5m, TipoEntregaId = 1, PedidoImporteTransp = 4m
            };
            // Every line costs 1 and is named "p", so only ids and quantities matter. With no
            // tuples the list is empty, and most orders here have no lines.
            var detalles = lineas.Select(l => new PedidosDetalles { ProductoId = l.id, ProductoCatidad = l.cant, ProductoPrecio = 1m, ProductoNombrePedDet = "p" });
            // AgregaPedido answers with the new id as text; an empty answer, as for a line without
            // a name, makes int.Parse throw.
            return int.Parse(datos.AgregaPedido(pedido, detalles.ToList()));
        }

        [Fact]
        public void FlujoDelMensajeroVeLosQueEsperanAceptaMarcaVistoYLosMueve()
        {
            string provincia = Ambiente.Unico("prov");
            // The second business sits in another province, so its 30m order must not reach the
            // waiting list for provincia.
            int negocio = NuevoNegocio(provincia).id, otroNegocio = NuevoNegocio(Ambiente.Unico("prov")).id;
            int cliente = NuevoCliente(Ambiente.Unico("cli"));
            string nombreA = Ambiente.Unico("men");
            int mensA = NuevoMensajero(nombreA), mensB = NuevoMensajero(Ambiente.Unico("men"));
            // p2 is an hour later and has the higher id, so the expected order p1, p2 holds
            // whether the list sorts by time or by id.
            int p1 = Pedido(negocio, cliente, Dia, 10m), p2 = Pedido(negocio, cliente, Dia.AddHours(1), 20m);
            Pedido(otroNegocio, cliente, Dia, 30m);

            // Searched by country and province name; the 30m order of otroNegocio is left out.
            List<Pedidos> esperan = datos.ConsultaPedidosMensajeros(paisNombre: "Cuba", provNombre: provincia);
            Assert.Equal(new[] { p1, p2 }, esperan.Select(p => p.PedidoId));
            // Each waiting order carries its business's municipality as PedidoRegion and the
            // business coordinates set by NuevoNegocio.
            Assert.All(esperan, p => Assert.Equal(("Centro", 22.4m, -80.1m), (p.PedidoRegion, p.NegocioposLat, p.NegocioPosLong)));

            // Accepting answers "1" followed by the delivery latitude and longitude as text, which
            // are the DirEntregaLat/DirEntregaLong set in Pedido.
            string[] aceptado = datos.ActualizaPedidoMensajero(p1, mensA);
            Assert.Equal(("1", 23.11m, -82.41m), (aceptado[0], decimal.Parse(aceptado[1]), decimal.Parse(aceptado[2])));
            // The third argument true takes the MI_MENSAJERO path and still answers "1".
            Assert.Equal("1", datos.ActualizaPedidoMensajero(p2, mensB, true)[0]);
            // Once both orders have a courier nothing is left waiting, even without the country
            // filter.
            Assert.Empty(datos.ConsultaPedidosMensajeros(provNombre: provincia));

            // The pending order for mensA in state 2 is p1, returned with its business's
            // coordinates.
            Pedidos pendiente = datos.ConsultaPedidoPendienteMensajero(2, mensA);
            Assert.Equal((p1, 22.4m, -80.1m), (pendiente.PedidoId, pendiente.NegocioPosLat, pendiente.NegocioPosLong));

            // Quien acepta ya lo vio; el que recibe el pedido de su negocio (MI_MENSAJERO) aun no.
            Assert.Equal((1, 0), (datos.ConsultaPedidoVistoMensajero(p1, mensA), datos.ConsultaPedidoVistoMensajero(p2, mensB)));
            // Marking seen answers "0" on success; the count for mensB then goes from 0 to 1.
            Assert.Equal("0", datos.ActualizaPedidoVistoMensajero(p2, 1, mensB));
            Assert.Equal(1, datos.ConsultaPedidoVistoMensajero(p2, mensB));

            // "0" means the change was made. The extra amount comes from the order's own courier,
            // so it is accepted.
            Assert.Equal("0", datos.ActualizaPedidoEstado(p1, 3));
            Assert.Equal("0", datos.ActualizaPedidoImporteExtra(p1, 5m, 2.5m, mensA));
            Pedidos p = datos.ConsultaPedidos(pedidoId: p1).Single();
            // The first amount argument comes back as PorcientAsociadoVenta and the second as
            // PedidoImporteExtra.
            Assert.Equal((3, mensA, 5m, 2.5m), (p.PedidoEstadoId, p.MensajeroId, p.PorcientAsociadoVenta, p.PedidoImporteExtra));

            // With state 3, only mensA is found for the business, since only p1 was moved to that
            // state; p2 stays in state 2 with mensB.
            Mensajero entregando = Assert.Single(new DatosMensajero().ConsultaMensajeroNegocio(negocio, 3));
            Assert.Equal((mensA, nombreA, "MOTO", "Playa"), (entregando.MensajeroId, entregando.MensajeroNombre, entregando.MensTipoVehiculoNombre, entregando.municipioNombre));
            Assert.Equal(new[] { mensB }, new DatosMensajero().ConsultaMensajeroNegocio(negocio, 2).Select(m => m.MensajeroId));
        }

        [Fact]
        public void ReglasAceptarDosVecesOtroMensajeroYPedidosQueNoSonSuyos()
        {
            // A fresh province keeps this business and its orders apart from the other tests.
            int negocio = NuevoNegocio(Ambiente.Unico("prov")).id, cliente = NuevoCliente(Ambiente.Unico("cli"));
            int mensA = NuevoMensajero(Ambiente.Unico("men")), mensB = NuevoMensajero(Ambiente.Unico("men"));
            int pedido = Pedido(negocio, cliente, Dia, 10m);

            // Una segunda aceptacion del mismo mensajero sigue aceptada; otro mensajero ya no puede.
            Assert.Equal("1", datos.ActualizaPedidoMensajero(pedido, mensA)[0]);
            // Repeating the acceptance by the same courier still answers "1".
            Assert.Equal("1", datos.ActualizaPedidoMensajero(pedido, mensA)[0]);
            // Once the order belongs to mensA, any other courier gets "0".
            Assert.Equal("0", datos.ActualizaPedidoMensajero(pedido, mensB)[0]);
            // An order id that does not exist answers three empty strings instead of a code and
            // coordinates.
            Assert.Equal(new[] { "", "", "" }, datos.ActualizaPedidoMensajero(int.MaxValue, mensA));

            // El visto y el importe extra son del mensajero del pedido.
            Assert.Equal(0, datos.ConsultaPedidoPendienteMensajero(2, mensB).PedidoId);
            // A seen mark from a courier who does not own the order answers "1", and the count for
            // the real owner stays at the 1 set when it accepted.
            Assert.Equal("1", datos.ActualizaPedidoVistoMensajero(pedido, 0, mensB));
            Assert.Equal(1, datos.ConsultaPedidoVistoMensajero(pedido, mensA));
            // An extra amount from the wrong courier answers "1" and leaves PedidoImporteExtra at
            // 0.
            Assert.Equal("1", datos.ActualizaPedidoImporteExtra(pedido, 9m, 9m, mensB));
            Assert.Equal(0m, datos.ConsultaPedidos(pedidoId: pedido).Single().PedidoImporteExtra);

            // Entregado guarda la hora de entrega; un pedido que no existe da ERR 1.
            Assert.Equal("0", datos.ActualizaPedidoEstado(pedido, 4));
            // Moving to state 4 rewrites FechaEntregado with the current time. The check allows
            // five minutes either way between the store's clock and DateTime.Now.
            Assert.InRange((datos.ConsultaPedidos(pedidoId: pedido).Single().FechaEntregado - DateTime.Now).TotalMinutes, -5, 5);
            // State changes on an order id that does not exist answer "1".
            Assert.Equal("1", datos.ActualizaPedidoEstado(int.MaxValue, 4));
        }

        [Fact]
        public void ReportesListanLosPedidosEntreDosFechasPorMensajeroYConPlataforma()
        {
            var (negocio, negNombre) = NuevoNegocio(Ambiente.Unico("prov"));
            string cliNombre = Ambiente.Unico("cli"), mensNombre = Ambiente.Unico("men");
            int cliente = NuevoCliente(cliNombre), mens = NuevoMensajero(mensNombre), otro = NuevoMensajero(Ambiente.Unico("men"));
            // p1 is on Dia in state 4 and p2 on the next day at 23:00 in state 3. The 40m order
            // falls two days later, the 50m order has another courier and the 60m order is in
            // state 5.
            int p1 = Pedido(negocio, cliente, Dia, 10m, mens, 4), p2 = Pedido(negocio, cliente, Dia.AddDays(1).AddHours(14), 20m, mens, 3);
            Pedido(negocio, cliente, Dia.AddDays(2), 40m, mens, 4);
            Pedido(negocio, cliente, Dia, 50m, otro, 4);
            Pedido(negocio, cliente, Dia, 60m, mens, 5);
            // The two-argument overload sets the amounts without naming a courier; its answer is
            // not checked.
            datos.ActualizaPedidoImporteExtra(p2, 5m, 0m);

            // The range ends at the next day at 9:00, yet p2 at 23:00 is included, so the end
            // bound covers that whole day. The other courier's order, the state 5 order and the
            // order two days out drop, leaving 10 and 20.
            List<Pedidos> concilia = datos.ConsultaMensajeroConcilia(Dia, Dia.AddDays(1), mens);
            Assert.Equal(new[] { 10m, 20m }, concilia.Select(p => p.ImportePedido));
            Assert.All(concilia, p => Assert.Equal((negocio, negNombre, mensNombre, 4m, 1.5m), (p.NegocioId, p.NegocioNombre, p.MensajeroNombre, p.PedidoImporteTransport, p.PedidoDistanciaRecorrida)));
            Assert.Equal(new[] { Dia, Dia.AddDays(1).AddHours(14) }, concilia.Select(p => p.FechaSolicitado));
            // Under Ambiente.SinAcceso the same query yields null instead of a list.
            Assert.Null(Ambiente.SinAcceso(() => datos.ConsultaMensajeroConcilia(Dia, Dia.AddDays(1), mens)));

            // The general report has no courier filter and keeps the state 5 order. Dia orders
            // come first in creation order (10, 50, 60), then p2.
            List<Pedidos> reporte = datos.ConsultaPedidosReporteFecha(Dia, Dia.AddDays(1)).Where(p => p.NegocioNombre == negNombre).ToList();
            Assert.Equal(new[] { 10m, 50m, 60m, 20m }, reporte.Select(p => p.ImportePedido));
            // NegocioEstadoActualNombre holds the order state's name, not the business's.
            Assert.Equal(new[] { "Entregado", "Entregado", "Cancelado", "Entregando" }, reporte.Select(p => p.NegocioEstadoActualNombre));
            Assert.All(reporte, p => Assert.Equal(cliNombre, p.ClienteNombre));
            // Index 3 is p2, the only row here checked for the courier's name.
            Assert.Equal(mensNombre, reporte[3].MensajeroNombre);

            // The platform variant gives exactly one row for this business, p2; the other two-day
            // orders of the business are not in it.
            Pedidos plataforma = Assert.Single(datos.ConsultaPedidosReporteFechaSoloConPlataforma(Dia, Dia.AddDays(1)), p => p.NegocioNombre == negNombre);
            Assert.Equal((20m, "Entregando"), (plataforma.ImportePedido, plataforma.NegocioEstadoActualNombre));
        }

        [Fact]
        public void VentasYConciliacionDelNegocioPorHoraPorDiaYEntreFechas()
        {
            var (negocio, negNombre) = NuevoNegocio(Ambiente.Unico("prov"));
            int cliente = NuevoCliente(Ambiente.Unico("cli"));
            // The other day is yesterday, or tomorrow on the 1st, so it stays in the current month
            // for the by-day sums.
            DateTime hoy = DateTime.Today, otroDia = hoy.AddDays(hoy.Day == 1 ? 1 : -1);
            Pedido(negocio, cliente, hoy.AddHours(1), 10m);
            // At 1:00, 10 plus this state 4 order of 5 gives 15, so delivered orders count in the
            // sales.
            Pedido(negocio, cliente, hoy.AddHours(1).AddMinutes(30), 5m, estado: 4);
            Pedido(negocio, cliente, hoy.AddHours(3), 7m);
            // The state 5 order of 100 at 3:00 is left out, so hour 3 sums to just 7.
            Pedido(negocio, cliente, hoy.AddHours(3), 100m, estado: 5);
            Pedido(negocio, cliente, otroDia, 2m);
            // The 1000 order a month back falls outside both the hour and the day view.
            Pedido(negocio, cliente, hoy.AddMonths(-1), 1000m);

            // true asks for today's sales by hour: (1, 15) and (3, 7).
            List<NegociosVentas> porHora = new DatosNegocios().ConsultaVentasDiariosMensuale(negocio, true);
            Assert.Equal(new[] { (1, 15m), (3, 7m) }, porHora.Select(v => (v.HoraDia, v.Importe)));
            List<NegociosVentas> porDia = new DatosNegocios().ConsultaVentasDiariosMensuale(negocio);
            // By day of the month: today 15 + 7 = 22 and the other day 2, compared in day order.
            Assert.Equal(new[] { (hoy.Day, 22m), (otroDia.Day, 2m) }.OrderBy(v => v.Item1), porDia.Select(v => (v.HoraDia, v.Importe)));

            // These two are dated in 2033, while every earlier order of this business is dated
            // today, so the range Dia to Dia+3 holds only these two.
            Pedido(negocio, cliente, Dia, 100m);
            Pedido(negocio, cliente, Dia.AddDays(3), 40m);
            List<Negocios> concilia = new DatosNegocios().ConsultaNegociosConcilia(Dia, Dia.AddDays(3), negocio);
            // The expected PorcientoSumaImportePedido values are 5 percent of each amount: 100
            // gives 5 and 40 gives 2.
            Assert.Equal(new[] { (100m, 5m, Dia), (40m, 2m, Dia.AddDays(3)) }, concilia.Select(c => (c.ImportePedido, c.PorcientoSumaImportePedido, c.FechaSolicitado)));
            Assert.All(concilia, c => Assert.Equal((negocio, negNombre, "7800200", "Entrega " + (int)c.ImportePedido),
                (c.NegocioId, c.NegocioNombre, c.Telefono, c.PedidoDireccionEntrega)));
            // NegocioDireccion starts with the country and municipality set by NuevoNegocio.
            Assert.StartsWith("Cuba, Centro, ", concilia[0].NegocioDireccion);
            // Without a business id the reconciliation covers every business; this one still
            // contributes its 2 rows.
            Assert.Equal(2, new DatosNegocios().ConsultaNegociosConcilia(Dia, Dia.AddDays(3)).Count(c => c.NegocioId == negocio));
        }

        [Fact]
        public void MasVendidosDeUnaProvinciaConLaCantidadVendida()
        {
            string provincia = Ambiente.Unico("prov"), otraProvincia = Ambiente.Unico("prov");
            int negocio = NuevoNegocio(provincia).id, cliente = NuevoCliente(Ambiente.Unico("cli"));
            // This business exists in the other province but sells nothing, so that province's top
            // list is empty.
            NuevoNegocio(otraProvincia);
            int categoria = int.Parse(new DatosCategoriaProductos().AgregarCategorias(negocio, "Comidas"));
            var productos = new DatosProductos();
            foreach (var (nombre, precio) in new[] { ("Pan", 2m), ("Cafe", 3m), ("Te", 1m) })
            {
                productos.AgregarProductos(new Productos { ProductoNombre = nombre, ProductoDesc = "d", ProdEstado = 1, Pvp1 = precio, ProdImagen = new byte[] { 5 } }, negocio, categoria);
            }
            // Ids sorted ascending are taken as Pan, Cafe, Te, the order of creation.
            int[] ids = productos.ConsultaProductos(negocio).OrderBy(p => p.ProductoId).Select(p => p.ProductoId).ToArray();
            // In state 1: Pan 2 and Cafe 1.
            Pedido(negocio, cliente, Dia, 1m, 0, 1, (ids[0], 2m), (ids[1], 1m));
            // In state 4: Pan 1 and Cafe 4.5, giving totals Pan 3 and Cafe 5.5.
            Pedido(negocio, cliente, Dia, 1m, 0, 4, (ids[0], 1m), (ids[1], 4.5m));
            // Te's 50 sits in a state 5 order and does not count, so Te is missing from the top
            // list.
            Pedido(negocio, cliente, Dia, 1m, 0, 5, (ids[2], 50m));

            List<Productos> top = productos.ConsultaProductosTopTen(paisNombre: "Cuba", provNombre: provincia);
            // Sorted by quantity sold, highest first: Cafe 5.5, then Pan 3, each with its Pvp1.
            Assert.Equal(new[] { ("Cafe", 5.5m, 3m), ("Pan", 3m, 2m) }, top.Select(p => (p.ProductoNombre, p.ProductoCantidad, p.Pvp1)));
            Assert.All(top, p => Assert.Equal((negocio, "Disponible", 1), (p.NegocioId, p.ProdEstadoNombre, p.ProdEstado)));
            Assert.All(top, p => Assert.Equal(new byte[] { 5 }, p.ProdImagen));
            Assert.Empty(productos.ConsultaProductosTopTen(paisNombre: "Cuba", provNombre: otraProvincia));
            // With no filters the list holds at least these two products and never more than ten.
            Assert.InRange(productos.ConsultaProductosTopTen().Count, 2, 10);
        }
    }
}
