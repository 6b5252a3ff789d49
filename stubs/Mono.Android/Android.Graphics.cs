// Stand-in for Android.Graphics of Mono.Android: colours, bitmaps and canvases. A bitmap here is plain ARGB pixels; its
// encoded form (what DecodeStream/DecodeByteArray read and Compress writes) is width and height as two
// little-endian ints followed by the pixels, since no image codec is at hand.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int _argb;

        public Color(int argb)
        {
            _argb = argb;
        }

        public byte A => (byte)(_argb >> 24);
        public byte R => (byte)(_argb >> 16);
        public byte G => (byte)(_argb >> 8);
        public byte B => (byte)_argb;

        public static Color LightGray => new Color(unchecked((int)0xFFCCCCCC));
        public static Color DarkGray => new Color(unchecked((int)0xFF444444));
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));

        public static Color Argb(int alpha, int red, int green, int blue) =>
            new Color((alpha & 0xFF) << 24 | (red & 0xFF) << 16 | (green & 0xFF) << 8 | (blue & 0xFF));

        /// <summary>"#RRGGBB" or "#AARRGGBB".</summary>
        public static Color ParseColor(string colorString)
        {
            // Only the two hex forms parse here; Android's parseColor also takes colour names such
            // as red, which throw here.
            if (string.IsNullOrEmpty(colorString) || colorString[0] != '#' || (colorString.Length != 7 && colorString.Length != 9))
                throw new ArgumentException("Unknown color " + colorString);
            uint value = uint.Parse(colorString.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            if (colorString.Length == 7)
                value |= 0xFF000000;
            return new Color(unchecked((int)value));
        }

        public static implicit operator int(Color color) => color._argb;

        public override string ToString() => "#" + ((uint)_argb).ToString("X8", CultureInfo.InvariantCulture);
    }

    public class Bitmap : Java.Lang.Object
    {
        public Bitmap(int width, int height, int[] pixels = null)
        {
            Width = width;
            Height = height;
            Pixels = pixels ?? new int[width * height];
        }

        public int Width { get; }

        public int Height { get; }

        /// <summary>ARGB_8888 pixels, row by row.</summary>
        public int[] Pixels { get; }

        public int RowBytes => Width * 4;

        /// <summary>The drawable it was decoded from, if any.</summary>
        public int ResourceId { get; internal set; }

        public int GetPixel(int x, int y) => Pixels[y * Width + x];

        /// <summary>Writes the pixels at the buffer's position and advances it, as Android does.</summary>
        public void CopyPixelsToBuffer(Java.Nio.Buffer dst)
        {
            var bytes = new byte[Pixels.Length * 4];
            Buffer.BlockCopy(Pixels, 0, bytes, 0, bytes.Length);
            ((Java.Nio.ByteBuffer)dst).Put(bytes, 0, bytes.Length);
        }

        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            // The filter flag is ignored, and of the matrix only quarter turns and mirrors count,
            // unlike Android, which applies any transform.
            var rotated = m != null && (m.Degrees % 180 + 180) % 180 == 90;
            var result = new Bitmap(rotated ? height : width, rotated ? width : height);
            for (int j = 0; j < height; j++)
                for (int i = 0; i < width; i++)
                {
                    var (tx, ty) = m == null ? (i, j) : m.Map(i, j, width, height);
                    result.Pixels[ty * result.Width + tx] = source.GetPixel(x + i, y + j);
                }
            return result;
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            var result = new Bitmap(dstWidth, dstHeight);
            // Nearest sampling whatever filter says, where Android filters when it is true:
            // shrinking width 4 to 2 takes source columns 0 and 2.
            for (int j = 0; j < dstHeight; j++)
                for (int i = 0; i < dstWidth; i++)
                    result.Pixels[j * dstWidth + i] = src.GetPixel(i * src.Width / dstWidth, j * src.Height / dstHeight);
            return result;
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            // Format and quality are ignored; the pixels go out raw, not as JPEG.
            var writer = new BinaryWriter(stream);
            writer.Write(Width);
            writer.Write(Height);
            foreach (var pixel in Pixels)
                writer.Write(pixel);
            writer.Flush();
            return true;
        }

        public enum CompressFormat
        {
            Jpeg,
        }

        public enum Config
        {
            Argb8888,
        }

        /// <summary>
        /// Config and isMutable are ignored.
        /// </summary>
        public Bitmap Copy(Config config, bool isMutable) => new Bitmap(Width, Height, (int[])Pixels.Clone());
    }

    /// <summary>Draws no pixels: what is drawn on which bitmap goes to <see cref="Drawn"/>, in order.</summary>
    public class Canvas : Java.Lang.Object
    {
        private readonly Bitmap _bitmap;

        public Canvas(Bitmap bitmap)
        {
            _bitmap = bitmap;
        }

        public static List<(Bitmap Target, string Text, Bitmap Bitmap)> Drawn { get; } = new List<(Bitmap, string, Bitmap)>();

        /// <summary>
        /// Position and paint are ignored here.
        /// </summary>
        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint) => Drawn.Add((_bitmap, null, bitmap));

        public void DrawText(string text, float x, float y, Paint paint) => Drawn.Add((_bitmap, text, null));
    }

    public class Paint : Java.Lang.Object
    {
        public Color Color { get; set; }

        public float TextSize { get; set; }
    }

    public static class BitmapFactory
    {
        /// <summary>
        /// Every resource decodes to a blank 1×1 bitmap here, where Android decodes the drawable's
        /// image.
        /// </summary>
        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id) => new Bitmap(1, 1) { ResourceId = id };

        /// <summary>Null when the data is not an image, as on Android.</summary>
        public static Bitmap DecodeStream(Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                var bytes = memory.ToArray();
                return DecodeByteArray(bytes, 0, bytes.Length);
            }
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            if (length < 8)
                return null;
            int width = BitConverter.ToInt32(data, offset), height = BitConverter.ToInt32(data, offset + 4);
            if (width <= 0 || height <= 0 || (long)width * height * 4 != length - 8)
                return null;
            var pixels = new int[width * height];
            Buffer.BlockCopy(data, offset + 8, pixels, 0, length - 8);
            return new Bitmap(width, height, pixels);
        }
    }

    /// <summary>Rotations by quarter turns and mirrors, what EXIF orientations need.</summary>
    public class Matrix : Java.Lang.Object
    {
        public float Degrees { get; private set; }

        public float ScaleX { get; private set; } = 1;

        public float ScaleY { get; private set; } = 1;

        public bool PostRotate(float degrees)
        {
            Degrees = ((Degrees + degrees) % 360 + 360) % 360;
            return true;
        }

        public bool PostScale(float sx, float sy)
        {
            ScaleX *= sx;
            ScaleY *= sy;
            return true;
        }

        internal (int, int) Map(int x, int y, int width, int height)
        {
            if (ScaleX < 0) x = width - 1 - x;
            if (ScaleY < 0) y = height - 1 - y;
            switch ((int)Degrees)
            {
                case 90: return (height - 1 - y, x);
                case 180: return (width - 1 - x, height - 1 - y);
                case 270: return (y, width - 1 - x);
                default: return (x, y);
            }
        }
    }
}
