extern alias android;

using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Core.Helpers;
using Core.Helpers.AppEnvironment;
using Prism.Common;
using Xamarin.Forms;
using BrirarelApp = android::Brirarel.BrirarelApp;
using MainActivity = android::Brirarel.MainActivity;

namespace Brirarel.Tests
{
    /// <summary>
    /// The app started as the host starts it, each start in fresh copies of the assemblies as a new
    /// process would: Xamarin.Forms, the Android stand-in and the app keep their state in statics.
    /// </summary>
    internal static class HostStart
    {
        public static void StartTheApp()
        {
            new Handler(Looper.MainLooper).Post(() =>
            {
                var application = new BrirarelApp(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
                application.OnCreate();
                application.StartActivity(new Intent(application, typeof(MainActivity)));
            });
        }

        /// <summary>Runs a test class's public static start method in fresh copies of the assemblies.</summary>
        public static Task InNewProcessStateAsync(Type testClass, string method)
        {
            var tests = new FreshAssemblies().LoadFromAssemblyName(testClass.Assembly.GetName());
            return (Task)tests.GetType(testClass.FullName).GetMethod(method).Invoke(null, null);
        }

        /// <summary>The page the app has on screen, once it is the one looked for.</summary>
        public static async Task<Page> PageOnScreenAsync(Func<Page, bool> isExpected)
        {
            Page shown = null;
            for (var tries = 0; tries < 200; tries++)
            {
                await OnMainThreadAsync(() =>
                {
                    var mainPage = Application.Current is App app ? app.MainPage : null;
                    shown = mainPage == null ? null : PageUtilities.GetCurrentPage(mainPage);
                });
                if (shown != null && isExpected(shown))
                    return shown;
                await Task.Delay(100);
            }
            throw new Xunit.Sdk.XunitException($"Page on screen: {shown?.GetType().Name ?? "none"}");
        }

        /// <summary>The view model of the dialog view of that type on top of the app's modal stack, once it is shown.</summary>
        public static Task<TVm> DialogAsync<TDialog, TVm>() where TDialog : View where TVm : class => UntilAsync(() =>
        {
            var top = (Application.Current as App)?.MainPage?.Navigation.ModalStack.LastOrDefault() as ContentPage;
            return (top?.Content as Layout<View>)?.Children.OfType<TDialog>().FirstOrDefault()?.BindingContext as TVm;
        });

        /// <summary>What found gives on the main thread, once it gives something.</summary>
        public static async Task<T> UntilAsync<T>(Func<T> found) where T : class
        {
            for (var tries = 0; tries < 200; tries++)
            {
                T result = null;
                await OnMainThreadAsync(() => result = found());
                if (result != null)
                    return result;
                await Task.Delay(100);
            }
            throw new Xunit.Sdk.XunitException("Not reached in time");
        }

        public static Task OnMainThreadAsync(Action action)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            new Handler(Looper.MainLooper).Post(() =>
            {
                try
                {
                    action();
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task.WaitAsync(TimeSpan.FromSeconds(10));
        }

        private sealed class FreshAssemblies : AssemblyLoadContext
        {
            private readonly string _folder = Path.GetDirectoryName(typeof(HostStart).Assembly.Location);

            protected override Assembly Load(AssemblyName assemblyName)
            {
                var path = Path.Combine(_folder, assemblyName.Name + ".dll");
                // The stand-in server is not part of the app: it keeps the certificate the test host trusts.
                return assemblyName.Name != "VideoServer" && File.Exists(path) ? LoadFromAssemblyPath(path) : null;
            }
        }
    }

    /// <summary>
    /// A test's own data folder for the app (also the personal folder, XDG_DOCUMENTS_DIR here), and
    /// its web services pointed at local addresses; the environment is put back afterwards.
    /// </summary>
    public abstract class AppDataFolder : IDisposable
    {
        private static readonly string[] Variables =
        {
            "BRIRAREL_DATA", "XDG_DOCUMENTS_DIR", BaseEnvironmentService.SmartAssistantAddressVariable, BaseEnvironmentService.PushServerAddressVariable,
            BaseEnvironmentService.CloudWebsiteVariable
        };

        private readonly string[] _previous = Array.ConvertAll(Variables, Environment.GetEnvironmentVariable);
        private readonly string _dataFolder;

        protected AppDataFolder(string prefix)
        {
            _dataFolder = Path.Combine(Path.GetTempPath(), prefix + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_dataFolder);
            Environment.SetEnvironmentVariable("BRIRAREL_DATA", _dataFolder);
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", _dataFolder);
            Environment.SetEnvironmentVariable(BaseEnvironmentService.SmartAssistantAddressVariable, "127.0.0.1:5443/signalr");
            Environment.SetEnvironmentVariable(BaseEnvironmentService.PushServerAddressVariable, "http://127.0.0.1:5080/push");
        }

        protected string DataFolder => _dataFolder;

        public void Dispose()
        {
            for (var i = 0; i < Variables.Length; i++)
                Environment.SetEnvironmentVariable(Variables[i], _previous[i]);
            try
            {
                Directory.Delete(_dataFolder, true);
            }
            catch (IOException)
            {
                // The app's log may still be writing there; it is a temp folder.
            }
        }
    }
}
