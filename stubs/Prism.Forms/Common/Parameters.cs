// Stand-in for Prism 7.2's parameter collections (ParametersBase, NavigationParameters,
// DialogParameters), written from the project's calls: Add, collection initializers, ContainsKey and
// GetValue<T>, where a missing key gives default(T).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Prism.Common;

namespace Prism.Common
{
    /// <summary>
    /// Unlike Prism's IParameters, which also has Count, Keys and GetValues&lt;T&gt;, this stub's
    /// interface has none of these three.
    /// </summary>
    public interface IParameters : IEnumerable<KeyValuePair<string, object>>
    {
        object this[string key] { get; }

        void Add(string key, object value);

        bool ContainsKey(string key);

        T GetValue<T>(string key);

        bool TryGetValue<T>(string key, out T value);
    }

    /// <summary>
    /// Keys compare ordinally and the first entry under a key wins. A value is returned as is when
    /// it is a T; enums and IConvertible values are converted; anything else throws InvalidCastException.
    /// </summary>
    public abstract class ParametersBase : IParameters
    {
        private readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        protected ParametersBase()
        {
        }

        /// <summary>Reads "a=1&amp;b=2", with or without a leading '?'; the values stay strings.</summary>
        protected ParametersBase(string query)
        {
            foreach (var pair in (query ?? string.Empty).TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var separator = pair.IndexOf('=');
                var key = separator < 0 ? pair : pair.Substring(0, separator);
                var value = separator < 0 ? string.Empty : pair.Substring(separator + 1);
                Add(Uri.UnescapeDataString(key), Uri.UnescapeDataString(value));
            }
        }

        public object this[string key] => TryFind(key, out var value) ? value : null;

        public void Add(string key, object value) => _entries.Add(new KeyValuePair<string, object>(key, value));

        public bool ContainsKey(string key) => TryFind(key, out _);

        public T GetValue<T>(string key) => TryFind(key, out var value) ? ConvertValue<T>(value) : default;

        public bool TryGetValue<T>(string key, out T value)
        {
            var found = TryFind(key, out var raw);
            value = found ? ConvertValue<T>(raw) : default;
            return found;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private bool TryFind(string key, out object value)
        {
            foreach (var entry in _entries)
            {
                if (string.Equals(entry.Key, key, StringComparison.Ordinal))
                {
                    value = entry.Value;
                    return true;
                }
            }
            value = null;
            return false;
        }

        private static T ConvertValue<T>(object value)
        {
            if (value == null)
                return default;
            if (value is T typed)
                return typed;

            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try
            {
                if (target.IsEnum && value is string name)
                    return (T)Enum.Parse(target, name, true);
                if (target.IsEnum && value is IConvertible)
                    return (T)Enum.ToObject(target, value);
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
                    return (T)Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            }
            catch (ArgumentException ex)
            {
                throw new InvalidCastException($"Cannot convert '{value}' to {typeof(T)}.", ex);
            }
            throw new InvalidCastException($"Cannot convert a {value.GetType()} to {typeof(T)}.");
        }
    }
}

namespace Prism.Navigation
{
    public interface INavigationParameters : IParameters
    {
    }

    public class NavigationParameters : ParametersBase, INavigationParameters
    {
        public NavigationParameters()
        {
        }

        public NavigationParameters(string query) : base(query)
        {
        }
    }
}

namespace Prism.Services.Dialogs
{
    public interface IDialogParameters : IParameters
    {
    }

    /// <summary>
    /// Prism's DialogParameters also has a constructor that reads a query string; this stub's has
    /// only the parameterless one, so a DialogParameters can be filled only through Add or a
    /// collection initializer.
    /// </summary>
    public class DialogParameters : ParametersBase, IDialogParameters
    {
    }
}
