// Part of the Android device stand-in: the activity stack and Android's lifecycle order, activity
// results, permission answers, and the camera/gallery requests that wait for the user's pick.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.StandIn
{
    public enum LifeState { None = 0, Created = 1, Started = 2, Resumed = 3 }

    internal sealed class ActivityRecord
    {
        public Activity Activity;
        public LifeState State;
        public bool Finishing;
        public ActivityRecord Caller;
        public HostedFragment CallerFragment;
        public int RequestCode = -1;
        public Result ResultCode = Result.Canceled;
        public Intent ResultData;
    }

    /// <summary>A camera or gallery request waiting for `pick PATH`.</summary>
    internal sealed class PickRequest
    {
        public ActivityRecord Caller;
        public HostedFragment Fragment;
        public int RequestCode;
        public Intent Intent;
        public bool Camera;
    }

    public static class ActivityManager
    {
        static readonly List<ActivityRecord> stack = new List<ActivityRecord>();
        static readonly HashSet<string> granted = new HashSet<string>();
        internal static readonly List<Dialog> LooseDialogs = new List<Dialog>();
        internal static PickRequest Pending;
        internal static bool InBackground;

        static void Post(Action a) => new Handler(Looper.MainLooper).Post(a);

        internal static IReadOnlyList<ActivityRecord> Stack => stack;

        internal static ActivityRecord Top => stack.LastOrDefault(r => !r.Finishing) ?? stack.LastOrDefault();

        public static LifeState StateOf(Activity a) => a.Record?.State ?? LifeState.None;

        public static bool IsGranted(string permission) { lock (granted) return granted.Contains(permission); }

        /// <summary>
        /// Every requested permission is added to the granted set and reported as Granted, with no
        /// prompt shown, whereas on Android the user is asked and may deny.
        /// </summary>
        internal static void GrantPermissions(Activity activity, string[] permissions, int requestCode)
        {
            // The user answers "Allow" to the permission prompt.
            lock (granted) foreach (var p in permissions) granted.Add(p);
            Post(() => activity.OnRequestPermissionsResult(requestCode, permissions,
                permissions.Select(_ => Android.Content.PM.Permission.Granted).ToArray()));
        }

        internal static void Start(Context from, Intent intent, int requestCode, HostedFragment fragment)
        {
            var caller = (from as Activity)?.Record;
            if (intent.Component != null)
            {
                Post(() => Launch(intent, caller, requestCode, fragment));
                return;
            }
            // No chooser is shown here: the wrapped ExtraIntent is used directly, whereas Android
            // would show a chooser listing the apps that match.
            var target = intent.Action == Intent.ActionChooser ? (Intent)intent.GetExtra(Intent.ExtraIntent) : intent;
            if (target != null && (target.Action == Android.Provider.MediaStore.ActionImageCapture
                || target.Action == Intent.ActionGetContent))
            {
                Post(() =>
                {
                    Pending = new PickRequest
                    {
                        Caller = caller, Fragment = fragment, RequestCode = requestCode, Intent = target,
                        Camera = target.Action == Android.Provider.MediaStore.ActionImageCapture
                    };
                    // The camera or gallery app now covers the caller.
                    if (caller != null) { Pause(caller); Stop(caller); }
                });
                return;
            }
            // Any other implicit intent starts nothing and only shows a toast, whereas Android's
            // StartActivity throws ActivityNotFoundException when no activity matches a plain
            // (non-chooser) intent.
            Device.Current?.Show("toast", "No app can perform this action: " + (target?.Action ?? intent.Action));
        }

        static void Launch(Intent intent, ActivityRecord caller, int requestCode, HostedFragment fragment)
        {
            var previous = stack.LastOrDefault(r => !r.Finishing && r.State > LifeState.None);
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            var record = new ActivityRecord { Activity = activity, Caller = requestCode >= 0 ? caller : null, CallerFragment = fragment, RequestCode = requestCode };
            activity.Record = record;
            activity.Intent = intent;
            foreach (var r in stack.ToList()) Pause(r);
            stack.Add(record);
            InBackground = false;
            activity.PerformCreate(null);
            record.State = LifeState.Created;
            if (!record.Finishing) { activity.PerformStart(); record.State = LifeState.Started; }
            if (!record.Finishing) { activity.PerformResume(); record.State = LifeState.Resumed; }
            if (record.Finishing)
            {
                Destroy(record);
                if (previous != null && !previous.Finishing) BringForward(previous);
                return;
            }
            if (previous != null) Stop(previous);
        }

        static void Pause(ActivityRecord r)
        {
            if (r.State == LifeState.Resumed) { r.State = LifeState.Started; r.Activity.PerformPause(); }
        }

        static void Stop(ActivityRecord r)
        {
            Pause(r);
            if (r.State == LifeState.Started) { r.State = LifeState.Created; r.Activity.PerformStop(); }
        }

        static void Destroy(ActivityRecord r)
        {
            Stop(r);
            if (r.State == LifeState.Created) { r.State = LifeState.None; r.Activity.PerformDestroy(); }
            r.Activity.Dialogs.Clear();
            stack.Remove(r);
            if (Pending?.Caller == r) Pending = null;
        }

        /// <summary>Uncovered activity: restart/start, then its pending result, then resume.</summary>
        static void BringForward(ActivityRecord r, Action deliver = null)
        {
            if (r.State == LifeState.Created) { r.Activity.PerformRestart(); r.Activity.PerformStart(); r.State = LifeState.Started; }
            deliver?.Invoke();
            if (r.State == LifeState.Started && !r.Finishing) { r.Activity.PerformResume(); r.State = LifeState.Resumed; }
        }

        static void Deliver(ActivityRecord to, HostedFragment fragment, int requestCode, Result code, Intent data)
        {
            if (fragment != null) fragment.OnActivityResult(requestCode, code, data);
            else to.Activity.PerformActivityResult(requestCode, code, data);
        }

        internal static void Finish(Activity activity)
        {
            var r = activity.Record;
            if (r == null || r.Finishing) return;
            r.Finishing = true;
            Post(() => Remove(r));
        }

        static void Remove(ActivityRecord r)
        {
            if (!stack.Contains(r)) return;
            bool wasTop = stack.LastOrDefault() == r;
            Pause(r);
            if (wasTop)
            {
                var next = stack.LastOrDefault(x => x != r && !x.Finishing);
                if (next != null && !InBackground)
                    BringForward(next, r.Caller == next ? () => Deliver(next, r.CallerFragment, r.RequestCode, r.ResultCode, r.ResultData) : (Action)null);
            }
            Destroy(r);
        }

        internal static void FinishAll()
        {
            foreach (var r in stack) r.Finishing = true;
            Post(() =>
            {
                foreach (var r in stack.ToList().AsEnumerable().Reverse()) Destroy(r);
                Pending = null;
            });
        }

        // ---- user actions (on the UI thread) ----

        internal static void Back()
        {
            if (Pending != null) { AnswerPick(null); return; }
            var top = Top;
            if (top == null) return;
            var dialog = top.Activity.Dialogs.LastOrDefault(d => d.IsShowing) ?? LooseDialogs.LastOrDefault(d => d.IsShowing);
            if (dialog != null)
            {
                if (!(dialog is AlertDialog a) || a.Cancelable) dialog.Dismiss();
                return;
            }
            top.Activity.OnBackPressed();
        }

        internal static void Home()
        {
            InBackground = true;
            var top = Top;
            if (top != null) Stop(top);
        }

        internal static void Open(Type launcher)
        {
            InBackground = false;
            var top = stack.LastOrDefault(r => !r.Finishing);
            if (Pending != null) return;
            if (top == null) Launch(new Intent(Application.Context, launcher), null, -1, null);
            else BringForward(top);
        }

        /// <summary>Answers the waiting camera/gallery request; null path = the user cancelled.</summary>
        internal static void AnswerPick(string path)
        {
            var p = Pending;
            if (p == null) throw new InvalidOperationException("Nothing is waiting for a pick");
            Pending = null;
            Intent data = null;
            var code = Result.Canceled;
            if (path != null)
            {
                if (!File.Exists(path)) throw new FileNotFoundException("No such file", path);
                code = Result.Ok;
                if (p.Camera)
                {
                    // The camera writes the photo to the uri the app gave as ExtraOutput.
                    var output = p.Intent.GetExtra(Android.Provider.MediaStore.ExtraOutput) as Android.Net.Uri;
                    var target = output != null ? MediaStoreTable.PathOf(output) : null;
                    if (target != null) File.Copy(path, target, true);
                    else data = new Intent { Data = MediaStoreTable.Add(path) };
                }
                else data = new Intent { Data = MediaStoreTable.Add(path) };
            }
            if (p.Caller != null && stack.Contains(p.Caller))
                BringForward(p.Caller, () => { if (p.RequestCode >= 0) Deliver(p.Caller, p.Fragment, p.RequestCode, code, data); });
        }
    }
}
