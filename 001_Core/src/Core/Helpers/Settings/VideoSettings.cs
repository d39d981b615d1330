/*
 * Plain video-settings values that AppSettingsManager reads from and writes to preferences, with
 * each property mapped to one stored key.
 */
using Common.Helpers;
using Core.Helpers.Helpers;

namespace Core.Helpers.Settings
{
    public class VideoSettings
    {
        public int FpsMultipicture { get; set; }
        public int FpsFullscreen { get; set; }
        public StreamType LastSelectedStreamType { get; set; }
        public bool Transcoding { get; set; }
        public ProportionMode VideoProportions { get; set; }
        public bool IsDisplayMediaInfoActive { get; set; }
    }
}
