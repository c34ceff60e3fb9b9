/*
 * Keeps a static pool of sessions keyed by GUID string, guarded by locking the pool itself; each
 * session expires three minutes after creation unless renewed. Each session owns three one-shot
 * timers: two fire before expiry to queue a renew-request event, and one removes the session from
 * the pool, raises OnSessionRemoved and disposes it. Events for a session, whether queued singly,
 * in batches or broadcast to every pooled session, go through a lazily created TimedQueue. The
 * queue hands them back in batches, which are passed on to OnNewEventsAvailable subscribers.
 * Sessions are built only through CreateSession, and RenewSession restarts all three timers.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using ExtDirectStack.Tools;

namespace ExtDirectStack
{
    public class Session2 : IDisposable
    {
        /// <summary>
        /// Raised on the TimedQueue timer thread with each drained batch; handlers run while this
        /// session's lock is held, so EnqueueEvents on the same session waits until they return.
        /// </summary>
        public delegate void NewEventsAvailable(object sender, ExtDirectEvent[] events);
        public event NewEventsAvailable OnNewEventsAvailable;


        /// <summary>
        /// Every live session, keyed by ID; every read and write of it locks on the dictionary
        /// itself.
        /// </summary>
        private static Dictionary<string, Session2> _SessionPool = new Dictionary<string, Session2>();
        /// <summary>
        /// Session lifetime of 3 minutes (180000 ms); the constructor derives all three timer
        /// intervals from it.
        /// </summary>
        private static TimeSpan TTL = new TimeSpan(0, 3, 0);
        public delegate void SessionRemoved(Session2 session);
        /// <summary>
        /// Raised by RemoveSession after the session has left the pool but before it is disposed,
        /// so handlers can still read its ID and Data.
        /// </summary>
        public static event SessionRemoved OnSessionRemoved;


        /// <summary>
        /// Fixed when the instance is built and used as the pool key.
        /// </summary>
        private readonly String _ID = Guid.NewGuid().ToString();
        public String ID
        {
            get { return _ID; }
        }


        private System.Timers.Timer _RenewSessionNotifyTimer = new System.Timers.Timer();
        private System.Timers.Timer _SecondRenewSessionNotifyTimer = new System.Timers.Timer();
        private System.Timers.Timer _RemoveSessionTimer = new System.Timers.Timer();
        /// <summary>
        /// Created on first use through EventQueue and may stay null, which Dispose checks.
        /// </summary>
        private TimedQueue<ExtDirectEvent> _EventQueue;
        /// <summary>
        /// Serialises EnqueueEvents, which tests the disposed flag, against the delivery of batches
        /// to handlers.
        /// </summary>
        private object _LockHandle = new object();
        public Dictionary<string, object> Data { get; private set; }

        /// <summary>
        /// Set to false only by the expiry timer handler.
        /// </summary>
        private bool _Valid = true;
        private bool disposed = false;

        public bool IsValid
        {
            get { return _Valid; }
        }

        #region Constructors

        /// <summary>
        /// Registers the session in the pool before the timers start, so it can be found by ID at
        /// once. AutoReset is false, so each timer fires once per start.
        /// </summary>
        private Session2()
        {
            this.Data = new Dictionary<string, object>();

            AddSession(this);

            _RemoveSessionTimer.AutoReset = false;
            // 180000 ms: the session is removed if this elapses without a renewal.
            _RemoveSessionTimer.Interval = Session2.TTL.TotalMilliseconds;
            _RemoveSessionTimer.Elapsed += new ElapsedEventHandler(_RemoveSessionTimer_Elapsed);

            _RenewSessionNotifyTimer.AutoReset = false;
            // 180000 - 60000 = 120000 ms, so the first renew request comes one minute before
            // expiry.
            _RenewSessionNotifyTimer.Interval = Session2.TTL.TotalMilliseconds - 60 * 1000;
            _RenewSessionNotifyTimer.Elapsed += new ElapsedEventHandler(_RenewSessionNotifyTimer_Elapsed);
            _RenewSessionNotifyTimer.Start();

            _SecondRenewSessionNotifyTimer.AutoReset = false;
            // 180000 - 3000 = 177000 ms, a second renew request three seconds before expiry.
            _SecondRenewSessionNotifyTimer.Interval = Session2.TTL.TotalMilliseconds - 3 * 1000;
            _SecondRenewSessionNotifyTimer.Elapsed += new ElapsedEventHandler(_RenewSessionNotifyTimer_Elapsed);
            _SecondRenewSessionNotifyTimer.Start();

            _RemoveSessionTimer.Start();

            Console.WriteLine("Session created: " + this.ID);
        }

        #endregion

        #region TimingEvents

        /// <summary>
        /// Shared by both renew timers.
        /// </summary>
        void _RenewSessionNotifyTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            SendRenewMessage();
        }

        /// <summary>
        /// Runs on a timer thread. RemoveSession then raises OnSessionRemoved and disposes this
        /// session, which unhooks and stops all three timers.
        /// </summary>
        private void _RemoveSessionTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _Valid = false;
            Session2.RemoveSession(this.ID);
            DebugHandler.Cle(String.Format("Session {0} removed!", this.ID), System.Diagnostics.EventLogEntryType.Information);
        }
        #endregion

        #region Events
        /// <summary>
        /// Asks for a 200 ms interval, which TimedQueue raises to its 500 ms minimum, so batches
        /// arrive at most every half second.
        /// </summary>
        private TimedQueue<ExtDirectEvent> EventQueue
        {
            get
            {
                if (_EventQueue == null)
                {
                    _EventQueue = new TimedQueue<ExtDirectEvent>(OnTimedQueueNewData, 200);
                }
                return _EventQueue;
            }
        }
        private void OnTimedQueueNewData(ExtDirectEvent[] events)
        {
            RaiseOnNewEventsAvailable(events);
        }

        private void RaiseOnNewEventsAvailable(ExtDirectEvent[] events)
        {
            lock (_LockHandle)
            {
                var handler = OnNewEventsAvailable;
                if (handler != null)
                {
                    handler(this, events);
                }
            }
        }

        private static void RaiseOnSessionRemoved(Session2 session)
        {
            var handler = Session2.OnSessionRemoved;
            if (handler != null)
            {
                handler(session);
            }
        }

        /// <summary>
        /// Once the session is disposed the events are dropped without notice. Otherwise they wait
        /// until the next queue tick delivers them as one batch.
        /// </summary>
        public void EnqueueEvents(ExtDirectEvent[] events)
        {
            lock (_LockHandle)
            {
                if (!disposed)
                {
                    EventQueue.Enqueue(events);
                }
            }
        }

        public void EnqueueEvent(ExtDirectEvent @event)
        {
            this.EnqueueEvents(new[] { @event });
        }

        /// <summary>
        /// Runs twice per TTL window unless RenewSession restarts the timers first; the event is
        /// queued like any other and arrives with the next batch.
        /// </summary>
        private void SendRenewMessage()
        {
            this.EnqueueEvent(new ExtDirectEvent("de.norretor.global.Session.renewRequest", true));
            DebugHandler.Cle(String.Format("Renew message for Session {0} enqued!", this.ID), System.Diagnostics.EventLogEntryType.Information);
        }

        #endregion

        #region IDisposable implementation

        /// <summary>
        /// Detaches subscribers, disposes the event queue, and unhooks, stops and releases the
        /// three timers. Any exception is logged, and the instance is still marked disposed
        /// afterwards.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposed)
                return;
            if (disposing)
            {
                try
                {
                    OnNewEventsAvailable = null;

                    if (this._EventQueue != null)
                        this._EventQueue.Dispose();


                    // Free any other managed objects here. 
                    _RemoveSessionTimer.Elapsed -= _RemoveSessionTimer_Elapsed;
                    _RemoveSessionTimer.Enabled = false;
                    _RemoveSessionTimer.Stop();
                    _RemoveSessionTimer.Dispose();
                    _RemoveSessionTimer = null;


                    _RenewSessionNotifyTimer.Elapsed -= _RenewSessionNotifyTimer_Elapsed;
                    _RenewSessionNotifyTimer.Enabled = false;
                    _RenewSessionNotifyTimer.Stop();
                    _RenewSessionNotifyTimer.Dispose();
                    _RenewSessionNotifyTimer = null;


                    _SecondRenewSessionNotifyTimer.Elapsed -= _RenewSessionNotifyTimer_Elapsed;
                    _SecondRenewSessionNotifyTimer.Enabled = false;
                    _SecondRenewSessionNotifyTimer.Stop();
                    _SecondRenewSessionNotifyTimer.Dispose();
                    _SecondRenewSessionNotifyTimer = null;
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

        #region Static Methods

        /// <summary>
        /// The returned instance is already pooled and its expiry countdown is running.
        /// </summary>
        public static Session2 CreateSession()
        {
            return new Session2();
        }

        /// <summary>
        /// Copies the pool under its lock and enqueues outside it, so the pool is not held during
        /// enqueuing; every session gets the same array and creates its queue if needed.
        /// </summary>
        public static void EnqueueEventsToAllSessions(ExtDirectEvent[] events)
        {
            List<Session2> sessions;
            lock (_SessionPool)
            {
                sessions = new List<Session2>(_SessionPool.Values);
            }
            foreach (var session in sessions)
            {
                session.EventQueue.Enqueue(events);
            }
        }

        public static void EnqueueEventToAllSessions(ExtDirectEvent @event)
        {
            Session2.EnqueueEventsToAllSessions(new[] { @event });
        }

        private static void AddSession(Session2 session)
        {
            lock (_SessionPool)
            {
                _SessionPool[session.ID] = session;
            }
        }

        /// <summary>
        /// Stop then Start restarts each timer's full interval, moving expiry to 180000 ms from
        /// now. Returns false when the ID is not pooled, for example after expiry.
        /// </summary>
        public static bool RenewSession(String sessionId)
        {
            Session2 session = null;
            lock (_SessionPool)
            {
                _SessionPool.TryGetValue(sessionId, out session);
            }
            if (session != null)
            {
                session._RemoveSessionTimer.Stop();
                session._RenewSessionNotifyTimer.Stop();
                session._SecondRenewSessionNotifyTimer.Stop();
                session._RemoveSessionTimer.Start();
                session._RenewSessionNotifyTimer.Start();
                session._SecondRenewSessionNotifyTimer.Start();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns null for an unknown or already removed ID.
        /// </summary>
        public static Session2 GetSession(String sessionId)
        {
            lock (_SessionPool)
            {
                if (!_SessionPool.ContainsKey(sessionId))
                {
                    return null;
                }

                return _SessionPool[sessionId];
            }
        }

        /// <summary>
        /// Only the call that actually removed the entry goes on to raise the event and dispose, so
        /// a second call for the same ID does nothing.
        /// </summary>
        public static void RemoveSession(String sessionId)
        {
            Session2 session = null;
            lock (_SessionPool)
            {
                if (_SessionPool.TryGetValue(sessionId, out session))
                    _SessionPool.Remove(sessionId);
            }
            if (session != null)
            {
                DebugHandler.Cle(String.Format("Session {0} removed!", session.ID), System.Diagnostics.EventLogEntryType.Information);
                RaiseOnSessionRemoved(session);
                session.Dispose();
            }
        }
        #endregion
    }
}
