// Stand-in for Android.OS (Mono.Android): the main looper (the UI thread), Bundle and Build, as the device sets them.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
    /// <summary>
    /// Saved instance state handed to OnCreate; the device always starts fresh, so it stays empty.
    /// </summary>
    public class Bundle
    {
    }

    public interface IBinder
    {
    }

    public enum BuildVersionCodes
    {
        Honeycomb = 11,
        IceCreamSandwich = 14,
        Lollipop = 21,
        P = 28,
    }

    /// <summary>
    /// What the device says about itself: its model name and the Android version it runs.
    /// </summary>
    public static class Build
    {
        public static string Model { get; internal set; } = "Generic Tablet";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt { get; internal set; } = BuildVersionCodes.P;
        }
    }

    /// <summary>
    /// The main looper: one dedicated thread running posted work in order, as Android's UI thread
    /// does. It carries a SynchronizationContext so awaits on it come back to it. Work that throws
    /// is reported (as Android's "FATAL EXCEPTION: main") and the loop goes on.
    /// </summary>
    public sealed class Looper
    {
        private static readonly Lazy<Looper> Main = new Lazy<Looper>(() => new Looper());

        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly Thread _thread;
        private readonly List<Action> _idleHandlers = new List<Action>();
        private int _pending;
        private long _lastActivityTicks = DateTime.UtcNow.Ticks;

        private Looper()
        {
            _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        public static Looper MainLooper => Main.Value;

        public Thread Thread => _thread;

        public bool IsCurrentThread => Thread.CurrentThread == _thread;

        public void Post(Action action)
        {
            Interlocked.Increment(ref _pending);
            _queue.Add(action);
        }

        /// <summary>
        /// Runs the action on the looper and waits for it; exceptions come back to the caller.
        /// </summary>
        public void Send(Action action)
        {
            Send<object>(() => { action(); return null; });
        }

        public T Send<T>(Func<T> func)
        {
            if (IsCurrentThread)
                return func();

            T result = default(T);
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try
                    {
                        result = func();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
            if (error != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }

        /// <summary>
        /// Handlers run each time the queue empties (Android's MessageQueue.IdleHandler).
        /// </summary>
        public void AddIdleHandler(Action handler)
        {
            lock (_idleHandlers)
                _idleHandlers.Add(handler);
        }

        /// <summary>
        /// Waits until no work has run for the quiet time, or until max has passed; returns
        /// whether it settled.
        /// </summary>
        public bool WaitIdle(TimeSpan quiet, TimeSpan max)
        {
            var end = DateTime.UtcNow + max;
            while (DateTime.UtcNow < end)
            {
                if (Volatile.Read(ref _pending) == 0 &&
                    DateTime.UtcNow.Ticks - Interlocked.Read(ref _lastActivityTicks) >= quiet.Ticks)
                    return true;
                Thread.Sleep(20);
            }
            return false;
        }

        private void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                Run(action);
                Interlocked.Decrement(ref _pending);
                if (Volatile.Read(ref _pending) == 0)
                {
                    Action[] handlers;
                    lock (_idleHandlers)
                        handlers = _idleHandlers.ToArray();
                    foreach (var handler in handlers)
                        Run(handler);
                }
                Interlocked.Exchange(ref _lastActivityTicks, DateTime.UtcNow.Ticks);
            }
        }

        private void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("E/AndroidRuntime: FATAL EXCEPTION: main");
                Console.Error.WriteLine(e);
            }
        }

        private sealed class LooperSynchronizationContext : SynchronizationContext
        {
            private readonly Looper _looper;

            public LooperSynchronizationContext(Looper looper)
            {
                _looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state) => _looper.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => _looper.Send(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
