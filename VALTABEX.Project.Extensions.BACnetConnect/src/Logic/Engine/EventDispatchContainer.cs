/*
 * Bundles the locations an event is sent to, the ValueWrapper carrying its data, and its time
 * stamp into an immutable holder. The constructor stores the given references as they are, so the
 * target sequence is neither copied nor enumerated here.
 */
using System;
using System.Collections.Generic;

using VALTABEX.Project.Extensions.BACnetConnect.Webserver.Carrier;

namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine
{
    public class EventDispatchContainer
    {
        public readonly IEnumerable<String> TargetLocations;
        public readonly ValueWrapper EventData;
        public readonly DateTime TimeStamp;

        public EventDispatchContainer(IEnumerable<String> targetLocations, ValueWrapper eventData, DateTime timeStamp) : base()
        {
            TargetLocations = targetLocations;
            EventData = eventData;
            TimeStamp = timeStamp;
        }
    }
}
