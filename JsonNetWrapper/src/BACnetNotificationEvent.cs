/*
 * Carries one event notification as a serializable record. It holds the initiating device and
 * notification class instances, the notify type, and the change from one event state to another.
 * It also holds the message text, priority, event type and timestamp, plus the event object's
 * type, instance, value, tag, description and name. The constructor sets every string to empty,
 * the event type to its undefined member and the timestamp to the moment of creation, while the
 * value stays null. Unlike BACnetALarmElement, it records a state change and its time rather than
 * a single current state.
 */
using System;

namespace JsonNetWrapper
{
    [Serializable]
    public class BACnetNotificationEvent : Identity
    {
        #region Public Members

        /// <summary>
        /// Instance numbers are stored as plain ints with no range checking. The initiating device
        /// is kept only by its instance number, not by object type.
        /// </summary>
        private int _initiatingDeviceIdentifierObjectInstance;
        private int _notificationClassObjectInstance;
        private BACnetNotifyType _notifyType;
        /// <summary>
        /// FromState and ToState together describe the state change. Both start at the enum default
        /// because the constructor does not set them.
        /// </summary>
        private BACnetEventState _fromState;
        private BACnetEventState _toState;
        private string _messageText;
        private int _priority;
        private BACnetObjectType _eventObjectIdentifierObjectType;
        private int _eventObjectIdentifierObjectInstance;
        private DateTime _timeStamp;
        private BACnetEventType _bacnetEventType;
        /// <summary>
        /// Typed as object so it can carry whatever value the event object reported; it is null
        /// until assigned.
        /// </summary>
        private object _eventObjectValue;
        private string _notificationClassObjectTag;
        private string _eventObjectIdentifierTag;
        private string _eventObjectIdentifierDescription;
        private string _eventObjectIdentifierObjectName;
        #endregion

        #region Constructors

        public BACnetNotificationEvent()
        {
            this.MessageText = string.Empty;
            // DateTime.Now gives local time, whereas Identity.CreationTime is taken from
            // DateTime.UtcNow. The two stamps on a new instance therefore differ by the machine's
            // UTC offset, and TimeStamp keeps this creation moment unless it is set.
            this.TimeStamp = DateTime.Now;
            // Set explicitly to the undefined member rather than relying on the enum's default
            // value, so an event with no type assigned is marked as such.
            this.BACnetEventType = BACnetEventType.BACnetEventTypeUndefined;
            this.NotificationClassObjectTag = string.Empty;
            this.EventObjectIdentifierTag = string.Empty;
            this.EventObjectIdentifierDescription = string.Empty;
            this.EventObjectIdentifierObjectName = string.Empty;
        }
        #endregion

        #region Underlying Data Accessors

        public int InitiatingDeviceIdentifierObjectInstance
        {
            get
            {
                return this._initiatingDeviceIdentifierObjectInstance;
            }
            set
            {
                this._initiatingDeviceIdentifierObjectInstance = value;
            }
        }

        public int NotificationClassObjectInstance
        {
            get
            {
                return this._notificationClassObjectInstance;
            }
            set
            {
                this._notificationClassObjectInstance = value;
            }
        }

        /// <summary>
        /// The constructor does not set NotifyType, so it keeps the enum default.
        /// </summary>
        public BACnetNotifyType NotifyType
        {
            get
            {
                return this._notifyType;
            }
            set
            {
                this._notifyType = value;
            }
        }

        public BACnetEventState FromState
        {
            get
            {
                return this._fromState;
            }
            set
            {
                this._fromState = value;
            }
        }

        public BACnetEventState ToState
        {
            get
            {
                return this._toState;
            }
            set
            {
                this._toState = value;
            }
        }

        public string MessageText
        {
            get
            {
                return this._messageText;
            }
            set
            {
                this._messageText = value;
            }
        }

        /// <summary>
        /// Priority is a plain int, and this class enforces no bounds on it.
        /// </summary>
        public int Priority
        {
            get
            {
                return this._priority;
            }
            set
            {
                this._priority = value;
            }
        }

        public BACnetObjectType EventObjectIdentifierObjectType
        {
            get
            {
                return this._eventObjectIdentifierObjectType;
            }
            set
            {
                this._eventObjectIdentifierObjectType = value;
            }
        }

        public int EventObjectIdentifierObjectInstance
        {
            get
            {
                return this._eventObjectIdentifierObjectInstance;
            }
            set
            {
                this._eventObjectIdentifierObjectInstance = value;
            }
        }

        public DateTime TimeStamp
        {
            get
            {
                return this._timeStamp;
            }
            set
            {
                this._timeStamp = value;
            }
        }

        public BACnetEventType BACnetEventType
        {
            get
            {
                return this._bacnetEventType;
            }
            set
            {
                this._bacnetEventType = value;
            }
        }

        public object EventObjectValue
        {
            get
            {
                return this._eventObjectValue;
            }
            set
            {
                this._eventObjectValue = value;
            }
        }

        public string NotificationClassObjectTag
        {
            get
            {
                return this._notificationClassObjectTag;
            }
            set
            {
                this._notificationClassObjectTag = value;
            }
        }

        public string EventObjectIdentifierTag
        {
            get
            {
                return this._eventObjectIdentifierTag;
            }
            set
            {
                this._eventObjectIdentifierTag = value;
            }
        }

        public string EventObjectIdentifierDescription
        {
            get
            {
                return this._eventObjectIdentifierDescription;
            }
            set
            {
                this._eventObjectIdentifierDescription = value;
            }
        }

        /// <summary>
        /// The object name sits beside the tag and description. All three start empty, so string
        /// operations on a new event do not run into null.
        /// </summary>
        public string EventObjectIdentifierObjectName
        {
            get
            {
                return this._eventObjectIdentifierObjectName;
            }
            set
            {
                this._eventObjectIdentifierObjectName = value;
            }
        }
        #endregion
    }
}
