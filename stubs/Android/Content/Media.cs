// Stands in for Android.Provider.MediaStore, Android.Database cursors, Android.Util.Log,
// Android.Manifest permissions and Android.Media.Orientation of Mono.Android; the device's media store
// records the files the user picks so content uris resolve to them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string Camera = "android.permission.CAMERA";
        }
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";

        public static class Images
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/images/media");

                public static class InterfaceConsts
                {
                    public const string Id = "_id";
                    public const string Data = "_data";
                }
            }
        }
    }
}

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        bool MoveToFirst();
        int GetColumnIndex(string columnName);
        int GetColumnIndexOrThrow(string columnName);
        string GetString(int columnIndex);
    }
}

namespace Android.Util
{
    public static class Log
    {
        /// <summary>
        /// Output goes to standard error as LEVEL/TAG: message, and the result is always 0.
        /// Android's Log methods return the number of bytes written.
        /// </summary>
        static int Write(string level, string tag, string msg)
        {
            Console.Error.WriteLine($"{level}/{tag}: {msg}");
            return 0;
        }

        public static int Verbose(string tag, string msg) => Write("V", tag, msg);
        public static int Debug(string tag, string msg) => Write("D", tag, msg);
        public static int Info(string tag, string msg) => Write("I", tag, msg);
        public static int Warn(string tag, string msg) => Write("W", tag, msg);
        public static int Error(string tag, string msg) => Write("E", tag, msg);
    }
}

namespace Android.Media
{
    public enum Orientation { Undefined = 0, Normal = 1, FlipHorizontal = 2, Rotate180 = 3, FlipVertical = 4, Transpose = 5, Rotate90 = 6, Transverse = 7, Rotate270 = 8 }
}

namespace Android.StandIn
{
    /// <summary>The device's media store: picked files get an id; document, media and file uris resolve to paths.</summary>
    public static class MediaStoreTable
    {
        static readonly List<string> files = new List<string>();

        /// <summary>Registers a picked file; returns its document uri (content://…/document/image:ID).</summary>
        public static Android.Net.Uri Add(string path)
        {
            int id;
            lock (files) { files.Add(Path.GetFullPath(path)); id = files.Count; }
            var kind = MimeType(path).StartsWith("image/") ? "image" : "document";
            return Android.Net.Uri.Parse("content://com.android.providers.media.documents/document/" + kind + "%3A" + id);
        }

        static int IdOf(Android.Net.Uri uri)
        {
            var last = uri.LastPathSegment;
            return int.TryParse(last.Substring(last.LastIndexOf(':') + 1), out var id) ? id : 0;
        }

        /// <summary>File path of a file uri, a picked document uri or a FileProvider uri.</summary>
        public static string PathOf(Android.Net.Uri uri)
        {
            if (uri.Scheme == "file") return uri.Path;
            var provided = FileProviderPaths.PathOf(uri);
            if (provided != null) return provided;
            lock (files)
            {
                var id = IdOf(uri);
                return id > 0 && id <= files.Count ? files[id - 1] : null;
            }
        }

        public static string MimeType(string path)
        {
            switch (Path.GetExtension(path ?? "").ToLowerInvariant())
            {
                case ".jpg": case ".jpeg": return "image/jpeg";
                case ".png": return "image/png";
                case ".tiff": return "image/tiff";
                case ".pdf": return "application/pdf";
                case ".doc": return "application/msword";
                case ".docx": return "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
                case ".rtf": return "application/rtf";
                default: return "application/octet-stream";
            }
        }

        internal static Android.Database.ICursor Query(Android.Net.Uri uri, string selection, string[] args)
        {
            var columns = new[] { "document_id", "_id", "_data", "_display_name", "mime_type" };
            var rows = new List<string[]>();
            string[] Row(int id, string path) => new[] { uri.LastPathSegment.Contains(':') ? uri.LastPathSegment : "image:" + id, id.ToString(), path, Path.GetFileName(path), MimeType(path) };
            if (uri.Equals(Android.Provider.MediaStore.Images.Media.ExternalContentUri))
            {
                lock (files)
                    for (int i = 0; i < files.Count; i++)
                        if (selection == null || (args != null && args.Length > 0 && args[0] == (i + 1).ToString()))
                            rows.Add(Row(i + 1, files[i]));
            }
            else
            {
                var path = PathOf(uri);
                if (path != null) rows.Add(Row(IdOf(uri), path));
            }
            return new Cursor(columns, rows);
        }

        sealed class Cursor : Android.Database.ICursor
        {
            readonly string[] columns;
            readonly List<string[]> rows;
            int position = -1;

            public Cursor(string[] columns, List<string[]> rows) { this.columns = columns; this.rows = rows; }

            public bool MoveToFirst() { position = 0; return rows.Count > 0; }
            public int GetColumnIndex(string columnName) => Array.IndexOf(columns, columnName);

            public int GetColumnIndexOrThrow(string columnName)
            {
                var i = GetColumnIndex(columnName);
                if (i < 0) throw new ArgumentException("column '" + columnName + "' does not exist");
                return i;
            }

            public string GetString(int columnIndex)
            {
                // An out-of-range position, including MoveToFirst on an empty cursor, throws
                // InvalidOperationException here. Android throws CursorIndexOutOfBoundsException
                // with this message.
                if (position < 0 || position >= rows.Count) throw new InvalidOperationException("Index " + position + " requested, with a size of " + rows.Count);
                return rows[position][columnIndex];
            }

            public void Dispose() { }
        }
    }
}
