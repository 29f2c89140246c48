using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Talrenix.WPF.MVVM
{
    /// <summary>
    /// Base of bindable objects: raises PropertyChanged for the properties it sets.
    /// </summary>
    public abstract class Observable : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged; an empty name tells bindings that every property has changed.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Stores the value and notifies when it differs from the field.
        /// </summary>
        /// <returns>True if the field changed.</returns>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
