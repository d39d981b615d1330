// Stand-in for Xamarin.Essentials, written from the project's calls: a fixed phone-like display and the
// keep-screen-on flag, which is only stored.
namespace Xamarin.Essentials
{
    public static class DeviceDisplay
    {
        static volatile bool keepScreenOn;

        public static bool KeepScreenOn
        {
            get => keepScreenOn;
            set => keepScreenOn = value;
        }

        /// <summary>1080 x 1920 pixels at density 3, that is 360 x 640 device-independent units.</summary>
        public static DisplayInfo MainDisplayInfo { get; } = new DisplayInfo(1080, 1920, 3);
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }
        public double Height { get; }
        public double Density { get; }

        public override string ToString() => $"{Width}x{Height} @{Density}";
    }
}
