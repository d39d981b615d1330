// Stand-in for Xamarin.Essentials, written from the project's calls: this host has no browser or other
// app to hand a URI to, so opening one fails as not supported.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task OpenAsync(string uri) =>
            Task.FromException(new FeatureNotSupportedException($"Opening '{uri}' is not supported on this host."));
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException() { }
        public FeatureNotSupportedException(string message) : base(message) { }
        public FeatureNotSupportedException(string message, Exception innerException) : base(message, innerException) { }
    }
}
