// Stands in for Android.Content.Intent and ContentValues of Mono.Android. An intent holds its action,
// data, flags, target class and extras (a Bundle), as the code that reads them back needs.
using System;
using System.Collections.Generic;
using Android.OS;

namespace Android.Content
{
    public class Intent : Java.Lang.Object
    {
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ExtraStream = "android.intent.extra.STREAM";

        private Bundle _extras;

        public Intent(string action)
        {
            Action = action;
        }

        /// <summary>
        /// The context is ignored in this stub and only the class is kept as the target, whereas
        /// Android builds the component name from the context's package and the class.
        /// </summary>
        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; private set; }

        public ActivityFlags Flags { get; private set; }

        /// <summary>The class an explicit intent starts.</summary>
        internal Type Component { get; }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        private Bundle Store => _extras ?? (_extras = new Bundle());

        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, long value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, Bundle value) => Put(name, value);
        public Intent PutExtra(string name, IParcelable value) => Put(name, value);

        private Intent Put(string name, object value)
        {
            Store.Put(name, value);
            return this;
        }

        public bool HasExtra(string name) => _extras != null && _extras.ContainsKey(name);

        public string GetStringExtra(string name) => _extras?.GetString(name);

        public long GetLongExtra(string name, long defaultValue) => _extras == null ? defaultValue : _extras.GetLong(name, defaultValue);

        public Bundle GetBundleExtra(string name) => _extras?.GetBundle(name);

        public Java.Lang.Object GetParcelableExtra(string name) => _extras?.GetParcelable(name);
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 1
    }

    /// <summary>Column values for an insert or update, in the order they were put.</summary>
    public sealed class ContentValues : Java.Lang.Object
    {
        internal readonly List<KeyValuePair<string, object>> Values = new List<KeyValuePair<string, object>>();

        public void Put(string key, string value) => Set(key, value);
        public void Put(string key, int value) => Set(key, value);
        public void Put(string key, long value) => Set(key, value);
        /// <summary>
        /// This stub stores a bool as the integer 1 or 0, whereas Android's ContentValues keeps the
        /// Boolean itself.
        /// </summary>
        public void Put(string key, bool value) => Set(key, value ? 1 : 0);
        public void PutNull(string key) => Set(key, null);

        private void Set(string key, object value)
        {
            Values.RemoveAll(v => v.Key == key);
            Values.Add(new KeyValuePair<string, object>(key, value));
        }
    }
}
