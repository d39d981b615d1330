/*
 * Offers an Android Surface to decode video into and accepts its size.
 */
using Android.Views;

namespace Brirarel.Interfaces
{
    public interface IDecodedVideoDisplay
    {
        Surface Surface { get; }
        void SetSize(int width, int height);
    }
}
