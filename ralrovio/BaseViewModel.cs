/*
 * Base for view models. It raises PropertyChanged with the caller's property name. SetValue writes
 * the backing field and notifies only when the new value differs by default equality, or when
 * forceUpdate is true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ralrovio
{
    public class BaseViewModel : INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void SetValue<T>(ref T backingField, T value, [CallerMemberName] string propertyName = null, bool forceUpdate = false)
        {
            // Equal values skip both the write and the notification.
            if (EqualityComparer<T>.Default.Equals(backingField, value) && !forceUpdate)
            {
                return;
            }

            backingField = value;
            OnPropertyChanged(propertyName);
        }
    }
}
