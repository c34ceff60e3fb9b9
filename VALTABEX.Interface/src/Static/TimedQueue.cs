/*
 * Batches items into a queue. Producers add items through EnqueueWithLock under a private lock. A
 * System.Timers timer periodically copies everything queued into an array, clears the queue, and
 * hands the array to the callback outside the lock. The timer starts in the constructor and fires
 * until Dispose, and callback exceptions are logged rather than rethrown.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using System.Diagnostics;

namespace VALTABEX.Interface.Static
{
    public class TimedQueue<T> : Queue<T>, IDisposable
    {
        public delegate void TimedQueueCallback(T[] QueueData);

        public static readonly Int32 StandardInterval = 1000;
        public static readonly Int32 MinimumInterval = 200;

        private readonly TimedQueueCallback _Callback;
        private readonly Timer _QueueTimer = new Timer();
        private readonly Object _QueueLock = new Object();

        public TimedQueue(TimedQueueCallback Callback, Double Interval)
        {
            this._Callback = Callback;
            this._QueueTimer.Elapsed += this._QueueTimer_Elapsed;
            // Intervals below 200 ms are raised to 200. For example, 50 becomes 200 and 1500 stays
            // 1500.
            this._QueueTimer.Interval = Math.Max(Interval, MinimumInterval);
            this._QueueTimer.Enabled = true;
        }

        public TimedQueue(TimedQueueCallback Callback)
            : this(Callback, StandardInterval)
        {
        }

        /// <summary>
        /// Stops the timer and releases it; no further callbacks fire afterwards.
        /// </summary>
        public void Dispose()
        {
            this._QueueTimer.Stop();
            this._QueueTimer.Elapsed -= this._QueueTimer_Elapsed;
            this._QueueTimer.Dispose();
        }

        /// <summary>
        /// Only these overloads take _QueueLock; the inherited Enqueue does not.
        /// </summary>
        public Boolean EnqueueWithLock(T item)
        {
            try
            {
                lock (this._QueueLock)
                {
                    base.Enqueue(item);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Adds all items in one locked section, so a tick sees either none or all of them. Returns
        /// false if an exception is thrown, for example on a null array.
        /// </summary>
        public Boolean EnqueueWithLock(T[] items)
        {
            try
            {
                lock (this._QueueLock)
                {
                    foreach (T item in items)
                        base.Enqueue(item);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        private void _QueueTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (this._Callback == null)
                return;
            try
            {
                T[] queue = null;
                lock (this._QueueLock)
                {
                    if (this.Count > 0)
                    {
                        // Copying and clearing under the same lock keeps items enqueued in between
                        // from being lost or delivered twice.
                        queue = this.ToArray();
                        this.Clear();
                    }
                }

                if (queue != null)
                {
                    // Runs outside the lock so producers are not blocked during the callback.
                    // Empty ticks skip it.
                    this._Callback(queue);
                }
            }
            catch (Exception ex)
            { DebugEngine.CreateLogEntry(ex.Message, EventLogEntryType.Error); }
        }
    }
}
