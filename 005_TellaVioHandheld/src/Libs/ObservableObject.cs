using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace TellaVio.Handheld.Libs
{
    /// <summary>Base of the view models: raises PropertyChanged when a property's value changes.</summary>
    public class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Stores the value and raises the change; an equal value changes nothing and returns false.</summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;
            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Raises the change of the property the expression names (() => Name).</summary>
        protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            OnPropertyChanged(((MemberExpression)property.Body).Member.Name);
        }
    }
}
