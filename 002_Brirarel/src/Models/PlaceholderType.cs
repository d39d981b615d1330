/*
 * Kinds of placeholder shown instead of video, such as no archive or no connection.
 */
namespace Brirarel.Models
{
    public enum PlaceholderType
    {
        NoArchive,
        NoConnection,
        Hidden,
        NoAuthorization,
        ArchiveEnded,
        FrameFormatIsToBigForDevice
    }
}
