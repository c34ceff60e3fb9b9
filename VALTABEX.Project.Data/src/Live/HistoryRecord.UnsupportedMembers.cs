using System;
using System.Runtime.Serialization;
using VALTABEX.Interface.Project.Data.Live;
using IConfigurationDataPoint = VALTABEX.Interface.Project.Configuration.Data.IConfigurationDataPoint;

namespace VALTABEX.Project.Data.Live
{
	/// <summary>
	/// A history value read from the database (time stamp in seconds since 1904 and value). It
	/// lives only while a query is answered: it is not serialized, written or updated.
	/// </summary>
	public partial class HistoryRecord
	{
		public ILiveDataPoint DefaultItem { get; set; }
		public IConfigurationDataPoint[] AggregateReferences { get; set; }
		public long DatabaseID { get; set; }

		public void AdoptIDfromOPCTag()
		{
			ID = OPCTag;
		}

		public void WriteDataToDll()
		{
			throw new NotSupportedException();
		}

		public void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
		{
			throw new NotSupportedException();
		}

		public string UpdateItemFromDataString(string Data, string ColumnSeparator)
		{
			throw new NotSupportedException();
		}
		public void UpdateItemFromDataStringAsync(string Data, string ColumnSeparator)
		{
			throw new NotSupportedException();
		}
		public string UpdateItemFromDataString(string Data)
		{
			throw new NotSupportedException();
		}
		public void UpdateItemFromDataStringAsync(string Data)
		{
			throw new NotSupportedException();
		}

		public string ToString(string FormatString)
		{
			throw new NotSupportedException();
		}
	}
}
