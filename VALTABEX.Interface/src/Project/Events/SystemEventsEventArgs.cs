using System;


namespace VALTABEX.Interface.Project.Events
{
    using VALTABEX.Interface.Project.Events.Log;

    /// <summary>
    /// Data returned as part of system event.<br />
    /// A single SytemEvent or an array of SystemEvent.<br />
    /// </summary>
    public class SystemEventsEventArgs : EventArgs
    {
        /// <summary>
        /// If the event concerns a single logged SystemEvent. Will be null if SystemEvents returned.<br />
        /// <see cref="ISystemEvent"/>
        /// </summary>
        public readonly ISystemEvent SystemEvent;

        /// <summary>
        /// If the event concerns more than one logged SystemEvents. Will be null if SystemEvent returned.<br />
        /// <see cref="ISystemEvent"/>
        /// </summary>
        public readonly ISystemEvent[] SystemEvents;
        /// <summary>
        /// -1= SystemEvent is null.<br />
        /// 1= SystemEvent is not null.<br />
        /// <see cref="ISystemEvent"/>
        /// </summary>
        public readonly Int32 SystemEventResult = -1;
        /// <summary>
        /// -1= SystemEvents is null.<br />
        /// >=0 = Length of SystemEvents.<br />
        /// <see cref="ISystemEvent"/>
        /// </summary>
        public readonly Int32 SystemEventsResult = -1;

        /// <summary>
        /// This time tells when the event was defined. To measure true event time, read the EventTime on method result instead.<br />
        /// </summary>
        public readonly DateTime EventTime = DateTime.UtcNow;

        /// <summary>
        /// Default object
        /// </summary>
        public SystemEventsEventArgs()
        { }

        /// <summary>
        /// For single SystemEvent as argument
        /// </summary>
        /// <param name="SystemEvent"> </param>
        public SystemEventsEventArgs(ISystemEvent SystemEvent)
        {
            // A null argument leaves SystemEventResult at -1, the same as the default constructor.
            this.SystemEvent = SystemEvent;
            if (SystemEvent != null)
                this.SystemEventResult = 1;
        }

        /// <summary>
        /// For several SystemEvents as arguments
        /// </summary>
        /// <param name="SystemEvents"> </param>
        public SystemEventsEventArgs(ISystemEvent[] SystemEvents)
        {
            // An empty array gives SystemEventsResult 0, while null leaves it at -1, so callers
            // can tell "none found" from "not supplied".
            this.SystemEvents = SystemEvents;
            if (SystemEvents != null)
                this.SystemEventsResult = SystemEvents.Length;
        }
    }
}
