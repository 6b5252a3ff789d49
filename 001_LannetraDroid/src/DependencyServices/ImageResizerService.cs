/*
 * Decodes the image bytes into a bitmap, scales it to the requested size with filtering, and
 * encodes the result as JPEG at quality 100.
 */
using System.IO;
using Android.App;
using Android.Graphics;
using Lannetra.Core.Services.ImageResizer;
using Lannetra.Droid.DependencyServices;
using Xamarin.Forms;

[assembly: Dependency(typeof(ImageResizerService))]
namespace Lannetra.Droid.DependencyServices
{
    /// <summary>
    /// Scales an encoded image to the given size and gives it back as JPEG.
    /// </summary>
    public class ImageResizerService : IImageResizerService
    {
        public static Activity Activity { get; set; }

        public byte[] ResizeImage(byte[] source, double width, double height)
        {
            Bitmap original = BitmapFactory.DecodeByteArray(source, 0, source.Length);
            // The int casts truncate, so a width of 99.7 gives 99. The aspect ratio is not kept,
            // and the image is stretched to exactly this size.
            Bitmap resized = Bitmap.CreateScaledBitmap(original, (int)width, (int)height, true);

            using (var stream = new MemoryStream())
            {
                resized.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);
                return stream.ToArray();
            }
        }
    }
}
