// Stands in for Android.Views of Mono.Android: the view tree the device shows and drives, the layout
// inflater over the app's layout XML, key events and the input method manager.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public enum Keycode { Unknown = 0, Back = 4 }

    /// <summary>A key press; the device's input is typed text, so views see none (as with soft keyboards).</summary>
    public class KeyEvent : Java.Lang.Object
    {
    }

    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }

        public Context Context { get; }

        public int Id { get; set; }

        /// <summary>Name the screen shows and commands use: the resource id name or a Forms x:Name.</summary>
        public string StandInName { get; set; }

        public ViewStates Visibility { get; set; }

        public virtual bool Enabled { get; set; } = true;

        public ViewGroup Parent { get; internal set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public Java.Lang.Object WindowToken => Context as Java.Lang.Object;

        /// <summary>Colour or drawable name of the background.</summary>
        public string StandInBackground { get; private set; }

        public void SetBackgroundColor(Color color) => StandInBackground = color.ToString();

        public void SetBackgroundResource(int resid) => StandInBackground = "@drawable/" + Android.StandIn.Resources.NameOf(resid);

        public event EventHandler Click;

        public bool HasOnClickListeners => Click != null;

        public bool PerformClick()
        {
            if (Click == null) return false;
            Click(this, EventArgs.Empty);
            return true;
        }

        public class KeyEventArgs : EventArgs
        {
            public KeyEventArgs(bool handled, Keycode keyCode, KeyEvent e) { Handled = handled; KeyCode = keyCode; Event = e; }
            public bool Handled { get; set; }
            public Keycode KeyCode { get; }
            public KeyEvent Event { get; }
        }

        public event EventHandler<KeyEventArgs> KeyPress;

        public T FindViewById<T>(int id) where T : View => (T)Find(v => v.Id == id && id != 0);

        internal View Find(Func<View, bool> match)
        {
            if (match(this)) return this;
            foreach (var child in StandInChildren)
            {
                var found = child.Find(match);
                if (found != null) return found;
            }
            return null;
        }

        // The device's hooks: what the screen prints and what the commands do.
        public virtual string StandInText => null;
        public virtual bool? StandInChecked => null;
        public virtual IEnumerable<View> StandInChildren => Enumerable.Empty<View>();
        public virtual void StandInTap()
        {
            // As on Android, a touch on a view without a click listener reaches the nearest clickable ancestor.
            for (View v = this; v != null && !v.PerformClick(); v = v.Parent) { }
        }
        public virtual void StandInType(string text) => throw new InvalidOperationException(StandInName + " takes no text");
        public virtual void StandInCheck(bool on) => throw new InvalidOperationException(StandInName + " has no checked state");
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public void AddView(View child)
        {
            child.Parent?.RemoveView(child);
            children.Add(child);
            child.Parent = this;
        }

        public void RemoveView(View child)
        {
            if (children.Remove(child)) child.Parent = null;
        }

        public void RemoveAllViews()
        {
            foreach (var c in children) c.Parent = null;
            children.Clear();
        }

        public override IEnumerable<View> StandInChildren => children.ToList();

        public class LayoutParams : Java.Lang.Object
        {
            public LayoutParams(int width, int height) { Width = width; Height = height; }

            public int Width { get; set; }
            public int Height { get; set; }
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;

        internal LayoutInflater(Context context) { this.context = context; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Android.StandIn.Resources.Inflate(context, resource);
            if (attachToRoot && root != null)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }

    /// <summary>The device has no on-screen keyboard; hiding it takes the focus away from the field.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(Java.Lang.Object windowToken, HideSoftInputFlags flags)
        {
            if (windowToken is Android.App.Activity a) a.CurrentFocus = null;
            return true;
        }
    }
}
