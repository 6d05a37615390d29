// Part of the Android device stand-in (the resource side of the Android build and the layout
// inflater): ids, layouts, drawables and strings from the app's generated Resource class, layouts
// read from the app's Resources/layout/*.xml and turned into view trees.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.StandIn
{
    public static class Resources
    {
        static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
        static readonly XNamespace App = "http://schemas.android.com/apk/res-auto";
        static readonly Dictionary<string, Dictionary<string, int>> byName = new Dictionary<string, Dictionary<string, int>>();
        static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        static readonly Dictionary<string, XElement> layouts = new Dictionary<string, XElement>();
        static Dictionary<string, string> strings;
        static Assembly app;

        /// <summary>Folder holding the app's resources (…/Resources with layout/, values/).</summary>
        public static string Folder { get; private set; }

        public static Assembly AppAssembly => app;

        /// <summary>Reads the nested id classes of the assembly's generated Resource class.</summary>
        public static void Register(Assembly assembly)
        {
            lock (byName)
            {
                if (app == assembly) return;
                var resource = assembly.GetTypes().FirstOrDefault(t => t.Name == "Resource" && !t.IsNested && t.GetNestedType("Layout") != null);
                if (resource == null) return;
                app = assembly;
                byName.Clear();
                names.Clear();
                foreach (var kind in new[] { "Id", "Layout", "Drawable", "Mipmap", "String", "Color", "Xml" })
                {
                    var nested = resource.GetNestedType(kind);
                    if (nested == null) continue;
                    var map = byName[kind.ToLowerInvariant()] = new Dictionary<string, int>();
                    foreach (var f in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                    {
                        var value = (int)(f.IsLiteral ? f.GetRawConstantValue() : f.GetValue(null));
                        map[f.Name] = value;
                        names.TryAdd(value, f.Name);
                    }
                }
                var dirs = new[] { Environment.GetEnvironmentVariable("SAFECHAT_APP_RESOURCES"), Path.Combine(AppContext.BaseDirectory, "Resources"),
                    Path.Combine(Path.GetDirectoryName(assembly.Location) ?? ".", "Resources") };
                Folder = dirs.FirstOrDefault(d => d != null && Directory.Exists(Path.Combine(d, "layout")));
                layouts.Clear();
                strings = null;
            }
        }

        public static int IdOf(string kind, string name)
        {
            lock (byName)
                return byName.TryGetValue(kind, out var map) && map.TryGetValue(name, out var v) ? v : 0;
        }

        /// <summary>Name of a resource id (the field name), or the number when unknown.</summary>
        public static string NameOf(int id)
        {
            lock (byName) return names.TryGetValue(id, out var n) ? n : id.ToString();
        }

        /// <summary>The app's Properties/AndroidManifest.xml (copied with its output), or null.</summary>
        public static XElement Manifest
        {
            get
            {
                var file = new[] { Folder == null ? null : Path.Combine(Folder, "..", "Properties", "AndroidManifest.xml"),
                    Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml") }.FirstOrDefault(f => f != null && File.Exists(f));
                return file == null ? null : XDocument.Load(file).Root;
            }
        }

        /// <summary>The app's package: the manifest's package attribute, else the assembly name.</summary>
        public static string PackageName => (string)Manifest?.Attribute("package") ?? app?.GetName().Name.ToLowerInvariant() ?? "app";

        public static string GetString(int id) => Text("@string/" + NameOf(id));

        /// <summary>A literal or an @string/ reference from values/*.xml.</summary>
        static string Text(string value)
        {
            if (value == null || !value.StartsWith("@string/")) return value;
            lock (byName)
            {
                if (strings == null)
                {
                    strings = new Dictionary<string, string>();
                    var values = Folder == null ? null : Path.Combine(Folder, "values");
                    if (values != null && Directory.Exists(values))
                        foreach (var file in Directory.GetFiles(values, "*.xml"))
                            foreach (var s in XDocument.Load(file).Root.Elements("string"))
                                strings[(string)s.Attribute("name")] = s.Value;
                }
                return strings.TryGetValue(value.Substring(8), out var text) ? text : value;
            }
        }

        static XElement Layout(string name)
        {
            lock (layouts)
            {
                if (!layouts.TryGetValue(name, out var root))
                {
                    var file = Folder == null ? null : Directory.GetFiles(Path.Combine(Folder, "layout"), "*.xml")
                        .FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));
                    // A missing layout throws InvalidOperationException here, where Android throws
                    // Resources.NotFoundException.
                    if (file == null) throw new InvalidOperationException("Layout '" + name + "' not found under " + (Folder ?? "(no Resources folder)"));
                    layouts[name] = root = XDocument.Load(file).Root;
                }
                return root;
            }
        }

        public static View Inflate(Context context, int layoutId) => Build(context, Layout(NameOf(layoutId)));

        static View Build(Context context, XElement e)
        {
            string tag = e.Name.LocalName;
            if (tag == "include")
            {
                var included = Build(context, Layout(((string)e.Attribute("layout")).Split('/').Last()));
                Apply(included, e);
                return included;
            }
            // A merge root is built as a FrameLayout of its own here, whereas Android's inflater
            // throws an InflateException unless a merge layout is inflated into a root with
            // attachToRoot true.
            var type = tag == "merge" ? typeof(FrameLayout) : ViewType(tag, e.HasElements);
            var view = (View)Activator.CreateInstance(type, context);
            Apply(view, e);
            // requestFocus elements are dropped here and no view takes focus, while Android's
            // inflater gives focus to the view that holds the requestFocus tag.
            if (view is ViewGroup group)
                foreach (var child in e.Elements().Where(c => c.Name.LocalName != "requestFocus"))
                    group.AddView(Build(context, child));
            return view;
        }

        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        /// <summary>Class of a layout tag: a framework short name, or a full (case-insensitive) class name.</summary>
        static Type ViewType(string tag, bool hasChildren)
        {
            lock (types)
            {
                if (types.TryGetValue(tag, out var known)) return known;
                var all = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                    .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException x) { return x.Types.Where(t => t != null); } })
                    .Where(t => typeof(View).IsAssignableFrom(t));
                var wanted = tag.Contains('.') ? new[] { tag } : new[] { "Android.Widget." + tag, "Android.Views." + tag, "Android.Webkit." + tag };
                // A tag naming no known view class falls back to FrameLayout (when it has children
                // or ends in "Layout") or a plain View in this stub, where Android's inflater
                // throws an InflateException.
                var type = all.FirstOrDefault(t => wanted.Any(w => string.Equals(t.FullName, w, StringComparison.OrdinalIgnoreCase)))
                    ?? all.FirstOrDefault(t => t.Name == tag.Split('.').Last() && t.Namespace != null && t.Namespace.StartsWith("Android"))
                    ?? (hasChildren || tag.EndsWith("Layout") ? typeof(FrameLayout) : typeof(View));
                return types[tag] = type;
            }
        }

        static string Attr(XElement e, string name) => (string)e.Attribute(A + name) ?? (string)e.Attribute(App + name);

        static void Apply(View view, XElement e)
        {
            var id = Attr(e, "id");
            if (id != null)
            {
                var name = id.Split('/').Last();
                view.StandInName = name;
                view.Id = IdOf("id", name);
            }
            switch (Attr(e, "visibility"))
            {
                case "gone": view.Visibility = ViewStates.Gone; break;
                case "invisible": view.Visibility = ViewStates.Invisible; break;
                case "visible": view.Visibility = ViewStates.Visible; break;
            }
            if (Attr(e, "enabled") == "false") view.Enabled = false;
            if (view is TextView tv)
            {
                if (Attr(e, "text") != null) tv.Text = Text(Attr(e, "text"));
                tv.Hint = Text(Attr(e, "hint"));
            }
            if (view is CompoundButton cb && Attr(e, "checked") == "true") cb.Checked = true;
            if (view is SearchView sv) sv.QueryHint = Text(Attr(e, "queryHint"));
            var src = Attr(e, "src") ?? Attr(e, "srcCompat");
            if (view is ImageView iv && src != null && src.StartsWith("@"))
            {
                var parts = src.TrimStart('@').Split('/');
                var res = IdOf(parts[0], parts.Last());
                if (res != 0) iv.SetImageResource(res);
            }
        }
    }
}
