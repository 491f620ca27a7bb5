/*
 * Exercises DatosMensajero from registration to each kind of update. Every test registers couriers
 * through Nuevo and Registra, changes one aspect (address, login code, state, business, position
 * or rating), and then reads the couriers back through a different Consulta method. Registra
 * parses the id string that AgregarMensajero returns, so a "-1" failure becomes a negative id and
 * not an exception. NuevoNegocio inserts a business through DatosNegocios and gives couriers
 * something to link to. No state is shared between tests. Each test finds its own rows by unique
 * names and emails among rows that other tests leave behind.
 */
using System.Linq;
using PrideTro;
using TelteNix;
using Xunit;

namespace Pruebas
{
    /// <summary>
    /// Mensajeros (registro, login, consultas, posicion, estado, negocio, rating y
    /// tipos de vehiculo), por el sustituto de SQL Server.
    /// </summary>
    public class MensajerosPruebas
    {
        private static Mensajero Nuevo(string nombre, int estadoId = 1, int vehiculoId = 2)
        {
            return new Mensajero
            {
                MensajeroNombre = nombre, MensNumContribucion = "NC" + nombre, MensNumCell = "53" + nombre.Length,
                MensFoto = new byte[] { 1, 2, 3 }, MensEstadoId = estadoId, MensTipoVehiculoId = vehiculoId, MensMunId = 4,
                Email = nombre + "@correo.cu", MensPass = "Clave" + nombre, CalleNombre = "Linea", CalleEntre1 = "A",
                CalleEntre2 = "B", Numero = "12", AptoNum = "3C", PostLatitud = 23.1m, PostLongitud = -82.4m,
                PaisNombre = "Cuba", ProvinciaNombre = "Matanzas", municipioNombre = "Cardenas",
            };
        }

        private static int Registra(Mensajero mensajero)
        {
            // AgregarMensajero returns the new id as text. int.Parse would throw on non-numeric
            // text, and the duplicate-email result "-1" becomes -1.
            return int.Parse(new DatosMensajero().AgregarMensajero(mensajero));
        }

        private static int NuevoNegocio(string nombre = "Tienda")
        {
            int negocioId = new DatosNegocios().AgregarNegocio(new Negocios
            {
                NegocioNombre = nombre, NegocioEstadoId = 1, Email = Ambiente.Unico("t") + "@correo.cu",
                NegicioPassword = "clave", PaisNombre = "Cuba", ProvinciaNombre = "La Habana", municipioNombre = "Playa",
            });
            // Stops the test here if the insert failed, before any courier is linked to a
            // non-positive business id.
            Assert.True(negocioId > 0);
            return negocioId;
        }

        [Fact]
        public void RegistraYActualizaMensajeroConSuDireccion()
        {
            var datos = new DatosMensajero();
            int anaId = Registra(Nuevo(Ambiente.Unico("Ana")));
            var beto = Nuevo(Ambiente.Unico("Beto"), 2, 3);
            // The second courier's address is given by ids with an empty country name. The read
            // below shows ids 1/1/2 resolving to La Habana / Centro Habana.
            beto.PaisNombre = ""; beto.PaisId = 1; beto.ProvinciaId = 1; beto.MunId = 2;
            int betoId = Registra(beto);

            var ana = datos.ConsultaMensajero(anaId);
            Assert.Equal(new byte[] { 1, 2, 3 }, ana.MensFoto);
            // The registered estado and vehicle ids come back resolved to names, and the photo
            // bytes round-trip unchanged.
            Assert.Equal(("ACTIVO", "MOTO", 4, "Linea", "3C", 23.1m), (ana.MensEstadoNombre, ana.MensTipoVehiculoNombre, ana.MensMunId, ana.CalleNombre, ana.AptoNum, ana.PostLatitud));
            Assert.Equal(("Cuba", "Matanzas", "Cardenas"), (ana.PaisNombre, ana.ProvinciaNombre, ana.municipioNombre));
            var leido = datos.ConsultaMensajero(betoId);
            Assert.Equal((beto.MensajeroNombre, "INACTIVO", "AUTO", "La Habana", "Centro Habana"), (leido.MensajeroNombre, leido.MensEstadoNombre, leido.MensTipoVehiculoNombre, leido.ProvinciaNombre, leido.municipioNombre));

            leido.MensajeroNombre = "Beto Cambiado"; leido.MensNumCell = "5399"; leido.CalleNombre = "Obispo";
            // Zeroing the ids makes the update take the place names set on the next line, so the
            // province and municipio switch to Villa Clara / Santa Clara.
            leido.PaisId = 0; leido.ProvinciaId = 0; leido.MunId = 0;
            leido.ProvinciaNombre = "Villa Clara"; leido.municipioNombre = "Santa Clara"; leido.PostLongitud = -79.9m;
            // On success ActualizaMensajero echoes the courier's id as a string.
            Assert.Equal(betoId.ToString(), datos.ActualizaMensajero(leido));

            var cambiado = datos.ConsultaMensajero(betoId);
            Assert.Equal(("Beto Cambiado", "5399", "Obispo", "Villa Clara", "Santa Clara", -79.9m), (cambiado.MensajeroNombre, cambiado.MensNumCell, cambiado.CalleNombre, cambiado.ProvinciaNombre, cambiado.municipioNombre, cambiado.PostLongitud));
            // The password was not edited, and the update keeps the stored value.
            Assert.Equal(leido.MensPass, cambiado.MensPass);
            // The update touched only the row with betoId. The first courier keeps its name.
            Assert.Equal(ana.MensajeroNombre, datos.ConsultaMensajero(anaId).MensajeroNombre);
        }

        [Fact]
        public void LoginCodigoDeVerificacionYContrasena()
        {
            var datos = new DatosMensajero();
            var ana = Nuevo(Ambiente.Unico("Ana"));
            var beto = Nuevo(Ambiente.Unico("Beto"));
            int anaId = Registra(ana), betoId = Registra(beto);

            // On success ActulizaMensajeroCodVerif returns an empty string. The numeric code is
            // later read back through login as the string "4321".
            Assert.Equal("", datos.ActulizaMensajeroCodVerif(anaId, 4321));
            datos.ActulizaMensajeroCodVerif(betoId, 8765);
            var entra = datos.ConsultaMensajero(ana.Email, ana.MensPass);
            // A courier who was never rated logs in with rating 0, and the login result already
            // carries the municipio name.
            Assert.Equal((anaId, "4321", "Cardenas", 0m), (entra.MensajeroId, entra.MensCodVer, entra.municipioNombre, entra.MensRating));
            // The email match ignores case, because the upper-cased email still finds the courier.
            Assert.Equal((betoId, "8765"), (datos.ConsultaMensajero(beto.Email.ToUpper(), beto.MensPass).MensajeroId, datos.ConsultaMensajero(beto.Email, beto.MensPass).MensCodVer));

            // La contrasena vuelve como se guardo (antes salia en mayusculas y no servia para entrar).
            var olvido = datos.ConsultaMensajeroPass(beto.Email);
            // On a hit, ConsultaMensajeroPass returns the name upper-cased, estado 1 and "0" in
            // the error field. The password comes back exactly as stored, so the next line can log
            // in with it.
            Assert.Equal((beto.MensPass, beto.MensajeroNombre.ToUpper(), 1, "0"), (olvido.MensPass, olvido.MensajeroNombre, olvido.MensEstadoId, olvido.MensajeroErrMessg));
            Assert.Equal(betoId, datos.ConsultaMensajero(beto.Email, olvido.MensPass).MensajeroId);
        }

        [Fact]
        public void LoginErradoNoEncuentraNadaYEmailRepetidoDaError()
        {
            var datos = new DatosMensajero();
            var ana = Nuevo(Ambiente.Unico("Ana"));
            int anaId = Registra(ana);

            // The password match is case-sensitive: "Clave..." lowered to "clave..." misses. A
            // failed login returns an object with id 0, not null.
            Assert.Equal(0, datos.ConsultaMensajero(ana.Email, ana.MensPass.ToLower()).MensajeroId);
            Assert.Equal(0, datos.ConsultaMensajero(Ambiente.Unico("x") + "@correo.cu", ana.MensPass).MensajeroId);
            // For an unknown email the error field is null, unlike the "0" returned on a hit.
            Assert.Null(datos.ConsultaMensajeroPass(Ambiente.Unico("x") + "@correo.cu").MensajeroErrMessg);
            // Reusing the name repeats the derived email, so the insert is refused with "-1". The
            // next line confirms that only one row has that email.
            Assert.Equal("-1", datos.AgregarMensajero(Nuevo(ana.MensajeroNombre)));
            Assert.Equal(anaId, datos.ConsultaMensajeros(ana.Email).Single().MensajeroId);
        }

        [Fact]
        public void ConsultaPorTextoPorNegocioYPorEstado()
        {
            var datos = new DatosMensajero();
            string marca = Ambiente.Unico("Mk");
            // A fresh state with a unique name, so ConsultaMensajeroEstado(estadoId) returns
            // exactly the two couriers put into it.
            int estadoId = datos.AgregarMensajeroEstado(new MensajeroEstado { mensEstadoNombre = marca });
            int anaId = Registra(Nuevo(marca + "Ana", estadoId)), betoId = Registra(Nuevo(marca + "Beto", estadoId));
            int otroId = Registra(Nuevo(Ambiente.Unico("Otro")));
            int negocioId = NuevoNegocio();
            datos.ActualizaMensajeroNegocio(anaId, negocioId);
            datos.ActualizaMensajeroNegocio(betoId, negocioId);

            // The text search matches the lower-cased marker against names that start with it, and
            // returns the couriers in registration order.
            var hallados = datos.ConsultaMensajeros(marca.ToLower());
            Assert.Equal(new[] { anaId, betoId }, hallados.Select(m => m.MensajeroId).ToArray());
            // The search row carries the linked business, the new state's name and province id 2,
            // which comes from the Matanzas name given in Nuevo.
            Assert.Equal((negocioId, marca, 2), (hallados[0].MensNegocioId, hallados[0].MensEstadoNombre, hallados[0].ProvinciaId));
            Assert.Equal(new[] { anaId, betoId }, datos.ConsultaMensajeroNegocio(negocioId).Select(m => m.MensajeroId).ToArray());
            Assert.Equal("Cardenas", datos.ConsultaMensajeroNegocio(negocioId)[1].municipioNombre);
            Assert.Equal(new[] { anaId, betoId }, datos.ConsultaMensajeroEstado(estadoId).Select(m => m.MensajeroId).ToArray());
            // Moving couriers to the new state removes them from state 1, while the courier left
            // at the default stays in state 1.
            Assert.DoesNotContain(datos.ConsultaMensajeroEstado(1), m => m.MensajeroId == anaId);
            Assert.Contains(datos.ConsultaMensajeroEstado(1), m => m.MensajeroId == otroId);
            // An unknown id returns an empty courier with id 0, not null.
            Assert.Equal(0, datos.ConsultaMensajero(-1).MensajeroId);
        }

        [Fact]
        public void PosicionDeLosMensajerosDeUnNegocio()
        {
            var datos = new DatosMensajero();
            string tienda = Ambiente.Unico("Tienda");
            int negocioId = NuevoNegocio(tienda), otroNegocioId = NuevoNegocio();
            int anaId = Registra(Nuevo(Ambiente.Unico("Ana"))), betoId = Registra(Nuevo(Ambiente.Unico("Beto")));
            int ajenoId = Registra(Nuevo(Ambiente.Unico("Ajeno")));
            datos.ActualizaMensajeroNegocio(anaId, negocioId);
            datos.ActualizaMensajeroNegocio(ajenoId, otroNegocioId);

            // ActualizaMensajeroPositio returns 0 on success. The latitude with eight decimals
            // must round-trip exactly.
            Assert.Equal(0, datos.ActualizaMensajeroPositio(new Mensajero { MensajeroId = anaId, MensNegocioId = negocioId, PostLatitud = 23.12345678m, PostLongitud = -82.1m }));
            // Beto no es del negocio, pero le sirve en este momento.
            datos.ActualizaMensajeroPositio(new Mensajero { MensajeroId = betoId, MensNegocioIdExts = negocioId, PostLatitud = 22.5m, PostLongitud = -80.25m });
            // This courier belongs to another business, so the position query below must leave it
            // out and count only 2.
            datos.ActualizaMensajeroPositio(new Mensajero { MensajeroId = ajenoId, MensNegocioId = otroNegocioId, PostLatitud = 1m, PostLongitud = 1m });

            // The position query takes couriers linked either through MensNegocioId or through
            // MensNegocioIdExts. The registered member comes first and carries the business name
            // in MensNegNomb.
            var posiciones = datos.ConsultaMensajeroPosisition(negocioId);
            Assert.Equal(2, posiciones.Count);
            Assert.Equal((23.12345678m, -82.1m, negocioId), (posiciones[0].PostLatitud, posiciones[0].PostLongitud, posiciones[0].MensNegocioId));
            Assert.Equal(tienda, posiciones[0].MensNegNomb);
            Assert.Equal((22.5m, -80.25m), (posiciones[1].PostLatitud, posiciones[1].PostLongitud));
            // The second argument narrows the result to that one courier.
            var una = datos.ConsultaMensajeroPosisition(negocioId, betoId).Single();
            Assert.Equal(22.5m, una.PostLatitud);
            // ConsultaMensajeroNegocio lists only the courier registered to the business, not the
            // one linked through MensNegocioIdExts. Its longitude reflects the position update.
            Assert.Equal(-82.1m, datos.ConsultaMensajeroNegocio(negocioId).Single().PostLongitud);
        }

        [Fact]
        public void EstadoNegocioYRatingCambianLoQueSeLee()
        {
            var datos = new DatosMensajero();
            var ana = Nuevo(Ambiente.Unico("Ana"));
            var beto = Nuevo(Ambiente.Unico("Beto"));
            int anaId = Registra(ana), betoId = Registra(beto);
            int negocioId = NuevoNegocio();

            // Return conventions differ. The estado update returns the string "0", the business
            // link returns the int 0, and the rating update returns "".
            Assert.Equal("0", datos.ActualizaMensajeroEstado(anaId, 3));
            Assert.Equal(0, datos.ActualizaMensajeroNegocio(betoId, negocioId));
            Assert.Equal("", datos.ActulizaMensajeroRating(anaId, 4.75m));
            datos.ActulizaMensajeroRating(betoId, 3.5m);

            var a = datos.ConsultaMensajero(ana.Email, ana.MensPass);
            var b = datos.ConsultaMensajero(beto.Email, beto.MensPass);
            // State 3 reads as OCUPADO, and a courier never linked to a business reads
            // MensNegocioId 0.
            Assert.Equal((3, "OCUPADO", 0, 4.75m), (a.MensEstadoId, a.MensEstadoNombre, a.MensNegocioId, a.MensRating));
            Assert.Equal((1, negocioId, 3.5m), (b.MensEstadoId, b.MensNegocioId, b.MensRating));

            int vacaciones = datos.AgregarMensajeroEstado(new MensajeroEstado { mensEstadoNombre = Ambiente.Unico("Vac") });
            int baja = datos.AgregarMensajeroEstado(new MensajeroEstado { mensEstadoNombre = Ambiente.Unico("Baja") });
            // New state ids are above 3 and grow in insertion order.
            Assert.True(vacaciones > 3 && baja > vacaciones);
        }

        [Fact]
        public void CambiosSobreUnMensajeroInexistenteDanError()
        {
            var datos = new DatosMensajero();
            // For a missing courier, the estado, business and position updates report 1 (as "1" or
            // 1), while ActualizaMensajero reports "-1".
            Assert.Equal("1", datos.ActualizaMensajeroEstado(-1, 1));
            Assert.Equal(1, datos.ActualizaMensajeroNegocio(-1, 1));
            Assert.Equal(1, datos.ActualizaMensajeroPositio(new Mensajero { MensajeroId = -1, PostLatitud = 1m }));
            var fantasma = Nuevo(Ambiente.Unico("F"));
            fantasma.MensajeroId = -1;
            Assert.Equal("-1", datos.ActualizaMensajero(fantasma));
            // Si la base no deja entrar tampoco es un exito.
            Assert.Equal(-1, Ambiente.SinAcceso(() => datos.ActualizaMensajeroNegocio(1, 1)));
            Assert.Equal(-1, Ambiente.SinAcceso(() => datos.ActualizaMensajeroPositio(new Mensajero { MensajeroId = 1 })));
        }

        [Fact]
        public void TiposDeVehiculoTodosYUno()
        {
            var datos = new DatosMensajero();
            var tipos = datos.ConsultaMnjTipVeh();
            // Vehicle types come back in id order, so index 2 is AUTO, whose description is
            // Automovil.
            Assert.Equal(new[] { "BICICLETA", "MOTO", "AUTO", "A PIE" }, tipos.Select(t => t.TipoVehiculoNombre).ToArray());
            Assert.Equal("Automovil", tipos[2].TipoVehiculoDescr);
            var moto = datos.ConsultaMnjTipVeh(2).Single();
            Assert.Equal((2, "MOTO"), (moto.TipoVehiculoId, moto.TipoVehiculoNombre));
            // An unknown vehicle id gives an empty list, not null.
            Assert.Empty(datos.ConsultaMnjTipVeh(99));
        }
    }
}
