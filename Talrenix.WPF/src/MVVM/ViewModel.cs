using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Talrenix.WPF.Framework;

namespace Talrenix.WPF.MVVM
{
    /// <summary>
    /// Base of the window view models. Talrenix.WPF.Controls.Window calls OnLoad, OnClosing and
    /// OnClose, and registers the view model with DialogManager.
    /// </summary>
    public abstract class ViewModel : Observable, IViewModel
    {
        private bool _ChangeObserved;
        /// <summary>
        /// Set by SetPropertyFlag when an edited value changes; the owner clears it after a read or
        /// a successful write.
        /// </summary>
        public bool ChangeObserved
        {
            get => _ChangeObserved;
            set => SetProperty(ref _ChangeObserved, value);
        }

        /// <summary>
        /// Sets the property like SetProperty and, when the value changed, marks ChangeObserved.
        /// </summary>
        protected bool SetPropertyFlag<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (!SetProperty(ref field, value, propertyName))
            {
                return false;
            }
            ChangeObserved = true;
            return true;
        }

        /// <summary>
        /// Stores the value only when the validator accepts it. A rejected value leaves the field
        /// as it was and re-notifies the property, so the view shows the kept value again.
        /// </summary>
        protected bool SetProperty(ref string field, string value, Func<string, Result> validator, [CallerMemberName] string propertyName = null)
        {
            if (!validator(value))
            {
                OnPropertyChanged(propertyName);
                return false;
            }
            return SetProperty(ref field, value, propertyName);
        }

        public virtual void OnLoad()
        {
        }

        public virtual void OnClosing(CancelEventArgs e)
        {
        }

        public virtual void OnClose()
        {
        }
    }
}
