/*
 * Decodes bitmaps from a region of a ByteDataChunk and recycles bitmaps shown in ImageViews. When
 * both the target width and height are positive, decoding takes two passes. The first pass reads
 * only the image bounds. The second pass does a real decode with a sample size computed from those
 * bounds, so a large image loads at reduced resolution. Otherwise the whole image is decoded at
 * full size.
 */
using Common.Util;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;
using System;
using Manager;

namespace Brirarel.Util
{
    public static class BitmapHelper
    {
        private static Paint _paint = new Paint ();

        public static Bitmap DecodeBitmapFromArray (ByteDataChunk data, int width, int height)
        {
            if (width > 0 && height > 0) {
                return DecodeBitmapFromArrayEffectively (data, width, height);
            } else {
                return DecodeBitmapFromArray (data);
            }
        }

        public static Bitmap DecodeBitmapFromArray(ByteDataChunk data)
        {
            return BitmapFactory.DecodeByteArray(data.Buffer, data.BeginOffset, data.Length);
        }

        /// <summary>
        /// An extension method. It recycles only a live bitmap held by a BitmapDrawable, and it
        /// logs failures instead of throwing them.
        /// </summary>
        public static void RecycleBitmap(this ImageView imageView)
        {
            try
            {
                var bitmapDrawable = imageView.Drawable as BitmapDrawable;

                if (IsValidBitmap(bitmapDrawable))
                {
                    bitmapDrawable.Bitmap.Recycle();
                }
            }
            catch (Exception ex)
            {
                AndroidApplicationManager.Log.LogError(ex, "2af99fa9-a12f-4f9d-8127-66ad19065fc1", "RecycleBitmap");
            }
        }

        private static bool IsValidBitmap(BitmapDrawable bitmapDrawable)
        {
            if (bitmapDrawable == null)
                return false;

            var bitmap = bitmapDrawable.Bitmap;
            return bitmap != null && !bitmap.IsRecycled;
        }

        private static Bitmap DecodeBitmapFromArrayEffectively(ByteDataChunk data, int width, int height)
        {
            var options = new BitmapFactory.Options
            {
                InJustDecodeBounds = true,
            };

            using (options)
            {
                // With InJustDecodeBounds set, this call fills OutWidth and OutHeight without
                // allocating pixels, and its return value is ignored.
                BitmapFactory.DecodeByteArray(data.Buffer, data.BeginOffset, data.Length, options);
                options.InSampleSize = CalculateInSampleSize(options, width, height);
                options.InJustDecodeBounds = false;

                return BitmapFactory.DecodeByteArray(data.Buffer, data.BeginOffset, data.Length, options);
            }
        }

        private static int CalculateInSampleSize(BitmapFactory.Options options, int reqWidth, int reqHeight)
        {
            var outHeight = (float)options.OutHeight;
            var outWidth = (float)options.OutWidth;
            double inSampleSize = 1;

            // The ratio comes from the shorter side. A 4000x3000 image at a 800x600 request gives
            // 3000/600 = 5.0, so the sample size is 5.
            if (outHeight > reqHeight || outWidth > reqWidth)
            {
                inSampleSize = outWidth > outHeight
                                   ? outHeight/reqHeight
                                   : outWidth/reqWidth;
            }

            // Fractions are truncated. A 1000x500 image at a 800x600 request gives 500/600 ≈ 0.83,
            // which casts to 0, so 1 is returned and the image is decoded unscaled.
            if ((int) inSampleSize >= 1)
            {
                return (int) inSampleSize;
            }

            return 1;
        }
    }
}
