// Stands in for Android.App.Dialog/AlertDialog/ProgressDialog of Mono.Android: dialogs are shown on the
// device's screen over their activity; `press BUTTON` answers an alert.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.StandIn;

namespace Android.App
{
    public class Dialog : Java.Lang.Object
    {
        public Dialog(Context context) { Owner = context as Activity; }

        internal Activity Owner { get; }

        public bool IsShowing { get; private set; }

        public string StandInTitle { get; protected set; }

        public string StandInMessage { get; protected set; }

        public virtual void Show()
        {
            Device.OnUi(() =>
            {
                IsShowing = true;
                var list = Owner?.Dialogs ?? ActivityManager.LooseDialogs;
                list.Remove(this);
                list.Add(this);
            });
        }

        public void Hide() => Device.OnUi(() => IsShowing = false);

        public void Dismiss() => Device.OnUi(() =>
        {
            IsShowing = false;
            (Owner?.Dialogs ?? ActivityManager.LooseDialogs).Remove(this);
        });

        public void Cancel() => Dismiss();

        /// <summary>Buttons (text, which) in the order they show.</summary>
        internal virtual IEnumerable<string> StandInButtons => Enumerable.Empty<string>();

        internal virtual bool StandInPress(string button) => false;
    }

    public class AlertDialog : Dialog
    {
        internal readonly List<(string text, int which, EventHandler<DialogClickEventArgs> handler)> Buttons =
            new List<(string, int, EventHandler<DialogClickEventArgs>)>();

        protected AlertDialog(Context context) : base(context) { }

        public void SetTitle(string title) => StandInTitle = title;

        public void SetMessage(string message) => StandInMessage = message;

        internal override IEnumerable<string> StandInButtons => Buttons.Select(b => b.text);

        internal override bool StandInPress(string button)
        {
            var b = Buttons.FirstOrDefault(x => string.Equals(x.text, button, StringComparison.OrdinalIgnoreCase));
            if (b.text == null) return false;
            Dismiss();
            b.handler?.Invoke(this, new DialogClickEventArgs(b.which));
            return true;
        }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog;

            public Builder(Context context) { dialog = new AlertDialog(context); }

            public Builder SetTitle(string title) { dialog.StandInTitle = title; return this; }

            public Builder SetMessage(string message) { dialog.StandInMessage = message; return this; }

            Builder Button(string text, int which, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.Buttons.RemoveAll(b => b.which == which);
                dialog.Buttons.Add((text, which, handler));
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(text, -1, handler);

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(text, -2, handler);

            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(text, -3, handler);

            public Builder SetCancelable(bool cancelable) { dialog.Cancelable = cancelable; return this; }

            /// <summary>
            /// Create returns the one dialog the builder made, so calling it twice gives the same
            /// object. Android's Builder.create makes a new AlertDialog on each call.
            /// </summary>
            public AlertDialog Create() => dialog;

            public AlertDialog Show() { dialog.Show(); return dialog; }
        }

        internal bool Cancelable { get; set; } = true;
    }

    public enum ProgressDialogStyle { Spinner = 0, Horizontal = 1 }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context) { }

        public void SetProgressStyle(ProgressDialogStyle style) => Style = style;

        internal ProgressDialogStyle Style { get; private set; }
    }
}
