// Stands in for the Android-only parts of the other libraries 002 calls: AppMetrica's activation
// (YandexMetricaPCL config, YandexMetricaAndroid), Plugin.CurrentActivity, Rg.Plugins.Popup's and
// Xamarin.Essentials' Android start-up calls (these live here, beside the Android types they take,
// so the Forms-side stand-ins need no Android), the Plugin.Media namespace 002 imports, and the
// base class of the build's generated layout bindings (Xamarin.Android.Design.LayoutBinding).
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace YandexMetricaPCL
{
    public class YandexMetricaConfig
    {
        public YandexMetricaConfig(string apiKey)
        {
        }

        public string AppVersion { get; set; }

        public bool? CrashReporting { get; set; }
    }
}

namespace YandexMetricaAndroid
{
    /// <summary>The analytics SDK is not on this host: activation leaves it inactive.</summary>
    public static class YandexMetricaImplementation
    {
        public static void Activate(Context context, YandexMetricaPCL.YandexMetricaConfig config, Application application)
        {
        }
    }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }

        void Init(Application application);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();

        /// <summary>The activity created or resumed last that has not finished, unless one was set.</summary>
        private sealed class CurrentActivityImplementation : ICurrentActivity
        {
            private WeakReference<Activity> _set;

            public Activity Activity
            {
                get => _set != null && _set.TryGetTarget(out var set) && !set.IsFinishing ? set : Activity.Live.LastOrDefault(a => !a.IsFinishing);
                set => _set = value == null ? null : new WeakReference<Activity>(value);
            }

            public void Init(Application application)
            {
            }
        }
    }
}

namespace Plugin.Media
{
    // 002's MainActivity imports this namespace and calls none of its members.
    internal static class NamespaceMarker
    {
    }
}

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        /// <summary>Popups here are plain Forms pages: there is nothing to hook into the activity.</summary>
        public static void Init(Context context, Bundle bundle)
        {
        }
    }
}

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void Init(Activity activity, Bundle bundle)
        {
        }

        /// <summary>The Essentials stand-in asks for no permission, so no request waits for an answer.</summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}

namespace Xamarin.Android.Design
{
    /// <summary>
    /// Base of the layout bindings the build generates (Binding/*.Designer.cs): a view looked up by
    /// id once and cached. The generated code passes its OnLayoutItemNotFoundHandler, a delegate the
    /// build writes into the app itself, so it is taken here as a delegate of that shape.
    /// </summary>
    public abstract class LayoutBinding
    {
        private readonly Activity _activity;
        private readonly View _view;
        private readonly Delegate _onItemNotFound;

        protected LayoutBinding(Activity client, Delegate itemNotFoundHandler = null)
        {
            _activity = client ?? throw new ArgumentNullException(nameof(client));
            _onItemNotFound = itemNotFoundHandler;
        }

        protected LayoutBinding(View client, Delegate itemNotFoundHandler = null)
        {
            _view = client ?? throw new ArgumentNullException(nameof(client));
            _onItemNotFound = itemNotFoundHandler;
        }

        protected T FindView<T>(int resourceId, ref T cachedField) where T : View
        {
            if (cachedField != null) return cachedField;
            var view = _activity != null ? _activity.FindViewById<T>(resourceId) : _view.FindViewById<T>(resourceId);
            if (view == null && _onItemNotFound != null)
                view = _onItemNotFound.DynamicInvoke(resourceId, typeof(T)) as T;
            if (view == null)
                throw new InvalidOperationException($"View not found (Resource ID: {resourceId})");
            return cachedField = view;
        }
    }
}
