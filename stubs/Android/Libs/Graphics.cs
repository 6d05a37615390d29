// Stands in for Android.Graphics (Bitmap, BitmapFactory, Matrix) and
// Android.Graphics.Drawables of Mono.Android: real image work done with SkiaSharp
// (decode, scale, rotate, compress to JPEG/PNG). Color is the device part's (Android/Graphics).
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    /// <summary>A decoded image held as a SkiaSharp bitmap.</summary>
    public class Bitmap : Java.Lang.Object
    {
        public enum CompressFormat { Jpeg = 0, Png = 1, Webp = 2 }

        internal SKBitmap Sk { get; }

        internal Bitmap(SKBitmap sk) { Sk = sk; }

        public int Width => Sk.Width;

        public int Height => Sk.Height;

        /// <summary>Encodes the image to the stream; quality counts for JPEG and WEBP only.</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            var skFormat = format == CompressFormat.Png ? SKEncodedImageFormat.Png
                : format == CompressFormat.Webp ? SKEncodedImageFormat.Webp : SKEncodedImageFormat.Jpeg;
            using (var image = SKImage.FromBitmap(Sk))
            using (var data = image.Encode(skFormat, Math.Max(0, Math.Min(100, quality))))
            {
                if (data == null) return false;
                data.SaveTo(stream);
                return true;
            }
        }

        /// <summary>Cuts the (x, y, width, height) area out of source and maps it through matrix;
        /// the result is as large as the mapped area's bounds.</summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            var transform = m?.Sk ?? SKMatrix.Identity;
            var bounds = transform.MapRect(new SKRect(0, 0, width, height));
            int w = Math.Max(1, (int)Math.Round(bounds.Width));
            int h = Math.Max(1, (int)Math.Round(bounds.Height));
            var result = new SKBitmap(new SKImageInfo(w, h, source.Sk.ColorType, SKAlphaType.Premul));
            using (var canvas = new SKCanvas(result))
            using (var paint = new SKPaint { FilterQuality = filter ? SKFilterQuality.High : SKFilterQuality.None, IsAntialias = filter })
            {
                canvas.Clear(SKColors.Transparent);
                canvas.Translate(-bounds.Left, -bounds.Top);
                canvas.Concat(ref transform);
                canvas.DrawBitmap(source.Sk, new SKRect(x, y, x + width, y + height), new SKRect(0, 0, width, height), paint);
            }
            return new Bitmap(result);
        }
    }

    public static class BitmapFactory
    {
        /// <summary>Decodes a file; null when it is missing or not an image (as on Android).</summary>
        public static Bitmap DecodeFile(string pathName)
        {
            if (!File.Exists(pathName)) return null;
            using (var stream = File.OpenRead(pathName)) return DecodeStream(stream);
        }

        public static Bitmap DecodeStream(Stream stream)
        {
            var sk = SKBitmap.Decode(stream);
            return sk == null ? null : new Bitmap(sk);
        }
    }

    /// <summary>A 3x3 transform; Post* operations apply after the current one, as on Android.</summary>
    public class Matrix : Java.Lang.Object
    {
        internal SKMatrix Sk = SKMatrix.Identity;

        public bool PostRotate(float degrees) { Sk = Sk.PostConcat(SKMatrix.CreateRotationDegrees(degrees)); return true; }

        public bool PostScale(float sx, float sy) { Sk = Sk.PostConcat(SKMatrix.CreateScale(sx, sy)); return true; }

    }

}

namespace Android.Graphics.Drawables
{
    /// <summary>Something that can be drawn; the device shows a drawable by its name.</summary>
    public abstract class Drawable : Java.Lang.Object
    {
    }
}
