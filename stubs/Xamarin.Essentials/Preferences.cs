// Stand-in for Xamarin.Essentials, written from the project's calls: preferences kept in one text file
// per shared name under FileSystem.AppDataDirectory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Xamarin.Essentials
{
    /// <summary>
    /// This stub offers only string, int and bool values, while Xamarin.Essentials Preferences also
    /// has long, double, float and DateTime overloads. Values live in files here rather than in the
    /// platform's own settings store.
    /// </summary>
    public static class Preferences
    {
        // File format: one entry a line, "type<TAB>key<TAB>value", type being s(tring), i(nt) or b(ool);
        // backslash, tab, CR and LF are escaped in keys and values.
        const char StringType = 's', IntType = 'i', BoolType = 'b';

        static readonly object Gate = new object();
        static readonly Dictionary<string, Dictionary<string, Entry>> Stores = new Dictionary<string, Dictionary<string, Entry>>(StringComparer.Ordinal);
        static string loadedFolder;

        public static bool ContainsKey(string key) => ContainsKey(key, null);
        public static bool ContainsKey(string key, string sharedName)
        {
            CheckKey(key);
            lock (Gate) return Store(sharedName).ContainsKey(key);
        }

        public static void Remove(string key) => Remove(key, null);
        public static void Remove(string key, string sharedName)
        {
            CheckKey(key);
            lock (Gate)
            {
                var store = Store(sharedName);
                if (store.Remove(key)) Save(sharedName, store);
            }
        }

        public static void Clear() => Clear(null);
        public static void Clear(string sharedName)
        {
            lock (Gate)
            {
                var store = Store(sharedName);
                store.Clear();
                Save(sharedName, store);
            }
        }

        public static string Get(string key, string defaultValue) => Get(key, defaultValue, null);
        public static string Get(string key, string defaultValue, string sharedName) => Read(key, sharedName, StringType) ?? defaultValue;

        public static int Get(string key, int defaultValue) => Get(key, defaultValue, null);
        public static int Get(string key, int defaultValue, string sharedName) =>
            int.TryParse(Read(key, sharedName, IntType), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;

        public static bool Get(string key, bool defaultValue) => Get(key, defaultValue, null);
        public static bool Get(string key, bool defaultValue, string sharedName)
        {
            var text = Read(key, sharedName, BoolType);
            return text == null ? defaultValue : text == "1";
        }

        /// <summary>A null value removes the key.</summary>
        public static void Set(string key, string value) => Set(key, value, null);
        public static void Set(string key, string value, string sharedName)
        {
            if (value == null) Remove(key, sharedName);
            else Write(key, sharedName, StringType, value);
        }

        public static void Set(string key, int value) => Set(key, value, null);
        public static void Set(string key, int value, string sharedName) => Write(key, sharedName, IntType, value.ToString(CultureInfo.InvariantCulture));

        public static void Set(string key, bool value) => Set(key, value, null);
        public static void Set(string key, bool value, string sharedName) => Write(key, sharedName, BoolType, value ? "1" : "0");

        // A value stored under another type reads as absent, so the caller gets its default.
        static string Read(string key, string sharedName, char type)
        {
            CheckKey(key);
            lock (Gate) return Store(sharedName).TryGetValue(key, out var entry) && entry.Type == type ? entry.Text : null;
        }

        static void Write(string key, string sharedName, char type, string text)
        {
            CheckKey(key);
            lock (Gate)
            {
                var store = Store(sharedName);
                store[key] = new Entry(type, text);
                Save(sharedName, store);
            }
        }

        static void CheckKey(string key)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
        }

        // Called under Gate. A change of data folder drops everything loaded from the previous one.
        static Dictionary<string, Entry> Store(string sharedName)
        {
            // The folder is read on each call, so setting the data folder variable to another path
            // makes later reads load from the new folder. Xamarin.Essentials has no such switch.
            var folder = FileSystem.AppDataDirectory;
            if (folder != loadedFolder)
            {
                Stores.Clear();
                loadedFolder = folder;
            }
            var name = FileName(sharedName);
            if (!Stores.TryGetValue(name, out var store)) Stores[name] = store = Load(Path.Combine(folder, "preferences", name));
            return store;
        }

        /// <summary>
        /// A shared name becomes a file name that only this stub uses. Each ASCII letter, digit,
        /// '-', '_' or '.' is kept, and any other character becomes % plus four hex digits, so "my
        /// prefs" gives shared.my%0020prefs.prefs. A null or blank name gives default.prefs.
        /// </summary>
        static string FileName(string sharedName)
        {
            if (string.IsNullOrWhiteSpace(sharedName)) return "default.prefs";
            var name = new StringBuilder("shared.");
            foreach (var c in sharedName)
            {
                if (c < 128 && (char.IsLetterOrDigit(c) || c == '-' || c == '_' || c == '.')) name.Append(c);
                else name.Append('%').Append(((int)c).ToString("X4"));
            }
            return name.Append(".prefs").ToString();
        }

        static Dictionary<string, Entry> Load(string path)
        {
            var store = new Dictionary<string, Entry>(StringComparer.Ordinal);
            if (!File.Exists(path)) return store;
            foreach (var line in File.ReadAllLines(path, Encoding.UTF8))
            {
                var parts = line.Split('\t');
                if (parts.Length == 3 && parts[0].Length == 1) store[Unescape(parts[1])] = new Entry(parts[0][0], Unescape(parts[2]));
            }
            return store;
        }

        static void Save(string sharedName, Dictionary<string, Entry> store)
        {
            var dir = Directory.CreateDirectory(Path.Combine(loadedFolder, "preferences")).FullName;
            var path = Path.Combine(dir, FileName(sharedName));
            var text = new StringBuilder();
            foreach (var pair in store) text.Append(pair.Value.Type).Append('\t').Append(Escape(pair.Key)).Append('\t').Append(Escape(pair.Value.Text)).Append('\n');
            var temp = path + ".tmp";
            File.WriteAllText(temp, text.ToString(), new UTF8Encoding(false));
            if (File.Exists(path)) File.Replace(temp, path, null);
            else File.Move(temp, path);
        }

        static string Escape(string text) =>
            text.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\r", "\\r").Replace("\n", "\\n");

        static string Unescape(string text)
        {
            if (text.IndexOf('\\') < 0) return text;
            var result = new StringBuilder(text.Length);
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (c != '\\' || i + 1 == text.Length) { result.Append(c); continue; }
                c = text[++i];
                result.Append(c == 't' ? '\t' : c == 'r' ? '\r' : c == 'n' ? '\n' : c);
            }
            return result.ToString();
        }

        readonly struct Entry
        {
            public Entry(char type, string text) { Type = type; Text = text; }
            public char Type { get; }
            public string Text { get; }
        }
    }
}
