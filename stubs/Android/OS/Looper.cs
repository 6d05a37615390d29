// Stands in for Android.OS.Looper/Handler/Bundle of Mono.Android: the device's single UI thread, a
// message queue with delayed messages and a SynchronizationContext so awaits resume on it.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
    public sealed class Looper
    {
        static Looper main;
        readonly object gate = new object();
        readonly List<(DateTime due, long seq, Action action)> queue = new List<(DateTime, long, Action)>();
        long seq;
        readonly Thread thread;

        public static Looper MainLooper
        {
            get
            {
                if (main == null) Interlocked.CompareExchange(ref main, new Looper(), null);
                return main;
            }
        }

        public static Looper MyLooper() => Thread.CurrentThread == MainLooper.thread ? MainLooper : null;

        Looper()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public Thread Thread => thread;

        public bool IsCurrentThread => Thread.CurrentThread == thread;

        /// <summary>Time the last message finished running (for idle detection).</summary>
        public DateTime LastActivity { get; private set; } = DateTime.UtcNow;

        /// <summary>True while a message is running or one is due now.</summary>
        public bool Busy
        {
            get
            {
                lock (gate) return running || (queue.Count > 0 && queue[0].due <= DateTime.UtcNow);
            }
        }

        /// <summary>When the next queued message is due (DateTime.MaxValue when none).</summary>
        public DateTime NextDue
        {
            get { lock (gate) return queue.Count > 0 ? queue[0].due : DateTime.MaxValue; }
        }

        bool running;

        /// <summary>async void methods begun on the UI thread that have not finished.</summary>
        internal int Operations;

        public int PendingOperations => Volatile.Read(ref Operations);

        public Exception LastError { get; private set; }

        public event Action<Exception> UnhandledException;

        internal void Post(Action action, TimeSpan delay)
        {
            lock (gate)
            {
                var item = (DateTime.UtcNow + delay, seq++, action);
                int i = queue.Count;
                while (i > 0 && queue[i - 1].due > item.Item1) i--;
                queue.Insert(i, item);
                Monitor.PulseAll(gate);
            }
        }

        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
            while (true)
            {
                Action action;
                lock (gate)
                {
                    while (true)
                    {
                        if (queue.Count > 0)
                        {
                            var wait = queue[0].due - DateTime.UtcNow;
                            if (wait <= TimeSpan.Zero) break;
                            Monitor.Wait(gate, wait > TimeSpan.FromSeconds(1) ? TimeSpan.FromSeconds(1) : wait);
                        }
                        else Monitor.Wait(gate, 1000);
                    }
                    action = queue[0].action;
                    queue.RemoveAt(0);
                    running = true;
                }
                try { action(); }
                catch (Exception e)
                {
                    LastError = e;
                    System.Console.Error.WriteLine("Unhandled exception on the UI thread: " + e);
                    UnhandledException?.Invoke(e);
                }
                finally
                {
                    lock (gate) { running = false; LastActivity = DateTime.UtcNow; }
                }
            }
        }
    }

    /// <summary>Posts continuations to the looper, like Android's UI SynchronizationContext.</summary>
    public sealed class LooperSynchronizationContext : SynchronizationContext
    {
        readonly Looper looper;

        public LooperSynchronizationContext(Looper looper) { this.looper = looper; }

        public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state), TimeSpan.Zero);

        public override void Send(SendOrPostCallback d, object state)
        {
            if (looper.IsCurrentThread) { d(state); return; }
            using (var done = new ManualResetEventSlim())
            {
                Exception error = null;
                looper.Post(() => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } }, TimeSpan.Zero);
                done.Wait();
                if (error != null) throw error;
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        // async void methods started on the UI thread count as outstanding work until they end.
        public override void OperationStarted() => Interlocked.Increment(ref looper.Operations);

        public override void OperationCompleted() => Interlocked.Decrement(ref looper.Operations);
    }

    public class Handler : Java.Lang.Object
    {
        readonly Looper looper;

        public Handler() : this(Looper.MyLooper() ?? Looper.MainLooper) { }

        public Handler(Looper looper) { this.looper = looper; }

        public bool Post(Action action) { looper.Post(action, TimeSpan.Zero); return true; }

        public bool PostDelayed(Action action, long delayMillis) { looper.Post(action, TimeSpan.FromMilliseconds(delayMillis)); return true; }
    }

    /// <summary>Saved instance state; the device never kills activities, so none is ever handed back.</summary>
    public class Bundle : Java.Lang.Object
    {
    }
}
