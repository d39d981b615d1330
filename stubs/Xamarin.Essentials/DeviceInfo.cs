// Stand-in for Xamarin.Essentials, written from the project's calls: what the running machine says of
// itself. Its idiom is a phone, to match DeviceDisplay's phone-like display.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Current;
        public static string VersionString => Environment.OSVersion.Version.ToString();
        /// <summary>
        /// The machine's host name, whereas Xamarin.Essentials gives the device's model here.
        /// </summary>
        public static string Model => Environment.MachineName;
        public static DeviceIdiom Idiom => DeviceIdiom.Phone;

        public static string Manufacturer
        {
            get
            {
                try
                {
                    const string vendor = "/sys/class/dmi/id/sys_vendor";
                    var text = File.Exists(vendor) ? File.ReadAllText(vendor).Trim() : null;
                    return string.IsNullOrEmpty(text) ? "Unknown" : text;
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    return "Unknown";
                }
            }
        }
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string name;
        DevicePlatform(string name) { this.name = name; }

        public static DevicePlatform Unknown { get; } = new DevicePlatform("Unknown");

        /// <summary>
        /// Linux and Windows are values only this stub makes, since Xamarin.Essentials'
        /// DevicePlatform has no such predefined members.
        /// </summary>
        internal static DevicePlatform Current =>
            RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? new DevicePlatform("Linux")
            : RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? new DevicePlatform("Windows")
            : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? new DevicePlatform("macOS")
            : Unknown;

        public bool Equals(DevicePlatform other) => ToString() == other.ToString();
        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);
        public override int GetHashCode() => ToString().GetHashCode();
        public override string ToString() => name ?? "Unknown";
        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public readonly struct DeviceIdiom : IEquatable<DeviceIdiom>
    {
        readonly string name;
        DeviceIdiom(string name) { this.name = name; }

        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");
        public static DeviceIdiom Tablet { get; } = new DeviceIdiom("Tablet");
        public static DeviceIdiom TV { get; } = new DeviceIdiom("TV");

        public bool Equals(DeviceIdiom other) => ToString() == other.ToString();
        public override bool Equals(object obj) => obj is DeviceIdiom other && Equals(other);
        public override int GetHashCode() => ToString().GetHashCode();
        public override string ToString() => name ?? "Unknown";
        public static bool operator ==(DeviceIdiom left, DeviceIdiom right) => left.Equals(right);
        public static bool operator !=(DeviceIdiom left, DeviceIdiom right) => !left.Equals(right);
    }
}
