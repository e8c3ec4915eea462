// Stand-in for Android's main thread (Android.OS.Looper): one queue of actions and timed actions
// that the thread which prepared the main looper runs. Device.BeginInvokeOnMainThread and
// Device.StartTimer post to it. The host runs it with Loop or RunUntil.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Android.OS
{
    public sealed class Looper
    {
        static Looper mainLooper;

        readonly object locker = new object();
        readonly List<(long due, long seq, Action action)> queue = new List<(long, long, Action)>();
        readonly Stopwatch clock = Stopwatch.StartNew();
        long sequence;
        bool quit;

        Looper(Thread thread)
        {
            Thread = thread;
        }

        public Thread Thread { get; private set; }

        public static Looper MainLooper => mainLooper;

        /// <summary>
        /// Makes the calling thread the main thread. A host that runs the app again in the same
        /// process hands the new main thread the queue as it stands, as Xamarin.Forms' own
        /// pending work (layout passes) lives on across runs.
        /// </summary>
        public static void PrepareMainLooper()
        {
            if (mainLooper == null)
                mainLooper = new Looper(Thread.CurrentThread);
            else
                mainLooper.Thread = Thread.CurrentThread;
        }

        public bool IsCurrentThread => Thread == Thread.CurrentThread;

        public void Post(Action action) => PostDelayed(action, 0);

        public void PostDelayed(Action action, long delayMillis)
        {
            lock (locker)
            {
                queue.Add((clock.ElapsedMilliseconds + Math.Max(0, delayMillis), sequence++, action));
                Monitor.PulseAll(locker);
            }
        }

        /// <summary>Runs the main queue until Quit.</summary>
        public static void Loop() => mainLooper.LoopForever();

        void LoopForever()
        {
            while (RunOne(Timeout.Infinite))
            {
            }
        }

        /// <summary>A looper of its own background thread (a HandlerThread).</summary>
        internal static Looper StartThread(string name)
        {
            var looper = new Looper(null);
            looper.Thread = new Thread(looper.LoopForever) { IsBackground = true, Name = name };
            looper.Thread.Start();
            return looper;
        }

        public void Quit()
        {
            lock (locker)
            {
                quit = true;
                Monitor.PulseAll(locker);
            }
        }

        /// <summary>
        /// Host hook: runs the queue until the condition holds (checked after each action) or the
        /// timeout passes; tells whether the condition holds.
        /// </summary>
        public bool RunUntil(Func<bool> condition, TimeSpan timeout)
        {
            var end = clock.ElapsedMilliseconds + (long)timeout.TotalMilliseconds;
            while (!condition())
            {
                long left = end - clock.ElapsedMilliseconds;
                if (left <= 0)
                    return false;
                RunOne((int)Math.Min(left, 20));
            }
            return true;
        }

        /// <summary>Runs the next due action, waiting up to waitMillis for one; false once quit.</summary>
        bool RunOne(int waitMillis)
        {
            Action action = null;
            lock (locker)
            {
                var end = waitMillis == Timeout.Infinite ? long.MaxValue : clock.ElapsedMilliseconds + waitMillis;
                while (!quit)
                {
                    long now = clock.ElapsedMilliseconds;
                    int next = -1;
                    for (int i = 0; i < queue.Count; i++)
                        if (next < 0 || queue[i].due < queue[next].due || (queue[i].due == queue[next].due && queue[i].seq < queue[next].seq))
                            next = i;
                    if (next >= 0 && queue[next].due <= now)
                    {
                        action = queue[next].action;
                        queue.RemoveAt(next);
                        break;
                    }
                    long wait = Math.Min(end, next >= 0 ? queue[next].due : long.MaxValue) - now;
                    if (wait <= 0)
                        return true;
                    Monitor.Wait(locker, (int)Math.Min(wait, int.MaxValue));
                }
                if (quit)
                    return false;
            }
            action();
            return true;
        }
    }

    public static class Environment
    {
        /// <summary>The stand-in tablet's shared storage: a folder under the local application data.</summary>
        public static Java.IO.File ExternalStorageDirectory
        {
            get
            {
                var path = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "sdcard");
                System.IO.Directory.CreateDirectory(path);
                return new Java.IO.File(path);
            }
        }
    }

    public class Bundle
    {
    }

    public enum BuildVersionCodes
    {
        O = 26,
        Q = 29,
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The stand-in tablet runs Android 10.</summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
        }
    }

    public class ParcelUuid
    {
        public Java.Util.UUID Uuid { get; private set; }

        public static ParcelUuid FromString(string uuid) => new ParcelUuid { Uuid = Java.Util.UUID.FromString(uuid) };
    }
}
