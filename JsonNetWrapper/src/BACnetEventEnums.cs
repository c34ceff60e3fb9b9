namespace JsonNetWrapper
{
    /// <summary>
    /// Event state of an event object, by its BACnet number.
    /// </summary>
    public enum BACnetEventState
    {
        BACnetEventStateNormal = 0,
        BACnetEventStateFault = 1,
        BACnetEventStateOffnormal = 2,
        BACnetEventStateHighLimit = 3,
        BACnetEventStateLowLimit = 4,
        BACnetEventStateLifeSafetyAlarm = 5
    }

    /// <summary>
    /// Event type of a notification, by its BACnet number; Undefined is the number the server
    /// gives an unknown type.
    /// </summary>
    public enum BACnetEventType
    {
        BACnetEventTypeChangeOfBitstring = 0,
        BACnetEventTypeChangeOfState = 1,
        BACnetEventTypeChangeOfValue = 2,
        BACnetEventTypeCommandFailure = 3,
        BACnetEventTypeFloatingLimit = 4,
        BACnetEventTypeOutOfRange = 5,
        BACnetEventTypeBufferReady = 10,
        BACnetEventTypeChangeOfCommunicationFailure = 15,
        BACnetEventTypeUndefined = 65536
    }

    /// <summary>
    /// Notify type of a notification, by its BACnet number.
    /// </summary>
    public enum BACnetNotifyType
    {
        BACnetNotifyTypeAlarm = 0,
        BACnetNotifyTypeEvent = 1,
        BACnetNotifyTypeAckNotification = 2
    }

    /// <summary>
    /// Which form of a calendar entry is meant.
    /// </summary>
    public enum BACnetCalendarEntryType
    {
        BACnetCalendarEntryTypeDate = 0,
        BACnetCalendarEntryTypeDateRange = 1,
        BACnetCalendarEntryTypeWeekNDay = 2
    }

    /// <summary>
    /// Whether a special event's period is its own calendar entry or a reference to a calendar
    /// object.
    /// </summary>
    public enum BACnetSpecialEventPeriodType
    {
        BACnetSpecialEventPeriodTypeCalendarEntry = 0,
        BACnetSpecialEventPeriodTypeCalendarReference = 1
    }
}
