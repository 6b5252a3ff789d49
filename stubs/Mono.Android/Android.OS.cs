// Stand-in for Android.OS of Mono.Android: the main looper (the phone's UI thread queue), Bundle, Build, PowerManager.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
    /// <summary>
    /// The main thread's message queue. Until a program calls <see cref="PrepareMainLooper"/> there is no looping
    /// thread and posted work runs at once on the caller's thread (tests); after it, posts from any thread queue up
    /// and run when the main thread pumps them, and awaits on the main thread come back to it.
    /// </summary>
    public sealed class Looper
    {
        private static readonly Queue<Action> _queue = new Queue<Action>();
        private static int _mainThreadId = -1;

        public static Looper MainLooper { get; } = new Looper();

        public static bool IsMainThread => _mainThreadId == -1 || Environment.CurrentManagedThreadId == _mainThreadId;

        public static void PrepareMainLooper()
        {
            _mainThreadId = Environment.CurrentManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(new MainContext());
        }

        public static void Post(Action action)
        {
            if (_mainThreadId == -1)
            {
                action();
                return;
            }

            lock (_queue)
            {
                _queue.Enqueue(action);
                Monitor.PulseAll(_queue);
            }
        }

        /// <summary>Runs what is queued now (and what that queues); true when something ran.</summary>
        public static bool RunPending()
        {
            bool ran = false;
            while (true)
            {
                Action next;
                lock (_queue)
                {
                    if (_queue.Count == 0)
                        return ran;
                    next = _queue.Dequeue();
                }

                ran = true;
                next();
            }
        }

        /// <summary>Pumps until nothing has been posted for <paramref name="quietMs"/>, or <paramref name="maxMs"/> passed.</summary>
        public static void Pump(int quietMs = 300, int maxMs = 20000, Action<Exception> onError = null)
        {
            var end = DateTime.UtcNow.AddMilliseconds(maxMs);
            var quietEnd = DateTime.UtcNow.AddMilliseconds(quietMs);
            while (DateTime.UtcNow < end && DateTime.UtcNow < quietEnd)
            {
                bool ran;
                try
                {
                    ran = RunPending();
                }
                catch (Exception e) when (onError != null)
                {
                    onError(e);
                    ran = true;
                }

                if (ran)
                    quietEnd = DateTime.UtcNow.AddMilliseconds(quietMs);
                lock (_queue)
                {
                    if (_queue.Count == 0)
                        Monitor.Wait(_queue, 20);
                }
            }
        }

        private sealed class MainContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Looper.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread)
                    d(state);
                else
                    using (var done = new ManualResetEventSlim())
                    {
                        Looper.Post(() => { try { d(state); } finally { done.Set(); } });
                        done.Wait();
                    }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    /// <summary>Saved instance state; the stand-in keeps none.</summary>
    public class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public bool IsEmpty => Values.Count == 0;

        public bool ContainsKey(string key) => Values.ContainsKey(key);

        public object Get(string key) => Values.TryGetValue(key, out var v) ? v : null;
    }

    public enum BuildVersionCodes
    {
        O = 26,
        R = 30,
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The phone's API level; settable by the program that plays the phone.</summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.R;
        }
    }

    public interface IBinder
    {
    }

    [Flags]
    public enum WakeLockFlags
    {
        Partial = 1,
    }

    public class PowerManager : Java.Lang.Object
    {
        /// <summary>Packages the user exempted from battery optimisation (none on a fresh install).</summary>
        public HashSet<string> IgnoringBatteryOptimizations { get; } = new HashSet<string>();

        public bool IsIgnoringBatteryOptimizations(string packageName) => IgnoringBatteryOptimizations.Contains(packageName);

        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock(levelAndFlags, tag);

        /// <summary>A reference-counted wake lock, as Android's: releasing it when not held throws.</summary>
        public class WakeLock : Java.Lang.Object
        {
            private int _count;

            internal WakeLock(WakeLockFlags flags, string tag)
            {
                Flags = flags;
                Tag = tag;
            }

            public WakeLockFlags Flags { get; }

            public string Tag { get; }

            public bool IsHeld => _count > 0;

            public void Acquire() => _count++;

            public void Release()
            {
                if (_count == 0)
                    throw new Java.Lang.Throwable("WakeLock under-locked " + Tag);
                _count--;
            }
        }
    }
}
