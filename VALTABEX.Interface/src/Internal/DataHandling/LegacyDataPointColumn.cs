/*
 * Numbers the columns of the legacy data point layout, from 0 to 49. The numbers have gaps, so you
 * cannot tell a column's index from where it sits in this list.
 */
namespace VALTABEX.Interface.Internal.DataHandling
{
	public enum LegacyDataPointColumn : int
	{
		dpcServerIndex				= 0,
		dpcDescription				= 1,
		dpcSymbolicName				= 2,
		dpcFormula					= 3,
		dpcHASelection				= 4,
		dpcItem						= 5,
		dpcOPCTag					= 6,
		dpcIPAddresses  			= 7,
		dpcObjectType				= 8,
		/// <summary>
		/// No name is given to 9 or 10; numbering picks up again at 11, and 28 is skipped further
		/// down.
		/// </summary>
		dpcInit						= 11,
		dpcInitWriteValue			= 12,
		dpcAccess					= 13,
		dpcInitRate					= 14,
		dpcDataType					= 15,
		dpcAlarmHandler				= 16,
		dpcAlarmPrio				= 17,
		dpcAlarmRangeMax			= 18,
		dpcAlarmRangeMin			= 19,
		dpcAlarmType				= 20,
		dpcTimer					= 21,
		dpcMessageHandler			= 22,
		dpcEnergyManager			= 23,
		dpcHistory					= 24,
		dpcDetective				= 25,
		dpcAlarmManagement			= 26,
		dpcMessageLogic				= 27,
		dpcAlarmVIName				= 29,
		dpcHistoryOffsetPercent		= 30,
		dpcHistoryMinimumOffset		= 31,
		dpcDatabaseDepth			= 32,
		dpcDatabaseCycle			= 33,
		dpcDatabaseCycleSync		= 34,
		dpcValueOffsetPercent		= 35,
		dpcValueOffsetAbsolute		= 36,
		dpcAlarmDescription			= 37,
		dpcDatabaseDepthDays		= 38,
		dpcAlarmDelay				= 39,
		dpcAlarmCheckObject			= 40,
		dpcTime1KSV					= 41,
		dpcTime2KSV					= 42,
		dpcHistType 				= 43,
		dpcHistTypeCycle			= 44,
		dpcAlarmWithObject			= 45,
		dpcAlarmHA					= 46,
		dpcAppearance				= 47,
		dpcKSV						= 48,
		dpcDBValueSaveMode			= 49,

		/// <summary>
		/// This equals dpcDBValueSaveMode, so dpcMaxColumn + 1 = 50 entries cover every index,
		/// whether it has a name or not.
		/// </summary>
		dpcMaxColumn				= 49
	}
}
