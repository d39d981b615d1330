namespace Core.Helpers.Cache
{
    /// <summary>
    /// The camera preview cache: images by camera id, in RAM and on disk.
    /// </summary>
    public interface IImageCache<TImage> : IDualRamDiskCache<string, IImageWrapper<TImage>>
    {
    }
}
