using Android.Graphics;
using Core.Helpers.Cache;
using Core.Helpers.Helpers;

namespace Brirarel.Cache
{
    /// <summary>
    /// A wrapper class for <see cref="Android.Graphics.Bitmap"/> where bitmap decoding is wrapped with optimization
    /// for large image scaling.
    /// </summary>
    public partial class BitmapWrapper : IImageWrapper<Bitmap>
    {
        private readonly Size _originalSize;

        /// <summary>
        /// Initializes a new instance of the <see cref="BitmapWrapper"/> class.
        /// </summary>
        /// <param name="imageData">
        /// Bitmap data bytes (or raw texture wrapping in the native code).
        /// </param>
        /// <param name="originalSize">
        /// Original size of image assuming that it might be scaled while decoding.
        /// </param>
        public BitmapWrapper(byte[] imageData, Size originalSize)
        {
            _originalSize = originalSize;

            ImageData = imageData;
        }

        /// <inheritdoc/>
        public Bitmap GetImage(double scaleFactor = 1) => DecodeBitmapEffectively(scaleFactor);

        /// <inheritdoc/>
        public byte[] ImageData
        {
            get;
        }

        /// <summary>
        /// Returns a power-of-two sample size that keeps both decoded dimensions at or above the
        /// requested ones. For example, 4000x3000 to 1000x750: halves are 2000x1500, so the loop
        /// gives 2 then 4, since 2000/4 = 500 &lt; 1000 stops it.
        /// </summary>
        private int CalculateInSampleSize(BitmapFactory.Options options, int reqWidth, int reqHeight)
        {
            // Raw height and width of image
            int height = options.OutHeight;
            int width = options.OutWidth;
            var inSampleSize = 1;

            // Images already within the requested size are decoded at full resolution.
            if (height <= reqHeight && width <= reqWidth)
            {
                return inSampleSize;
            }

            // Halves of height and width of image
            var halfHeight = height / 2;
            var halfWidth = width / 2;

            while ((halfHeight / inSampleSize) >= reqHeight
                && (halfWidth / inSampleSize) >= reqWidth)
            {
                inSampleSize *= 2;
            }

            return inSampleSize;
        }
    }
}
