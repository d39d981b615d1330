/*
 * Returns raw image data that has no header block as is, handing back the same array instead of a
 * copy.
 */
namespace Core.Helpers.ScrollableMultipicture
{
    public class ImageDataWithoutHeaderPreparer : IImageDataPreparer
    {
        public byte[] Prepare(byte[] imageRawData)
        {
            return imageRawData;
        }
    }
}
