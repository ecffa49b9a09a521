using Android.Graphics;
using Java.IO;

namespace SelteDex
{
    public static class RImageHelper
    {
        /// <summary>
        /// Scales to width by height and then rotates 270 degrees, so the output dimensions are
        /// swapped; for example 640x480 becomes 480x640.
        /// </summary>
        public static byte[] RotateBitmap(byte[] imageData, int width, int height)
        {
            // Returns null for data that is not a valid image.
            Bitmap originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);

            Matrix matrix = new Matrix();
            matrix.SetRotate(270);

            // Scaling happens before rotation, so width and height refer to the unrotated
            // orientation.
            Bitmap resizedImage = Bitmap.CreateScaledBitmap(originalImage, width, height, false);
            // Passing true applies bilinear filtering to the rotation.
            Bitmap transformedImage = Bitmap.CreateBitmap(resizedImage, 0, 0, resizedImage.Width, resizedImage.Height, matrix, true);

            using (var stream = new MemoryStream())
            {
                // Quality 100 is the highest JPEG setting, which makes the output large.
                transformedImage.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);
                // The JPEG bytes are all that is returned, so the three bitmaps free their pixel
                // memory now rather than at some later collection.
                transformedImage.Recycle();
                resizedImage.Recycle();
                originalImage.Recycle();
                return stream.ToArray();
            }
        }
    }
}
