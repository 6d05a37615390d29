// Stands in for Android.Net.Uri of Mono.Android: file:// and content:// uris.
using System;

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text) { this.text = text; }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public string Scheme => text.Contains(":") ? text.Substring(0, text.IndexOf(':')) : null;

        public string Path => System.Uri.TryCreate(text, UriKind.Absolute, out var u) ? System.Uri.UnescapeDataString(u.AbsolutePath) : text;

        /// <summary>
        /// A trailing slash gives an empty string here; Android skips that empty segment.
        /// </summary>
        public string LastPathSegment => Path.Substring(Path.LastIndexOf('/') + 1);

        public override string ToString() => text;

        public override bool Equals(object obj) => obj is Uri u && u.text == text;

        public override int GetHashCode() => text.GetHashCode();
    }
}
