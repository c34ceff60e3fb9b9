/*
 * Collects items and, on a repeating timer, drains everything present into an array that it hands
 * to a callback. Array enqueues and the drain share LockHandle, so a batch moves out as a whole.
 * The callback runs outside the lock on the timer thread. Disposal stops the timer and drops the
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace ExtDirectStack.Tools
{
    public class TimedQueue<T> : Queue<T>, IDisposable
    {
        public readonly object LockHandle = new object();
        private System.Timers.Timer _QueueTimer = new System.Timers.Timer();
        private TimedQueueCallback _Callback = null;

        public TimedQueue(TimedQueueCallback Callback, double Interval)
        {
            _Callback = Callback;

            _QueueTimer.Elapsed += new ElapsedEventHandler(_QueueTimer_Elapsed);
            // Intervals below 500 ms are raised to 500: a request for 200 gives 500, and 1000
            // stays 1000. The timer repeats because AutoReset keeps its default of true.
            _QueueTimer.Interval = Math.Max(Interval, 500);
            _QueueTimer.Enabled = true;
        }

        public TimedQueue(TimedQueueCallback Callback)
            : this(Callback, 1000)
        { }

        /// <summary>
        /// Adds the whole array under LockHandle, so a drain sees either none of it or all of it.
        /// </summary>
        public void Enqueue(T[] items)
        {
            lock (LockHandle)
            {
                foreach (var item in items)
                    this.Enqueue(item);
            }
        }


        /// <summary>
        /// Count is read once under the lock and exactly that many items are dequeued. An empty
        /// queue leads to no callback call.
        /// </summary>
        void _QueueTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (_Callback != null)
            {
                T[] queueData = null;

                lock (LockHandle)
                {
                    if (this.Count > 0)
                    {
                        queueData = new T[this.Count];
                        for (var i = 0; i < queueData.Length; i++)
                            queueData[i] = this.Dequeue();
                    }
                }

                // Called after the lock is released, so other threads can keep enqueuing while the
                // callback runs.
                if (queueData != null)
                    _Callback(queueData);
            }
        }


        public delegate void TimedQueueCallback(T[] QueueData);
        #region IDisposable implementation
        private bool disposed = false;

        private void Dispose(bool disposing)
        {
            if (disposed) return;
            if (disposing)
            {
                try
                {
                    _QueueTimer.Enabled = false;
                    _QueueTimer.Stop();
                    _QueueTimer.Elapsed -= _QueueTimer_Elapsed;
                    _QueueTimer.Dispose();
                    _QueueTimer = null;
                    _Callback = null;
                }
                catch (Exception e)
                {
                    DebugHandler.Cle(e.Message, System.Diagnostics.EventLogEntryType.Error);
                }
            }

            disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
