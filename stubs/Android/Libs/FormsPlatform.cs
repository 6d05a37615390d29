// Stands in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android): Forms.Init sets the
// Forms core's Device.PlatformServices to these device services (UI thread, timers, named sizes,
// files, hashes) and shows page alerts (Page.AlertSignalName) as the device's dialogs.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static readonly object alertSubscriber = new object();

        /// <summary>Pages shown through CreateSupportFragment, with the context that shows them.</summary>
        internal static readonly ConditionalWeakTable<Page, Context> PageContexts = new ConditionalWeakTable<Page, Context>();

        public static bool IsInitialized { get; private set; }

        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            if (IsInitialized) return;
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo();
            // Always Phone here; Xamarin.Forms on Android picks Phone or Tablet from the device's
            // screen size.
            Device.SetIdiom(TargetIdiom.Phone);
            MessagingCenter.Subscribe<Page, AlertArguments>(alertSubscriber, Page.AlertSignalName, ShowAlert);
            IsInitialized = true;
        }

        /// <summary>An alert of a page becomes an AlertDialog on the activity showing the page.</summary>
        static void ShowAlert(Page sender, AlertArguments arguments)
        {
            Page page = sender;
            Context context = null;
            while (page != null && !PageContexts.TryGetValue(page, out context)) page = page.Parent as Page;
            context = context ?? Android.StandIn.Device.Current?.TopActivity ?? Context;
            new Handler(Looper.MainLooper).Post(() =>
            {
                var builder = new AlertDialog.Builder(context);
                builder.SetTitle(arguments.Title);
                builder.SetMessage(arguments.Message);
                if (arguments.Accept != null)
                    builder.SetPositiveButton(arguments.Accept, (s, e) => arguments.SetResult(true));
                builder.SetNegativeButton(arguments.Cancel, (s, e) => arguments.SetResult(false));
                builder.SetCancelable(false);
                builder.Create().Show();
            });
        }
    }

    class AndroidDeviceInfo : DeviceInfo
    {
        // A 1080x1920 phone screen at 2.625 pixels per unit (a common xxhdpi phone).
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(1080 / ScalingFactor, 1920 / ScalingFactor);
        /// <summary>
        /// Fixed here, where Xamarin.Forms on Android takes the screen size and scaling factor from
        /// the device's display metrics.
        /// </summary>
        public override double ScalingFactor => 2.625;
    }

    class AndroidPlatformServices : IPlatformServices
    {
        static Handler UiHandler => new Handler(Looper.MainLooper);

        public bool IsInvokeRequired => Looper.MyLooper() != Looper.MainLooper;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light here; Xamarin.Forms on Android reports Dark when the device's configuration
        /// is in night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => UiHandler.Post(action);

        public Ticker CreateTicker() => new LooperTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return Convert.ToHexString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        }

        /// <summary>Android's text sizes (in scaled units) for Forms' named sizes.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default:
                    return typeof(Entry).IsAssignableFrom(targetElementType) || typeof(Editor).IsAssignableFrom(targetElementType) ? 18 : 14;
            }
        }

        /// <summary>Android has no named system colours that Forms maps.</summary>
        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
            {
                var response = await client.GetAsync(uri, cancellationToken).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode) return null;
                return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
            }
        }

        public IIsolatedStorageFile GetUserStoreForApplication() =>
            new FolderStore(Path.Combine(Android.StandIn.Device.Current.DataDir, "files", ".forms"));

        /// <summary>Starts the viewer for the uri (an "open" item on the device's screen).</summary>
        public void OpenUriAction(Uri uri) => Android.StandIn.Device.Current.Show("open", uri.ToString());

        /// <summary>Calls back on the UI thread every interval while the callback returns true.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            var handler = UiHandler;
            long ms = (long)interval.TotalMilliseconds;
            void Tick()
            {
                if (callback()) handler.PostDelayed(Tick, ms);
            }
            handler.PostDelayed(Tick, ms);
        }

        public void QuitApplication() => Android.StandIn.Device.Current?.TopActivity?.FinishAffinity();

        /// <summary>A text element's size from its text and font size; others from their requests.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text ?? (view as Entry)?.Placeholder;
            double fontSize = (view as Label)?.FontSize ?? (view as Button)?.FontSize ?? (view as Entry)?.FontSize ?? 14;
            // Estimated here rather than measured by a native view as in Xamarin.Forms: "Hello"
            // with a font size of 14 and no size requests gives 5 × 14 × 0.55 = 38.5 wide and 14 ×
            // 1.4 = 19.6 high, each capped by its constraint.
            double width = view.WidthRequest >= 0 ? view.WidthRequest : (text?.Length ?? 0) * fontSize * 0.55;
            double height = view.HeightRequest >= 0 ? view.HeightRequest : fontSize * 1.4;
            var size = new Size(Math.Min(width, widthConstraint), Math.Min(height, heightConstraint));
            return new SizeRequest(size, size);
        }
    }

    /// <summary>Forms' animation ticker driven by the UI thread's looper (about 60 signals a second).</summary>
    class LooperTicker : Ticker
    {
        int generation;

        protected override void EnableTimer()
        {
            int mine = Interlocked.Increment(ref generation);
            var handler = new Handler(Looper.MainLooper);
            void Tick()
            {
                if (mine != generation) return;
                SendSignals(-1);
                handler.PostDelayed(Tick, 16);
            }
            handler.PostDelayed(Tick, 16);
        }

        protected override void DisableTimer() => Interlocked.Increment(ref generation);
    }

    /// <summary>Forms' per-app file store, a folder in the device's data folder.</summary>
    class FolderStore : IIsolatedStorageFile
    {
        readonly string root;

        public FolderStore(string root) { this.root = root; Directory.CreateDirectory(root); }

        string Full(string path) => Path.Combine(root, path.TrimStart('/', '\\'));

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }
}
