/*
 * Counts events per elapsed second since construction and keeps the counts for the most recent
 * Capacity seconds. A one-second timer advances TotalSeconds and opens a zero slot for each new
 * second, dropping the oldest slot once more than Capacity are kept. Pulse adds one to the current
 * second's slot on a thread-pool task. Readers take the same lock and report the last completed
 * second, any stored second, or the average over the stored slots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VALTABEX.Project.Extensions.Connectivity.DAE
{
    public class PulseCounter
    {
        private object _PulseLock = new object();
        private System.DateTime _StartTime = System.DateTime.Now;

        public PulseCounter(string identifier, int capacity)
        {
            Identifier = identifier;
            Capacity = capacity;
            Logging = true;
            // Slot 0 is seeded so pulses arriving before the first tick have a slot to count into.
            _PulseCounters = new Dictionary<int, int>(capacity + 1);
            _PulseCounters[0] = 0;
            _PulseCountersKeys = new Queue<int>(capacity + 1);
            _PulseCountersKeys.Enqueue(0);
            _PulseTimer = new System.Timers.Timer(1000);
            _PulseTimer.Elapsed += new System.Timers.ElapsedEventHandler(_PulseTimer_Elapsed);
            _PulseTimer.Enabled = true;
        }

        void _PulseTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            lock (_PulseLock)
            {
                TimeSpan ts = DateTime.Now - _StartTime;
                // Example: 2.7 s after start gives second 2. A tick that lands in the same second
                // as the previous one finds the slot already present and changes nothing.
                int second = (int)Math.Floor(ts.TotalSeconds);
                TotalSeconds = second;
                if (!_PulseCounters.ContainsKey(second))
                {
                    _PulseCounters[second] = 0;
                    _PulseCountersKeys.Enqueue(second);
                    // Example with Capacity 3: slots 0, 1 and 2 are kept, and opening second 3
                    // removes second 0.
                    while (_PulseCountersKeys.Count > this.Capacity)
                    {
                        int TossSecond = _PulseCountersKeys.Dequeue();
                        _PulseCounters.Remove(TossSecond);
                    }
                }
            }
            // On every tick while Logging is on, writes the previous whole second's count to debug
            // output.
            if (Logging)
                System.Diagnostics.Debug.WriteLine($"PC:{Identifier}#{System.DateTime.Now} = {LastPulseCount}");
        }

        /// <summary>
        /// Assumes the current second's slot exists; Reset seeds it again so the lookup finds it.
        /// </summary>
        private void pulseWorker()
        {
            lock (_PulseLock)
            {
                _PulseCounters[TotalSeconds] = _PulseCounters[TotalSeconds] + 1;
            }
        }

        private Dictionary<int, int> _PulseCounters;
        private Queue<int> _PulseCountersKeys;
        private System.Timers.Timer _PulseTimer;

        public string Identifier { get; private set; }
        public int Capacity { get; set; }
        public bool Logging { get; set; }
        public int TotalSeconds { get; private set; }

        public void Pulse()
        {
            Task.Run(() => pulseWorker());
        }

        public int LastPulseCount
        {
            get
            {
                lock (_PulseLock)
                {
                    // The current second is still counting, so the last complete one is reported;
                    // if no slot exists for it, the result is 0.
                    int lastSecond = TotalSeconds - 1;
                    return _PulseCounters.ContainsKey(lastSecond) ? _PulseCounters[lastSecond] : 0;
                }
            }
        }

        public int GetPulseCount(int second)
        {
            lock (_PulseLock)
            {
                return _PulseCounters.ContainsKey(second) ? _PulseCounters[second] : 0;
            }
        }

        public double GetAveragePulse()
        {
            double avePulse;
            lock (_PulseLock)
            {
                // Includes the still-counting current second; returns 0 on an empty dictionary.
                avePulse = _PulseCounters.Count == 0 ? 0 : _PulseCounters.Average(pc => pc.Value);
            }
            return avePulse;
        }

        public void Reset()
        {
            lock (_PulseLock)
            {
                this._PulseCounters.Clear();
                this._PulseCountersKeys.Clear();
                this._PulseCounters[TotalSeconds] = 0;
                this._PulseCountersKeys.Enqueue(TotalSeconds);
            }
        }

    }
}
