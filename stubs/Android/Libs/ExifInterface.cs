// Stands in for Android.Media.ExifInterface of Mono.Android: reads a JPEG's EXIF orientation tag
// through SkiaSharp's codec (SKCodec.EncodedOrigin carries the EXIF value 1-8,
// the values of Android.Media.Orientation).
using System.IO;
using SkiaSharp;

namespace Android.Media
{
    public class ExifInterface : Java.Lang.Object
    {
        public const string TagOrientation = "Orientation";

        readonly int orientation;

        /// <summary>Reads the file's tags; a missing file throws as on Android.</summary>
        public ExifInterface(string filename)
        {
            using (var stream = File.OpenRead(filename))
            using (var codec = SKCodec.Create(stream))
                orientation = codec == null ? 0 : (int)codec.EncodedOrigin;
        }

        /// <summary>The tag's value, or defaultValue when the image does not carry it.</summary>
        public int GetAttributeInt(string tag, int defaultValue) =>
            tag == TagOrientation && orientation != 0 ? orientation : defaultValue;
    }
}
