using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Utils.GUI.Common.MVVM
{
    /// <summary>
    /// Base of the models and view models: raises PropertyChanged by name or by a property expression.
    /// </summary>
    public abstract class ModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged<T>(Expression<Func<T>> property)
        {
            NotifyChanged(PropertyResolver.GetPropertyName(property));
        }

        protected virtual void NotifyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
