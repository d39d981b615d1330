using Android.Graphics;
using Core.Helpers.Cache;
using Core.Helpers.Helpers;
using Core.Helpers.ScrollableMultipicture;

namespace Brirarel.Cache
{
    /// <summary>
    /// Factory to create Android framework specific <see cref="BitmapWrapper"/> wrapper object.
    /// </summary>
    public class AndroidBitmapFactory : IImageFactory<Bitmap>
    {
        private readonly IImageDataPreparer _imageDataPreparer;
        private readonly Size _requiredBitmapSize;

        /// <summary>
        /// Initializes a new instance of the <see cref="AndroidBitmapFactory"/> class.
        /// </summary>
        public AndroidBitmapFactory(
            IImageDataPreparer imageDataPreparer,
            Size requiredBitmapSize)
        {
            _imageDataPreparer = imageDataPreparer;
            _requiredBitmapSize = requiredBitmapSize;
        }

        /// <inheritdoc/>
        public IImageWrapper<Bitmap> CreateImage(byte[] imageBytes)
        {
            var preparedImageBytes = _imageDataPreparer.Prepare(imageBytes);
            return new BitmapWrapper(preparedImageBytes, _requiredBitmapSize);
        }
    }
}
