using Android.Graphics;
using Android.Media;

namespace Lannetra.Droid.Helpers
{
    /// <summary>
    /// Turns a picked photo upright: cameras store the pixels as the sensor saw them and say in the EXIF
    /// orientation tag how to show them.
    /// </summary>
    public static class ExifUtil
    {
        public static Bitmap rotateBitmap(Android.Net.Uri uri, Bitmap bitmap)
        {
            int orientation;
            using (var stream = Android.App.Application.Context.ContentResolver.OpenInputStream(uri))
            {
                orientation = new ExifInterface(stream).GetAttributeInt(ExifInterface.TagOrientation, ExifInterface.OrientationNormal);
            }

            return rotateBitmap(bitmap, orientation);
        }

        /// <summary>
        /// The bitmap as the orientation tag says to show it; the same bitmap when it is already upright.
        /// </summary>
        public static Bitmap rotateBitmap(Bitmap bitmap, int orientation)
        {
            var matrix = new Matrix();
            switch (orientation)
            {
                case ExifInterface.OrientationFlipHorizontal:
                    matrix.PostScale(-1, 1);
                    break;
                case ExifInterface.OrientationRotate180:
                    matrix.PostRotate(180);
                    break;
                case ExifInterface.OrientationFlipVertical:
                    matrix.PostScale(1, -1);
                    break;
                case ExifInterface.OrientationTranspose:
                    matrix.PostScale(-1, 1);
                    matrix.PostRotate(270);
                    break;
                case ExifInterface.OrientationRotate90:
                    matrix.PostRotate(90);
                    break;
                case ExifInterface.OrientationTransverse:
                    matrix.PostScale(-1, 1);
                    matrix.PostRotate(90);
                    break;
                case ExifInterface.OrientationRotate270:
                    matrix.PostRotate(270);
                    break;
                default:
                    return bitmap;
            }

            return Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, true);
        }
    }
}
