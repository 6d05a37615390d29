// Part of the Android device stand-in: boots the app (Application through its (IntPtr,
// JniHandleOwnership) constructor, OnCreate, the MainLauncher activity), takes the user's input,
// and prints the screen: the top activity's views, dialogs, toasts, notifications and other events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.OS;
using Android.Views;
using Environment = System.Environment;

namespace Android.StandIn
{
    public sealed class Device
    {
        static string dataFolder;
        static readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>();
        readonly List<string> events = new List<string>();
        readonly List<string> unseen = new List<string>();
        Type launcher;

        public static Device Current { get; private set; }

        /// <summary>The device's data folder (HOME of the app): SAFECHAT_DEVICE_DATA or ./device-data until Boot sets it.</summary>
        public static string DataFolder
        {
            get
            {
                if (dataFolder == null)
                    SetDataFolder(Environment.GetEnvironmentVariable("SAFECHAT_DEVICE_DATA") ?? Path.Combine(Directory.GetCurrentDirectory(), "device-data"));
                return dataFolder;
            }
        }

        static void SetDataFolder(string dir)
        {
            dataFolder = Path.GetFullPath(dir);
            Directory.CreateDirectory(dataFolder);
            // HOME is where Environment.GetFolderPath(Personal) points: the app's private files.
            Environment.SetEnvironmentVariable("HOME", dataFolder);
            // .NET on Linux maps Personal to HOME/Documents, and to "" while that folder is missing.
            Directory.CreateDirectory(Path.Combine(dataFolder, "Documents"));
        }

        public string DataDir => DataFolder;

        Device() { }

        /// <summary>Starts the app on the device (again: every activity is destroyed and the app re-created).</summary>
        public static Device Boot(Assembly app, string dataDir)
        {
            var device = Current ?? new Device();
            var looper = Looper.MainLooper;
            if (Current != null) { ActivityManager.FinishAll(); device.WaitIdle(); }
            if (Current == null)
                looper.UnhandledException += e => device.Show("crash", e.GetType().Name + ": " + e.Message);
            SetDataFolder(dataDir ?? DataFolder);
            Resources.Register(app);
            Current = device;
            device.launcher = app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException("The app has no [Activity(MainLauncher = true)]");
            var appType = app.GetTypes().FirstOrDefault(t => typeof(Application).IsAssignableFrom(t) && t.GetCustomAttribute<ApplicationAttribute>() != null)
                ?? app.GetTypes().FirstOrDefault(t => typeof(Application).IsAssignableFrom(t) && !t.IsAbstract);
            device.Network(Plugin.Connectivity.CrossConnectivity.NetworkState ?? "wifi");
            device.Run(() =>
            {
                var application = appType == null ? new Application()
                    : (Application)Activator.CreateInstance(appType, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
                Application.Context = application;
                application.OnCreate();
            });
            device.StartMessagingService();
            device.Run(() => ActivityManager.Open(device.launcher));
            device.WaitIdle();
            return device;
        }

        // ---- threading ----

        internal static void OnUi(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread) action();
            else new Handler(Looper.MainLooper).Post(action);
        }

        public void Post(Action action) => new Handler(Looper.MainLooper).Post(action);

        public T Run<T>(Func<T> f)
        {
            if (Looper.MainLooper.IsCurrentThread) return f();
            T result = default;
            new LooperSynchronizationContext(Looper.MainLooper).Send(_ => result = f(), null);
            return result;
        }

        public void Run(Action a) => Run(() => { a(); return 0; });

        /// <summary>Waits until no async work begun on the UI thread is running and the queue has been quiet.</summary>
        public void WaitIdle(double maxSeconds = 20)
        {
            var looper = Looper.MainLooper;
            var end = DateTime.UtcNow.AddSeconds(maxSeconds);
            var quiet = TimeSpan.FromMilliseconds(150);
            while (DateTime.UtcNow < end)
            {
                var now = DateTime.UtcNow;
                if (!looper.Busy && now - looper.LastActivity >= quiet && looper.NextDue > now + quiet
                    && (looper.PendingOperations <= 0 || AwaitingPress())) return;
                Thread.Sleep(20);
            }
        }

        // A dialog with buttons is up: the code awaiting its answer waits for the user, not for the device.
        static bool AwaitingPress()
        {
            try { return (ActivityManager.Top?.Activity.Dialogs ?? new List<Dialog>()).Concat(ActivityManager.LooseDialogs).ToArray().Any(d => d.IsShowing && d.StandInButtons.Any()); }
            catch (Exception) { return false; } // the UI thread changed the lists meanwhile: look again next time
        }

        /// <summary>Runs the device for that long (timers, network replies, delayed messages).</summary>
        public void Wait(double seconds)
        {
            Thread.Sleep(TimeSpan.FromSeconds(seconds));
            WaitIdle();
        }

        public bool WaitFor(string text, double timeoutSeconds = 20)
        {
            var end = DateTime.UtcNow.AddSeconds(timeoutSeconds);
            while (true)
            {
                if (Run(() => Render(false)).Contains(text)) return true;
                if (DateTime.UtcNow >= end) return false;
                Thread.Sleep(100);
            }
        }

        // ---- input ----

        public Activity TopActivity => Run(() => ActivityManager.Top?.Activity);

        static IEnumerable<View> Roots(Activity a)
        {
            if (a?.ContentView != null) yield return a.ContentView;
        }

        /// <summary>A shown (not gone) view with that name in the top activity.</summary>
        /// <summary>"NAME#N": the N-th row (from 0) of list NAME, or the N-th view named NAME.</summary>
        public View FindView(string id) => Run(() =>
        {
            int hash = id.LastIndexOf('#'), n = 0;
            if (hash > 0 && int.TryParse(id.Substring(hash + 1), out n)) id = id.Substring(0, hash);
            var all = Roots(ActivityManager.Top?.Activity).SelectMany(Visible).Where(v => v.StandInName == id).ToList();
            if (hash > 0 && all.Count == 1 && all[0] is Android.Support.V7.Widget.RecyclerView list)
                return Visible(list).Where(v => v.Parent == list).ElementAtOrDefault(n);
            return all.ElementAtOrDefault(n);
        });

        static IEnumerable<View> Visible(View v)
        {
            // A view whose layout params are 0 by 0 is treated like a Gone view: it is neither
            // found nor printed, though on Android it stays visible with no size.
            if (v.Visibility == ViewStates.Gone || (v.LayoutParameters != null && v.LayoutParameters.Width == 0 && v.LayoutParameters.Height == 0)) yield break;
            yield return v;
            foreach (var c in v.StandInChildren)
                foreach (var d in Visible(c)) yield return d;
        }

        void OnView(string id, Action<View> act)
        {
            Run(() =>
            {
                // A shown dialog is modal: the views behind it take no input.
                if (ActivityManager.Top?.Activity.Dialogs.Concat(ActivityManager.LooseDialogs).Any(d => d.IsShowing) == true)
                    throw new InvalidOperationException("A dialog is open: press one of its buttons or go back");
                var view = FindView(id) ?? throw new InvalidOperationException("No view '" + id + "' on the screen");
                if (!view.Enabled) throw new InvalidOperationException(id + " is disabled");
                act(view);
            });
            WaitIdle();
        }

        public void Tap(string id) => OnView(id, v => v.StandInTap());

        public void Type(string id, string text) => OnView(id, v => v.StandInType(text));

        public void Check(string id, bool on) => OnView(id, v => v.StandInCheck(on));

        public void Press(string button)
        {
            Run(() =>
            {
                var dialogs = (ActivityManager.Top?.Activity.Dialogs ?? new List<Dialog>()).Concat(ActivityManager.LooseDialogs);
                var dialog = dialogs.LastOrDefault(d => d.IsShowing && d.StandInButtons.Any(b => string.Equals(b, button, StringComparison.OrdinalIgnoreCase)))
                    ?? throw new InvalidOperationException("No dialog button '" + button + "'");
                dialog.StandInPress(button);
            });
            WaitIdle();
        }

        public void Back() { Run(ActivityManager.Back); WaitIdle(); }

        public void Home() { Run(ActivityManager.Home); WaitIdle(); }

        public void Open() { Run(() => ActivityManager.Open(launcher)); WaitIdle(); }

        public void Pick(string path) { Run(() => ActivityManager.AnswerPick(Path.GetFullPath(path))); WaitIdle(); }

        // ---- network and messaging ----

        public string NetworkState => Plugin.Connectivity.CrossConnectivity.NetworkState;

        public void Network(string state)
        {
            // Only the three states wifi, cellular and none exist here, whereas Android reports
            // more transport types, such as ethernet or bluetooth.
            if (state != "wifi" && state != "cellular" && state != "none") throw new ArgumentException("network is wifi, cellular or none");
            Plugin.Connectivity.CrossConnectivity.NetworkState = state;
            NetworkChanged?.Invoke(state);
        }

        /// <summary>Raised after the network state changes (Essentials' Connectivity listens).</summary>
        public event Action<string> NetworkChanged;

        Type MessagingServiceType => Resources.AppAssembly?.GetTypes().FirstOrDefault(t => !t.IsAbstract
            && typeof(Firebase.Messaging.FirebaseMessagingService).IsAssignableFrom(t));

        Firebase.Messaging.FirebaseMessagingService NewService()
        {
            var service = (Firebase.Messaging.FirebaseMessagingService)Activator.CreateInstance(MessagingServiceType);
            service.OnCreate();
            return service;
        }

        string TokenFile => Path.Combine(DataFolder, "fcm-token");

        public string FcmToken => File.Exists(TokenFile) ? File.ReadAllText(TokenFile) : null;

        /// <summary>Issues a new FCM token for this install and hands it to the app's service (worker thread).</summary>
        public string NewFcmToken()
        {
            // The token is made locally as a random 32-digit hex string and kept in the data
            // folder, rather than being issued by Firebase's servers.
            var token = Guid.NewGuid().ToString("N");
            File.WriteAllText(TokenFile, token);
            if (MessagingServiceType != null)
            {
                var service = NewService();
                ThreadPool.QueueUserWorkItem(_ => Guard(() => service.OnNewToken(token)));
            }
            return token;
        }

        void StartMessagingService()
        {
            if (MessagingServiceType != null && FcmToken == null) NewFcmToken();
        }

        /// <summary>An FCM message sent through the Notification Hub: it reaches the app's
        /// FirebaseMessagingService (on a worker thread) only while the hub holds a registration for
        /// this install's token. Returns whether it was delivered.</summary>
        public bool Push(string title, string body)
        {
            if (MessagingServiceType == null) throw new InvalidOperationException("The app has no FirebaseMessagingService");
            if (!WindowsAzure.Messaging.NotificationHub.StandInRegistered(FcmToken)) return false;
            var service = NewService();
            var done = new ManualResetEventSlim();
            ThreadPool.QueueUserWorkItem(_ =>
            {
                Guard(() => service.OnMessageReceived(new Firebase.Messaging.RemoteMessage(title, body)));
                done.Set();
            });
            done.Wait(TimeSpan.FromSeconds(30));
            WaitIdle();
            return true;
        }

        static void Guard(Action a)
        {
            try { a(); }
            catch (Exception e) { Console.Error.WriteLine("Unhandled exception in a service: " + e); }
        }

        // ---- output ----

        /// <summary>Something shown outside the views: kind "toast", "notification", "vibrate", "mail", "open file", ...</summary>
        public void Show(string kind, string text)
        {
            lock (events)
            {
                events.Add(kind + ": " + text);
                unseen.Add(kind + ": " + text);
            }
        }

        public IReadOnlyList<string> Events { get { lock (events) return events.ToList(); } }

        internal static Java.Lang.Object SystemService(string name)
        {
            lock (services)
            {
                if (!services.TryGetValue(name, out var s))
                {
                    // Only the vibrator, notification and input-method services exist, so any
                    // other name gives null, whereas Android also returns managers for many other
                    // names, such as clipboard or connectivity.
                    s = name switch
                    {
                        Android.Content.Context.VibratorService => new Vibrator(),
                        Android.Content.Context.NotificationService => new NotificationManager(),
                        Android.Content.Context.InputMethodService => new Android.Views.InputMethods.InputMethodManager(),
                        _ => null
                    };
                    if (s != null) services[name] = s;
                }
                return s;
            }
        }

        /// <summary>The screen after the device has settled; shown events are listed once.</summary>
        public string Screen()
        {
            WaitIdle();
            return Run(() => Render(true));
        }

        string Render(bool consume)
        {
            var sb = new StringBuilder();
            var top = ActivityManager.Top;
            if (ActivityManager.InBackground || top == null)
                sb.AppendLine(top == null ? "== (home screen: the app is not running) ==" : "== (home screen: " + top.Activity.GetType().Name + " in the background) ==");
            else
            {
                sb.AppendLine("== " + top.Activity.GetType().Name + " ==");
                foreach (var root in Roots(top.Activity)) Print(sb, root, 0);
                foreach (var d in top.Activity.Dialogs.Concat(ActivityManager.LooseDialogs).Where(d => d.IsShowing))
                {
                    sb.AppendLine("-- dialog" + (d.StandInTitle != null ? ": " + d.StandInTitle : "") + " --");
                    if (d.StandInMessage != null) sb.AppendLine("  " + d.StandInMessage);
                    var buttons = d.StandInButtons.ToList();
                    if (buttons.Count > 0) sb.AppendLine("  " + string.Join(" ", buttons.Select(b => "[" + b + "]")));
                }
            }
            if (ActivityManager.Pending != null)
                sb.AppendLine("-- waiting for pick: " + (ActivityManager.Pending.Camera ? "camera" : "gallery/files") + " (pick PATH, back cancels) --");
            lock (events)
            {
                foreach (var e in unseen) sb.AppendLine("* " + e);
                if (consume) unseen.Clear();
            }
            return sb.ToString();
        }

        static void Print(StringBuilder sb, View v, int depth)
        {
            if (v.Visibility == ViewStates.Gone || (v.LayoutParameters != null && v.LayoutParameters.Width == 0 && v.LayoutParameters.Height == 0)) return;
            var text = v.StandInText;
            var check = v.StandInChecked;
            var row = v.Parent is Android.Support.V7.Widget.RecyclerView list ? "#" + list.StandInChildren.ToList().IndexOf(v) : null;
            var drawable = v.StandInBackground; // "@drawable/NAME" or a colour the app set, "#RRGGBB"
            bool shown = v.StandInName != null || row != null || !string.IsNullOrEmpty(text) || check != null;
            if (shown)
            {
                var line = new StringBuilder(new string(' ', depth * 2));
                line.Append(row ?? v.StandInName ?? "-").Append(' ').Append(v.GetType().Name);
                if (!string.IsNullOrEmpty(text))
                {
                    var lines = text.Split('\n');
                    line.Append(" \"").Append(lines[0]).Append('"');
                    foreach (var more in lines.Skip(1)) line.Append('\n').Append(new string(' ', depth * 2 + 4)).Append('"').Append(more).Append('"');
                }
                if (check != null) line.Append(check.Value ? " [on]" : " [off]");
                if (drawable != null) line.Append(" [" + drawable + "]");
                if (v.Visibility == ViewStates.Invisible) line.Append(" [invisible]");
                if (!v.Enabled) line.Append(" [disabled]");
                sb.AppendLine(line.ToString());
            }
            foreach (var c in v.StandInChildren) Print(sb, c, shown ? depth + 1 : depth);
        }
    }
}
