/*
 * Numbered value-source codes plus separate flag values.
 */
namespace VALTABEX.Interface.Project.Data.Live
{
	#region DataPointValueState

	public enum DataPointValueState
	{
		dvsUnknown = 0,
		dvsClientRead = 1,
		dvsClientReadCache = 2,
		dvsClientWrite = 3,
		dvsOPCValue = 4,
		dvsAggregationResult = 5,
		dvsClientWriteWithTimeStamp = 6,
		UserModified = dvsClientWrite,
		LocalOverride = dvsClientWriteWithTimeStamp,
		// Flags that mark a value that cannot be trusted
		DataInvalid = 16,
		/// <summary>
		/// The flag values 16, 32 and 64 lie above the codes 0 to 6, so a code ORed with them, for
		/// example dvsOPCValue|LiveLinkBroken = 36, can be recovered by masking with 15.
		/// </summary>
		LiveLinkBroken = 32,
		LinkBrokenSpecific = 64
	}
	
	#endregion
}
