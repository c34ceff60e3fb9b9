/*
 * Holds one alarm entry as a serializable data object: the event object's type and instance, its
 * alarm state, tag, description and current value, plus the priority and tag of its notification
 * class. The constructor starts the three string fields at empty rather than null, while the value
 * object stays null until it is set. GetObjectIdentifierAddress combines the type and instance
 * with a device instance supplied by the caller into one pipe-separated address string. The ID and
 * creation time come from the Identity base.
 */
using System;

namespace JsonNetWrapper
{
    [Serializable]
    public class BACnetALarmElement : Identity
    {
        #region Public Members

        private BACnetObjectType _eventObjectIdentifierObjectType;
        private int _eventObjectIdentifierObjectInstance;
        private BACnetEventState _alarmState;
        private string _eventObjectIdentifierTag;
        private string _eventObjectIdentifierDescription;
        /// <summary>
        /// Typed as object so any kind of value can be carried; it is null after construction until
        /// assigned.
        /// </summary>
        private object _eventObjectValue;
        private int _notificationClassPriority;
        private string _notificationClassObjectTag;
        #endregion

        #region Constructors

        public BACnetALarmElement()
        {
            this.EventObjectIdentifierTag = String.Empty;
            this.EventObjectIdentifierDescription = String.Empty;
            this.NotificationClassObjectTag = String.Empty;
        }
        #endregion

        #region Underlying Data Accessors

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

        public BACnetEventState AlarmState
        {
            get
            {
                return this._alarmState;
            }
            set
            {
                this._alarmState = value;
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

        public int NotificationClassPriority
        {
            get
            {
                return this._notificationClassPriority;
            }
            set
            {
                this._notificationClassPriority = value;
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

        /// <summary>
        /// Builds the address from a fixed prefix, then the device instance, then the object type
        /// name with every occurrence of "BACnetObjectType" removed, followed directly by the
        /// object instance with no separator between them. For example, device 42, a type named
        /// BACnetObjectType plus a suffix S, and instance 7 give the prefix followed by |42|S7. The
        /// type-name trimming is the same as BACnetObjectType.ToShortString in
        /// BACnetEnumExtensions.
        /// </summary>
        public string GetObjectIdentifierAddress(int DeviceInstance)
        {
            return String.Format("B-CON|BACnet|{0}|{1}{2}", DeviceInstance, this.EventObjectIdentifierObjectType.ToString().Replace("BACnetObjectType",String.Empty) , this.EventObjectIdentifierObjectInstance);
        }
        #endregion
    }
}
