/*
 * Extends the BACnet data point with trend-log sync options: flags for syncing with a database,
 * with another object named by a tag, or at project start, and whether the log buffer is cleared
 * after a sync.
 */
using VALTABEX.Interface.Project.Configuration;
namespace VALTABEX.Interface.Project.Configuration.Data.BACnet
{
	public interface IBACnetTrendLog : IBACnetDataPoint, IConfigurationDataPoint, VALTABEX.Interface.Internal.DataHandling.IDataStringHandlerSingleOfIConfigurationDataPoint, VALTABEX.Interface.Internal.DataHandling.IDataHandlingCore, VALTABEX.Interface.Internal.IInternalCore, IContainerDataPoint, IConfigurationBase, IConfigurationCore, IProjectCore, IRevisionable, IShadowCopySupport, IBCONObject, System.Runtime.Serialization.ISerializable
	{
		bool SyncWithDB { get; set; }
		bool ClearLogBufferAfterSync { get; set; }
		bool SyncWithObject { get; set; }
		bool SyncOnProjectStart { get; set; }
		string SyncObjectTag { get; set; }
		/// <summary>
		/// SyncType and SyncTime are plain int and double here, so this contract enforces no range
		/// on them.
		/// </summary>
		int SyncType { get; set; }
		double SyncTime { get; set; }
	}
}
