/*
 * Tests for the catalogue view model. Each test stores rows with Guardar, then builds a fresh view
 * model that reads them, and checks three things: the key it proposes, the copy that editing puts
 * in the form, and deletion from both the grid and the database.
 */
using CotizadorApp.Models;
using CotizadorApp.Services;
using CotizadorApp.ViewModels;
using System.Linq;
using Xunit;

namespace CotizadorApp.Tests
{
    public class ConceptosTests : PruebaConBaseDeDatos
    {
        [Fact]
        public void ElFormularioProponeLaClaveSiguiente()
        {
            // With an empty catalogue the proposed key is expected to be CON-0001.
            Assert.Equal("CON-0001", new ConceptosViewModel().Concepto.Clave);

            // The explicit Ids 7 and 41 make the highest entry 41, so the next key is expected to
            // be CON-0042, one past it and padded to four digits.
            Guardar(new CatalogoConcepto { Id = 7, Clave = "CON-0007", Descripcion = "Afinación" },
                    new CatalogoConcepto { Id = 41, Clave = "CON-0041", Descripcion = "Frenos" });

            var vm = new ConceptosViewModel();

            Assert.Equal(new[] { "Afinación", "Frenos" }, vm.Conceptos.Select(x => x.Descripcion));
            Assert.Equal("CON-0042", vm.Concepto.Clave);
        }

        [Fact]
        public void EditarPoneEnElFormularioUnaCopiaDeLaFilaSeleccionada()
        {
            Guardar(new CatalogoConcepto { Clave = "CON-0001", Descripcion = "Afinación", Precio = 850m });
            var vm = new ConceptosViewModel();
            vm.ConceptoSeleccionado = vm.Conceptos.Single();

            vm.EditarCommand.Execute(null);

            // NotSame means typing in the form does not alter the grid's row object. The equal Id
            // ties the copy to the stored entry.
            Assert.NotSame(vm.ConceptoSeleccionado, vm.Concepto);
            Assert.Equal(vm.ConceptoSeleccionado.Id, vm.Concepto.Id);
            Assert.Equal("Afinación", vm.Concepto.Descripcion);
            Assert.Equal(850m, vm.Concepto.Precio);
        }

        [Fact]
        public void EliminarQuitaElConceptoSeleccionado()
        {
            Guardar(new CatalogoConcepto { Clave = "CON-0001", Descripcion = "Afinación" },
                    new CatalogoConcepto { Clave = "CON-0002", Descripcion = "Frenos" });
            var vm = new ConceptosViewModel();
            vm.ConceptoSeleccionado = vm.Conceptos.First(x => x.Descripcion == "Afinación");
            vm.EditarCommand.Execute(null);

            vm.EliminarCommand.Execute(null);

            // The form no longer holds the deleted row, so the next save inserts a new item.
            Assert.Equal(0, vm.Concepto.Id);
            Assert.Equal("Frenos", vm.Conceptos.Single().Descripcion);
            // A separate context reads SQLite directly, so this confirms the delete reached the
            // database and not only the collection.
            using var db = new AppDbContext();
            Assert.Equal("Frenos", db.CatalogoConceptos.Single().Descripcion);
        }

        /// <summary>
        /// Adds all rows in one context and writes them with a single SaveChanges.
        /// </summary>
        private static void Guardar(params CatalogoConcepto[] conceptos)
        {
            using var db = new AppDbContext();
            db.CatalogoConceptos.AddRange(conceptos);
            db.SaveChanges();
        }
    }
}
