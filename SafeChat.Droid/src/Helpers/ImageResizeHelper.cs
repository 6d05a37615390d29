using System;
using Android.Graphics;

namespace SafeChat.Droid.Helpers
{
    public static class ImageResizeHelper
    {
        /// <summary>
        /// Scales the bitmap down to fit inside maxWidth by maxHeight, keeping its proportions
        /// (smaller images keep their size), and turns it clockwise by rotate degrees.
        /// </summary>
        public static Bitmap ResizeBitmap(Bitmap bitmap, int maxWidth, int maxHeight, int rotate)
        {
            float scale = Math.Min(1f, Math.Min((float)maxWidth / bitmap.Width, (float)maxHeight / bitmap.Height));

            Matrix matrix = new Matrix();
            matrix.PostScale(scale, scale);
            matrix.PostRotate(rotate);

            return Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, true);
        }
    }
}
