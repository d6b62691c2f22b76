// Part of the host that stands in for the Android head (MainActivity) and the platform's
// renderers: the UI thread. A SynchronizationContext backed by a queue, pumped by whoever
// created it; await continuations, BeginInvokeOnMainThread and timers all come back here.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace CylaRen.Host.Platform
{
    public sealed class MainLoop : SynchronizationContext
    {
        private readonly BlockingCollection<KeyValuePair<SendOrPostCallback, object>> queue =
            new BlockingCollection<KeyValuePair<SendOrPostCallback, object>>();

        private int operations;

        public MainLoop()
        {
            ThreadId = Environment.CurrentManagedThreadId;
        }

        /// <summary>The managed id of the thread that pumps this loop.</summary>
        public int ThreadId { get; }

        /// <summary>Running async void methods (a Clicked handler still awaiting something).</summary>
        public int Operations
        {
            get { return Volatile.Read(ref operations); }
        }

        /// <summary>Exceptions thrown by work run on the loop, including async void handlers.</summary>
        public List<Exception> Errors { get; } = new List<Exception>();

        /// <summary>Other work that keeps the loop from being idle (timers, HTTP, animations).</summary>
        public Func<bool> IsBusy { get; set; }

        /// <summary>Whether pending async void work may be ignored (it waits on the user).</summary>
        public Func<bool> IsWaitingOnUser { get; set; }

        public bool IsOnLoopThread
        {
            get { return Environment.CurrentManagedThreadId == ThreadId; }
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            queue.Add(new KeyValuePair<SendOrPostCallback, object>(d, state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsOnLoopThread)
            {
                d(state);
                return;
            }

            using (var done = new ManualResetEventSlim())
            {
                Post(s =>
                {
                    try
                    {
                        d(s);
                    }
                    finally
                    {
                        done.Set();
                    }
                }, state);
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        public override void OperationStarted()
        {
            Interlocked.Increment(ref operations);
        }

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref operations);
        }

        /// <summary>Runs one queued item, waiting up to waitMs for one; false if none came.</summary>
        public bool RunOne(int waitMs)
        {
            KeyValuePair<SendOrPostCallback, object> work;
            if (!queue.TryTake(out work, waitMs))
            {
                return false;
            }

            try
            {
                work.Key(work.Value);
            }
            catch (Exception e)
            {
                Errors.Add(e);
            }

            return true;
        }

        /// <summary>Pumps until condition holds; false if timeoutMs passed first.</summary>
        public bool RunUntil(Func<bool> condition, int timeoutMs)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.ElapsedMilliseconds > timeoutMs)
                {
                    return false;
                }

                RunOne(5);
            }

            return true;
        }

        /// <summary>
        /// Pumps until nothing is queued, no async void handler runs (unless it waits on the
        /// user), nothing else is busy, and this has held for settleMs. False on timeout.
        /// </summary>
        public bool RunIdle(int settleMs, int timeoutMs)
        {
            var clock = Stopwatch.StartNew();
            long quietSince = -1;
            while (clock.ElapsedMilliseconds <= timeoutMs)
            {
                if (RunOne(0))
                {
                    quietSince = -1;
                    continue;
                }

                if (IsWorking())
                {
                    quietSince = -1;
                    RunOne(5);
                    continue;
                }

                if (quietSince < 0)
                {
                    quietSince = clock.ElapsedMilliseconds;
                }
                else if (clock.ElapsedMilliseconds - quietSince >= settleMs)
                {
                    return true;
                }

                RunOne(2);
            }

            return false;
        }

        private bool IsWorking()
        {
            bool waitingOnUser = IsWaitingOnUser != null && IsWaitingOnUser();
            if (Operations > 0 && !waitingOnUser)
            {
                return true;
            }

            return IsBusy != null && IsBusy();
        }
    }
}
