// Stands in for Android.Graphics.Color of Mono.Android: an ARGB colour value.
using System;
using System.Globalization;

namespace Android.Graphics
{
    public struct Color : IEquatable<Color>
    {
        readonly uint argb;

        public Color(int argb) { this.argb = unchecked((uint)argb); }

        public Color(byte r, byte g, byte b, byte a = 255) { argb = ((uint)a << 24) | ((uint)r << 16) | ((uint)g << 8) | b; }

        public byte A => (byte)(argb >> 24);
        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;

        public int ToArgb() => unchecked((int)argb);

        public static Color White => new Color(255, 255, 255);
        public static Color Red => new Color(255, 0, 0);
        public static Color Green => new Color(0, 255, 0);
        public static Color Blue => new Color(0, 0, 255);
        public static Color Yellow => new Color(255, 255, 0);
        public static Color Transparent => new Color(0);

        /// <summary>Parses #RRGGBB or #AARRGGBB.</summary>
        public static Color ParseColor(string colorString)
        {
            var hex = colorString?.Trim();
            // Only the two hex forms parse here. Colour names such as "red", which Android's
            // parseColor accepts, throw.
            if (hex == null || !hex.StartsWith("#") || (hex.Length != 7 && hex.Length != 9))
                throw new ArgumentException("Unknown color");
            uint v = uint.Parse(hex.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            if (hex.Length == 7) v |= 0xFF000000;
            return new Color(unchecked((int)v));
        }

        public static implicit operator int(Color c) => c.ToArgb();

        public bool Equals(Color other) => argb == other.argb;
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => (int)argb;
        public static bool operator ==(Color a, Color b) => a.argb == b.argb;
        public static bool operator !=(Color a, Color b) => a.argb != b.argb;
        public override string ToString() => A == 255 ? $"#{R:X2}{G:X2}{B:X2}" : $"#{argb:X8}";
    }
}
