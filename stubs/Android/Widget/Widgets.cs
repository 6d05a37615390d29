// Stands in for Android.Widget of Mono.Android: text, edit, button, switch, image and layout views the
// app's layouts hold, SearchView and Toast (shown on the device's screen).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        string text = "";

        public TextView(Context context) : base(context) { }

        public virtual string Text
        {
            get => text;
            set => text = value ?? "";
        }

        public string Hint { get; set; }

        public Color StandInTextColor { get; private set; }

        public void SetTextColor(Color color) => StandInTextColor = color;

        public override string StandInText => Text;
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }

        public void ClearFocus()
        {
            if (Context is Android.App.Activity a && a.CurrentFocus == this) a.CurrentFocus = null;
        }

        public override string StandInText => string.IsNullOrEmpty(Text) && Hint != null ? "(" + Hint + ")" : Text;

        public override void StandInType(string value)
        {
            if (Context is Android.App.Activity a) a.CurrentFocus = this;
            Text = value;
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class CompoundButton : Button
    {
        bool isChecked;

        public CompoundButton(Context context) : base(context) { }

        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public override bool? StandInChecked => Checked;

        public override void StandInTap()
        {
            Checked = !Checked;
            PerformClick();
        }

        public override void StandInCheck(bool on) => Checked = on;
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }

        /// <summary>The bitmap shown (null when a drawable resource or nothing is shown).</summary>
        public Bitmap StandInBitmap { get; private set; }

        /// <summary>Name of the drawable resource shown.</summary>
        public string StandInDrawable { get; private set; }

        public virtual void SetImageBitmap(Bitmap bm)
        {
            StandInBitmap = bm;
            StandInDrawable = null;
        }

        public void SetImageResource(int resId)
        {
            StandInBitmap = null;
            StandInDrawable = Android.StandIn.Resources.NameOf(resId);
        }

        public override string StandInText => StandInBitmap != null ? $"[image {StandInBitmap.Width}x{StandInBitmap.Height}]"
            : StandInDrawable != null ? "[@drawable/" + StandInDrawable + "]" : null;
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
    }

    public class SearchView : LinearLayout
    {
        public SearchView(Context context) : base(context) { }

        public string Query { get; private set; } = "";

        public string QueryHint { get; set; }

        public class QueryTextChangeEventArgs : EventArgs
        {
            public QueryTextChangeEventArgs(bool handled, string newText) { Handled = handled; NewText = newText; }
            public bool Handled { get; set; }
            public string NewText { get; }
        }

        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;

        public override string StandInText => Query.Length > 0 ? Query : QueryHint != null ? "(" + QueryHint + ")" : "";

        public override void StandInType(string text)
        {
            Query = text ?? "";
            QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(false, Query));
        }
    }

    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        string text;

        /// <summary>
        /// The context and the duration are ignored in this stub, unlike Android, where the length
        /// sets how long the toast stays on screen.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };

        public void Show() => Android.StandIn.Device.Current?.Show("toast", text);
    }
}

