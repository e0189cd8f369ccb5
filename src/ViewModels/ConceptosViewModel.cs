/*
 * Backs the catalogue editor, with a form bound to Concepto and a grid bound to Conceptos that is
 * reloaded from the database after every change. Saving inserts or updates depending on whether
 * the form item already has an Id. Editing copies the selected row into a new form object, so the
 * grid row stays untouched until it is saved. Single delete uses the selected row, bulk delete
 * uses the rows whose Seleccionado flag is set, and each action opens its own short-lived database
 * context.
 */
using CotizadorApp.Models;
using CotizadorApp.Services;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace CotizadorApp.ViewModels
{
    public class ConceptosViewModel : BaseViewModel
    {
        /// <summary>
        /// Starts as an empty item; the constructor replaces it with one that carries a generated
        /// key before the window shows.
        /// </summary>
        private CatalogoConcepto _concepto =
            new();

        public ObservableCollection<CatalogoConcepto>
            Conceptos
        { get; set; } = new();

        public CatalogoConcepto Concepto
        {
            get => _concepto;

            set
            {
                _concepto = value;
                OnPropertyChanged(nameof(Concepto));
            }
        }

        public ConceptosViewModel()
        {
            GuardarCommand =
                new RelayCommand(Guardar);

            EliminarCommand =
                new RelayCommand(Eliminar);

            EliminarSeleccionadosCommand =
                new RelayCommand(
                    EliminarSeleccionados);

            EditarCommand =
                new RelayCommand(EditarConcepto);

            // The form gets a fresh key before the list loads, so the first item typed in is new
            // (Id 0) and will be inserted.
            GenerarNuevaClave();

            CargarConceptos();
        }

        private void GenerarNuevaClave()
        {
            Concepto = new CatalogoConcepto
            {
                Clave =
                    ConceptoClaveService
                        .GenerarClave()
            };
        }

        private void Guardar(object obj)
        {
            using var db =
                new AppDbContext();

            // Id 0 means the item never reached the database, so it is added; a nonzero Id came
            // from EditarConcepto, and Update attaches it and writes all its columns.
            if (Concepto.Id == 0)
            {
                db.CatalogoConceptos.Add(
                    Concepto);
            }
            else
            {
                db.CatalogoConceptos.Update(
                    Concepto);
            }

            db.SaveChanges();

            MessageBox.Show(
                "Concepto guardado correctamente.",
                "Correcto",
                MessageBoxButton.OK,
                MessageBoxImage.Information);

            // After saving, the form resets to a new item with a new key, so the next save inserts
            // instead of overwriting the item just stored.
            GenerarNuevaClave();

            CargarConceptos();
            OnPropertyChanged(nameof(Conceptos));
        }

        private void EditarConcepto(object obj)
        {
            if (ConceptoSeleccionado == null)
                return;

            // A copy goes into the form, not the selected row itself, so typed edits don't show in
            // the grid until Guardar writes them.
            Concepto = new CatalogoConcepto
            {
                Id = ConceptoSeleccionado.Id,
                Clave = ConceptoSeleccionado.Clave,
                Descripcion = ConceptoSeleccionado.Descripcion,
                Precio = ConceptoSeleccionado.Precio
            };

            OnPropertyChanged(nameof(Concepto));
        }
        private void Eliminar(object obj)
        {
            if (ConceptoSeleccionado != null)
            {
                using var db = new AppDbContext();

                // The row was loaded by a context that has since been disposed; Remove attaches it
                // here and deletes it by its key.
                db.CatalogoConceptos.Remove(
                    ConceptoSeleccionado);

                db.SaveChanges();

                // A form still holding the deleted row starts a new item, so saving doesn't update
                // a row that is gone.
                if (Concepto.Id == ConceptoSeleccionado.Id)
                    GenerarNuevaClave();

                CargarConceptos();
            }
        }

        private void EliminarSeleccionados(object obj)
        {
            var seleccionados =
                Conceptos
                    .Where(x => x.Seleccionado)
                    .ToList();

            if (seleccionados.Count == 0)
            {
                MessageBox.Show(
                    "Selecciona al menos un concepto.",
                    "Información",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);

                return;
            }

            MessageBoxResult resultado =
                MessageBox.Show(
                    $"¿Deseas eliminar {seleccionados.Count} concepto(s)?",
                    "Confirmar eliminación",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question);

            if (resultado != MessageBoxResult.Yes)
                return;

            using var db = new AppDbContext();

            // Deletion works by Id: the rows are read again through this context, so any already
            // gone from the database are skipped, and the message reports how many were actually
            // found.
            var ids =
                seleccionados
                    .Select(x => x.Id)
                    .ToList();

            var conceptosDb =
                db.CatalogoConceptos
                    .Where(x => ids.Contains(x.Id))
                    .ToList();

            if (conceptosDb.Any())
            {
                db.CatalogoConceptos.RemoveRange(
                    conceptosDb);

                db.SaveChanges();
            }

            MessageBox.Show(
                $"{conceptosDb.Count} concepto(s) eliminados correctamente.",
                "Correcto",
                MessageBoxButton.OK,
                MessageBoxImage.Information);

            GenerarNuevaClave();

            CargarConceptos();
            OnPropertyChanged(nameof(Conceptos));
        }
        public CatalogoConcepto? ConceptoSeleccionado { get; set; }

        private void CargarConceptos()
        {
            using var db =
                new AppDbContext();

            var lista =
                db.CatalogoConceptos
                .ToList();

            // The same collection is cleared and refilled rather than replaced, so the grid stays
            // bound to one instance.
            Conceptos.Clear();

            foreach (var item in lista)
            {
                Conceptos.Add(item);
            }

        }

        public RelayCommand GuardarCommand
        { get; set; }

        public RelayCommand EditarCommand
        { get; set; }

        public RelayCommand EliminarCommand
        { get; set; }

        public RelayCommand EliminarSeleccionadosCommand
        { get; set; }
        
    }
}
