/*
 * Base class for connections. Subclasses supply server start and stop and raw byte sending, report
 * incoming bytes through RaiseOnMessageReceived, and track failed sends and pause time.
 */
using System;
using System.Text;

using VALTABEX.Project.Extensions.Connectivity.Interfaces;

namespace VALTABEX.Project.Extensions.Connectivity.Communication
{
    public abstract class ConnectionBase : IConnectionBase
    {
        public event ConnectionEvent OnMessageReceived;

        protected void RaiseOnMessageReceived(byte[] message)
        {
            // Copying the delegate first stops a handler removed on another thread from causing a
            // null call.
            ConnectionEvent handler = OnMessageReceived;
            if (handler != null)
                handler(this, new ConnectionEventArgs(message));
        }
        public abstract void StartServer();

        public abstract void StopServer();


        public int AllowedFailedSends { get;set ; }

        public int FailedSends {get; protected set;}

        public bool IsPaused
        {
            get
            {
                // Compares against local time, so PausedUntil must be set in local time.
                return PausedUntil > DateTime.Now;
            }
        }

        public DateTime PausedUntil {get; protected set;}

        public TimeSpan PauseDuration { get; set; }

        public abstract bool SendMessage(byte[] message);

        public bool SendMessage(string message, Encoding encoding)
        {
            return SendMessage(encoding.GetBytes(message));
        }
    }
}
