// Stands in for Android.Graphics and Android.Graphics.Drawables of Mono.Android. Colours hold their
// ARGB value; paints, drawables and canvases take what they are given and draw nothing.
// BitmapFactory reads a JPEG's (or PNG's) size from its header and gives a bitmap of that size
// holding no pixels; a bitmap decoded at full size keeps the image it came from, which Compress
// writes again when asked for that image's format (no pixels to encode anew).
using System;
using Android.Content.Res;

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int _argb;

        public Color(int argb)
        {
            _argb = argb;
        }

        public Color(int r, int g, int b, int a)
        {
            _argb = (a & 0xff) << 24 | (r & 0xff) << 16 | (g & 0xff) << 8 | (b & 0xff);
        }

        public byte A => (byte)(_argb >> 24);
        public byte R => (byte)(_argb >> 16);
        public byte G => (byte)(_argb >> 8);
        public byte B => (byte)_argb;

        public int ToArgb() => _argb;

        public static implicit operator int(Color color) => color._argb;

        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color DarkGray => new Color(unchecked((int)0xFFA9A9A9));
        public static Color Gray => new Color(unchecked((int)0xFF808080));
        public static Color LightGray => new Color(unchecked((int)0xFFD3D3D3));
        public static Color Orange => new Color(unchecked((int)0xFFFFA500));
        public static Color Red => new Color(unchecked((int)0xFFFF0000));
        public static Color Transparent => new Color(0);
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
    }

    public enum Format
    {
        Unknown = 0
    }

    public class PorterDuff : Java.Lang.Object
    {
        public enum Mode
        {
            SrcAtop = 9,
            Multiply = 13
        }
    }

    public class Bitmap : Java.Lang.Object
    {
        private readonly byte[] _encoded;

        internal Bitmap(int width, int height, byte[] encoded)
        {
            Width = width;
            Height = height;
            _encoded = encoded;
        }

        public int Width { get; }

        public int Height { get; }

        public bool IsRecycled { get; private set; }

        public void Recycle() => IsRecycled = true;

        /// <summary>
        /// Writes the JPEG (or PNG) this bitmap was decoded from when asked for that format; false,
        /// writing nothing, otherwise: this bitmap holds no pixels to encode.
        /// </summary>
        public bool Compress(CompressFormat format, int quality, System.IO.Stream stream)
        {
            if (_encoded == null || (format == CompressFormat.Jpeg) != (_encoded[0] == 0xFF))
                return false;
            stream.Write(_encoded, 0, _encoded.Length);
            return true;
        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            private CompressFormat()
            {
            }

            public static CompressFormat Jpeg { get; } = new CompressFormat();

            public static CompressFormat Png { get; } = new CompressFormat();
        }
    }

    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => DecodeByteArray(data, offset, length, null);

        /// <summary>
        /// The size comes from the image header; a sample size above 1 divides it (rounded down to
        /// a power of two, as Android does). Null for data that is no JPEG or PNG, or for bounds only.
        /// </summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
        {
            if (!ImageHeader.TryReadSize(data, offset, length, out var width, out var height))
            {
                if (opts != null) opts.OutWidth = opts.OutHeight = -1;
                return null;
            }
            var sample = 1;
            while (opts != null && sample * 2 <= opts.InSampleSize) sample *= 2;
            width = (width + sample - 1) / sample;
            height = (height + sample - 1) / sample;
            if (opts != null)
            {
                opts.OutWidth = width;
                opts.OutHeight = height;
                if (opts.InJustDecodeBounds) return null;
            }
            return new Bitmap(width, height, sample == 1 ? data.AsSpan(offset, length).ToArray() : null);
        }

        /// <summary>A drawable resource's image; null for a drawable that is XML, as on Android.</summary>
        public static Bitmap DecodeResource(Resources res, int id)
        {
            var bytes = ResourceTable.DrawableBytes(id);
            return bytes == null ? null : DecodeByteArray(bytes, 0, bytes.Length);
        }
    }

    /// <summary>Reads an image's size from a JPEG start-of-frame segment or a PNG IHDR chunk.</summary>
    internal static class ImageHeader
    {
        public static bool TryReadSize(byte[] data, int offset, int length, out int width, out int height)
        {
            width = height = 0;
            if (data == null || offset < 0 || length < 0 || offset + length > data.Length)
                return false;
            var end = offset + length;
            if (length >= 24 && data[offset] == 0x89 && data[offset + 1] == 'P' && data[offset + 2] == 'N' && data[offset + 3] == 'G')
            {
                width = BigEndian(data, offset + 16, 4);
                height = BigEndian(data, offset + 20, 4);
                return width > 0 && height > 0;
            }
            if (length < 4 || data[offset] != 0xFF || data[offset + 1] != 0xD8)
                return false;
            var at = offset + 2;
            while (at + 4 <= end)
            {
                if (data[at] != 0xFF)
                    return false;
                var marker = data[at + 1];
                if (marker == 0xFF)
                {
                    at++;
                    continue;
                }
                if (marker == 0xD8 || marker == 0x01 || marker >= 0xD0 && marker <= 0xD7)
                {
                    at += 2;
                    continue;
                }
                var segmentLength = BigEndian(data, at + 2, 2);
                // SOF0..SOF15 carry the frame size, except DHT (C4), JPG (C8) and DAC (CC).
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    if (at + 9 > end) return false;
                    height = BigEndian(data, at + 5, 2);
                    width = BigEndian(data, at + 7, 2);
                    return width > 0 && height > 0;
                }
                if (marker == 0xD9 || marker == 0xDA || segmentLength < 2)
                    return false;
                at += 2 + segmentLength;
            }
            return false;
        }

        private static int BigEndian(byte[] data, int at, int count)
        {
            var value = 0;
            for (var i = 0; i < count; i++) value = value << 8 | data[at + i];
            return value;
        }
    }

    public class Canvas : Java.Lang.Object
    {
        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint)
        {
        }

        public void DrawRect(RectF rect, Paint paint)
        {
        }

        public void DrawRect(Rect rect, Paint paint)
        {
        }

        public void DrawText(string text, float x, float y, Paint paint)
        {
        }
    }

    public class Paint : Java.Lang.Object
    {
        public Color Color { get; set; }

        public float TextSize { get; set; }

        public void SetStyle(Style style)
        {
        }

        public sealed class Style : Java.Lang.Object
        {
            public static readonly Style Fill = new Style();

            private Style()
            {
            }
        }
    }

    public class PointF : Java.Lang.Object
    {
        public PointF(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; set; }
        public float Y { get; set; }
    }

    public class Rect : Java.Lang.Object
    {
        public Rect(int left, int top, int right, int bottom)
        {
        }
    }

    public class RectF : Java.Lang.Object
    {
        public RectF(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public float Left { get; set; }
        public float Top { get; set; }
        public float Right { get; set; }
        public float Bottom { get; set; }

        /// <summary>Left and top edges inside, right and bottom outside, as on Android.</summary>
        public bool Contains(float x, float y) => Left < Right && Top < Bottom && x >= Left && x < Right && y >= Top && y < Bottom;
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        public Drawable Mutate() => this;

        public void SetColorFilter(Color color, PorterDuff.Mode mode)
        {
        }

        public void ClearColorFilter()
        {
        }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
        }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Resources res, Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; }
    }

    public class GradientDrawable : Drawable
    {
        public void SetColor(int argb)
        {
        }

        public void SetCornerRadius(float radius)
        {
        }

        public void SetCornerRadii(float[] radii)
        {
        }

        public void SetStroke(int width, Color color)
        {
        }
    }
}
