// Stands in for Android.Content of Mono.Android: Context (services, preferences, activity starts),
// Intent with extras, SharedPreferences kept as XML files in the device's data folder, and the
// ContentResolver over the device's media store.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.StandIn;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string VibratorService = "vibrator";
        public const string InputMethodService = "input_method";
        public const string NotificationService = "notification";

        public virtual Context ApplicationContext => Android.App.Application.Context;

        public virtual string PackageName => Android.StandIn.Resources.PackageName;

        public ContentResolver ContentResolver { get; } = new ContentResolver();

        public Android.Content.PM.PackageManager PackageManager { get; } = new Android.Content.PM.PackageManager();

        public Android.Content.Res.Resources Resources => Android.Content.Res.Resources.System;

        /// <summary>
        /// The mode argument is ignored in this stub, whereas Android checks it and rejects the
        /// world-readable and world-writeable modes.
        /// </summary>
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Open(name);

        public Java.Lang.Object GetSystemService(string name) => Device.SystemService(name);

        public virtual void StartActivity(Intent intent) => ActivityManager.Start(this, intent, -1, null);

        public void StartActivity(Type type) => StartActivity(new Intent(this, type));
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper() { }

        public ContextWrapper(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { }
    }

    public enum FileCreationMode { Private = 0, Append = 32768 }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 1, GrantWriteUriPermission = 2, NewTask = 268435456,
        ClearTop = 67108864, ClearTask = 32768, SingleTop = 536870912
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ExtraMimeTypes = "android.intent.extra.MIME_TYPES";
        public const string ExtraAllowMultiple = "android.intent.extra.ALLOW_MULTIPLE";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";

        internal readonly Dictionary<string, object> Extras = new Dictionary<string, object>();
        internal readonly List<string> Categories = new List<string>();

        public Intent() { }

        public Intent(string action) { Action = action; }

        public Intent(Context context, Type type) { Component = type; }

        /// <summary>The activity class this intent names (explicit intents).</summary>
        public Type Component { get; set; }

        public string Action { get; set; }

        public string Type { get; set; }

        public Android.Net.Uri Data { get; set; }

        public ActivityFlags Flags { get; private set; }

        public Intent SetType(string type) { Type = type; return this; }

        public Intent SetAction(string action) { Action = action; return this; }

        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }

        public Intent AddCategory(string category) { Categories.Add(category); return this; }

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.Extras[ExtraIntent] = target;
            chooser.Extras[ExtraTitle] = title;
            return chooser;
        }

        Intent Put(string name, object value) { Extras[name] = value; return this; }
        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, string[] value) => Put(name, value);
        public Intent PutExtra(string name, Android.Net.Uri value) => Put(name, value);

        public bool HasExtra(string name) => Extras.ContainsKey(name);

        public string GetStringExtra(string name) => Extras.TryGetValue(name, out var v) ? v as string : null;

        public int GetIntExtra(string name, int defaultValue) => Extras.TryGetValue(name, out var v) && v is int i ? i : defaultValue;

        public bool GetBooleanExtra(string name, bool defaultValue) => Extras.TryGetValue(name, out var v) && v is bool b ? b : defaultValue;

        internal object GetExtra(string name) => Extras.TryGetValue(name, out var v) ? v : null;
    }

    public interface ISharedPreferences
    {
        bool Contains(string key);
        string GetString(string key, string defValue);
        int GetInt(string key, int defValue);
        bool GetBoolean(string key, bool defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor Remove(string key);
        ISharedPreferencesEditor Clear();
        bool Commit();
        void Apply();
    }

    /// <summary>A preferences file: data/shared_prefs/NAME.xml in Android's own format.</summary>
    sealed class SharedPreferences : ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferences> open = new Dictionary<string, SharedPreferences>();
        readonly string path;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal static SharedPreferences Open(string name)
        {
            var path = Path.Combine(Device.DataFolder, "shared_prefs", name + ".xml");
            lock (open)
            {
                if (!open.TryGetValue(path, out var prefs)) open[path] = prefs = new SharedPreferences(path);
                return prefs;
            }
        }

        SharedPreferences(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            // Only string, int and boolean entries are read in this stub. The long, float and
            // string-set entries that Android also stores are skipped, so the next Commit rewrites
            // the file without them.
            foreach (var e in XDocument.Load(path).Root.Elements())
            {
                var key = (string)e.Attribute("name");
                var value = (string)e.Attribute("value");
                switch (e.Name.LocalName)
                {
                    case "string": values[key] = e.Value; break;
                    case "int": values[key] = int.Parse(value); break;
                    case "boolean": values[key] = bool.Parse(value); break;
                }
            }
        }

        T Get<T>(string key, T defValue)
        {
            lock (values) return values.TryGetValue(key, out var v) && v is T t ? t : defValue;
        }

        public bool Contains(string key) { lock (values) return values.ContainsKey(key); }
        public string GetString(string key, string defValue) => Get(key, defValue);
        public int GetInt(string key, int defValue) => Get(key, defValue);
        public bool GetBoolean(string key, bool defValue) => Get(key, defValue);
        public ISharedPreferencesEditor Edit() => new Editor(this);

        void Write()
        {
            XElement root;
            lock (values)
            {
                root = new XElement("map", values.OrderBy(p => p.Key).Select(p =>
                    p.Value is string s ? new XElement("string", new XAttribute("name", p.Key), s)
                    : new XElement(p.Value is int ? "int" : "boolean",
                        new XAttribute("name", p.Key), new XAttribute("value", p.Value is bool b ? (b ? "true" : "false") : p.Value.ToString()))));
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            new XDocument(new XDeclaration("1.0", "utf-8", "yes"), root).Save(path);
        }

        sealed class Editor : ISharedPreferencesEditor
        {
            readonly SharedPreferences prefs;
            readonly List<Action<Dictionary<string, object>>> changes = new List<Action<Dictionary<string, object>>>();

            public Editor(SharedPreferences prefs) { this.prefs = prefs; }

            ISharedPreferencesEditor Put(string key, object value)
            {
                changes.Add(d => { if (value == null) d.Remove(key); else d[key] = value; });
                return this;
            }

            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            public ISharedPreferencesEditor Remove(string key) => Put(key, null);
            public ISharedPreferencesEditor Clear() { changes.Insert(0, d => d.Clear()); return this; }

            /// <summary>
            /// This stub always returns true, and a failed write throws out of Write. Android's
            /// commit returns false when the write fails.
            /// </summary>
            public bool Commit()
            {
                lock (prefs.values) foreach (var c in changes) c(prefs.values);
                changes.Clear();
                prefs.Write();
                return true;
            }

            /// <summary>
            /// Here Apply writes the file synchronously through Commit. Android's apply updates
            /// memory at once and writes the file in the background.
            /// </summary>
            public void Apply() => Commit();
        }
    }

    /// <summary>Answers queries on file and media uris from the device's media store.</summary>
    public class ContentResolver : Java.Lang.Object
    {
        /// <summary>
        /// Projection, sort order and most of the selection are ignored in this stub, so the cursor
        /// always carries the same five columns. Android returns only the projected columns.
        /// </summary>
        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
            => MediaStoreTable.Query(uri, selection, selectionArgs);

    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public static Resources System { get; } = new Resources();

        public string GetString(int id) => Android.StandIn.Resources.GetString(id);
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum PackageInfoFlags { None = 0 }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }
        public string VersionName { get; internal set; }
        public int VersionCode { get; internal set; }
    }

    /// <summary>Knows the one installed app, from its manifest.</summary>
    public class PackageManager : Java.Lang.Object
    {
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // An unknown package throws InvalidOperationException in this stub, where Android
            // throws PackageManager.NameNotFoundException. Only the app's own package is known
            // here.
            if (packageName != Android.StandIn.Resources.PackageName) throw new InvalidOperationException("NameNotFoundException: " + packageName);
            var manifest = Android.StandIn.Resources.Manifest;
            System.Xml.Linq.XNamespace a = "http://schemas.android.com/apk/res/android";
            return new PackageInfo
            {
                PackageName = packageName,
                VersionName = (string)manifest?.Attribute(a + "versionName"),
                VersionCode = int.TryParse((string)manifest?.Attribute(a + "versionCode"), out var code) ? code : 0
            };
        }
    }

    public enum Permission { Denied = -1, Granted = 0 }

}
