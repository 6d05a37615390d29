// Stands in for Android.App.Fragment/FragmentManager/FragmentTransaction of Mono.Android and (through
// the shared host below) the support library's fragments: a transaction puts the fragment's view in
// the container view and brings it to its activity's lifecycle state.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Android.Views;

namespace Android.StandIn
{
    /// <summary>What the platform and support fragments share: the host activity and the lifecycle.</summary>
    public abstract class HostedFragment : Java.Lang.Object
    {
        internal Android.App.Activity Host;
        internal View CreatedView;
        internal int ContainerId;

        public Context Context => Host;

        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroy() { }
        public virtual void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Android.App.Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Android.Content.PM.Permission[] grantResults) { }

        public void StartActivity(Intent intent) => Host.StartActivity(intent);

        public void StartActivityForResult(Intent intent, int requestCode) => Host.StartActivityForResult(intent, requestCode, this);
    }

    /// <summary>The fragments of one activity.</summary>
    public class FragmentHost
    {
        readonly Android.App.Activity activity;
        readonly List<HostedFragment> fragments = new List<HostedFragment>();

        internal FragmentHost(Android.App.Activity activity) { this.activity = activity; }

        internal void Dispatch(Action<HostedFragment> call)
        {
            foreach (var f in fragments.ToList()) call(f);
        }

        internal IEnumerable<View> Views() => fragments.Where(f => f.CreatedView != null).Select(f => f.CreatedView);

        internal void Execute(List<(int container, HostedFragment fragment, bool replace)> ops)
        {
            foreach (var (containerId, fragment, replace) in ops)
            {
                // A missing container gives null here, and the fragment is still added without its
                // view being shown. Android throws IllegalArgumentException ("No view found for
                // id") in this case.
                var container = activity.FindViewById<ViewGroup>(containerId);
                if (replace)
                {
                    foreach (var old in fragments.Where(f => f.ContainerId == containerId).ToList())
                    {
                        var state = ActivityManager.StateOf(activity);
                        if (state >= LifeState.Resumed) old.OnPause();
                        if (state >= LifeState.Started) old.OnStop();
                        old.OnDestroy();
                        fragments.Remove(old);
                    }
                    container?.RemoveAllViews();
                }
                fragment.Host = activity;
                fragment.ContainerId = containerId;
                fragments.Add(fragment);
                // Only OnCreate, OnCreateView, OnStart and OnResume run here, whereas Android also
                // calls onAttach, onViewCreated and onActivityCreated. Removal likewise skips
                // onDestroyView and onDetach.
                fragment.OnCreate(null);
                fragment.CreatedView = fragment.OnCreateView(activity.LayoutInflater, container, null);
                if (fragment.CreatedView != null) container?.AddView(fragment.CreatedView);
                var now = ActivityManager.StateOf(activity);
                if (now >= LifeState.Started) fragment.OnStart();
                if (now >= LifeState.Resumed) fragment.OnResume();
            }
        }
    }

    /// <summary>Transaction of either fragment flavour: runs on the UI thread after the current message.</summary>
    public class HostedTransaction<TTransaction, TFragment> : Java.Lang.Object
        where TTransaction : HostedTransaction<TTransaction, TFragment> where TFragment : HostedFragment
    {
        readonly FragmentHost host;
        readonly List<(int, HostedFragment, bool)> ops = new List<(int, HostedFragment, bool)>();

        internal HostedTransaction(FragmentHost host) { this.host = host; }

        public TTransaction Replace(int containerViewId, TFragment fragment) { ops.Add((containerViewId, fragment, true)); return (TTransaction)this; }

        public TTransaction Add(int containerViewId, TFragment fragment) { ops.Add((containerViewId, fragment, false)); return (TTransaction)this; }

        public int Commit()
        {
            var todo = ops.ToList();
            new Handler(Looper.MainLooper).Post(() => host.Execute(todo));
            // This always returns 0, whereas Android returns a negative number for a transaction
            // that was not added to the back stack, and this stub has no back stack.
            return 0;
        }
    }
}

namespace Android.App
{
    public class Fragment : HostedFragment
    {
        public Activity Activity => Host;
    }

    public class FragmentManager : Java.Lang.Object
    {
        readonly FragmentHost host;

        internal FragmentManager(Activity activity) { host = new FragmentHost(activity); }

        internal FragmentHost Host => host;

        internal void Dispatch(Action<HostedFragment> call) => host.Dispatch(call);

        internal IEnumerable<View> Views() => host.Views();

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(host);
    }

    public class FragmentTransaction : HostedTransaction<FragmentTransaction, Fragment>
    {
        internal FragmentTransaction(FragmentHost host) : base(host) { }
    }
}
