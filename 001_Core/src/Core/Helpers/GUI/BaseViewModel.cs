/*
 * Keeps derived view models' property values in one name-keyed dictionary instead of backing
 * fields. A getter passes a lambda such as () => Title to NotifyPropertyGet, and the setter passes
 * the same lambda and the new value to NotifyPropertySet. Both turn the lambda into the member
 * name, and reads and writes of the store share one lock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Core.Helpers.GUI
{
    /// <summary>
    /// Base of the view models. A property read through NotifyPropertyGet keeps its value here, by
    /// name; NotifyPropertySet stores a new value and raises PropertyChanged when it differs.
    /// </summary>
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        protected T NotifyPropertyGet<T>(Expression<Func<T>> property)
        {
            lock (_values)
            {
                return _values.TryGetValue(GetName(property), out var value) ? (T) value : default(T);
            }
        }

        protected void NotifyPropertySet<T>(Expression<Func<T>> property, T value)
        {
            var name = GetName(property);
            lock (_values)
            {
                // A name never set counts as holding default(T), so a first set to 0, false or
                // null stores nothing and raises no event.
                if (_values.TryGetValue(name, out var oldValue) ? Equals(oldValue, value) : Equals(value, default(T)))
                    return;

                _values[name] = value;
            }

            // Raised after the lock is released, so handlers run without holding the store.
            OnPropertyChanged(name);
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private static string GetName<T>(Expression<Func<T>> property)
        {
            // Works only when the lambda body is a member access, as in () => Title; any other
            // body makes this cast throw InvalidCastException.
            return ((MemberExpression) property.Body).Member.Name;
        }
    }
}
