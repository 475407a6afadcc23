// Stand-in for Mono.Android's Android.Graphics and Android.Graphics.Drawables, bitmaps backed by SkiaSharp (called members only).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int r, int g, int b, int a)
        {
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
            A = (byte)a;
        }

        public byte A { get; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }

        public int ToArgb()
        {
            return (A << 24) | (R << 16) | (G << 8) | B;
        }

        /// <summary>Parses "#RRGGBB" or "#AARRGGBB".</summary>
        public static Color ParseColor(string colorString)
        {
            // Only the "#RRGGBB" and "#AARRGGBB" forms are accepted here, so a colour name such as
            // "red" throws, unlike Android, whose parseColor also accepts a set of colour names.
            if (colorString == null || colorString.Length < 1 || colorString[0] != '#'
                || (colorString.Length != 7 && colorString.Length != 9)
                || !uint.TryParse(colorString.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value))
            {
                throw new ArgumentException("Unknown color: " + colorString);
            }
            if (colorString.Length == 7)
            {
                value |= 0xFF000000;
            }
            return new Color((int)(value >> 16) & 0xFF, (int)(value >> 8) & 0xFF, (int)value & 0xFF, (int)(value >> 24));
        }

        public override string ToString()
        {
            return "#" + ((uint)ToArgb()).ToString("X8");
        }
    }

    public class Bitmap
    {
        public enum CompressFormat
        {
            Jpeg,
            Png,
            Webp,
        }

        internal SKBitmap Pixels;

        internal Bitmap(SKBitmap pixels)
        {
            Pixels = pixels;
        }

        /// <summary>
        /// After Recycle, Width and Height throw here because Pixels is null, whereas Android still
        /// returns the old size (with a logged warning).
        /// </summary>
        public int Width => Pixels.Width;

        public int Height => Pixels.Height;

        public bool IsRecycled => Pixels == null;

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            if (dstWidth <= 0 || dstHeight <= 0)
            {
                throw new ArgumentException("width and height must be > 0");
            }
            // As on Android, a bitmap already at the asked size comes back itself.
            if (src.Width == dstWidth && src.Height == dstHeight)
            {
                return src;
            }
            var scaled = src.Pixels.Resize(new SKImageInfo(dstWidth, dstHeight), filter ? SKFilterQuality.Medium : SKFilterQuality.None);
            return new Bitmap(scaled);
        }

        public void Recycle()
        {
            Pixels?.Dispose();
            Pixels = null;
        }

        /// <summary>Encodes the bitmap into the stream; quality is ignored for PNG.</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            var encoding = format == CompressFormat.Png ? SKEncodedImageFormat.Png : format == CompressFormat.Jpeg ? SKEncodedImageFormat.Jpeg : SKEncodedImageFormat.Webp;
            using (var image = SKImage.FromBitmap(Pixels))
            using (var data = image.Encode(encoding, quality))
            {
                if (data == null)
                {
                    return false;
                }
                data.SaveTo(stream);
                return true;
            }
        }
    }

    public static class BitmapFactory
    {
        public class Options
        {
            public bool InPurgeable { get; set; }
        }

        /// <summary>Null when the bytes are not an image.</summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
        {
            var pixels = SKBitmap.Decode(new ReadOnlySpan<byte>(data, offset, length));
            return pixels == null ? null : new Bitmap(pixels);
        }

        /// <summary>Null when the file is missing or not an image.</summary>
        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            var pixels = File.Exists(pathName) ? SKBitmap.Decode(pathName) : null;
            return pixels == null ? null : new Bitmap(pixels);
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable
    {
    }

    public class GradientDrawable : Drawable
    {
        public Color Color { get; private set; }

        public float CornerRadius { get; private set; }

        public void SetColor(Color color)
        {
            Color = color;
        }

        public void SetCornerRadius(float radius)
        {
            CornerRadius = radius;
        }
    }

    /// <summary>Drawables by state; the first entry whose states all hold is drawn.</summary>
    public class StateListDrawable : Drawable
    {
        public List<KeyValuePair<int[], Drawable>> States { get; } = new List<KeyValuePair<int[], Drawable>>();

        public void AddState(int[] stateSet, Drawable drawable)
        {
            States.Add(new KeyValuePair<int[], Drawable>(stateSet, drawable));
        }
    }
}
