/*
 * Keeps a single process-wide listener for the app's in-app push broadcasts and republishes each
 * parsed message as a C# event. Init creates the instance under a lock. The private constructor
 * then registers a PushNotificationsBroadcastReceiver on the application context for the
 * Util.IntentExtrasKeys.Broadcast action. When that receiver raises its event,
 * OnBroadcastNotificationReceived passes on only AndroidRawPushData. ProcessPushNotificationData
 * then drops null or empty messages, records the rest in PushLogModel, and raises
 * PushNotificationReceived. Instance returns null until Init has run.
 */
using System;
using Android.Content;
using Core.Helpers.PushNotification;
using Brirarel.Models;

namespace Brirarel.Notifications
{
    public class AndroidPushNotificationService : IPushNotificationService
    {
        public event Action<INotificationMessage> PushNotificationReceived;
        /// <summary>
        /// Reads under the same lock that Init writes under, so callers see either null or the
        /// fully constructed instance.
        /// </summary>
        public static IPushNotificationService Instance
        {
            get
            {
                lock (InstanceLocker)
                {
                    return _instance;
                }
            }
        }
        private static readonly Object InstanceLocker = new Object();
        private static AndroidPushNotificationService _instance;
        private readonly Context _context;
        private PushNotificationsBroadcastReceiver _broadcastReceiver;
        private IntentFilter _filter;
        /// <summary>
        /// A second call finds _instance already set and does nothing, so only one receiver is
        /// registered through this path.
        /// </summary>
        public static void Init()
        {
            lock (InstanceLocker)
            {
                if (_instance == null)
                {
                    _instance = new AndroidPushNotificationService();
                }
            }
        }
        private AndroidPushNotificationService()
        {
            _context = Android.App.Application.Context;
            RegisterBroadcastReceiver();
        }
        private void ProcessPushNotificationData(IRawPushData messageData)
        {
            var dataMessage = messageData.GetMessage();
            if (dataMessage == null || dataMessage.IsEmpty)
            { return; }

            PushLogModel.Instance.AddMessage(dataMessage);

            PushNotificationReceived?.Invoke(dataMessage);
        }
        private void RegisterBroadcastReceiver()
        {
            _broadcastReceiver = new PushNotificationsBroadcastReceiver();
            _filter = new IntentFilter(Util.IntentExtrasKeys.Broadcast);
            _broadcastReceiver.OnBroadcastNotificationReceived += OnBroadcastNotificationReceived;

            // From Tiramisu on, the receiver is registered as not exported, so only broadcasts
            // from this app reach it.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Tiramisu)
            {
                _context.RegisterReceiver(_broadcastReceiver, _filter, ReceiverFlags.NotExported);
            }
            else
            {
                _context.RegisterReceiver(_broadcastReceiver, _filter);
            }
        }
        private void OnBroadcastNotificationReceived(IRawPushData data)
        {
            if (data is AndroidRawPushData androidData)
            {
                ProcessPushNotificationData(androidData);
            }
        }
    }
}
