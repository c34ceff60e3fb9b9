/*
 * A live data point carrying its value in three types, an ValueState, OPC tag, legacy index,
 * formula, and database and quality fields. It also links to its configuration, a default item and
 * aggregate references.
 */
namespace VALTABEX.Interface.Project.Data.Live
{
	#region ILiveDataPoint

	public interface ILiveDataPoint : IDataBase, Interface.Internal.DataHandling.IDataStringHandlerSingle
	{
		#region Core
		void AdoptIDfromOPCTag();
		void WriteDataToDll();

		/// <summary>
		/// ValueUse is a DataPointUseType flag set, so one point can mark more than one value type
		/// in use, for example dutBool|dutDouble = 6.
		/// </summary>
		DataPointUseType ValueUse {get; set;}
		bool SyncValues {get; set;}
		double ValueDouble {get; set;}
		string ValueString {get; set;}
		bool ValueBool {get; set;}
		DataPointValueState ValueState {get; set;}
		string OPCTag {get; set;}
		int LegacyIndex {get; set;}
		string Formula {get; set;}
		double DBCycleSync {get; set;}
		double DBNextCycle {get; set;}
		string LastHistVal {get; set;}
		bool OutOfRangeA {get; set;}
		bool OutOfRangeM {get; set;}
		double Timestamp {get; set;}
		string LastVal {get; set;}
		int Quality {get; set;}
		Configuration.Data.IConfigurationDataPoint ConfigReference {get; set;}
		ILiveDataPoint DefaultItem {get; set;}
		Configuration.Data.IConfigurationDataPoint[] AggregateReferences {get; set;}
		long DatabaseID {get; set;}
		int DataType {get; set;}
		#endregion 
	}

	#endregion
}
