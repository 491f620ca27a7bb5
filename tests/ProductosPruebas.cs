/*
 * Checks product categories, adding, changing, state updates and deletion of products, bulk
 * editing by XML, and the menu, province search and new-product queries. CreaNegocio,
 * CreaCategoria and CreaProducto build a business in a given province, a category and a product.
 * Each product gets five prices rising by 1 and is read back by name, since adding it does not
 * return the new row. Tests keep their rows apart with fresh names and provinces, and check the
 * rules that stop one business from changing another's products.
 */
using System.Collections.Generic;
using System.Linq;
using PrideTro;
using TelteNix;
using Xunit;

namespace Pruebas
{
    /// <summary>
    /// Categorias de productos, alta/cambio/estado/borrado, edicion en bloque por XML y
    /// consultas de productos, por el sustituto de SQL Server.
    /// </summary>
    public class ProductosPruebas
    {
        /// <summary>
        /// xUnit builds a new instance per fact, so each test gets its own DatosProductos.
        /// </summary>
        private readonly DatosProductos datos = new DatosProductos();

        // Un negocio nuevo, con su direccion en la provincia dada (se crea si no existe).
        private static int CreaNegocio(string provincia, int estado = 1)
        {
            // estado defaults to 1; the menu test creates a business with 2, whose menu is empty
            // by default.
            int negId = new DatosNegocios().AgregarNegocio(new Negocios
            {
                NegocioNombre = Ambiente.Unico("Neg"), NegocioDescrip = "", Telefono = "5", Email = Ambiente.Unico("n") + "@correo.cu",
                NegicioPassword = "clave", NegocioEstadoId = estado, TipoCatId = 1, CalleNombre = "Linea", CalleEntre1 = "A",
                CalleEntre2 = "B", Numero = "1", AptoNum = "", PaisNombre = "Cuba", ProvinciaNombre = provincia, municipioNombre = "Centro",
            });
            // AgregarNegocio returns the id directly; any value of 0 or below fails the setup.
            Assert.True(negId > 0);
            return negId;
        }

        private static int CreaCategoria(int negId, string nombre)
        {
            // The category id comes back as text; adding an existing name returns that category's
            // id again.
            int catId = int.Parse(new DatosCategoriaProductos().AgregarCategorias(negId, nombre));
            Assert.True(catId > 0);
            return catId;
        }

        // Agrega el producto y devuelve el guardado (AgregarProductos solo responde ERR).
        private Productos CreaProducto(int negId, int catId, string nombre, decimal pvp1, int estado = 1, byte[] imagen = null)
        {
            // The prices step by 1 from pvp1. For example, 1.5 gives 1.5, 2.5, 3.5, 4.5 and 5.5.
            var nuevo = new Productos { ProductoNombre = nombre, ProdEstado = estado, ProductoDesc = "desc " + nombre, ProdImagen = imagen,
                Pvp1 = pvp1, Pvp2 = pvp1 + 1, Pvp3 = pvp1 + 2, Pvp4 = pvp1 + 3, Pvp5 = pvp1 + 4 };
            Assert.Equal("0", datos.AgregarProductos(nuevo, negId, catId));
            // Reading back with Single requires the name to be unique within the business.
            return datos.ConsultaProductos(negId, prodNombr: nombre).Single();
        }

        [Fact]
        public void CategoriasSeAgreganListanYEliminan()
        {
            var cat = new DatosCategoriaProductos();
            int negId = CreaNegocio("La Habana");
            int bebidas = CreaCategoria(negId, "Bebidas");
            int dulces = CreaCategoria(negId, "Dulces");

            var lista = cat.ConsultaProdCategorias(negId);
            // Names come back in upper case, listed in the same order the categories were created.
            Assert.Equal(new[] { "BEBIDAS", "DULCES" }, lista.Select(c => c.CatProdNombre).ToArray());
            Assert.Equal(new[] { bebidas, dulces }, lista.Select(c => c.CatgoriaProdId).ToArray());
            Assert.All(lista, c => Assert.Equal(negId, c.CatNegId));
            // The second argument restricts the list to one category id.
            Assert.Equal("DULCES", cat.ConsultaProdCategorias(negId, dulces).Single().CatProdNombre);

            Assert.Equal("0", cat.EliminaProdCategorias(bebidas));
            // After deleting Bebidas only Dulces is left.
            Assert.Equal(new[] { dulces }, cat.ConsultaProdCategorias(negId).Select(c => c.CatgoriaProdId).ToArray());
        }

        [Fact]
        public void CategoriasReglasDeNombreNegocioYUso()
        {
            var cat = new DatosCategoriaProductos();
            int negA = CreaNegocio("La Habana"), negB = CreaNegocio("Matanzas");
            int bebidas = CreaCategoria(negA, "Bebidas");
            int panes = CreaCategoria(negB, "Panes");
            CreaProducto(negB, panes, "Pan", 1m);

            // El nombre llega en mayusculas: el mismo nombre en otro caso es la misma categoria.
            Assert.Equal(bebidas.ToString(), cat.AgregarCategorias(negA, "bEBIDAS"));
            Assert.Equal(new[] { bebidas }, cat.ConsultaProdCategorias(negA).Select(c => c.CatgoriaProdId).ToArray());
            // The same name in another business gets a different id, so categories belong to one
            // business.
            Assert.NotEqual(bebidas.ToString(), cat.AgregarCategorias(negB, "Bebidas"));

            // Una categoria con productos no se borra; una que no existe responde ERR 1.
            Assert.NotEqual("0", cat.EliminaProdCategorias(panes));
            // The refused delete leaves the category in place.
            Assert.Contains(cat.ConsultaProdCategorias(negB), c => c.CatgoriaProdId == panes);
            // Deleting an id that does not exist answers "1".
            Assert.Equal("1", cat.EliminaProdCategorias(-1));
        }

        [Fact]
        public void ProductoSeAgregaCambiaCambiaEstadoYSeElimina()
        {
            int negId = CreaNegocio("La Habana");
            int bebidas = CreaCategoria(negId, "Bebidas");
            int dulces = CreaCategoria(negId, "Dulces");
            var cola = CreaProducto(negId, bebidas, "Cola", 1.5m, imagen: new byte[] { 1, 2, 3 });
            var flan = CreaProducto(negId, dulces, "Flan", 3m);

            var lista = datos.ConsultaProductos(negId);
            Assert.Equal(new[] { "Cola", "Flan" }, lista.Select(p => p.ProductoNombre).ToArray());
            // Each product carries its category name, upper-cased.
            Assert.Equal(new[] { "BEBIDAS", "DULCES" }, lista.Select(p => p.ProdCatNomb).ToArray());
            Assert.All(lista, p => Assert.Equal("Disponible", p.ProdEstadoNombre));
            Assert.All(lista, p => Assert.Equal(negId, p.ProductoNegocioId));
            Assert.Equal(new[] { 1.5m, 2.5m, 3.5m, 4.5m, 5.5m }, new[] { cola.Pvp1, cola.Pvp2, cola.Pvp3, cola.Pvp4, cola.Pvp5 });
            Assert.Equal("desc Flan", flan.ProductoDesc);
            // The second positional argument filters by category, giving only Flan.
            Assert.Equal(flan.ProductoId, datos.ConsultaProductos(negId, dulces).Single().ProductoId);
            // La imagen solo llega cuando se pide (sinImagen false).
            Assert.All(lista, p => Assert.Null(p.ProdImagen));
            // With sinImagen false, Cola's image comes back and Flan's stays null.
            var conImagen = datos.ConsultaProductos(negId, sinImagen: false);
            Assert.Equal(new byte[] { 1, 2, 3 }, conImagen[0].ProdImagen);
            Assert.Null(conImagen[1].ProdImagen);

            var cambio = new Productos { ProductoId = cola.ProductoId, ProductoNombre = "Cola fria", ProdEstado = 2, ProductoDesc = "lata",
                Pvp1 = 2m, Pvp2 = 3m, Pvp3 = 4m, Pvp4 = 5m, Pvp5 = 6m };
            // The update moves Cola to Dulces, and state 2 reads back as "No disponible".
            Assert.Equal("0", datos.ActualizaProductos(cambio, negId, dulces));
            var leido = datos.ConsultaProductos(negId, productoId: cola.ProductoId).Single();
            Assert.Equal(("Cola fria", "DULCES", "No disponible", "lata", 2m, 6m),
                (leido.ProductoNombre, leido.ProdCatNomb, leido.ProdEstadoNombre, leido.ProductoDesc, leido.Pvp1, leido.Pvp5));

            var estado = new Productos { ProductoId = flan.ProductoId, ProdEstado = 2, Pvp1 = 3.25m, ProductoNombre = "Flan casero" };
            // The state update also writes Pvp1 and the name.
            Assert.Equal("0", datos.ActualizaProductosEstado(estado, negId));
            leido = datos.ConsultaProductos(negId, productoId: flan.ProductoId).Single();
            // Pvp2 keeps its original 3 + 1 = 4.
            Assert.Equal((2, 3.25m, "Flan casero", 4m), (leido.ProdEstado, leido.Pvp1, leido.ProductoNombre, leido.Pvp2));

            Assert.Equal("0", datos.EliminaProductos(cola.ProductoId, negId));
            // Only Flan remains after the delete.
            Assert.Equal(new[] { flan.ProductoId }, datos.ConsultaProductos(negId).Select(p => p.ProductoId).ToArray());
        }

        [Fact]
        public void OtroNegocioNoCambiaNiBorraElProducto()
        {
            int negA = CreaNegocio("La Habana");
            int negB = CreaNegocio("La Habana");
            var cola = CreaProducto(negA, CreaCategoria(negA, "Bebidas"), "Cola", 1.5m);

            var cambio = new Productos { ProductoId = cola.ProductoId, ProductoNombre = "Robado", ProdEstado = 2, Pvp1 = 9m };
            // A business that does not own the product gets "1" on both updates.
            Assert.Equal("1", datos.ActualizaProductos(cambio, negB, cola.ProdCat));
            Assert.Equal("1", datos.ActualizaProductosEstado(cambio, negB));
            // The answer from the delete by negB is not checked; the asserts below show the
            // product is still there.
            datos.EliminaProductos(cola.ProductoId, negB);

            var leido = datos.ConsultaProductos(negA).Single();
            // The product keeps its original name, price and state.
            Assert.Equal(("Cola", 1.5m, 1), (leido.ProductoNombre, leido.Pvp1, leido.ProdEstado));
            // negB still has no products of its own.
            Assert.Empty(datos.ConsultaProductos(negB));
        }

        [Fact]
        public void EdicionEnBloquePorXml()
        {
            int negId = CreaNegocio("La Habana");
            int catId = CreaCategoria(negId, "Bebidas");
            var cola = CreaProducto(negId, catId, "Cola", 1m);
            var malta = CreaProducto(negId, catId, "Malta", 2m);
            var agua = CreaProducto(negId, catId, "Agua", 0.5m);

            var edicion = new List<Productos>
            {
                new Productos { ProductoId = cola.ProductoId, ProdEstado = 2, ProductoNombre = "Cola & <hielo>", Pvp1 = 1.75m },
                new Productos { ProductoId = malta.ProductoId, ProdEstado = 1, ProductoNombre = "Malta 'fria'", Pvp1 = 2.5m },
            };
            // The list carries no business id; each entry changes state, name and Pvp1 of its
            // product id.
            Assert.Equal("0", datos.ActualizaProductos(edicion));

            var lista = datos.ConsultaProductos(negId).OrderBy(p => p.ProductoId).Select(p => (p.ProductoNombre, p.ProdEstado, p.Pvp1, p.Pvp2));
            // Names with &, <, > and quotes are stored unchanged, while Pvp2 keeps its old value
            // (2 and 3). Agua is not in the list and stays as it was.
            Assert.Equal(new[] { ("Cola & <hielo>", 2, 1.75m, 2m), ("Malta 'fria'", 1, 2.5m, 3m), ("Agua", 1, 0.5m, 1.5m) }, lista.ToArray());
        }

        [Fact]
        public void BuscarMenuBusquedaYNuevos()
        {
            string provA = Ambiente.Unico("Prov"), provB = Ambiente.Unico("Prov");
            int negA = CreaNegocio(provA), negB = CreaNegocio(provB);
            var colaA = CreaProducto(negA, CreaCategoria(negA, "Bebidas"), "Cola Ciego", 1m, imagen: new byte[] { 7 });
            var jugoA = CreaProducto(negA, CreaCategoria(negA, "Jugos"), "Jugo de mango", 2m);
            // The product with the same word in provB must not appear in the provA search.
            CreaProducto(negB, CreaCategoria(negB, "Bebidas"), "Cola Tropical", 3m);

            var menu = datos.ConsultaProductosMenu(negA);
            Assert.Equal(new[] { "Cola Ciego", "Jugo de mango" }, menu.Select(p => p.ProductoNombre).ToArray());
            // The menu lists each product's Pvp1.
            Assert.Equal(new[] { 1m, 2m }, menu.Select(p => p.Pvp1).ToArray());
            Assert.All(menu, p => Assert.Equal("desc " + p.ProductoNombre, p.ProductoDesc));

            // Lower-case "cola" matches "Cola Ciego" in provA, so the search ignores case and is
            // limited to that province and country.
            var busqueda = datos.ConsultaProductosBusquedaProv("cola", provNombre: provA, paisNombre: "Cuba");
            Assert.Equal(new[] { colaA.ProductoId }, busqueda.Select(p => p.ProductoId).ToArray());
            // Each hit carries its province, the business's municipality, the business id and the
            // category name.
            Assert.Equal((provA, "Centro", negA, "BEBIDAS"), (busqueda[0].ProvinciaNombre, busqueda[0].NegocioMunNombre, busqueda[0].NegocioId, busqueda[0].ProdCatNomb));

            var nuevos = datos.ConsultaProductosProvPaisNuevoRand(provA, "Cuba");
            // Newest first: Jugo de mango was added after Cola Ciego.
            Assert.Equal(new[] { jugoA.ProductoId, colaA.ProductoId }, nuevos.Select(p => p.ProductoId).ToArray());
            // This query includes the image.
            Assert.Equal(new byte[] { 7 }, nuevos[1].ProdImagen);
            Assert.All(nuevos, p => Assert.Equal(provA, p.ProvinciaNombre));
            var alAzar = datos.ConsultaProductosProvPaisNuevoRand(provA, "Cuba", true);
            // The third argument gives a random order but the same set of products.
            Assert.Equal(nuevos.Select(p => p.ProductoId).OrderBy(i => i), alAzar.Select(p => p.ProductoId).OrderBy(i => i));
        }

        [Fact]
        public void MenuFiltraPorEstadoDelProductoYDelNegocio()
        {
            int abierto = CreaNegocio("La Habana");
            int cerrado = CreaNegocio("La Habana", 2);
            int catA = CreaCategoria(abierto, "Bebidas");
            CreaProducto(abierto, catA, "Cola", 1m);
            CreaProducto(abierto, catA, "Malta", 1m, estado: 2);
            CreaProducto(cerrado, CreaCategoria(cerrado, "Bebidas"), "Agua", 1m);

            // By default the menu shows only products in state 1 of a business in state 1.
            Assert.Equal(new[] { "Cola" }, datos.ConsultaProductosMenu(abierto).Select(p => p.ProductoNombre).ToArray());
            // With (0, 2), only the product in state 2 is shown.
            Assert.Equal(new[] { "Malta" }, datos.ConsultaProductosMenu(abierto, 0, 2).Select(p => p.ProductoNombre).ToArray());
            // For the business in state 2 the default menu is empty.
            Assert.Empty(datos.ConsultaProductosMenu(cerrado));
            // A third argument of 2 lets the business in state 2 through.
            Assert.Equal(new[] { "Agua" }, datos.ConsultaProductosMenu(cerrado, 0, 1, 2).Select(p => p.ProductoNombre).ToArray());
        }

        [Fact]
        public void BusquedaPorIdsONombresYSoloEnSuRegion()
        {
            string provA = Ambiente.Unico("Prov"), provB = Ambiente.Unico("Prov");
            int negA = CreaNegocio(provA), negB = CreaNegocio(provB);
            string nombre = Ambiente.Unico("Pizza");
            var pizzaA = CreaProducto(negA, CreaCategoria(negA, "Pizzas"), nombre + " napolitana", 5m);
            var pizzaB = CreaProducto(negB, CreaCategoria(negB, "Pizzas"), nombre + " hawaiana", 6m);

            // Upper case and no region filters find both pizzas across provinces, newest first.
            var todas = datos.ConsultaProductosBusquedaProv(nombre.ToUpper());
            Assert.Equal(new[] { pizzaB.ProductoId, pizzaA.ProductoId }, todas.Select(p => p.ProductoId).ToArray());
            int paisId = new DatosPais().ConsultaPaises().Single(p => p.PaisNombre == "Cuba").PaisId;
            // The province id is looked up by the name CreaNegocio used, which created that
            // province.
            int provId = new DatosProviancias().ConsultapProvincias(paisId).Single(p => p.ProvinciaNombre == provA).ProvinciaId;
            // Searching by province and country ids finds only provA's pizza.
            var porId = datos.ConsultaProductosBusquedaProv(nombre, provId, paisId);
            Assert.Equal(new[] { pizzaA.ProductoId }, porId.Select(p => p.ProductoId).ToArray());
            // A country name that does not match gives no results even with the right province.
            Assert.Empty(datos.ConsultaProductosBusquedaProv(nombre, provNombre: provA, paisNombre: "Otro pais"));
            // A phrase that no product contains gives an empty list.
            Assert.Empty(datos.ConsultaProductosBusquedaProv(nombre + " calabresa"));
            Assert.Empty(datos.ConsultaProductosProvPaisNuevoRand(provA, "Otro pais"));
        }
    }
}
