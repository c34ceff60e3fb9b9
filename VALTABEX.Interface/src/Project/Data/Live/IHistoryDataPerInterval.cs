/*
 * History values for one interval: time stamp, start and end, an ISO 8601 string form, and arrays
 * of values, start values and end values.
 */
using System;


namespace VALTABEX.Interface.Project.Data.Live
{
	#region IHistoryDataPerInterval

	public interface IHistoryDataPerInterval : IDataBase
	{
		DateTime TimeStamp {get; set;}
		DateTime IntervalStart {get; set;}
		DateTime IntervalEnd {get; set;}
		string TimeStampISO8601 {get;}
		double[] Values {get; set;}
		double[] StartValues {get; set;}
		double[] EndValues {get; set;}
		
		void IntitializeValues(int Size);
	}

	#endregion
}
