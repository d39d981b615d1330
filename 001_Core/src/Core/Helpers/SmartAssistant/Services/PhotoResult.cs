namespace Core.Helpers.SmartAssistant.Services
{
    /// <summary>
    /// What the face photo service hands back: whether a photo was taken, and its JPEG bytes if so.
    /// </summary>
    public class PhotoResult
    {
        public bool IsPhotoTaken { get; set; }
        public byte[] PhotoBytes { get; set; }
    }
}
