// Stands in for Android.Content's ISharedPreferences of Mono.Android. The values are kept by the
// Xamarin.Essentials stand-in's Preferences, which on Android reads and writes the same shared
// preferences: one file per name under the app's data folder, the default ones under no name.
using System.Collections.Generic;

namespace Android.Content
{
    using Preferences = Xamarin.Essentials.Preferences;

    public interface ISharedPreferences : Android.Runtime.IJavaObject
    {
        bool Contains(string key);
        bool GetBoolean(string key, bool defValue);
        int GetInt(string key, int defValue);
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor : Android.Runtime.IJavaObject
    {
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutString(string key, string value);
        bool Commit();
    }

    internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        /// <summary>Null names the default preferences.</summary>
        private readonly string _name;

        public SharedPreferences(string name)
        {
            _name = name;
        }

        public bool Contains(string key) => Preferences.ContainsKey(key, _name);
        public bool GetBoolean(string key, bool defValue) => Preferences.Get(key, defValue, _name);
        public int GetInt(string key, int defValue) => Preferences.Get(key, defValue, _name);
        public string GetString(string key, string defValue) => Preferences.Get(key, defValue, _name);
        public ISharedPreferencesEditor Edit() => new Editor(_name);

        /// <summary>Changes wait in the editor until Commit or Apply writes them together.</summary>
        private sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly string _name;
            private readonly List<System.Action> _changes = new List<System.Action>();

            public Editor(string name)
            {
                _name = name;
            }

            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Add(() => Preferences.Set(key, value, _name));
            public ISharedPreferencesEditor PutInt(string key, int value) => Add(() => Preferences.Set(key, value, _name));
            public ISharedPreferencesEditor PutString(string key, string value) =>
                Add(() => { if (value == null) Preferences.Remove(key, _name); else Preferences.Set(key, value, _name); });

            public bool Commit()
            {
                lock (_changes)
                {
                    _changes.ForEach(change => change());
                    _changes.Clear();
                }
                return true;
            }

            private ISharedPreferencesEditor Add(System.Action change)
            {
                lock (_changes)
                    _changes.Add(change);
                return this;
            }
        }
    }
}
