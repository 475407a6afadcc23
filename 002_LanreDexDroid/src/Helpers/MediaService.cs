/*
 * Scales an image, given as bytes or a file path, so that its longer side matches the requested
 * size while keeping its aspect ratio. The result is PNG bytes. Both overloads decode to a Bitmap
 * and share CreateImage, and they differ only in what they return on failure.
 */
using Android.Graphics;
using System;
using System.IO;
using LanreDex.Helpers;

namespace LanreDex.Droid.Helpers
{
    public class MediaService : IMediaService
    {
        public byte[] ResizeImage(byte[] imageData, float width, float height)
        {
            try
            {
                var options = new BitmapFactory.Options()
                {
                    InPurgeable = true,
                };
                // DecodeByteArray returns null for data it cannot decode. CreateImage then throws
                // on bitmap.Width, and the catch handles that.
                var originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length, options);

                return CreateImage(originalImage, width, height);
            }
            catch (Exception)
            {
                // When the bytes cannot be resized, the original bytes are handed back unchanged.
                return imageData;
            }
        }

        public byte[] ResizeImage(string imagePath, float width, float height)
        {
            try
            {
                var options = new BitmapFactory.Options()
                {
                    InPurgeable = true,
                };
                var originalImage = BitmapFactory.DecodeFile(imagePath, options);

                return CreateImage(originalImage, width, height);
            }
            catch (Exception)
            {
                // When the path cannot be resized, the result is an empty array instead.
                return new byte[0];
            }
        }

        private byte[] CreateImage(Bitmap bitmap, float width, float height)
        {
            float newWidth = 0;
            float newHeight = 0;
            var origWidth = bitmap.Width;
            var origHeight = bitmap.Height;
            // The longer side is set to its target and the other side is scaled by the same ratio.
            // For example, 1000x2000 with height 500 gives a ratio of 4, so the result is 250x500.
            // A square image takes the width branch.
            if (origHeight > origWidth)
            {
                newHeight = height;
                var ratio = origHeight / height;
                newWidth = origWidth / ratio;
            }
            else
            {
                newWidth = width;
                var ratio = origWidth / width;
                newHeight = origHeight / ratio;
            }

            // The int casts truncate, so a 333.7 px side becomes 333.
            Bitmap newImage = Bitmap.CreateScaledBitmap(bitmap, (int)newWidth, (int)newHeight, true);

            // The source is recycled once scaled and must not be used after this. At the same size
            // Android hands back the source itself, which is still needed below.
            if (newImage != bitmap)
            {
                bitmap.Recycle();
            }

            using (MemoryStream memStream = new MemoryStream())
            {
                // The bytes are in memStream once Compress returns, so recycling before ToArray is
                // fine.
                newImage.Compress(Bitmap.CompressFormat.Png, 100, memStream);
                newImage.Recycle();
                return memStream.ToArray();
            }
        }
    }
}
