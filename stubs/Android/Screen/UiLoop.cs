// Part of the Android stand-in's device screen: the phone's UI thread, a single-threaded
// SynchronizationContext loop that also tracks whether the app is idle.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Android
{
    sealed class UiLoop : SynchronizationContext
    {
        readonly object gate = new object();
        readonly Queue<(SendOrPostCallback callback, object state, bool quiet)> queue = new();
        readonly List<long> operations = new List<long>();
        readonly Thread thread;
        bool stopped, running;
        long lastActivity = Environment.TickCount64;

        public UiLoop(Action<Exception> crashed)
        {
            Crashed = crashed;
            thread = new Thread(Loop) { IsBackground = true, Name = "UI thread" };
            thread.Start();
        }

        Action<Exception> Crashed { get; }

        public bool IsUiThread => Thread.CurrentThread == thread;

        public override SynchronizationContext CreateCopy() => this;

        public override void Post(SendOrPostCallback d, object state) => Enqueue(d, state, false);

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

        /// <summary>async void methods report their start and end here: while one runs, the app is busy.</summary>
        public override void OperationStarted()
        {
            lock (gate) operations.Add(Environment.TickCount64);
        }

        public override void OperationCompleted()
        {
            lock (gate)
            {
                if (operations.Count > 0) operations.RemoveAt(operations.Count - 1);
            }
        }

        void Enqueue(SendOrPostCallback d, object state, bool quiet)
        {
            lock (gate)
            {
                if (stopped) return;
                queue.Enqueue((d, state, quiet));
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>Runs the action on the UI thread and waits for it; exceptions come back to the caller.</summary>
        public T Invoke<T>(Func<T> func, bool quiet = false)
        {
            if (IsUiThread) return func();
            T result = default;
            ExceptionDispatchInfo error = null;
            using var done = new ManualResetEventSlim();
            Enqueue(_ =>
            {
                try { result = func(); }
                catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                finally { done.Set(); }
            }, null, quiet);
            while (!done.Wait(100))
            {
                lock (gate)
                {
                    if (stopped && !running && queue.Count == 0) throw new InvalidOperationException("The device screen has stopped.");
                }
            }

            error?.Throw();
            return result;
        }

        public void Invoke(Action action, bool quiet = false) => Invoke(() => { action(); return true; }, quiet);

        /// <summary>Counts as UI activity now (idle waits start over).</summary>
        public void Touch()
        {
            lock (gate) lastActivity = Environment.TickCount64;
        }

        /// <summary>
        /// Idle: nothing queued or running, nothing ran for <paramref name="settle"/>, and no async void
        /// work younger than <paramref name="busyTimeout"/> still open (unless the user is being asked).
        /// </summary>
        public bool IsIdle(TimeSpan settle, TimeSpan busyTimeout, bool waitingForUser)
        {
            lock (gate)
            {
                var now = Environment.TickCount64;
                if (queue.Count > 0 || running || now - lastActivity < settle.TotalMilliseconds) return false;
                return waitingForUser || !operations.Any(started => now - started < busyTimeout.TotalMilliseconds);
            }
        }

        public void Stop()
        {
            lock (gate)
            {
                stopped = true;
                Monitor.PulseAll(gate);
            }

            if (!IsUiThread) thread.Join(TimeSpan.FromSeconds(5));
        }

        void Loop()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                (SendOrPostCallback callback, object state, bool quiet) item;
                lock (gate)
                {
                    while (queue.Count == 0 && !stopped) Monitor.Wait(gate);
                    if (queue.Count == 0) return;
                    item = queue.Dequeue();
                    running = true;
                }

                try
                {
                    item.callback(item.state);
                }
                catch (Exception e)
                {
                    Crashed(e);
                }
                finally
                {
                    lock (gate)
                    {
                        running = false;
                        if (!item.quiet) lastActivity = Environment.TickCount64;
                    }
                }
            }
        }
    }
}
