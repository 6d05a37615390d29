// Stands in for the Java.Lang and Java.IO bindings of Mono.Android: the Java object base
// class and java.io.File over the device's file system.
using System;
using System.IO;

namespace Java.Lang
{
    /// <summary>Base of every bound Java object; the handle is the object's identity on the device.</summary>
    public class Object : IDisposable
    {
        static long nextHandle;

        public Object() { Handle = new IntPtr(System.Threading.Interlocked.Increment(ref nextHandle)); }

        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
        {
            Handle = handle != IntPtr.Zero ? handle : new IntPtr(System.Threading.Interlocked.Increment(ref nextHandle));
        }

        public IntPtr Handle { get; private set; }

        public void Dispose() { Dispose(true); }

        protected virtual void Dispose(bool disposing) { }
    }
}

namespace Java.IO
{
    /// <summary>java.io.File: a path on the device's file system.</summary>
    public class File : Java.Lang.Object
    {
        public File(string path) { AbsolutePath = Path.GetFullPath(path); }

        public File(File parent, string child) : this(Path.Combine(parent.AbsolutePath, child)) { }

        public string AbsolutePath { get; }

        public bool Exists() => System.IO.File.Exists(AbsolutePath) || Directory.Exists(AbsolutePath);

        public bool Mkdirs()
        {
            if (Exists()) return false;
            Directory.CreateDirectory(AbsolutePath);
            return true;
        }

        /// <summary>Creates an empty file named prefix + random digits + suffix in dir.</summary>
        public static File CreateTempFile(string prefix, string suffix, File dir)
        {
            var folder = dir?.AbsolutePath ?? System.IO.Path.GetTempPath();
            Directory.CreateDirectory(folder);
            while (true)
            {
                var name = prefix + Random.Shared.NextInt64(1_000_000_000L, long.MaxValue) + (suffix ?? ".tmp");
                var full = System.IO.Path.Combine(folder, name);
                try
                {
                    using (new FileStream(full, FileMode.CreateNew)) { }
                    return new File(full);
                }
                catch (IOException) when (System.IO.File.Exists(full)) { }
            }
        }

        public override string ToString() => AbsolutePath;
    }
}
