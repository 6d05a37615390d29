// Stands in for Android.App.Application/Activity/Service of Mono.Android and the manifest attributes:
// activities run their lifecycle on the device's UI thread, driven by the device's activity stack.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
    }

    public enum Result { Canceled = 0, FirstUser = 1, Ok = -1 }

    public class Application : ContextWrapper
    {
        /// <summary>The application object of the running app (android.app.Application.getApplicationContext).</summary>
        public static Context Context { get; internal set; }

        public Application() { Context = this; }

        public Application(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { Context = this; }

        public override Context ApplicationContext => this;

        public virtual void OnCreate() { }
    }

    public class Service : ContextWrapper
    {
        public virtual void OnCreate() { }

    }

    public class Activity : ContextWrapper
    {
        internal ActivityRecord Record;
        internal View ContentView;
        internal readonly List<Dialog> Dialogs = new List<Dialog>();
        Intent intent;
        FragmentManager fragmentManager;

        public Activity() { }

        public Activity(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        public Intent Intent { get => intent ??= new Intent(); set => intent = value; }

        public Application Application => (Application)Android.App.Application.Context;

        public override Context ApplicationContext => Android.App.Application.Context;

        public string Title { get; set; }

        public View CurrentFocus { get; internal set; }

        public FragmentManager FragmentManager => fragmentManager ??= new FragmentManager(this);

        /// <summary>
        /// Each read builds a new LayoutInflater, whereas Android returns the window's single
        /// inflater every time.
        /// </summary>
        public LayoutInflater LayoutInflater => new LayoutInflater(this);

        public virtual void SetContentView(int layoutResID) => SetContentView(LayoutInflater.Inflate(layoutResID, null));

        public virtual void SetContentView(View view)
        {
            ContentView = view;
            CurrentFocus = null;
        }

        public T FindViewById<T>(int id) where T : View => ContentView?.FindViewById<T>(id);

        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread) action();
            else new Handler(Looper.MainLooper).Post(action);
        }

        public override void StartActivity(Intent intent) => ActivityManager.Start(this, intent, -1, null);

        public void StartActivityForResult(Intent intent, int requestCode) => ActivityManager.Start(this, intent, requestCode, null);

        internal void StartActivityForResult(Intent intent, int requestCode, HostedFragment fragment) => ActivityManager.Start(this, intent, requestCode, fragment);

        public void SetResult(Result resultCode) => SetResult(resultCode, null);

        public void SetResult(Result resultCode, Intent data)
        {
            if (Record != null) { Record.ResultCode = resultCode; Record.ResultData = data; }
        }

        public virtual void Finish() => ActivityManager.Finish(this);

        public bool IsFinishing => Record?.Finishing == true;

        public void FinishAffinity() => ActivityManager.FinishAll();

        public void RequestPermissions(string[] permissions, int requestCode) =>
            ActivityManager.GrantPermissions(this, permissions, requestCode);

        /// <summary>
        /// These bodies are empty and nothing checks that an override calls base. Android throws
        /// SuperNotCalledException when an override of onCreate, onStart, onResume, onPause, onStop
        /// or onDestroy skips the base call.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Android.Content.PM.Permission[] grantResults) { }
        public virtual void OnBackPressed() => Finish();

        // The device drives the lifecycle through these.
        internal virtual void PerformCreate(Bundle state) => OnCreate(state);
        internal virtual void PerformStart() { OnStart(); FragmentManager.Dispatch(f => f.OnStart()); }
        internal void PerformRestart() => OnRestart();
        internal virtual void PerformResume() { OnResume(); FragmentManager.Dispatch(f => f.OnResume()); }
        internal virtual void PerformPause() { FragmentManager.Dispatch(f => f.OnPause()); OnPause(); }
        internal virtual void PerformStop() { FragmentManager.Dispatch(f => f.OnStop()); OnStop(); }
        internal virtual void PerformDestroy() { FragmentManager.Dispatch(f => f.OnDestroy()); OnDestroy(); }
        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
        internal virtual IEnumerable<View> FragmentViews() => FragmentManager.Views();
    }
}
