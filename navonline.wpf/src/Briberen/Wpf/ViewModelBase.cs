using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Briberen.Core.Wpf.Wpf
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged for a property named by a lambda.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged<T>(Expression<Func<T>> property)
        {
            var name = ((MemberExpression)property.Body).Member.Name;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
