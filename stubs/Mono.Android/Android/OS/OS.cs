// Stands in for Android.OS of Mono.Android: Bundle holds its values; Build describes an API 28
// device named after this machine; PowerManager's wake lock is only counted; AsyncTask runs its
// work on the thread pool and its result on the main thread.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Android.OS
{
    public interface IParcelable : Android.Runtime.IJavaObject
    {
    }

    public interface IParcelableCreator : Android.Runtime.IJavaObject
    {
        Java.Lang.Object CreateFromParcel(Parcel source);

        Java.Lang.Object[] NewArray(int size);
    }

    [Flags]
    public enum ParcelableWriteFlags
    {
        None = 0,
        ReturnValue = 1
    }

    public sealed class Bundle : Java.Lang.Object, IParcelable
    {
        private readonly Dictionary<string, object> _values;

        public Bundle()
        {
            _values = new Dictionary<string, object>();
        }

        public Bundle(Bundle bundle)
        {
            _values = new Dictionary<string, object>(bundle._values);
        }

        public bool ContainsKey(string key) => _values.ContainsKey(key);

        internal void Put(string key, object value) => _values[key] = value;

        public void PutString(string key, string value) => _values[key] = value;
        public void PutBoolean(string key, bool value) => _values[key] = value;
        public void PutLong(string key, long value) => _values[key] = value;

        /// <summary>As on Android, a value of another type reads as missing.</summary>
        public string GetString(string key) => Get<string>(key, null);
        public string GetString(string key, string defaultValue) => Get(key, null as string) ?? defaultValue;
        public bool GetBoolean(string key) => Get(key, false);
        public bool GetBoolean(string key, bool defaultValue) => Get(key, defaultValue);
        public long GetLong(string key, long defaultValue) => Get(key, defaultValue);
        public Bundle GetBundle(string key) => Get<Bundle>(key, null);
        public IList<string> GetStringArrayList(string key) => Get<IList<string>>(key, null);
        public Java.Lang.Object GetParcelable(string key) => Get<Java.Lang.Object>(key, null);

        private T Get<T>(string key, T defaultValue) =>
            key != null && _values.TryGetValue(key, out var value) && value is T typed ? typed : defaultValue;
    }

    /// <summary>The host never parcels anything, so a parcel reads as empty.</summary>
    public sealed class Parcel : Java.Lang.Object
    {
        private Parcel()
        {
        }

        public int ReadInt() => 0;

        public void WriteInt(int val)
        {
        }
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        M = 23,
        P = 28,
        Tiramisu = 33
    }

    public static class Build
    {
        public static readonly string Model = Environment.MachineName;

        public static class VERSION
        {
            public static readonly BuildVersionCodes SdkInt = BuildVersionCodes.P;
            public static readonly string Release = "9";
        }
    }

    [Flags]
    public enum WakeLockFlags
    {
        Full = 0x1a,
        AcquireCausesWakeup = 0x10000000
    }

    public sealed class PowerManager : Java.Lang.Object
    {
        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock();

        /// <summary>Held while acquired more often than released; nothing here sleeps.</summary>
        public sealed class WakeLock : Java.Lang.Object
        {
            private int _count;

            public bool IsHeld => _count > 0;

            public void Acquire() => _count++;

            public void Release()
            {
                if (_count == 0) throw new Java.Lang.RuntimeException("WakeLock under-locked");
                _count--;
            }
        }
    }

    public abstract class AsyncTask : Java.Lang.Object
    {
        public enum Status
        {
            Pending,
            Running,
            Finished
        }

        private protected volatile Status _status = Status.Pending;
        private protected volatile bool _cancelled;

        public Status GetStatus() => _status;

        public bool Cancel(bool mayInterruptIfRunning)
        {
            // A second cancel of a task already cancelled returns true here, where Android returns
            // false; mayInterruptIfRunning is ignored, so running work is never interrupted.
            if (_status == Status.Finished) return false;
            _cancelled = true;
            return true;
        }
    }

    /// <summary>
    /// DoInBackground runs on the thread pool; OnPostExecute (or OnCancelled) then runs on the
    /// main thread. A task runs once.
    /// </summary>
    public abstract class AsyncTask<TParams, TProgress, TResult> : AsyncTask
    {
        protected abstract TResult RunInBackground(params TParams[] @params);

        protected virtual void OnPostExecute(TResult result)
        {
        }

        protected virtual void OnCancelled()
        {
        }

        public AsyncTask<TParams, TProgress, TResult> Execute(params TParams[] @params)
        {
            if (_status != Status.Pending)
                throw new Java.Lang.IllegalStateException("Cannot execute task: the task has already been executed.");
            _status = Status.Running;
            // Each task starts on the thread pool at once, alongside any others, where Android's
            // execute runs tasks one at a time on a serial executor.
            Task.Run(() =>
            {
                var result = RunInBackground(@params);
                Looper.MainLooper.Enqueue(() =>
                {
                    if (_cancelled) OnCancelled();
                    else OnPostExecute(result);
                    _status = Status.Finished;
                });
            });
            return this;
        }
    }
}
