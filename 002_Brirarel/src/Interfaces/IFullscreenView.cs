/*
 * Lets fullscreen playback logic drive its view by switching the video mode, showing errors and
 * setting or clearing channel and time info. It also reads the screen size, the current stream
 * type, the maximum decoded size and the current mode.
 */
using System.Drawing;
using Common.Helpers;
using Core.Helpers.VideoPlayer;

namespace Brirarel.Interfaces
{
    public interface IFullscreenView
    {
        void SwitchVideoModeTo(VideoModeTypes mode);
        void ShowErrorDialog(string errorDescription, bool critical);
        
        void SetChannelInfo(FrameMetaInfoEventArgs args);
        void ClearChannelInfo();

        void SetTimeInfo(string timeValue);

        CustomSize GetScreenSize();
        StreamType CurrentStreamType { get; }
        Size MaxDecodedSize { get; }

        VideoModeTypes CurrentMode { get; }
    }
}
