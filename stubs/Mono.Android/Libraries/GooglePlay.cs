// Stands in for the Firebase and Google Play services bindings 002 calls. There are no Play
// services on this host: they answer as absent. FirebaseApp is not initialized, the instance-id
// task never succeeds (so no push token), GoogleApiAvailability reports SERVICE_MISSING, and no
// push message is ever delivered to a FirebaseMessagingService.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;

namespace Android.Gms.Tasks
{
    public interface IOnSuccessListener : IJavaObject
    {
        void OnSuccess(Java.Lang.Object result);
    }

    /// <summary>A task that has failed: success listeners are never called.</summary>
    public class Task : Java.Lang.Object
    {
        internal Task()
        {
        }

        public Task AddOnSuccessListener(IOnSuccessListener listener) => this;
    }
}

namespace Android.Gms.Common
{
    public class ConnectionResult : Java.Lang.Object
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.ServiceMissing;

        /// <summary>A missing service is one the user could install, as on a phone without it.</summary>
        public bool IsUserResolvableError(int errorCode) => errorCode == ConnectionResult.ServiceMissing;

        public string GetErrorString(int errorCode) => errorCode switch
        {
            ConnectionResult.Success => "SUCCESS",
            ConnectionResult.ServiceMissing => "SERVICE_MISSING",
            _ => "UNKNOWN_ERROR_CODE(" + errorCode + ")"
        };
    }
}

namespace Firebase
{
    public sealed class FirebaseApp : Java.Lang.Object
    {
        private FirebaseApp()
        {
        }

        /// <summary>Null: there are no Firebase options to initialize from.</summary>
        public static FirebaseApp InitializeApp(Context context) => null;
    }
}

namespace Firebase.Iid
{
    public sealed class FirebaseInstanceId : Java.Lang.Object
    {
        private FirebaseInstanceId()
        {
        }

        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        public Android.Gms.Tasks.Task GetInstanceId() => new Android.Gms.Tasks.Task();
    }
}

namespace Firebase.Messaging
{
    public sealed class RemoteMessage : Java.Lang.Object
    {
        internal RemoteMessage(IDictionary<string, string> data)
        {
            Data = data;
        }

        public IDictionary<string, string> Data { get; }

        /// <summary>A message with the data pairs added, as a server's data message arrives.</summary>
        public sealed class Builder : Java.Lang.Object
        {
            private readonly Dictionary<string, string> _data = new Dictionary<string, string>();

            public Builder(string to)
            {
            }

            public Builder AddData(string key, string value)
            {
                _data[key] = value;
                return this;
            }

            public RemoteMessage Build() => new RemoteMessage(new Dictionary<string, string>(_data));
        }
    }

    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }
    }
}
