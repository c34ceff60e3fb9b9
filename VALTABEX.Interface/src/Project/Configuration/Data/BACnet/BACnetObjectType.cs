/*
 * Lists the object kinds a BACnet data point can take, each pinned to an explicit integer so that
 * stored or exchanged numbers keep their meaning even if members are reordered.
 */
namespace VALTABEX.Interface.Project.Configuration.Data.BACnet
{
	public enum BACnetObjectType
	{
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
		/// <summary>
		/// BACnetSchedule is a second name for 17, so the two names compare equal and formatting
		/// the value 17 may print either name.
		/// </summary>
		BACnetSchedule = BACnetObjectTypeSchedule,
		BACnetObjectTypeAveraging = 18,
		BACnetObjectTypeMultistateValue = 19,
		BACnetObjectTypeTrendLog = 20,
		BACnetTrendLog = BACnetObjectTypeTrendLog,
		BACnetObjectTypeLifeSafetyPoint = 21,
		BACnetObjectTypeLifeSafetyZone = 22,
		BACnetObjectTypeAccumulator = 23,
		BACnetObjectTypePulseConverter = 24,
		BACnetObjectTypeEventLog = 25,
		/// <summary>
		/// No member has the value 26; casting 26 to this enum still succeeds but matches no name.
		/// </summary>
		BACnetObjectTypeTrendLogMultiple = 27,
		BACnetObjectTypeLoadControl = 28,
		BACnetObjectTypeStructuredView = 29,
		BACnetObjectTypeAccessDoor = 30
	}
}
