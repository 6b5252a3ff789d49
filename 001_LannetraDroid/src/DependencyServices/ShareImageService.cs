using System;
using System.IO;
using Android.Graphics;
using Android.Provider;
using Lannetra.Core.DependencyServices;
using Lannetra.Core.Models.Commons;
using Lannetra.Core.Resources;
using Lannetra.Droid.DependencyServices;
using Xamarin.Forms;

[assembly: Dependency(typeof(ShareImageService))]
namespace Lannetra.Droid.DependencyServices
{
    /// <summary>
    /// Keeps the photo to share, draws the app logo and the activity's figures on copies of it, and saves
    /// images to the gallery.
    /// </summary>
    public class ShareImageService : IShareImageService
    {
        Bitmap _picture;

        /// <summary>
        /// Keeps the decoded photo; gives it back, or null when the bytes are no image.
        /// </summary>
        public byte[] InitializeSharePicture(byte[] pictureBytes)
        {
            _picture = BitmapFactory.DecodeByteArray(pictureBytes, 0, pictureBytes.Length);
            return _picture == null ? null : pictureBytes;
        }

        public byte[] GenerateLogoWatermark() => Watermark();

        public byte[] GenerateSimpleWatermark(double distance) => Watermark($"{distance:F2} km");

        public byte[] GenerateFullWatermark(double distance, TimeSpan duration, TimeSpan pace, double speed, ActivityType type) =>
            Watermark(Strings.ResourceManager.GetString(type.ToString().ToLowerInvariant()) ?? type.ToString(),
                      $"{distance:F2} km",
                      duration.ToString(@"h\:mm\:ss"),
                      pace.ToString(@"m\:ss") + " /km",
                      $"{speed:F2} km/h");

        public void SaveImageToGallery(byte[] image, string filename)
        {
            Bitmap bitmap = BitmapFactory.DecodeByteArray(image, 0, image.Length);
            MediaStore.Images.Media.InsertImage(Android.App.Application.Context.ContentResolver, bitmap, filename, null);
        }

        /// <summary>
        /// Draws the logo at the top left of a copy of the photo and the lines at its bottom left, one under
        /// the other, and gives the result as JPEG.
        /// </summary>
        byte[] Watermark(params string[] lines)
        {
            Bitmap bitmap = _picture.Copy(Bitmap.Config.Argb8888, true);
            var canvas = new Canvas(bitmap);
            float margin = bitmap.Width / 20f;
            var paint = new Paint { Color = Android.Graphics.Color.White, TextSize = bitmap.Height / 20f };

            canvas.DrawBitmap(BitmapFactory.DecodeResource(Android.App.Application.Context.Resources, Resource.Drawable.ic_initial_logo), margin, margin, null);
            for (int i = 0; i < lines.Length; i++)
                canvas.DrawText(lines[i], margin, bitmap.Height - margin - (lines.Length - 1 - i) * paint.TextSize * 1.2f, paint);

            using (var stream = new MemoryStream())
            {
                bitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);
                return stream.ToArray();
            }
        }
    }
}
