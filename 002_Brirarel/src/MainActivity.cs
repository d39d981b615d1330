/*
 * Starts and hosts the Xamarin.Forms app on Android, initializing the platform libraries,
 * Firebase, analytics and crash logging in OnCreate before the shared App object is loaded. When
 * Firebase reports the instance ID, OnSuccess reads its push token and hands it to the same
 * PushTokenProcessor that OnCreate passed to the platform initializer. The app's state is saved
 * through AndroidInstanceState wrappers around the activity bundles. One activity result shows a
 * thank-you snackbar.
 */
using Android.App;
using Android.Content.PM;
using Android.Gms.Common;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Widget;
using Core.Helpers;
using Core.Helpers.GUI;
using Core.Helpers.Localization;
using Core.Helpers.PushNotification;
using Core.Helpers.Settings;
using Core.Helpers.SharedLogic;
using Core.Helpers.Util;
using Core.Helpers.Util.AppInstanceState;
using Firebase.Iid;
using Brirarel.Util.AppInstanceState;
using Plugin.CurrentActivity;
using Plugin.Media;
using Prism.Plugin.Popups;
using Rg.Plugins.Popup;
using Sharpnado.MaterialFrame.Droid;
using Sharpnado.Presentation.Forms.Droid;
using System;
using System.Net;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using YandexMetricaPCL;
using IOnSuccessListener = Android.Gms.Tasks.IOnSuccessListener;
using IPlatformInitializer = Prism.IPlatformInitializer;
using Platform = Xamarin.Essentials.Platform;

namespace Brirarel
{
    [Activity(Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, Icon = "@drawable/brirarel")]
    public class MainActivity : FormsAppCompatActivity, IOnSuccessListener
    {
        #region Static and readonly and constant fields

        // Global
        public static MainActivity Instance;

        // Private
        private readonly AppSettingsManager _appSettingsManager = new AppSettingsManager();
        /// <summary>
        /// One instance serves the whole activity: OnCreate passes it to
        /// AndroidPlatformInitializer, and OnSuccess later stores the push token in it.
        /// </summary>
        private readonly PushTokenProcessor _tokenProcessor = new PushTokenProcessor();

        /// <summary>
        /// Null until OnCreate runs; OnSaveInstanceState depends on it being set.
        /// </summary>
        private App _app;

        #endregion


        #region Events

        /// <summary>
        /// Called by Firebase through the success listener registered in OnCreate, with the
        /// instance-ID result as a plain Java object.
        /// </summary>
        public void OnSuccess(Java.Lang.Object result)
        {
            // Without Google Play services the token is neither stored nor logged; the
            // availability check itself logs why.
            if (!IsGooglePlayServicesAvailable())
            {
                return;
            }

            // The token is read by calling the Java getToken method through reflection on the
            // result's runtime class.
            var token = result.Class.GetMethod("getToken").Invoke(result).ToString();

            _tokenProcessor.SetPushToken(token);

            Manager.AndroidApplicationManager.Log?.LogSysInfo("push token = " + token);
        }
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            // Xamarin.Essentials receives the result first, so its pending permission requests can
            // complete before the base class handles it.
            Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
        protected override void OnDestroy()
        {
            // Removes the handler that OnCreate subscribes, so a recreated activity does not leave
            // an earlier handler on the domain.
            base.OnDestroy();

            // Unhandle exceptions
            AppDomain.CurrentDomain.UnhandledException -= OnUnhandledExceptionReceived;
        }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The order below matters: plugins and Forms are initialized before App is created,
            // and Forms flags must be set before Forms.Init.
            base.OnCreate(savedInstanceState);

            // Each new activity replaces the static reference, so it always points to the most
            // recently created instance.
            Instance = this;

            Platform.Init(this, savedInstanceState);
            Popup.Init(this, savedInstanceState);

            Forms.SetFlags("Brush_Experimental", "RadioButton_Experimental");
            Forms.Init(this, savedInstanceState);

            AndroidMaterialFrameRenderer.ThrowStopExceptionOnDraw = false;
            AndroidMaterialFrameRenderer.BlurProcessDelayMilliseconds = 200;
            SharpnadoInitializer.Initialize(loggerEnable: false, measureShadowPerformance: false);

            // Firebase
            Firebase.FirebaseApp.InitializeApp(this);
            // This activity is the listener, so the token arrives asynchronously in OnSuccess
            // after Firebase has been initialized above.
            FirebaseInstanceId.Instance.GetInstanceId().AddOnSuccessListener(this);

            try
            {
                // A failure here is only logged, and startup continues with the default connection
                // limit.
                ServicePointManager.DefaultConnectionLimit = 512;
            }
            catch (Exception ex)
            {
                Manager.AndroidApplicationManager.Log?.LogError(
                    ex,
                    "25ECCD2A-559B-4C03-9A3B-CF3727AD3663",
                    "Ошибка при запуске приложения",
                    isVisibleForUser: false);
            }

            // Analytics is set up before the crash handler is subscribed, because that handler
            // also reports errors through the analytics reporter.
            InitializeYandexMetrica();
            // Runs once for each activity creation, not only on a cold start.
            UpdateCountOfStartApp();

            // Handle exceptions
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledExceptionReceived;

            // Global configuration for ThreadPool
            ThreadPool.SetMinThreads(50, 50);

            // The tab and toolbar layouts are set before LoadApplication so the Forms activity
            // uses them when it builds its views.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            // Initialize platform-specific components
            var initializer = new AndroidPlatformInitializer(_tokenProcessor);

            // Create the App object
            _app = new App(initializer, new AndroidInstanceState(savedInstanceState), null);

            // savedInstanceState is null on a first launch; the AndroidInstanceState wrapper is
            // created either way.
            LoadApplication(_app);

            // Sets a white window background behind the Forms content.
            Window.SetBackgroundDrawable(new Android.Graphics.Drawables.ColorDrawable(Android.Graphics.Color.White));
        }
        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // Copies the app's state into the outgoing bundle through the same wrapper type that
            // OnCreate uses to restore it.
            _app.OnSaveAppState(new AndroidInstanceState(outState));
        }
        protected override void OnActivityResult(int requestCode, Result resultCode, Android.Content.Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Only request code 3 shows the snackbar; every other result goes to the base class
            // alone.
            if (requestCode == 3)
            {
                // The snackbar is attached to the content view of whichever activity is current,
                // with the two localized strings joined by a newline.
                var snackbar =
                    Snackbar.Make(CrossCurrentActivity.Current.Activity.FindViewById(Android.Resource.Id.Content),
                        LocalizationResource.ThankForFeedback + System.Environment.NewLine + LocalizationResource.Slogan,
                        Snackbar.LengthLong);

                // Vertical centering is applied only when the snackbar view sits in a FrameLayout;
                // otherwise its default position is kept.
                if (snackbar.View.LayoutParameters is FrameLayout.LayoutParams layoutParams)
                {
                    layoutParams.Gravity = Android.Views.GravityFlags.CenterVertical;
                }

                // Allows up to four lines so both parts of the message can show; if the text view
                // is not found, this step is skipped.
                snackbar.View.FindViewById<TextView>(
                            Resource.Id.snackbar_text)
                        ?.SetMaxLines(4);

                snackbar.Show();
            }
        }

        #endregion


        #region Private and internal

        private int _lastTickCountWhenBackButtonWasPressed = System.Environment.TickCount;
        private bool _wasBackButtonPressed;

        private void ShowWarningAndExit()
        {
            if (!_wasBackButtonPressed)
            {
                ShowToastAboutAppExit();
            }
            else
            {
                // Если пользователь двойным нажатием нажал кнопку “назад” пока была включена подсказка ...
                if (TimeTickHelper.IsTimeOverRef(ref _lastTickCountWhenBackButtonWasPressed, 1.5 * 1000))
                {
                    // То исключаем то, что пользователь нажал случайно снова 'назад' ... в противном случае закрываем приложение.
                    ShowToastAboutAppExit();
                }
                else
                {
                    FinishAffinity();
                }
            }
        }
        /// <summary>
        /// Returns true only for ConnectionResult.Success; every other code is logged and yields
        /// false.
        /// </summary>
        private bool IsGooglePlayServicesAvailable()
        {
            GoogleApiAvailability googleApiAvailability = GoogleApiAvailability.Instance;
            int resultCode = googleApiAvailability.IsGooglePlayServicesAvailable(this);

            if (resultCode == ConnectionResult.Success)
            {
                return true;
            }

            // The two branches differ only in the logged message: a user-resolvable code is logged
            // with its error string, any other code with a fixed text.
            if (googleApiAvailability.IsUserResolvableError(resultCode))
            {
                Manager.AndroidApplicationManager.Log.LogError("8D681D88-934A-444C-BDD6-6A47549620C9",
                                                               "Код ошибки: " + googleApiAvailability.GetErrorString(resultCode));
            }
            else
            {
                Manager.AndroidApplicationManager.Log.LogError("8D681D88-934A-444C-BDD6-6A47549620C9",
                                                               "Google Gloud Messaging недоступен");
            }
            return false;
        }
        /// <summary>
        /// Logs the crash with isVisibleForUser set and also sends it to the analytics reporter.
        /// </summary>
        private void OnUnhandledExceptionReceived(object sender, UnhandledExceptionEventArgs e)
        {
            // When the thrown object is not an Exception, ex is null and that null is passed to
            // both reporters.
            Exception ex = e.ExceptionObject as Exception;
            Manager.AndroidApplicationManager.Log.LogError(ex,
                                                           "e7b5ebc3-3214-4b52-a3bc-c93126d910a9",
                                                           "CRASH: Необработанное исключение",
                                                           isVisibleForUser: true);
            YandexMetricaReporter.ReportError(ex, "CRASH: Необработанное исключение");
        }
        private void InitializeYandexMetrica()
        {
            try
            {
                // The logger is set before the enabled check, so the reporter has a log even when
                // analytics stays off.
                YandexMetricaReporter.SetLogger(Manager.AndroidApplicationManager.Log);

                bool isYM_enabled = _appSettingsManager.GetSettings().IsYandexMetricaEnabled;
                Manager.AndroidApplicationManager.Log?.LogInfo($"IsYandexMetricaEnabled = {isYM_enabled}");
                // When the setting is off, the method returns here and
                // YandexMetricaReporter.IsEnabled is left unchanged.
                if (!isYM_enabled)
                {
                    return;
                }

                // The config carries the API key, the installed app version string, and crash
                // reporting turned on.
                var config = new YandexMetricaConfig(Core.Helpers.YandexMetrica.YandexMetricaConstants.YandexMetricaApiKey)
                {
                    AppVersion = Xamarin.Essentials.AppInfo.VersionString,
                    CrashReporting = true
                };

                YandexMetricaAndroid.YandexMetricaImplementation.Activate(this, config, Application);
                // Only an activated SDK is handed to the shared reporter; without it nothing is sent.
                if (YandexMetricaPCL.YandexMetrica.IsActivated)
                {
                    Core.Helpers.YandexMetrica.YandexMetricaReporter.SetSdk(new Util.AndroidYandexMetricaSdk());
                }
                // This is set after activation whether or not an SDK was handed over above; an
                // exception before this line leaves it unset.
                YandexMetricaReporter.IsEnabled = true;
            }
            catch (Exception ex)
            {
                // Analytics failures are logged without being shown to the user, and app startup
                // continues.
                Manager.AndroidApplicationManager.Log?.LogError(ex, "96666981-1781-463a-80c1-414b449907ed", "Error while activating analytics", isVisibleForUser: false);
            }
        }
        /// <summary>
        /// Increments the stored launch counter used by the feedback dialog provider.
        /// </summary>
        private void UpdateCountOfStartApp()
        {
            try
            {
                Brirarel.Util.RatingReview.FeedbackDialogPropertiesProvider provider = new Util.RatingReview.FeedbackDialogPropertiesProvider(this);
                var startCount = provider.GetCountOfAppStart();
                // Read-increment-write: a stored count of 4 becomes 5; any exception is logged and
                // the stored value stays as it was.
                startCount++;
                provider.SetCountOfAppStart(startCount);
            }
            catch (Exception ex)
            {
                Manager.AndroidApplicationManager.Log?.LogError(ex,
                                                                 "96666481-1781-463a-80c1-414b449907as",
                                                                 "ошибка обновления количества запусков приложения",
                                                                 isVisibleForUser: false);
            }
        }
        private void ShowToastAboutAppExit()
        {
            _wasBackButtonPressed = true;
            _lastTickCountWhenBackButtonWasPressed = System.Environment.TickCount;

            Toast.MakeText(this, Core.Helpers.Localization.LocalizationResource.GoBack, ToastLength.Short).Show();
        }

        #endregion
    }
}
