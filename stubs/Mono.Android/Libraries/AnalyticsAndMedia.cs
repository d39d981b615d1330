// Stands in for the reporting side of AppMetrica's Xamarin plug-in (YandexMetricaPCL.YandexMetrica:
// its implementation and whether it was activated) and for Xam.Plugin.Media's camera
// (Plugin.Media.CrossMedia). The SDK is never activated here (see YandexMetricaImplementation), so
// its implementation is the plug-in's dummy, which drops every report. The camera takes the photo a
// run gives it (CrossMedia.NextPhoto, a hook of this stand-in), or the user cancels.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace YandexMetricaPCL
{
    public interface IYandexMetrica
    {
        void ReportEvent(string message);

        void ReportEvent(string message, IDictionary<string, string> parameters);

        void ReportError(string message, Exception exception);
    }

    public static class YandexMetrica
    {
        public static IYandexMetrica Implementation { get; } = new Dummy();

        /// <summary>Set once the platform SDK is activated; the stand-in never activates it.</summary>
        public static bool IsActivated => false;

        /// <summary>The plug-in's implementation before activation: reports go nowhere.</summary>
        private sealed class Dummy : IYandexMetrica
        {
            public void ReportEvent(string message)
            {
            }

            public void ReportEvent(string message, IDictionary<string, string> parameters)
            {
            }

            public void ReportError(string message, Exception exception)
            {
            }
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public enum CameraDevice
    {
        Rear,
        Front
    }

    public enum PhotoSize
    {
        Small,
        Medium,
        Large,
        Full,
        Custom,
        MaxWidthHeight
    }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }

        public string Name { get; set; }

        public CameraDevice DefaultCamera { get; set; }

        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;

        public int CompressionQuality { get; set; } = 100;
    }

    /// <summary>A photo saved to the app's pictures folder; disposing it doesn't delete the file.</summary>
    public sealed class MediaFile : IDisposable
    {
        internal MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream() => File.OpenRead(Path);

        public void Dispose()
        {
        }
    }

    public interface IMedia
    {
        bool IsCameraAvailable { get; }

        bool IsTakePhotoSupported { get; }

        Task<bool> Initialize();

        /// <summary>The photo taken, or null when the user cancels.</summary>
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token = default);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        private static byte[] _nextPhoto;

        public static IMedia Current { get; } = new Camera();

        /// <summary>
        /// Hook of this stand-in (no plug-in member): the JPEG the next photo taken is, used once.
        /// Without one, the user cancels the camera.
        /// </summary>
        public static byte[] NextPhoto
        {
            get => Volatile.Read(ref _nextPhoto);
            set => Volatile.Write(ref _nextPhoto, value);
        }

        private sealed class Camera : IMedia
        {
            public bool IsCameraAvailable => true;

            public bool IsTakePhotoSupported => true;

            public Task<bool> Initialize() => Task.FromResult(true);

            /// <summary>Saved as the plug-in saves it: Pictures/Directory/Name under the app's external files.</summary>
            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token = default)
            {
                var photo = Interlocked.Exchange(ref _nextPhoto, null);
                if (photo == null || token.IsCancellationRequested)
                    return Task.FromResult<MediaFile>(null);
                var folder = Android.App.Application.Context.GetExternalFilesDir("Pictures").AbsolutePath;
                folder = System.IO.Directory.CreateDirectory(System.IO.Path.Combine(folder, options?.Directory ?? string.Empty)).FullName;
                var name = string.IsNullOrEmpty(options?.Name) ? "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".jpg" : options.Name;
                var path = System.IO.Path.Combine(folder, name);
                File.WriteAllBytes(path, photo);
                return Task.FromResult(new MediaFile(path));
            }
        }
    }
}
