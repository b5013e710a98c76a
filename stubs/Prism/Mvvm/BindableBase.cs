// Stand-in for Prism (not served here): the BindableBase of Prism.Mvvm.
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Prism.Mvvm
{
    /// <summary>
    /// Base class for objects that notify WPF bindings of property changes.
    /// </summary>
    public abstract class BindableBase : INotifyPropertyChanged
    {
        /// <summary>Raised after a property value has changed.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stores <paramref name="value"/> and raises PropertyChanged when it differs from the stored value.
        /// </summary>
        /// <returns>True when the value changed.</returns>
        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }

            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Raises PropertyChanged for the given property (the caller's name by default).
        /// </summary>
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises PropertyChanged with the given arguments.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            PropertyChanged?.Invoke(this, args);
        }
    }
}
