// Stands in for Android starting the app: it does what the device does when the launcher icon is
// tapped and no more. It creates the Application (BrirarelApp) and runs its OnCreate, then starts the
// MainLauncher activity (MainActivity) with no saved state, as Android would, on the main thread of
// stubs/Mono.Android. Each time another page comes on screen, it prints the page and its title. It
// runs until Ctrl+C or the end of its input.
using System;
using System.IO;
using System.Threading;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Brirarel;
using Prism.Common;

namespace AndroidHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The app's data folder; it is also Android's personal folder, where the Android part
            // keeps its logs and databases.
            var dataFolder = Environment.GetEnvironmentVariable("BRIRAREL_DATA");
            if (string.IsNullOrEmpty(dataFolder))
            {
                dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Brirarel");
                Environment.SetEnvironmentVariable("BRIRAREL_DATA", dataFolder);
            }
            Directory.CreateDirectory(dataFolder);
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", dataFolder);
            Console.WriteLine($"Data folder: {dataFolder}");

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            new Thread(() =>
            {
                while (Console.In.ReadLine() != null)
                {
                }
                stop.Set();
            }) { IsBackground = true }.Start();

            var mainThread = new Handler(Looper.MainLooper);
            mainThread.Post(() =>
            {
                var application = new BrirarelApp(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
                application.OnCreate();
                application.StartActivity(new Intent(application, typeof(MainActivity)));
            });

            string shownPage = null;
            while (!stop.Wait(200))
            {
                mainThread.Post(() =>
                {
                    var mainPage = Xamarin.Forms.Application.Current?.MainPage;
                    if (mainPage == null)
                        return;

                    var page = PageUtilities.GetCurrentPage(mainPage);
                    var description = $"{page.GetType().Name}: {page.Title}";
                    if (description == shownPage)
                        return;

                    shownPage = description;
                    Console.WriteLine($"Page on screen: {description}");
                });
            }

            return 0;
        }
    }
}
