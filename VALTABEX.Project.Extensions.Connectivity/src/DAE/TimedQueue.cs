/*
 * Collects items and delivers them in batches. A timer fires every Interval milliseconds, takes
 * everything queued, clears the queue and passes the items as an array to the callback. Only the
 * EnqueueWithLock methods share the lock with the timer.
 */
using System.Collections.Generic;
using VALTABEX.Project.Extensions.Connectivity.Static;


namespace VALTABEX.Project.Extensions.Connectivity.DAE
{
	public class TimedQueue<T> : Queue<T>
	{
		public static readonly int StandardInterval = 1000;
		public static readonly int MinimumInterval = 200;
		public delegate void TimedQueueCallback( T[] QueueData ); 

		private readonly TimedQueueCallback _Callback;
		private readonly System.Timers.Timer _QueueTimer = new System.Timers.Timer();
		private readonly object _QueueLock = new object();


		public TimedQueue(TimedQueueCallback Callback, double Interval)
		{
			_Callback = Callback;
			_QueueTimer.Elapsed += new System.Timers.ElapsedEventHandler(_QueueTimer_Elapsed);
			// Intervals below 200 ms are raised to 200; for example, 50 becomes 200.
			_QueueTimer.Interval = System.Math.Max(Interval, MinimumInterval);
			_QueueTimer.Enabled = true;
		}
        public TimedQueue(TimedQueueCallback Callback) : this(Callback, StandardInterval)
        {
        }

        public bool EnqueueWithLock(T item)
        {
			try { 
			lock (_QueueLock)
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

		public bool EnqueueWithLock(T[] items)
		{
			try
			{
			lock (_QueueLock)
			{
				foreach (var item in items)
				{
					base.Enqueue(item);
				}
			}
			return true;
			}
			catch
			{
				return false;
			}
		}


		void _QueueTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
            // While the controller reports that it is stopping, ticks do nothing and items stay
            // queued.
            if (Globals.Controller.IsStopping)
                return;

            if (_Callback == null)
                return;

			try
			{
				T[] Datum = null;
				lock (_QueueLock)
				{
					// The snapshot and the clear happen under one lock, so each item is delivered
					// once. The callback runs after the lock is released, so enqueuers are not
					// blocked while it runs.
					if (this.Count > 0)
					{
						Datum = this.ToArray();
						this.Clear();
					}
				}
				if (Datum != null)
				{
					_Callback(Datum);
				}
			}
			catch (System.Exception ex)
			{
				DebugEngine.CreateLogEntry(ex.Message, System.Diagnostics.EventLogEntryType.Error);
			}
		}
	}
}
