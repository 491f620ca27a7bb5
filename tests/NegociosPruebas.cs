/*
 * Tests DatosNegocios for registration, login, single and list reads, regional listings and
 * categories. Nuevo builds a fully populated business whose name, phone, email, contact and
 * password are unique. Registra inserts it, writes the returned id back onto the same object and
 * asserts that the id is positive, so later assertions can compare reads against the object's own
 * fields. Several checks depend on the seeded categories, which are read back as 1 Restaurante, 2
 * Cafeteria, 3 Dulceria and 5 Servicios.
 */
using System.Linq;
using PrideTro;
using TelteNix;
using Xunit;

namespace Pruebas
{
    /// <summary>
    /// Negocios (registro, acceso, consultas, regiones, categorias), por el sustituto de SQL Server.
    /// </summary>
    public class NegociosPruebas
    {
        const int SantaClaraMunId = 6; // municipio sembrado por db/01_lugares.sql

        /// <summary>
        /// The estado defaults to 0 and the category to 1. The first test shows that an estado of 0
        /// is read back as 1 "Abierto". The postal coordinates (23.1, -82.4) differ from the
        /// business coordinates (23.13, -82.38), so queries reveal which pair they return.
        /// </summary>
        static Negocios Nuevo(string provincia, string municipio, int categoria = 1, int estado = 0, string pais = "Cuba")
        {
            return new Negocios
            {
                NegocioNombre = Ambiente.Unico("Neg"), NegocioLogo = new byte[] { 1, 2, 3 }, NegocioDescrip = "Comida criolla",
                NegocioPosLong = -82.38m, NegocioposLat = 23.13m, TipoCatId = categoria, Rating = 4.5m,
                Telefono = Ambiente.Unico("7"), Email = Ambiente.Unico("n") + "@correo.cu", FbWapp = Ambiente.Unico("fb"),
                NegicioPassword = Ambiente.Unico("clave"), NegocioEstadoId = estado,
                NegocioImporteAsosciadoVenta = 2.5m, NegocioImporteInicioEnvio = 40m, NegocioImpCantInicialKmSinCostoExt = 3m,
                CalleNombre = "Linea", CalleEntre1 = "A", CalleEntre2 = "B", Numero = "12", AptoNum = "4",
                PostLatitud = 23.1m, PostLongitud = -82.4m,
                PaisNombre = pais, ProvinciaNombre = provincia, municipioNombre = municipio,
            };
        }

        static Negocios Registra(Negocios negocio)
        {
            // AgregarNegocio returns the id as an int, which is written back so that callers keep
            // using the same object.
            negocio.NegocioId = new DatosNegocios().AgregarNegocio(negocio);
            Assert.True(negocio.NegocioId > 0);
            return negocio;
        }

        [Fact]
        public void RegistraYActualizaNegocioConSuDireccion()
        {
            var datos = new DatosNegocios();
            var a = Registra(Nuevo("La Habana", "Playa"));
            var b = Registra(Nuevo("Matanzas", "Cardenas", 2));

            // ConsultaUnNegocio returns the full record, including the logo bytes and amounts,
            // with the municipio, province and category resolved to names.
            var leido = datos.ConsultaUnNegocio(a.NegocioId);
            Assert.Equal(a.NegocioNombre, leido.NegocioNombre);
            Assert.Equal(a.Email, leido.Email);
            Assert.Equal(a.FbWapp, leido.FbWapp);
            Assert.Equal(new byte[] { 1, 2, 3 }, leido.NegocioLogo);
            Assert.Equal(4.5m, leido.Rating);
            Assert.Equal(40m, leido.NegocioImporteInicioEnvio);
            Assert.Equal(23.13m, leido.NegocioposLat);
            Assert.Equal(("Linea", "12", "4", 23.1m), (leido.CalleNombre, leido.Numero, leido.AptoNum, leido.PostLatitud));
            Assert.Equal(("Playa", "La Habana", "Restaurante"), (leido.NegocioMunNombre, leido.NegocioProvNombre, leido.NegocioCategNombre));
            Assert.Equal(1, leido.NegocioEstadoId);
            Assert.Equal("Abierto", leido.NegocioEstadoNombre);
            Assert.Equal(("Cardenas", "Cafeteria"), (datos.ConsultaUnNegocio(b.NegocioId).NegocioMunNombre, datos.ConsultaUnNegocio(b.NegocioId).NegocioCategNombre));

            // The update targets the row by NegocioId, which is set here from the registered
            // object.
            leido.NegocioId = a.NegocioId;
            leido.Telefono = "555-1234";
            leido.FbWapp = "wa:5355";
            leido.CalleNombre = "Calle 23";
            leido.NegocioImporteAsosciadoVenta = 3.75m;
            leido.PaisNombre = "Cuba";
            leido.ProvinciaNombre = "Villa Clara";
            leido.municipioNombre = "Santa Clara";
            // ActulizaNegocio returns "" on success and "1" for an unknown id (see the
            // missing-business test).
            Assert.Equal("", datos.ActulizaNegocio(leido));

            var cambiado = datos.ConsultaNegocios(a.NegocioId);
            // The email and password were left untouched and are kept. The street crossing "A"
            // also survives because it was not changed.
            Assert.Equal(("555-1234", "wa:5355", a.Email), (cambiado.Telefono, cambiado.FbWapp, cambiado.Email));
            Assert.Equal(("Calle 23", "A", 3.75m), (cambiado.CalleNombre, cambiado.CalleEntre1, cambiado.NegocioImporteAsosciadoVenta));
            Assert.Equal(("Santa Clara", "Villa Clara", "Cuba"), (cambiado.NegocioMunNombre, cambiado.NegocioProvNombre, cambiado.NegocioPaisNombre));
            Assert.Equal(a.NegicioPassword, cambiado.NegicioPassword);
            // The update changed only the row with its own id, so the second business keeps its
            // phone.
            Assert.Equal(b.Telefono, datos.ConsultaUnNegocio(b.NegocioId).Telefono);
        }

        [Fact]
        public void AccedeConCorreoYClaveYVerificaElCodigo()
        {
            var datos = new DatosNegocios();
            var a = Registra(Nuevo("La Habana", "Playa"));
            var b = Registra(Nuevo("La Habana", "Playa"));
            datos.ActulizaNegocioCodVerif(a.NegocioId, 1111);
            datos.ActulizaNegocioCodVerif(b.NegocioId, 2222);

            // The code is read back as an int here, and as the string "2222" inside the login
            // result.
            Assert.Equal(1111, datos.ConsultaNegociosCodigoVerif(a.NegocioId));
            Assert.Equal(2222, datos.ConsultaNegociosCodigoVerif(b.NegocioId));
            var entra = datos.ConsultaNegociosLogin(b.Email, b.NegicioPassword);
            Assert.Equal((b.NegocioId, b.NegocioNombre, "2222"), (entra.NegocioId, entra.NegocioNombre, entra.NegicioCodigoVerfic));
            Assert.Equal(("Linea", "Abierto"), (entra.CalleNombre, entra.NegocioEstadoNombre));
            var clave = datos.ConsultaNegocioPass(a.Email);
            Assert.Equal((a.NegicioPassword, a.NegocioNombre), (clave.NegicioPassword, clave.NegocioNombre));
        }

        [Fact]
        public void SinCorreoOClaveCorrectosNoSeEncuentraNada()
        {
            var datos = new DatosNegocios();
            var a = Registra(Nuevo("La Habana", "Playa"));
            var b = Registra(Nuevo("La Habana", "Playa"));

            // A wrong password, even one valid for another business, gives null. This is unlike
            // courier login, which returns an empty object.
            Assert.Null(datos.ConsultaNegociosLogin(a.Email, b.NegicioPassword));
            Assert.Null(datos.ConsultaNegociosLogin(Ambiente.Unico("x") + "@correo.cu", a.NegicioPassword));
            // For an unknown email, ConsultaNegocioPass returns an object whose password is null.
            Assert.Null(datos.ConsultaNegocioPass(Ambiente.Unico("x") + "@correo.cu").NegicioPassword);
            Assert.Equal(0, datos.ConsultaNegociosCodigoVerif(-1));
            // An unknown id gives 0 for the code and an object with a null name.
            Assert.Null(datos.ConsultaUnNegocio(-1).NegocioNombre);
            Assert.Equal("1", datos.ActulizaNegocio(new Negocios { NegocioId = -1, NegocioNombre = "Nadie" }));
        }

        [Fact]
        public void ConsultaNegociosDeTodasLasFormas()
        {
            var datos = new DatosNegocios();
            var a = Registra(Nuevo("Villa Clara", "Santa Clara"));
            var b = Registra(Nuevo("Villa Clara", "Santa Clara", 3, 2));
            var otro = Registra(Nuevo("La Habana", "Playa"));

            var todos = datos.ConsultaNegocios().Select(n => n.NegocioNombre).ToList();
            Assert.Contains(a.NegocioNombre, todos);
            Assert.Contains(b.NegocioNombre, todos);
            // Filtering by the unique name returns exactly one business, identified here by its
            // email.
            Assert.Equal(new[] { a.Email }, datos.ConsultaNegocios(a.NegocioNombre).Select(n => n.Email));
            // An empty name together with a municipio id filters by municipio only.
            var enMunicipio = datos.ConsultaNegocios("", SantaClaraMunId).Select(n => n.NegocioNombre).ToList();
            Assert.Contains(b.NegocioNombre, enMunicipio);
            Assert.DoesNotContain(otro.NegocioNombre, enMunicipio);

            // Estado 2 reads as "Cerrado", and category 3 reads as "Dulceria".
            Assert.Equal(("Cerrado", "Dulceria"), (datos.ConsultaNegocios(b.NegocioId).NegocioEstadoActualNombre, datos.ConsultaNegocios(b.NegocioId).NegocioCategNombre));
            var extend = datos.ConsultaNegociosExtend(a.NegocioId);
            Assert.Equal((2.5m, 40m, 3m), (extend.NegocioImporteAsosciadoVenta, extend.NegocioImporteInicioEnvio, extend.NegocioImpCantInicialKmSinCostoExt));
            var lite = datos.ConsultaNegocioLite(b.NegocioId);
            // The lite read returns the postal coordinates 23.1 / -82.4, not the business
            // coordinates.
            Assert.Equal((b.NegocioNombre, b.Telefono, 23.1m, -82.4m), (lite.NegocioNombre, lite.Telefono, lite.PostLatitud, lite.PostLongitud));
            // PalaPinga returns the estado id and name: 1/Abierto for the business registered with
            // estado 0, and 2/Cerrado for the one registered with estado 2.
            Assert.Equal((1, "Abierto"), (datos.PalaPinga(a.NegocioId).NegocioEstadoId, datos.PalaPinga(a.NegocioId).NegocioEstadoNombre));
            Assert.Equal((2, "Cerrado"), (datos.PalaPinga(b.NegocioId).NegocioEstadoId, datos.PalaPinga(b.NegocioId).NegocioEstadoNombre));
        }

        [Fact]
        public void NegociosPorRegionServiciosYNuevos()
        {
            var datos = new DatosNegocios();
            string pais = Ambiente.Unico("Pais"), provincia = Ambiente.Unico("Prov"), municipio = Ambiente.Unico("Mun");
            var tienda = Registra(Nuevo(provincia, municipio, 1, 0, pais));
            var servicio = Registra(Nuevo(provincia, municipio, 5, 0, pais));
            var otro = Registra(Nuevo("Matanzas", "Matanzas", 5));

            // With both ids set to 0 and an empty name, the country and province names filter the
            // list, and the rows come back in registration order.
            var region = datos.ConsultaNegociosProvPais(0, 0, "", pais, provincia);
            Assert.Equal(new[] { tienda.NegocioId, servicio.NegocioId }, region.Select(n => n.NegocioId));
            Assert.Equal((tienda.FbWapp, 40m, "Linea"), (region[0].FbWapp, region[0].NegocioImporteInicioEnvio, region[0].CalleNombre));
            // The trailing true keeps only category 5. The other category-5 business lies in
            // another province and is excluded.
            Assert.Equal(new[] { servicio.NegocioId }, datos.ConsultaNegociosProvPais(0, 0, "", "", provincia, true).Select(n => n.NegocioId));
            Assert.Equal(new[] { tienda.NegocioId }, datos.ConsultaNegociosProvPais(0, 0, tienda.NegocioNombre).Select(n => n.NegocioId));

            // The provincial list without logo reports NegocioposLat as 23.1, the postal latitude,
            // not the 23.13 given as NegocioposLat.
            var sinLogo = datos.ConsultaNegociosProvinciasSinLogo(provincia);
            Assert.Equal(new[] { tienda.NegocioId, servicio.NegocioId }, sinLogo.Select(n => n.NegocioId));
            Assert.Equal((provincia, pais, "Abierto", 23.1m), (sinLogo[1].ProvinciaNombre, sinLogo[1].PaisNombre, sinLogo[1].NegocioEstadoActualNombre, sinLogo[1].NegocioposLat));
            // Here too, true restricts the list to the category-5 business.
            Assert.Equal(new[] { servicio.NegocioId }, datos.ConsultaNegociosProvinciasSinLogo(provincia, 0, "", true).Select(n => n.NegocioId));

            var nuevos = datos.ConsultaNegociosNuevos(municipio);
            // ConsultaNegociosNuevos lists the newest first, so the later-registered business
            // precedes the earlier one.
            Assert.Equal(new[] { servicio.NegocioId, tienda.NegocioId }, nuevos.Select(n => n.NegocioId));
            Assert.Equal((municipio, provincia, tienda.Email), (nuevos[1].NegocioMunNombre, nuevos[1].NegocioProvNombre, nuevos[1].Email));
        }

        [Fact]
        public void CategoriasDeNegocio()
        {
            var datos = new DatosNegocios();
            var categorias = datos.ConsultaTipoCategoria();

            Assert.Contains(categorias, c => c.TipoCategoriaId == 1 && c.TipoCategoriaNombre == "Restaurante");
            Assert.Contains(categorias, c => c.TipoCategoriaId == 5 && c.TipoCategoriaNombre == "Servicios");
            var servicios = datos.ConsultaTipoCategoria(5);
            Assert.Equal("Servicios", servicios.TipoCategoriaNombre);
            Assert.NotEmpty(servicios.TipoCategoriaDescr);
            Assert.Equal("Cafeteria", datos.ConsultaTipoCategoria(2).TipoCategoriaNombre);
            // An unknown category id gives an object with id 0.
            Assert.Equal(0, datos.ConsultaTipoCategoria(-1).TipoCategoriaId);
        }
    }
}
