/*
 * Keeps the names of the history groups a data point is recorded in as one serializable string
 * array. The setter calls _RecordItemChange. If the array cannot be read back during
 * deserialization, the error is logged and the empty default remains.
 */
using System;
using System.Runtime.Serialization;
using VALTABEX.Interface.Project.Configuration.Data.Settings;
using VALTABEX.Interface.Static;

namespace VALTABEX.Project.Configuration.Data.Settings
{
	/// <summary>
	/// The history groups a data point is recorded in.
	/// </summary>
	[Serializable]
	public class HistorySetting : ConfigurationBase, IHistorySetting
	{
		/// <summary>
		/// Starts empty rather than null, so reading Groups on a new object yields a zero-length
		/// array.
		/// </summary>
		private string[] _Groups = new string[0];

		public HistorySetting()
		{
		}

		protected HistorySetting(SerializationInfo FieldData, StreamingContext Context) : base(FieldData, Context)
		{
			try
			{
				_Groups = (string[])FieldData.GetValue("_Groups", typeof(string[]));
			}
			catch (Exception Ex)
			{
				DebugEngine.CreateLogEntry("Error while deserializing object of type " + GetType().FullName + ", .NET exception raised: " + Ex.Message, System.Diagnostics.EventLogEntryType.Warning);
			}
		}

		public override void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
		{
			base.GetObjectData(FieldData, Context);
			FieldData.AddValue("_Groups", _Groups);
		}

		public string[] Groups
		{
			get { return _Groups; }
			// The array is kept by reference, so changing its elements does not call
			// _RecordItemChange. Assign a new array to have the change recorded.
			set { _Groups = value; _RecordItemChange(); }
		}
	}
}
