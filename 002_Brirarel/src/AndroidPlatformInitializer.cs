/*
 * Registers the Android implementations of the shared services with the Prism container when the
 * application is set up. Some objects (environment service, toasts, cache storage, HTTP client)
 * are built right away around the shared AndroidApplicationManager.Log and registered as ready
 * instances. The remaining interfaces are mapped to types that the container creates once, on
 * first request. The push token processor given to the constructor is registered as it is, so
 * every consumer resolves that same object.
 */
using Core.Helpers.Cache;
using Core.Helpers.GUI.Settings;
using Core.Helpers.Logging;
using Core.Helpers.Media;
using Core.Helpers.Network;
using Core.Helpers.NativeMultipictureCompatibility;
using Core.Helpers.PushNotification;
using Core.Helpers.AppEnvironment;
using Core.Helpers.Services;
using Core.Helpers.SmartAssistant.SpeechKit;
using Core.Helpers.Storage;
using Core.Helpers.Util;
using Brirarel.AppEnvironment;
using Brirarel.Media;
using Brirarel.Migration;
using Brirarel.Notifications;
using Brirarel.SmartAssistant;
using Brirarel.Storage;
using Brirarel.UIControls.Dialogs;
using Brirarel.Util;
using Manager;
using Prism;
using Prism.Ioc;

namespace Brirarel
{
    /// <summary>
    /// Инициализатор Приложения под платформу Android.
    /// </summary>
    internal class AndroidPlatformInitializer : IPlatformInitializer
    {
        /// <summary>
        /// Kept only so that RegisterTypes can register it as IPushTokenProcessor.
        /// </summary>
        private readonly PushTokenProcessor _tokenProcessor;

        public AndroidPlatformInitializer(PushTokenProcessor tokenProcessor)
        {
            _tokenProcessor = tokenProcessor;
        }

        /// <inheritdoc />
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // The environment service is initialized before it is registered, so anything that
            // resolves IEnvironmentService gets an already initialized object.
            var env = new AndroidEnvironmentService(AndroidApplicationManager.Log);
            env.Initialize();
            // Push service setup runs before the line below that registers
            // AndroidPushNotificationService.Instance.
            AndroidPushNotificationService.Init();
            var toast = new ToastNotifications(AndroidApplicationManager.Log);
            containerRegistry.RegisterInstance<IToastNotifications>(toast);
            var cacheStorage = new CacheStorage(AndroidApplicationManager.Log);
            containerRegistry.RegisterInstance<ICacheStorage>(cacheStorage);
            containerRegistry.RegisterInstance<IEnvironmentService>(env);
            containerRegistry.RegisterInstance<ILogger>(AndroidApplicationManager.Log);
            containerRegistry.RegisterInstance<IHttpClient>(new McHttpClient(AndroidApplicationManager.Log));
            containerRegistry.RegisterInstance<IPushTokenProcessor>(_tokenProcessor);
            containerRegistry.RegisterInstance<IPushNotificationService>(AndroidPushNotificationService.Instance);
            containerRegistry.RegisterSingleton<IPushNotificationsStorage, AndroidPushNotificationsStorage>();

            // The container builds each singleton mapping on its first resolve. For example, the
            // multipicture factory gets the ILogger from the log instance registered above, and
            // gets its IEventAggregator from the container.
            containerRegistry.RegisterSingleton<IMultipictureViewFactory, AndroidMultipictureViewFactory>();
            containerRegistry.RegisterSingleton<IMediaResourcesFactory, AndroidMediaResourcesFactory>();
            containerRegistry.RegisterSingleton<IFeedbackService, AndroidFeedbackService>();
            containerRegistry.RegisterSingleton<ISqLite, SqLiteAndroid>();
            containerRegistry.RegisterSingleton<INotificationHandlersRegistrator, 
                DummyNotificationsHandlerRegistrator>();
            containerRegistry.RegisterSingleton<ISpeechServicesFactory, GoogleSpeechServicesFactory>();
            containerRegistry.RegisterSingleton<Core.Helpers.SmartAssistant.Services.IFacePhotoService, AndroidFacePhotoService>();
            
            containerRegistry.RegisterSingleton<IServersMigrator, AndroidServersMigrator>();
        }
    }
}
