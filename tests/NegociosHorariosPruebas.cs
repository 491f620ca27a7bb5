/*
 * Exercises DatosNegocios for business images, banner listings, rating, sale amount, state and
 * opening hours. Each test registers its businesses under a fresh country name, so the queries
 * filtered by country or province see only that test's rows. The shared datos field is recreated
 * for every test, because xUnit builds a new class instance per test. Schedules are stored as
 * DateTime values from Hora, but only the time of day is compared. AbrirCerrarNegocio takes such a
 * time, and the test checks the open/closed name that ConsultaNegocios reads afterwards.
 */
using System;
using System.Linq;
using PrideTro;
using TelteNix;
using Xunit;

namespace Pruebas
{
    /// <summary>
    /// Imagenes y banner, rating, importe y estado, y horarios de los negocios, por el
    /// sustituto de SQL Server. Cada negocio va en un pais y una provincia nuevos.
    /// </summary>
    public class NegociosHorariosPruebas
    {
        private readonly DatosNegocios datos = new DatosNegocios();

        /// <summary>
        /// Registers an open (estado 1) business with a unique phone and email in municipio
        /// "Centro". The caller picks the country and province, which is how the tests group
        /// businesses for the region queries.
        /// </summary>
        private int NuevoNegocio(string pais, string provincia)
        {
            return datos.AgregarNegocio(new Negocios
            {
                NegocioNombre = Ambiente.Unico("Neg"), NegocioDescrip = "", TipoCatId = 1, Telefono = Ambiente.Unico("7"),
                Email = Ambiente.Unico("n") + "@correo.cu", NegicioPassword = "clave", NegocioEstadoId = 1,
                CalleNombre = "Obispo", CalleEntre1 = "", CalleEntre2 = "", Numero = "1", AptoNum = "",
                PaisNombre = pais, ProvinciaNombre = provincia, municipioNombre = "Centro",
            });
        }

        /// <summary>
        /// Returns the new image id as a string, which callers parse.
        /// </summary>
        private string AgregaImagen(int negocioId, string desc, byte[] imagen)
        {
            return datos.AgregaImagenesNegocios(new NegocioImagenes { NegocioId = negocioId, ImagenDescripcion = desc, NegocioImagen = imagen });
        }

        private static DateTime Hora(int h, int m = 0)
        {
            // The date part is fixed, and only the hour and minute matter to the schedule checks.
            return new DateTime(2024, 5, 1, h, m, 0);
        }

        [Fact]
        public void ImagenesDeUnNegocioSeAgreganActualizanYEliminan()
        {
            string pais = Ambiente.Unico("Pais");
            int negA = NuevoNegocio(pais, "Norte"), negB = NuevoNegocio(pais, "Norte");
            int fachada = int.Parse(AgregaImagen(negA, "fachada", new byte[] { 1, 2 }));
            int salon = int.Parse(AgregaImagen(negA, "salon", new byte[] { 3 }));
            AgregaImagen(negB, "otra", new byte[] { 9 });

            // Images come back for one business only, in insertion order, with their ids and
            // bytes.
            var imagenes = datos.ConsultaNegociosImagenes(negA);
            Assert.Equal(new[] { "fachada", "salon" }, imagenes.Select(i => i.ImagenDescripcion).ToArray());
            Assert.Equal(new[] { fachada, salon }, imagenes.Select(i => i.NegocioImagenId).ToArray());
            Assert.Equal(new byte[] { 1, 2 }, imagenes[0].NegocioImagen);
            Assert.All(imagenes, i => Assert.Equal(negA, i.NegocioId));

            // "0" means success. The image keeps its id, while its description and bytes are
            // replaced.
            Assert.Equal("0", datos.ActualizaImagenesNegocios(new NegocioImagenes
            {
                NegocioImagenId = salon, NegocioId = negA, ImagenDescripcion = "terraza", NegocioImagen = new byte[] { 4, 5, 6 },
            }));
            Assert.Equal(0, datos.EliminaImagenesNegocio(fachada));
            // Deleting an image that is already gone returns 1, not 0.
            Assert.Equal(1, datos.EliminaImagenesNegocio(fachada));

            var quedan = datos.ConsultaNegociosImagenes(negA);
            Assert.Equal(salon, Assert.Single(quedan).NegocioImagenId);
            Assert.Equal("terraza", quedan[0].ImagenDescripcion);
            Assert.Equal(new byte[] { 4, 5, 6 }, quedan[0].NegocioImagen);
            Assert.Equal("otra", Assert.Single(datos.ConsultaNegociosImagenes(negB)).ImagenDescripcion);
        }

        [Fact]
        public void ImagenQueNoExisteNoSeActualiza()
        {
            string pais = Ambiente.Unico("Pais");
            int neg = NuevoNegocio(pais, "Norte");
            int imagen = int.Parse(AgregaImagen(neg, "fachada", new byte[] { 1 }));

            // The update must match both the image id and the business id. A mismatch in either
            // returns "1" and leaves the image as it was.
            Assert.Equal("1", datos.ActualizaImagenesNegocios(new NegocioImagenes { NegocioImagenId = imagen + 1000000, NegocioId = neg, ImagenDescripcion = "x", NegocioImagen = new byte[] { 2 } }));
            Assert.Equal("1", datos.ActualizaImagenesNegocios(new NegocioImagenes { NegocioImagenId = imagen, NegocioId = neg + 1000000, ImagenDescripcion = "x", NegocioImagen = new byte[] { 2 } }));
            Assert.Equal("fachada", Assert.Single(datos.ConsultaNegociosImagenes(neg)).ImagenDescripcion);
        }

        [Fact]
        public void BannerDeUnPaisYProvinciaPorIdOPorNombre()
        {
            string pais = Ambiente.Unico("Pais");
            int conCuatro = NuevoNegocio(pais, "Norte"), conUna = NuevoNegocio(pais, "Norte");
            int sinImagen = NuevoNegocio(pais, "Norte"), otraProvincia = NuevoNegocio(pais, "Sur");
            // The byte loop runs 1 to 4 and gives one-byte images {1} through {4}.
            for (byte i = 1; i <= 4; i++)
            {
                AgregaImagen(conCuatro, "img" + i, new[] { i });
            }
            AgregaImagen(conUna, "una", new byte[] { 7 });
            AgregaImagen(otraProvincia, "sur", new byte[] { 8 });
            datos.ActualizaNegocioRating(conUna, 4.5m);

            // This overload returns at most three images per business. The business with four
            // images yields three rows, then the one-image business follows with its rating 4.5
            // and the name "Abierto". The business without images is absent.
            var porNombre = datos.ConsultaNegociosBanner(0, 0, pais, "Norte");
            Assert.Equal(new[] { conCuatro, conCuatro, conCuatro, conUna }, porNombre.Select(n => n.NegocioId).ToArray());
            Assert.Equal(new byte[] { 7 }, porNombre[3].NegocioImagen);
            Assert.Equal(4.5m, porNombre[3].Rating);
            Assert.Equal("Abierto", porNombre[3].NegocioEstadoActualNombre);

            // Ids are looked up through the unique country name so that the id-based overload can
            // be queried.
            int paisId = new DatosPais().ConsultaPaises().First(p => p.PaisNombre == pais).PaisId;
            int surId = new DatosProviancias().ConsultapProvincias(paisId).First(p => p.ProvinciaNombre == "Sur").ProvinciaId;
            Assert.Equal(otraProvincia, Assert.Single(datos.ConsultaNegociosBanner(paisId, surId)).NegocioId);

            // The overload that takes only two names returns every image. That gives four rows for
            // the first business, and index 3 holds the fourth image {4}.
            var banner = datos.ConsultaNegociosBanner(pais, "Norte");
            Assert.Equal(new[] { conCuatro, conCuatro, conCuatro, conCuatro, conUna }, banner.Select(n => n.NegocioId).ToArray());
            Assert.Equal(new byte[] { 4 }, banner[3].NegocioImagen);
            Assert.DoesNotContain(banner, n => n.NegocioId == sinImagen);
            // An empty province widens the query to the whole country: 4 + 1 + 1 = 6 image rows.
            Assert.Equal(6, datos.ConsultaNegociosBanner(pais, "").Count);
        }

        [Fact]
        public void RatingImporteYEstadoCambianLoQueLeeLaConsulta()
        {
            string pais = Ambiente.Unico("Pais");
            int negA = NuevoNegocio(pais, "Norte"), negB = NuevoNegocio(pais, "Norte");

            // The rating and sale-amount updates return "0", while ActulizaNegocio(id, estado)
            // returns the int 0.
            Assert.Equal("0", datos.ActualizaNegocioRating(negA, 4.25m));
            Assert.Equal("0", datos.ActulizaCostoAsocVent(negA, 12.5m));
            Assert.Equal(0, datos.ActulizaNegocio(negB, 2));

            var a = datos.ConsultaNegocios(negA);
            Assert.Equal(4.25m, a.Rating);
            Assert.Equal(12.5m, a.NegocioImporteAsosciadoVenta);
            Assert.Equal(12.5m, datos.ConsultaNegociosExtend(negA).NegocioImporteAsosciadoVenta);
            // The untouched business keeps state name "Abierto". The one set to estado 2 reads its
            // current state as "Cerrado", and its rating is still 0.
            Assert.Equal("Abierto", a.NegocioEstadoNombre);
            var b = datos.ConsultaNegocios(negB);
            Assert.Equal(2, b.NegocioEstadoId);
            Assert.Equal("Cerrado", b.NegocioEstadoActualNombre);
            Assert.Equal(0m, b.Rating);

            // Both updates return "1" for a business that does not exist.
            Assert.Equal("1", datos.ActualizaNegocioRating(-1, 3m));
            Assert.Equal("1", datos.ActulizaCostoAsocVent(-1, 3m));
        }

        [Fact]
        public void HorariosSeAgreganActualizanEliminanYConsultan()
        {
            string pais = Ambiente.Unico("Pais"), provincia = Ambiente.Unico("Prov");
            int negA = NuevoNegocio(pais, "Norte"), negB = NuevoNegocio(pais, provincia);
            // The afternoon slot is added before the morning one, to show that the query sorts the
            // slots.
            Assert.Equal("0", datos.AgregoHorarioAbrirCerrarNegocio(new EntidadesAbrirCerrarNegocios { NegocioId = negA, AbrirTime = Hora(14), CerrarTime = Hora(18) }));
            datos.AgregoHorarioAbrirCerrarNegocio(new EntidadesAbrirCerrarNegocios { NegocioId = negA, AbrirTime = Hora(8, 30), CerrarTime = Hora(12) });
            datos.AgregoHorarioAbrirCerrarNegocio(new EntidadesAbrirCerrarNegocios { NegocioId = negB, AbrirTime = Hora(9), CerrarTime = Hora(17) });

            // With an empty province, the slots are filtered by business id and ordered by opening
            // time: 8:30 comes before 14:00 even though it was inserted second.
            var horarios = datos.ConsultaHorariosNegocios("", negA);
            Assert.Equal(new[] { new TimeSpan(8, 30, 0), new TimeSpan(14, 0, 0) }, horarios.Select(h => h.AbrirTime.TimeOfDay).ToArray());
            Assert.Equal(new[] { new TimeSpan(12, 0, 0), new TimeSpan(18, 0, 0) }, horarios.Select(h => h.CerrarTime.TimeOfDay).ToArray());
            Assert.All(horarios, h => Assert.Equal(negA, h.NegocioId));
            // A province name alone also filters, and the only business in the unique province is
            // returned.
            Assert.Equal(negB, Assert.Single(datos.ConsultaHorariosNegocios(provincia)).NegocioId);

            // Index 1 is the afternoon slot. The update finds it by its NegocioHoraId.
            var tarde = horarios[1];
            tarde.AbrirTime = Hora(15);
            tarde.CerrarTime = Hora(20, 45);
            Assert.Equal("0", datos.ActualizaHorarioAbrirCerrarNegocio(tarde));
            Assert.Equal("0", datos.EliminaHorario(horarios[0].NegocioHoraId));
            // A second delete of the same slot returns "1".
            Assert.Equal("1", datos.EliminaHorario(horarios[0].NegocioHoraId));

            var queda = Assert.Single(datos.ConsultaHorariosNegocios("", negA));
            Assert.Equal(tarde.NegocioHoraId, queda.NegocioHoraId);
            Assert.Equal(new TimeSpan(15, 0, 0), queda.AbrirTime.TimeOfDay);
            Assert.Equal(new TimeSpan(20, 45, 0), queda.CerrarTime.TimeOfDay);
            // Each schedule row also carries the business phone number.
            Assert.Equal(datos.ConsultaNegocios(negA).Telefono, queda.NegocioTelefono);
        }

        [Fact]
        public void AbrirCerrarNegocioAbreLosQueEstanEnHorarioYCierraLosDemas()
        {
            string pais = Ambiente.Unico("Pais");
            int manana = NuevoNegocio(pais, "Norte"), noche = NuevoNegocio(pais, "Norte"), sinHorario = NuevoNegocio(pais, "Norte");
            datos.AgregoHorarioAbrirCerrarNegocio(new EntidadesAbrirCerrarNegocios { NegocioId = manana, AbrirTime = Hora(8), CerrarTime = Hora(12) });
            datos.AgregoHorarioAbrirCerrarNegocio(new EntidadesAbrirCerrarNegocios { NegocioId = manana, AbrirTime = Hora(14), CerrarTime = Hora(18) });
            // This slot runs from 22:00 to 02:00 and so crosses midnight.
            datos.AgregoHorarioAbrirCerrarNegocio(new EntidadesAbrirCerrarNegocios { NegocioId = noche, AbrirTime = Hora(22), CerrarTime = Hora(2) });

            Func<int, string> estado = id => datos.ConsultaNegocios(id).NegocioEstadoActualNombre;
            // At 9:15 the first business is inside 8-12 and opens, while the overnight one closes.
            // The first business's schedule rows are also marked as estado 1 "Abierto".
            Assert.Equal("0", datos.AbrirCerrarNegocio(Hora(9, 15)));
            Assert.Equal(new[] { "Abierto", "Cerrado" }, new[] { estado(manana), estado(noche) });
            var horario = datos.ConsultaHorariosNegocios("", manana);
            Assert.All(horario, h => Assert.Equal((1, "Abierto"), (h.EstadoId, h.EstadoNombre)));

            // At exactly 12:00 the first business is closed, so the closing time is exclusive. The
            // business with no slots keeps the "Abierto" it was registered with.
            datos.AbrirCerrarNegocio(Hora(12));
            Assert.Equal(new[] { "Cerrado", "Cerrado", "Abierto" }, new[] { estado(manana), estado(noche), estado(sinHorario) });
            // 1:30 falls inside the overnight 22-2 slot, so only that business is open.
            datos.AbrirCerrarNegocio(Hora(1, 30));
            Assert.Equal(new[] { "Cerrado", "Abierto" }, new[] { estado(manana), estado(noche) });
            datos.AbrirCerrarNegocio(Hora(15));
            // At 15:00 the afternoon slot opens the first business again, and the overnight
            // schedule row now carries estado 2.
            Assert.Equal(new[] { "Abierto", "Cerrado" }, new[] { estado(manana), estado(noche) });
            Assert.Equal(2, datos.ConsultaHorariosNegocios("", noche)[0].EstadoId);
        }
    }
}
