// Stands in for the Android support libraries (Xamarin.Android.Support.v4/v7: AppCompat, Fragment,
// Core.Utils, RecyclerView, SwipeRefreshLayout): AppCompatActivity with its support fragments,
// RecyclerView with adapter/view holders/linear layout, SwipeRefreshLayout, FileProvider,
// ContextCompat/ActivityCompat permissions and NotificationCompat.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.StandIn;
using Android.Views;

namespace Android.Support.V4.App
{
    public class Fragment : HostedFragment
    {
        public FragmentActivity Activity => Host as FragmentActivity;
    }

    public class FragmentActivity : Android.App.Activity
    {
        /// <summary>
        /// Each read makes a new FragmentManager here, while Android returns the same manager for
        /// the activity each time.
        /// </summary>
        public FragmentManager SupportFragmentManager => new FragmentManager(FragmentManager.Host);
    }

    public class FragmentManager : Java.Lang.Object
    {
        readonly FragmentHost host;

        internal FragmentManager(FragmentHost host) { this.host = host; }

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(host);
    }

    public class FragmentTransaction : HostedTransaction<FragmentTransaction, Fragment>
    {
        internal FragmentTransaction(FragmentHost host) : base(host) { }
    }

    public static class ActivityCompat
    {
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode) =>
            activity.RequestPermissions(permissions, requestCode);
    }

    public static class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            readonly Android.App.Notification n = new Android.App.Notification();

            public Builder(Context context, string channelId) { n.ChannelId = channelId; }

            public Builder SetContentTitle(string title) { n.Title = title; return this; }
            public Builder SetContentText(string text) { n.Text = text; return this; }
            /// <summary>
            /// The icon is ignored in this stub; Android's builder stores it on the notification.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetAutoCancel(bool autoCancel) { n.AutoCancel = autoCancel; return this; }
            public Builder SetContentIntent(Android.App.PendingIntent intent) { n.ContentIntent = intent; return this; }
            /// <summary>
            /// Build hands out the one Notification the builder holds, so setters called after
            /// Build change a notification already built; Android's Build makes a new notification
            /// on each call.
            /// </summary>
            public Android.App.Notification Build() => n;
        }
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        /// <summary>
        /// The context is ignored here, and the answer comes from the device's own grant list.
        /// </summary>
        public static Android.Content.PM.Permission CheckSelfPermission(Context context, string permission) =>
            ActivityManager.IsGranted(permission) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;
    }

    /// <summary>Hands out content uris for files: content://AUTHORITY/files/NAME.</summary>
    public class FileProvider : ContentProvider
    {
        /// <summary>
        /// Any file gets a uri named after its file name, with no check that it lies in a path the
        /// provider declares, unlike Android's FileProvider, which throws IllegalArgumentException
        /// for such files; two files with the same name under one authority share a uri, and the
        /// later path wins.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
            FileProviderPaths.Add(authority, file.AbsolutePath);
    }
}

namespace Android.Content
{
    public class ContentProvider : Java.Lang.Object { }
}

namespace Android.StandIn
{
    static class FileProviderPaths
    {
        static readonly Dictionary<string, string> paths = new Dictionary<string, string>();

        internal static Android.Net.Uri Add(string authority, string path)
        {
            var uri = Android.Net.Uri.Parse("content://" + authority + "/files/" + Uri.EscapeDataString(System.IO.Path.GetFileName(path)));
            lock (paths) paths[uri.ToString()] = path;
            return uri;
        }

        internal static string PathOf(Android.Net.Uri uri)
        {
            lock (paths) return paths.TryGetValue(uri.ToString(), out var p) ? p : null;
        }
    }
}

namespace Android.Support.V4.Widget
{
    public class SwipeRefreshLayout : Android.Widget.FrameLayout
    {
        public SwipeRefreshLayout(Context context) : base(context) { }

        public bool Refreshing { get; set; }

        /// <summary>
        /// The colours are ignored in this stub.
        /// </summary>
        public void SetColorSchemeColors(params int[] colors) { }

        public event EventHandler Refresh;

        /// <summary>`tap` on the layout is the pull-down gesture.</summary>
        public override void StandInTap()
        {
            if (!Enabled) return;
            Refreshing = true;
            Refresh?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity { }
}

namespace Android.Support.V7.Widget
{
    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context) { }
    }

    /// <summary>Shows every item of its adapter (the device's screen has no scrolling limit).</summary>
    public class RecyclerView : ViewGroup
    {
        Adapter adapter;
        readonly List<ViewHolder> holders = new List<ViewHolder>();

        public RecyclerView(Context context) : base(context) { }

        LayoutManager layout;

        public void SetLayoutManager(LayoutManager layout) => this.layout = layout;

        public void SetAdapter(Adapter adapter)
        {
            this.adapter?.Attached.Remove(this);
            // A new adapter's rows are its own: no holder of the old one is reused.
            if (adapter != this.adapter) holders.Clear();
            this.adapter = adapter;
            adapter?.Attached.Add(this);
            Rebind();
        }

        /// <summary>Position the list was last scrolled to.</summary>
        public int StandInScrollPosition { get; private set; }

        public void ScrollToPosition(int position) => StandInScrollPosition = position;

        /// <summary>Creates a holder per item for its view type and binds it, reusing holders of the same type.</summary>
        internal void Rebind()
        {
            var old = holders.ToList();
            holders.Clear();
            RemoveAllViews();
            if (adapter == null) return;
            for (int i = 0; i < adapter.ItemCount; i++)
            {
                int type = adapter.GetItemViewType(i);
                var holder = old.FirstOrDefault(h => h.ItemViewType == type);
                if (holder != null) old.Remove(holder);
                else { holder = adapter.OnCreateViewHolder(this, type); holder.ItemViewType = type; }
                holder.AdapterPosition = i;
                holders.Add(holder);
                AddView(holder.ItemView);
                adapter.OnBindViewHolder(holder, i);
            }
        }

        public abstract class LayoutManager : Java.Lang.Object { }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView) { ItemView = itemView; }

            public View ItemView { get; }

            public int AdapterPosition { get; internal set; } = -1;

            public int ItemViewType { get; internal set; }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal readonly List<RecyclerView> Attached = new List<RecyclerView>();

            public abstract int ItemCount { get; }

            public virtual int GetItemViewType(int position) => 0;

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            /// <summary>
            /// All three notify methods ignore the position and rebind the whole list, where
            /// Android's NotifyItemInserted and NotifyItemChanged update only that item.
            /// </summary>
            void Changed() => Device.OnUi(() => { foreach (var r in Attached.ToList()) r.Rebind(); });

            public void NotifyDataSetChanged() => Changed();
            public void NotifyItemInserted(int position) => Changed();
            public void NotifyItemChanged(int position) => Changed();
        }
    }
}
