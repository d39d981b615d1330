// Stands in for Xamarin.Forms.Platform.Android's start-up (Forms, FormsAppCompatActivity) with the
// Xamarin.Forms 4.x / Android Support shapes 002 was written against. Forms.Init installs platform
// services: the Android main thread (Looper.MainLooper) as Forms' main thread, timers and an
// animation ticker on it, RuntimePlatform "Android", the phone screen, system resources, and the
// renderers the app registers with [assembly: ExportRenderer]. LoadApplication makes the app
// current and shows its MainPage: the page appears once, and renderers are made for its elements
// (and for those added later) as Forms does on Android. Nothing is drawn.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using AActivity = Android.App.Activity;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        [Obsolete("Context is obsolete as of version 2.5. Please use a local context instead.")]
        public static Context Context { get; private set; }

        private static bool _flagsSet;

        /// <summary>
        /// As in Forms, flags are taken only before Init, and once: a later call, as when the
        /// activity is made again and its OnCreate reruns, is ignored.
        /// </summary>
        public static void SetFlags(params string[] flags)
        {
            if (_flagsSet)
                return;
            if (IsInitialized)
                throw new InvalidOperationException($"{nameof(SetFlags)} must be called before {nameof(Init)}");
            Device.SetFlags(flags);
            _flagsSet = true;
        }

        public static void Init(Context activity, Bundle bundle)
        {
#pragma warning disable CS0618
            Context = activity;
#pragma warning restore CS0618
            if (IsInitialized)
                return;
            Device.PlatformServices = new Platform.Android.AndroidPlatformServices();
            Device.Info = new Platform.Android.AndroidDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, Platform.Android.SystemResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            IsInitialized = true;
        }
    }

    /// <summary>Registers a renderer for an element type: [assembly: ExportRenderer(typeof(Element), typeof(Renderer))].</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.Support.V7.App.AppCompatActivity
    {
        private global::Xamarin.Forms.Application _application;
        private bool _started;

        public FormsAppCompatActivity()
        {
        }

        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        /// <summary>The app becomes current and its MainPage is shown: it appears once, with its renderers made.</summary>
        protected void LoadApplication(global::Xamarin.Forms.Application application)
        {
            if (application == null) throw new ArgumentNullException(nameof(application));
            if (!Forms.IsInitialized) throw new InvalidOperationException("Call Forms.Init (Activity, Bundle) before this");
            _application = application;
            global::Xamarin.Forms.Application.SetCurrentApplication(application);
            application.PropertyChanged += OnApplicationPropertyChanged;
            RendererTree.Show(this, application.MainPage);
            application.MainPage?.SendAppearing();
        }

        protected internal override void OnStart()
        {
            base.OnStart();
            if (_started || _application == null) return;
            _started = true;
            _application.SendStart();
        }

        protected internal override void OnDestroy()
        {
            if (_application != null)
                _application.PropertyChanged -= OnApplicationPropertyChanged;
            RendererTree.Clear();
            base.OnDestroy();
        }

        private void OnApplicationPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(global::Xamarin.Forms.Application.MainPage))
                RendererTree.Show(this, _application.MainPage);
        }
    }

    internal sealed class AndroidPlatformServices : IPlatformServices
    {
        private static readonly HttpClient Http = new HttpClient();

        public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Enqueue(action);

        public Ticker CreateTicker() => new MainThreadTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        /// <summary>Android's named sizes in scaled pixels.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 14,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Body => 16,
            NamedSize.Caption => 12,
            NamedSize.Header => 96,
            NamedSize.Subtitle => 16,
            NamedSize.Title => 24,
            _ => 14
        };

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await Http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync().ConfigureAwait(false) : null;
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new AppStorage();

        /// <summary>No browser or other app here takes the link.</summary>
        public void OpenUriAction(Uri uri)
        {
        }

        /// <summary>The callback runs on the main thread each interval for as long as it returns true.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Looper.MainLooper.Enqueue(() =>
            {
                if (!callback()) timer.Dispose();
            }), null, interval, interval);
        }

        public void QuitApplication()
        {
        }

        /// <summary>No native view measures anything here.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);

        /// <summary>Forms' animation clock: a 60 Hz timer posting its signals to the main thread.</summary>
        private sealed class MainThreadTicker : Ticker
        {
            private Timer _timer;
            private readonly System.Diagnostics.Stopwatch _clock = System.Diagnostics.Stopwatch.StartNew();

            protected override void EnableTimer() =>
                _timer = new Timer(_ => Looper.MainLooper.Enqueue(() => SendSignals(_clock.ElapsedMilliseconds)), null, 0, 16);

            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        /// <summary>The app's files under IsolatedStorage in its data folder.</summary>
        private sealed class AppStorage : IIsolatedStorageFile
        {
            private static string Root => Directory.CreateDirectory(Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "IsolatedStorage")).FullName;

            private static string Full(string path) => Path.Combine(Root, path);

            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(Full(path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
                Task.FromResult<Stream>(new FileStream(Full(path), mode, access));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
                Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }

    /// <summary>The phone screen: 1080 x 1920 pixels at density 3.</summary>
    internal sealed class AndroidDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    /// <summary>The resources Forms reads from the platform; this one has none to add.</summary>
    internal sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
