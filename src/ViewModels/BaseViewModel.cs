/*
 * Shared base for the view models: their setters call OnPropertyChanged, which raises
 * PropertyChanged so WPF bindings update.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CotizadorApp.ViewModels
{
    public class BaseViewModel
        : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged(
            [CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(
                this,
                new PropertyChangedEventArgs(propertyName));
        }
    }
}
