using Android.Graphics;

namespace Brirarel.Cache
{
	public partial class BitmapWrapper
	{
		/// <summary>
		/// Decodes in two passes: the bounds first, then the picture sampled down to no less than
		/// the original size times scaleFactor. Without a usable size it decodes at full size; data
		/// that is no picture gives null.
		/// </summary>
		private Bitmap DecodeBitmapEffectively(double scaleFactor)
		{
			if (ImageData == null || ImageData.Length == 0)
			{
				return null;
			}

			var requiredWidth = (int)(_originalSize.Width * scaleFactor);
			var requiredHeight = (int)(_originalSize.Height * scaleFactor);
			if (requiredWidth <= 0 || requiredHeight <= 0)
			{
				return BitmapFactory.DecodeByteArray(ImageData, 0, ImageData.Length);
			}

			using (var options = new BitmapFactory.Options { InJustDecodeBounds = true })
			{
				BitmapFactory.DecodeByteArray(ImageData, 0, ImageData.Length, options);
				if (options.OutWidth <= 0 || options.OutHeight <= 0)
				{
					return null;
				}

				options.InSampleSize = CalculateInSampleSize(options, requiredWidth, requiredHeight);
				options.InJustDecodeBounds = false;

				return BitmapFactory.DecodeByteArray(ImageData, 0, ImageData.Length, options);
			}
		}
	}
}
