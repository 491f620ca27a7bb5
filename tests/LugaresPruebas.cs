/*
 * Reads the place tables (countries, provinces, municipalities and GPS-registered localities), the
 * app versions and the app messages through the DatosPais, DatosProviancias, DatosMunicipios,
 * DatosErverVersion and DatosNegocios classes, against seeded data. The expected names, ids and
 * URLs are the seeded rows, so changing the seed data means changing these tests. The last test
 * shows that a failing connection makes queries return null instead of throwing.
 */
using System;
using System.Linq;
using PrideTro;
using TelteNix;
using Xunit;

namespace Pruebas
{
    /// <summary>
    /// Lugares, version de la app y mensajes, por el sustituto de SQL Server.
    /// </summary>
    public class LugaresPruebas
    {
        [Fact]
        public void PaisesTodosYUnoPorSuId()
        {
            var datos = new DatosPais();
            var paises = datos.ConsultaPaises();

            Assert.Contains(paises, p => p.PaisNombre == "Cuba");
            var cuba = paises.First(p => p.PaisNombre == "Cuba");
            Assert.Equal("Cuba", datos.ConsultaPaises(cuba.PaisId).PaisNombre);
            // An unknown id returns an object whose name is null, not a null object.
            Assert.Null(datos.ConsultaPaises(-1).PaisNombre);
        }

        [Fact]
        public void ProvinciasDeUnPais()
        {
            int paisId = new DatosPais().ConsultaPaises().First(p => p.PaisNombre == "Cuba").PaisId;
            var provincias = new DatosProviancias().ConsultapProvincias(paisId);

            // Provinces come back ordered by name, so the three seeded ones lead the list. An
            // unknown country gives an empty list.
            Assert.Equal(new[] { "La Habana", "Matanzas", "Villa Clara" }, provincias.Take(3).Select(p => p.ProvinciaNombre).ToArray());
            Assert.All(provincias, p => Assert.Equal(paisId, p.PaisId));
            Assert.Empty(new DatosProviancias().ConsultapProvincias(-1));
        }

        [Fact]
        public void MunicipioPorIdYDondeViveUnCliente()
        {
            var datos = new DatosMunicipios();
            Assert.Equal("Plaza de la Revolucion", datos.ConsultaMunicipio(1).MunicipioNombre);
            Assert.Equal(2, datos.ConsultaMunicipio(2).MunicipioId);
            Assert.Equal("Centro Habana", datos.ConsultaMunicipio(2).MunicipioNombre);

            string clienteId = new DatosClientes().AgregarCliente(new Clientes
            {
                ClienteNombre = "Ana", TelefonoFijo = "", TelefonoMovil = Ambiente.Unico("5"), ClienteEmail = Ambiente.Unico("c") + "@correo.cu",
                WhatsappCode = "", CalleNombre = "Linea", CalleEntre1 = "A", CalleEntre2 = "B", Numero = "5", AptoNum = "",
                ClientePass = "clave", PaisNombre = "Cuba", ProvinciaNombre = "Matanzas", municipioNombre = "Cardenas",
            });
            // Passing 0 as the municipality id together with a client id returns that client's
            // municipality, along with its province and country names.
            var lugar = datos.ConsultaMunicipios(0, int.Parse(clienteId));

            Assert.Equal("Cardenas", lugar.MunicipioNombre);
            Assert.Equal("Matanzas", lugar.ProvinciaNombre);
            Assert.Equal("Cuba", lugar.PaisNombre);
        }

        [Fact]
        public void LocalidadGpsSeRegistraYLuegoSeEncuentra()
        {
            var datos = new DatosMunicipios();
            string municipio = Ambiente.Unico("Pueblo");
            var registrada = datos.AgregaUbicacionGps(new UbicacionGpsPaisProvMun { Municipio = municipio, Provincia = "Villa Clara", Pais = "Cuba" });
            var otra = datos.AgregaUbicacionGps(new UbicacionGpsPaisProvMun { Municipio = municipio + "b", Provincia = "Villa Clara", Pais = "Cuba" });

            Assert.Equal(municipio, registrada.Municipio);
            Assert.NotEqual(registrada.RegGpsId, otra.RegGpsId);
            // A locality is found only by its municipality, province and country together. The
            // same municipality under Matanzas finds nothing and returns RegGpsId 0.
            var hallada = datos.ConsultaUbicacionGpsMunicipios(new UbicacionGpsPaisProvMun { Municipio = municipio, Provincia = "Villa Clara", Pais = "Cuba" });
            Assert.Equal(registrada.RegGpsId, hallada.RegGpsId);
            Assert.Equal("Villa Clara", hallada.Provincia);
            Assert.Equal(0, datos.ConsultaUbicacionGpsMunicipios(new UbicacionGpsPaisProvMun { Municipio = municipio, Provincia = "Matanzas", Pais = "Cuba" }).RegGpsId);
        }

        [Fact]
        public void VersionMasRecienteOLaPedida()
        {
            var datos = new DatosErverVersion();
            // Without a version string the query returns the latest release, with "0" in
            // ErrorMessage. With a version string it returns that release, which is how the
            // download URL of "1.0.0" is obtained.
            var ultima = datos.ConsultaVersionProducto(1);
            var pedida = datos.ConsultaVersionProducto(1, "1.0.0");

            Assert.Equal("0", ultima.ErrorMessage);
            Assert.Equal("1.1.0", ultima.EverVersion);
            Assert.Equal(new DateTime(2024, 9, 15), ultima.EverFechaRel);
            Assert.Equal("descargas/clientes-1.0.0.apk", pedida.EverUrlUpApp);
            // A product with no versions leaves ErrorMessage null.
            Assert.Null(datos.ConsultaVersionProducto(9).ErrorMessage);
        }

        [Fact]
        public void MensajeSegunElTipoDeApp()
        {
            var datos = new DatosNegocios();
            // The second argument picks the app type. The client app's message has no image, and
            // type 9 has no message, so the whole result is null.
            var clientes = datos.ConsultaMensaje(15, 1);
            var mensajeros = datos.ConsultaMensaje(15, 2);

            Assert.Equal("Bienvenido a la app de clientes", clientes.MensajeTexto);
            Assert.Null(clientes.MensajeImagen);
            Assert.Equal(2, mensajeros.MensajeEverTip);
            Assert.True(mensajeros.MensajeVisto);
            Assert.Equal(new byte[] { 0x89, 0x50, 0x4e, 0x47 }, mensajeros.MensajeImagen);
            Assert.Null(datos.ConsultaMensaje(15, 9));
        }

        [Fact]
        public void ClaveEquivocadaHaceQueLaConsultaDevuelvaNull()
        {
            // Only the password is changed, by appending a character, and it is restored in
            // finally. The last assertion, run after the restore, checks that a newly built
            // DatosPais reaches the database again.
            string clave = Environment.GetEnvironmentVariable("DB_PASSWORD");
            try
            {
                Environment.SetEnvironmentVariable("DB_PASSWORD", clave + "x");
                var datos = new DatosPais();
                // With a failing login, both the list query and the query by id return null
                // instead of throwing.
                Assert.Null(datos.ConsultaPaises());
                Assert.Null(datos.ConsultaPaises(1));
            }
            finally
            {
                Environment.SetEnvironmentVariable("DB_PASSWORD", clave);
            }
            Assert.NotEmpty(new DatosPais().ConsultaPaises());
        }
    }
}
