using VALTABEX.Project.Extensions.Connectivity.Enums;
using VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier;
using System;
using System.Collections.Generic;

namespace VALTABEX.Project.Extensions.Connectivity.Interfaces
{

    /// <summary>
    /// Container class used for dispatching of events received via WebSocket from B-CON.Symbols.
    /// </summary>
    public class EventDispatchContainer
    {

        /// <summary>
        /// Target locations for the dispatching using the object's <see cref="ToString" /> method.
        /// </summary>
        public readonly IEnumerable<string> TargetLocations;

        /// <summary>
        /// Event data.
        /// </summary>
        public readonly ValueWrapper EventData;

        /// <summary>
        /// Time of invokation.
        /// </summary>
        public readonly DateTime TimeStamp;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventDispatchContainer" /> class.
        /// </summary>
        /// <param name="targetLocations">Target locations for the dispatching using the object's <see cref="ToString" /> method.</param>
        /// <param name="eventData">Data corresponding to the type of symbol's event.</param>
        /// <param name="timeStamp">Time of invokation.</param>
        public EventDispatchContainer(IEnumerable<string> targetLocations, ValueWrapper eventData, DateTime timeStamp)
        {
            // The enumerable is kept by reference, not copied. A lazy sequence is evaluated again
            // on each enumeration, and later changes to a list passed in show through. The time
            // stamp is whatever the caller passes, not the construction time.
            TargetLocations = targetLocations;
            EventData = eventData;
            TimeStamp = timeStamp;
        }

    }

    /// <summary>
    /// Container class used for dispatching of information received via WebSocket from B-CON.Symbols.
    /// </summary>
    public class InformationDispatchContainer
    {

        /// <summary>
        /// Target locations for the dispatching using the object's <see cref="ToString" /> method.
        /// </summary>
        public readonly IEnumerable<string> TargetLocations;

        /// <summary>
        /// Information data.
        /// </summary>
        public readonly ValueWrapper Information;

        /// <summary>
        /// Time of invokation.
        /// </summary>
        public readonly DateTime TimeStamp;

        /// <summary>
        /// Initializes a new instance of the <see cref="InformationDispatchContainer" /> class.
        /// </summary>
        /// <param name="targetLocations">Target locations for the dispatching using the object's <see cref="ToString" /> method.</param>
        /// <param name="information">Data corresponding to the type of symbol's event.</param>
        /// <param name="timeStamp">Time of invokation.</param>
        public InformationDispatchContainer(IEnumerable<string> targetLocations, ValueWrapper information, DateTime timeStamp)
        {
            // Same shape as EventDispatchContainer: references are stored as given, and no
            // argument is checked for null.
            TargetLocations = targetLocations;
            Information = information;
            TimeStamp = timeStamp;
        }

    }

    /// <summary>
    /// Container class used for dispatching of values received via WebSocket from B-CON.Symbols.
    /// </summary>
    public class ValueDispatchContainer
    {

        /// <summary>
        /// Target locations for the dispatching using the object's <see cref="ToString" /> method.
        /// </summary>
        public readonly IEnumerable<string> TargetLocations;

        /// <summary>
        /// The tag of the symbol that triggered the dispatching.
        /// </summary>
        public readonly string SourceTag;

        /// <summary>
        /// Value of the source symbol.
        /// </summary>
        public readonly object Value;

        /// <summary>
        /// Time of invokation.
        /// </summary>
        public readonly DateTime TimeStamp;

        /// <summary>
        /// Quality of the Value.
        /// </summary>
        public readonly ValueQuality Quality;

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueDispatchContainer" /> class.
        /// </summary>
        /// <param name="targetLocations">Target locations for the dispatching using the object's <see cref="ToString" /> method.</param>
        /// <param name="sourceTag">The tag of the symbol that triggered the dispatching.</param>
        /// <param name="value">Value of the source symbol.</param>
        /// <param name="timeStamp">Time of invokation.</param>
        /// <param name="quality">Quality of the Value.</param>
        public ValueDispatchContainer(IEnumerable<string> targetLocations, string sourceTag, object value, DateTime timeStamp, ValueQuality quality)
        {
            // Value is stored as object, so value types arrive boxed and readers cast them back.
            // Nothing here ties Quality to Value; both are taken exactly as passed.
            TargetLocations = targetLocations;
            SourceTag = sourceTag;
            Value = value;
            TimeStamp = timeStamp;
            Quality = quality;
        }

    }

}
