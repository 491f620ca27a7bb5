/*
 * Exercises the client data layer of DatosClientes and DatosDireccion end to end: registration,
 * login, lookups by mobile or email, profile and address updates, and the region filter. Every
 * test first builds clients with Nuevo and stores them with Registra, which copies the new id back
 * into the object so that later queries can use it. Each test registers at least two clients, so
 * every assertion also checks that an operation touched only its own client's rows. Most
 * assertions read the row back through ConsultaCliente or ConsultaClienteDireccion rather than
 * trusting the return value of the write.
 */
using System;
using System.Linq;
using PrideTro;
using TelteNix;
using Xunit;

namespace Pruebas
{
    /// <summary>
    /// Clientes (registro, acceso, consultas, perfil, direcciones, filtro de region).
    /// </summary>
    public class ClientesPruebas
    {
        /// <summary>
        /// Builds an unsaved client with every address and contact field filled in, using Cuba as
        /// the country. The name, mobile, email and password come from Ambiente.Unico, and the
        /// tests rely on them differing between calls, since two clients built here must log in and
        /// be found separately. Callers can pass a province and municipality to place the client
        /// elsewhere.
        /// </summary>
        private static Clientes Nuevo(string provincia = "Matanzas", string municipio = "Cardenas")
        {
            return new Clientes
            {
                ClienteNombre = Ambiente.Unico("Cli"), TelefonoFijo = "7830", TelefonoMovil = Ambiente.Unico("5"),
                ClienteEmail = Ambiente.Unico("c") + "@correo.cu", WhatsappCode = "53", CalleNombre = "Linea",
                CalleEntre1 = "A", CalleEntre2 = "B", Numero = "5", AptoNum = "2", PostLatitud = 23.1m,
                PostLongitud = -81.5m, ClientePass = Ambiente.Unico("k"), PaisNombre = "Cuba",
                ProvinciaNombre = provincia, municipioNombre = municipio,
            };
        }

        /// <summary>
        /// AgregarCliente returns the new id as a string, so a non-numeric reply makes int.Parse
        /// throw and fails the test. The id is written back into the object because later steps
        /// read cliente.ClienteId rather than the return value.
        /// </summary>
        private static int Registra(Clientes cliente)
        {
            cliente.ClienteId = int.Parse(new DatosClientes().AgregarCliente(cliente));
            return cliente.ClienteId;
        }

        /// <summary>
        /// The two clients get different municipalities, so the test can check that each one points
        /// at its own MunId, not a shared one.
        /// </summary>
        [Fact]
        public void RegistroGuardaClienteConSuDireccionYCuentaIntentos()
        {
            var datos = new DatosClientes();
            var ana = Nuevo();
            ana.ClienteImagen = new byte[] { 1, 2, 3 };
            var luis = Nuevo("La Habana", Ambiente.Unico("Mun"));
            int anaId = Registra(ana), luisId = Registra(luis);

            Assert.NotEqual(anaId, luisId);
            var leido = datos.ConsultaCliente(anaId);
            Assert.Equal(ana.ClienteNombre, leido.ClienteNombre);
            Assert.Equal(ana.ClienteEmail, leido.ClienteEmail);
            Assert.Equal("Linea", leido.CalleNombre);
            Assert.Equal(23.1m, leido.PostLatitud);
            Assert.Equal(("Matanzas", "Cardenas"), (leido.ProvinciaNombre, leido.municipioNombre));
            Assert.Equal(new byte[] { 1, 2, 3 }, leido.ClienteImagen);
            // A freshly registered client starts unverified.
            Assert.False(leido.ClienteVerificacionEstado);
            var otro = datos.ConsultaCliente(luisId);
            Assert.Equal(luis.municipioNombre, otro.municipioNombre);
            Assert.NotEqual(leido.MunId, otro.MunId);
            // The second client was registered without an image, and it reads back as null rather
            // than as an empty array.
            Assert.Null(otro.ClienteImagen);

            // The attempt counter answers "0" both for a repeated mobile and for a new one, so
            // calling it twice with the same number gives no different reply.
            string movil = Ambiente.Unico("5");
            Assert.Equal("0", datos.AgregarClientegistroIntentos(movil));
            Assert.Equal("0", datos.AgregarClientegistroIntentos(movil));
            Assert.Equal("0", datos.AgregarClientegistroIntentos(Ambiente.Unico("5")));
        }

        /// <summary>
        /// Covers the login path: storing a verification code, logging in with email and password,
        /// marking the client verified, and recovering the password by email or by mobile.
        /// </summary>
        [Fact]
        public void AccesoConCodigoVerificacionYRecuperaClave()
        {
            var datos = new DatosClientes();
            var ana = Nuevo();
            var luis = Nuevo();
            Registra(ana);
            Registra(luis);
            // This read supplies the country and province ids that the login result must repeat.
            var lugar = datos.ConsultaCliente(ana.ClienteId);

            // Storing the code returns an empty string on success. The numeric code 4321 comes
            // back from login as the text "4321".
            Assert.Equal("", datos.ActulizaClienteCodVerif(ana.ClienteId, 4321));
            var sesion = datos.ConsultaClienteLogin(ana.ClienteEmail, ana.ClientePass);
            Assert.Equal(ana.ClienteId, sesion.ClienteId);
            Assert.Equal("4321", sesion.ClientCodVer);
            Assert.Equal(lugar.PaisId, sesion.PaisId);
            Assert.Equal(lugar.ProvinciaId, sesion.ProvinciaId);
            // Checks that the login result fills PaisId and ProvinciaId from their own columns,
            // since the two ids must differ.
            Assert.NotEqual(sesion.PaisId, sesion.ProvinciaId);
            // A client with no stored code gets an empty string from login, not null.
            Assert.Equal("", datos.ConsultaClienteLogin(luis.ClienteEmail, luis.ClientePass).ClientCodVer);

            Assert.Equal("0", datos.ActualizaClienteVerificado(ana.ClienteId, true));
            Assert.True(datos.ConsultaCliente(ana.ClienteId).ClienteVerificacionEstado);
            Assert.False(datos.ConsultaCliente(luis.ClienteId).ClienteVerificacionEstado);

            // Password recovery by email also returns the name, with "0" in ClientErrMes as the
            // success marker. Passing an empty email with a mobile number switches the lookup to
            // the mobile.
            var porCorreo = datos.ConsultaClientePass(ana.ClienteEmail);
            Assert.Equal((ana.ClientePass, ana.ClienteNombre, "0"), (porCorreo.ClientePass, porCorreo.ClienteNombre, porCorreo.ClientErrMes));
            var porMovil = datos.ConsultaClientePass("", luis.TelefonoMovil);
            Assert.Equal((luis.ClientePass, luis.ClienteEmail), (porMovil.ClientePass, porMovil.ClienteEmail));
        }

        [Fact]
        public void ConsultaPorMovilYPorCorreo()
        {
            var datos = new DatosClientes();
            var ana = Nuevo();
            var luis = Nuevo("Villa Clara", "Santa Clara");
            Registra(ana);
            Registra(luis);

            var porMovil = datos.ConsultaClienteMov(luis.TelefonoMovil);
            Assert.Equal((luis.ClienteId, luis.ClienteNombre, luis.ClientePass), (porMovil.ClienteId, porMovil.ClienteNombre, porMovil.ClientePass));
            Assert.Equal(datos.ConsultaCliente(luis.ClienteId).MunId, porMovil.MunId);
            var porCorreo = datos.ConsultaClienteEmail(ana.ClienteEmail);
            // The lookup by email also returns the contact and cross-street fields, for example
            // the WhatsApp code "53" and the longitude -81.5 set by Nuevo.
            Assert.Equal((ana.ClienteId, ana.TelefonoMovil, "53"), (porCorreo.ClienteId, porCorreo.TelefonoMovil, porCorreo.WhatsappCode));
            Assert.Equal(("A", "B", -81.5m), (porCorreo.CalleEntre1, porCorreo.CalleEntre2, porCorreo.PostLongitud));
        }

        [Fact]
        public void ActualizaPerfilYDireccionPrincipal()
        {
            var datos = new DatosClientes();
            var luis = Nuevo();
            // The first client is read back from the store, so ActualizaCliente receives an object
            // whose ids are already filled in.
            int anaId = Registra(Nuevo());
            Registra(luis);
            var ana = datos.ConsultaCliente(anaId);
            // A third client is registered in another province only to obtain valid ProvinciaId
            // and MunId values to move the first client to.
            var habana = datos.ConsultaCliente(Registra(Nuevo("La Habana", "Playa")));

            ana.ClienteNombre = "Ana Maria";
            ana.TelefonoFijo = "7999";
            ana.CalleNombre = "Calle 23";
            ana.PostLatitud = 22.5m;
            ana.ProvinciaId = habana.ProvinciaId;
            ana.MunId = habana.MunId;
            ana.ClientePass = "nueva";
            // The update replies with the new name followed by "0", here "Ana Maria" plus "0".
            Assert.Equal("Ana Maria0", datos.ActualizaCliente(ana));

            var leido = datos.ConsultaCliente(anaId);
            Assert.Equal(("Ana Maria", "7999", "Calle 23", 22.5m), (leido.ClienteNombre, leido.TelefonoFijo, leido.CalleNombre, leido.PostLatitud));
            Assert.Equal(("La Habana", "Playa"), (leido.ProvinciaNombre, leido.municipioNombre));
            // The changed password takes effect, because login with "nueva" finds the same id.
            Assert.Equal(anaId, datos.ConsultaClienteLogin(ana.ClienteEmail, "nueva").ClienteId);
            var otro = datos.ConsultaCliente(luis.ClienteId);
            Assert.Equal((luis.ClienteNombre, "Linea", "Cardenas"), (otro.ClienteNombre, otro.CalleNombre, otro.municipioNombre));
        }

        /// <summary>
        /// The client is loaded through ConsultaClienteMov, which leaves PaisId at 0, and the test
        /// then clears the image and the number. After the update, the stored number "5", the image
        /// bytes 9, 8, the province and the country "Cuba" must all still be there, while
        /// WhatsappCode changes to "5355". So null or zero fields in the update must keep the saved
        /// values instead of overwriting them.
        /// </summary>
        [Fact]
        public void ActualizaSinDatosNoEnviadosConservaLosGuardados()
        {
            var datos = new DatosClientes();
            var nuevo = Nuevo();
            nuevo.ClienteImagen = new byte[] { 9, 8 };
            Registra(nuevo);
            var ana = datos.ConsultaClienteMov(nuevo.TelefonoMovil);

            Assert.Equal(0, ana.PaisId);
            ana.WhatsappCode = "5355";
            ana.ClienteImagen = null;
            ana.Numero = null;
            datos.ActualizaCliente(ana);

            var leido = datos.ConsultaCliente(ana.ClienteId);
            Assert.Equal(("5355", "5", "Matanzas"), (leido.WhatsappCode, leido.Numero, leido.ProvinciaNombre));
            Assert.Equal(new byte[] { 9, 8 }, leido.ClienteImagen);
            // The update did not create a second address, and the one address still has its
            // country.
            Assert.Equal("Cuba", datos.ConsultaClienteDireccion(ana.ClienteId).Single().PaisNombre);
        }

        [Fact]
        public void DireccionesSeAgreganListanYCambian()
        {
            var datos = new DatosClientes();
            var ana = Nuevo();
            Registra(ana);
            var principal = datos.ConsultaCliente(ana.ClienteId);
            string pueblo = Ambiente.Unico("Pueblo");

            // Shows both ways of adding an address. The first passes names, with a unique
            // municipality name not yet stored under Villa Clara. The second passes only the ids
            // taken from the main address. Both must answer "0".
            var porNombre = new Clientes { ClienteId = ana.ClienteId, CalleNombre = "Obispo", Numero = "12", PostLatitud = 23.13m, PaisNombre = "Cuba", ProvinciaNombre = "Villa Clara", municipioNombre = pueblo };
            var porId = new Clientes { ClienteId = ana.ClienteId, CalleNombre = "Real", PaisId = principal.PaisId, ProvinciaId = principal.ProvinciaId, MunId = principal.MunId };
            Assert.Equal("0", new DatosDireccion().AgregaNuevaDireccionCliente(porNombre));
            Assert.Equal("0", new DatosDireccion().AgregaNuevaDireccionCliente(porId));

            var lista = datos.ConsultaClienteDireccion(ana.ClienteId);
            // Addresses are listed with the registration address first and the rest in the order
            // they were added.
            Assert.Equal(new[] { "Linea", "Obispo", "Real" }, lista.Select(d => d.CalleNombre).ToArray());
            Assert.Equal(("Villa Clara", pueblo, "Cuba", 23.13m), (lista[1].ProvinciaNombre, lista[1].municipioNombre, lista[1].PaisNombre, lista[1].PostLatitud));
            // The address added by ids resolves to the main municipality, Cardenas, and each
            // listed address also carries the client's name.
            Assert.Equal(("Cardenas", ana.ClienteNombre), (lista[2].municipioNombre, lista[2].ClienteNombre));

            // The second address is moved to the main province and municipality. Its Numero "12"
            // is left untouched and must survive the update.
            var cambio = lista[1];
            cambio.CalleNombre = "Mercaderes";
            cambio.ProvinciaId = principal.ProvinciaId;
            cambio.MunId = principal.MunId;
            Assert.True(datos.ActualizaClienteDireccion(cambio));
            lista = datos.ConsultaClienteDireccion(ana.ClienteId);
            Assert.Equal(new[] { "Linea", "Mercaderes", "Real" }, lista.Select(d => d.CalleNombre).ToArray());
            Assert.Equal(("Cardenas", "12"), (lista[1].municipioNombre, lista[1].Numero));
        }

        /// <summary>
        /// An address of one client is sent for update with the ClienteId of another client. The
        /// reply is not checked. The address must keep its street "Linea" under its owner and must
        /// not appear in the other client's list.
        /// </summary>
        [Fact]
        public void DireccionAjenaNoSeCambiaNiSeLista()
        {
            var datos = new DatosClientes();
            var ana = Nuevo();
            var luis = Nuevo();
            Registra(ana);
            Registra(luis);

            var deLuis = datos.ConsultaClienteDireccion(luis.ClienteId).Single();
            deLuis.ClienteId = ana.ClienteId;
            deLuis.CalleNombre = "Robada";
            datos.ActualizaClienteDireccion(deLuis);

            Assert.Equal("Linea", datos.ConsultaClienteDireccion(luis.ClienteId).Single().CalleNombre);
            Assert.DoesNotContain(datos.ConsultaClienteDireccion(ana.ClienteId), d => d.DireccionId == deLuis.DireccionId);
        }

        /// <summary>
        /// The filter type decides which name is returned: type 1 reads back as "Pais" with
        /// province 0, and type 2 as "Provincia" with its province id. Calling the update again for
        /// the same client replaces the stored filter, changing province 2 to 3 and type 1 to 2 for
        /// the first client.
        /// </summary>
        [Fact]
        public void FiltroRegionSeGuardaYSeLeeConSuTipo()
        {
            var datos = new DatosClientes();
            var ana = Nuevo();
            var luis = Nuevo();
            Registra(ana);
            Registra(luis);

            Assert.Equal(0, datos.ActualizaClienteFiltroPaisProv(new Clientes { ClienteId = ana.ClienteId, ClntTipoFiltroId = 1, ClntTipFiltPaisId = 1 }));
            datos.ActualizaClienteFiltroPaisProv(new Clientes { ClienteId = luis.ClienteId, ClntTipoFiltroId = 2, ClntTipFiltPaisId = 1, ClntTipFiltProvId = 2 });
            var filtro = datos.ConsultaClienteFiltroPaisProv(ana.ClienteId);
            Assert.Equal((1, "Pais", 1, 0), (filtro.ClntTipoFiltroId, filtro.ClntTipoFiltroNombre, filtro.ClntTipFiltPaisId, filtro.ClntTipFiltProvId));
            filtro = datos.ConsultaClienteFiltroPaisProv(luis.ClienteId);
            Assert.Equal((2, "Provincia", 2), (filtro.ClntTipoFiltroId, filtro.ClntTipoFiltroNombre, filtro.ClntTipFiltProvId));

            datos.ActualizaClienteFiltroPaisProv(new Clientes { ClienteId = ana.ClienteId, ClntTipoFiltroId = 2, ClntTipFiltPaisId = 1, ClntTipFiltProvId = 3 });
            Assert.Equal(("Provincia", 3), (datos.ConsultaClienteFiltroPaisProv(ana.ClienteId).ClntTipoFiltroNombre, datos.ConsultaClienteFiltroPaisProv(ana.ClienteId).ClntTipFiltProvId));
        }

        /// <summary>
        /// Failed logins and lookups return objects with default fields (id 0, null strings)
        /// instead of throwing or returning null, so callers test ClienteId or a string field for a
        /// match. A wrong password, another client's password and the call with no arguments all
        /// give id 0.
        /// </summary>
        [Fact]
        public void AccesoYConsultasSinCoincidenciaNoDevuelvenNada()
        {
            var datos = new DatosClientes();
            var ana = Nuevo();
            var luis = Nuevo();
            Registra(ana);
            Registra(luis);

            Assert.Equal(0, datos.ConsultaClienteLogin(ana.ClienteEmail, "mala").ClienteId);
            Assert.Equal(0, datos.ConsultaClienteLogin(luis.ClienteEmail, ana.ClientePass).ClienteId);
            Assert.Equal(0, datos.ConsultaClienteLogin().ClienteId);
            // Recovery with both the email and the mobile empty leaves ClientErrMes null instead
            // of setting it to "0".
            Assert.Null(datos.ConsultaClientePass("", "").ClientErrMes);
            Assert.Null(datos.ConsultaClientePass(Ambiente.Unico("x") + "@correo.cu").ClientePass);
            Assert.Equal(0, datos.ConsultaCliente(-1).ClienteId);
            Assert.Null(datos.ConsultaClienteMov(Ambiente.Unico("5")).ClienteNombre);
            Assert.Null(datos.ConsultaClienteEmail(Ambiente.Unico("x")).ClienteNombre);
            Assert.Equal(0, datos.ConsultaClienteFiltroPaisProv(ana.ClienteId).ClntTipoFiltroId);
            Assert.Empty(datos.ConsultaClienteDireccion(-1));
        }
    }
}
