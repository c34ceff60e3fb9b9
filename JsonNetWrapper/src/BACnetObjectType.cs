/*
 * Gives each numeric object type a member, ascending with one gap, so an int cast to this type
 * compares and prints by name.
 */
namespace JsonNetWrapper
{
    /// <summary>
    /// Object types by their BACnet number, named as in the project's interface; the
    /// server sends them as numbers.
    /// </summary>
    public enum BACnetObjectType
    {
        /// <summary>
        /// Zero is the default, so an unset field of this type reads as AnalogInput.
        /// </summary>
        BACnetObjectTypeAnalogInput = 0,
        BACnetObjectTypeAnalogOutput = 1,
        BACnetObjectTypeAnalogValue = 2,
        BACnetObjectTypeBinaryInput = 3,
        BACnetObjectTypeBinaryOutput = 4,
        BACnetObjectTypeBinaryValue = 5,
        BACnetObjectTypeCalendar = 6,
        BACnetObjectTypeCommand = 7,
        BACnetObjectTypeDevice = 8,
        BACnetObjectTypeEventEnrolment = 9,
        BACnetObjectTypeFile = 10,
        BACnetObjectTypeGroup = 11,
        BACnetObjectTypeLoop = 12,
        BACnetObjectTypeMultistateInput = 13,
        BACnetObjectTypeMultistateOutput = 14,
        BACnetObjectTypeNotificationClass = 15,
        BACnetObjectTypeProgram = 16,
        BACnetObjectTypeSchedule = 17,
        BACnetObjectTypeAveraging = 18,
        BACnetObjectTypeMultistateValue = 19,
        BACnetObjectTypeTrendLog = 20,
        BACnetObjectTypeLifeSafetyPoint = 21,
        BACnetObjectTypeLifeSafetyZone = 22,
        BACnetObjectTypeAccumulator = 23,
        BACnetObjectTypePulseConverter = 24,
        BACnetObjectTypeEventLog = 25,
        /// <summary>
        /// No member has 26; a cast value of 26 is kept but prints as the number.
        /// </summary>
        BACnetObjectTypeTrendLogMultiple = 27,
        BACnetObjectTypeLoadControl = 28,
        BACnetObjectTypeStructuredView = 29,
        /// <summary>
        /// Highest member; numbers above 30 also cast without error and print as numbers.
        /// </summary>
        BACnetObjectTypeAccessDoor = 30
    }
}
