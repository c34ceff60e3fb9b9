/*
 * Holds how exception dates are handled together with single dates and timer ranges. The values
 * are serialized under field-name keys, and each setter calls _RecordItemChange after storing its
 * value.
 */
using System;
using System.Runtime.Serialization;
using VALTABEX.Interface.Project.Configuration.Timer;
using VALTABEX.Interface.Static;

namespace VALTABEX.Project.Configuration.Timer
{
	/// <summary>
	/// Dates and ranges on which timer programs act differently, and how.
	/// </summary>
	[Serializable]
	public class ExceptionDateProgram : ConfigurationBase, IExceptionDateProgram
	{
		/// <summary>
		/// Starts at edtIgnore with empty date and range arrays.
		/// </summary>
		private ExceptionDatesType _ExceptionDatesHandling = ExceptionDatesType.edtIgnore;
		private DateTime[] _Dates = new DateTime[0];
		private ITimerRange[] _Ranges = new ITimerRange[0];

		public ExceptionDateProgram()
		{
		}

		protected ExceptionDateProgram(SerializationInfo FieldData, StreamingContext Context) : base(FieldData, Context)
		{
			// Read order is handling, dates, ranges; a failure logs a warning and leaves the
			// failing field and the later ones at their initial values. For example, a missing
			// "_Dates" keeps the handling it read but leaves dates and ranges empty.
			try
			{
				_ExceptionDatesHandling = (ExceptionDatesType)FieldData.GetValue("_ExceptionDatesHandling", typeof(ExceptionDatesType));
				_Dates = (DateTime[])FieldData.GetValue("_Dates", typeof(DateTime[]));
				_Ranges = (ITimerRange[])FieldData.GetValue("_Ranges", typeof(ITimerRange[]));
			}
			catch (Exception Ex)
			{
				DebugEngine.CreateLogEntry("Error while deserializing object of type " + GetType().FullName + ", .NET exception raised: " + Ex.Message, System.Diagnostics.EventLogEntryType.Warning);
			}
		}

		public override void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
		{
			base.GetObjectData(FieldData, Context);
			FieldData.AddValue("_ExceptionDatesHandling", _ExceptionDatesHandling);
			FieldData.AddValue("_Dates", _Dates);
			FieldData.AddValue("_Ranges", _Ranges);
		}

		public ExceptionDatesType ExceptionDatesHandling
		{
			get { return _ExceptionDatesHandling; }
			set { _ExceptionDatesHandling = value; _RecordItemChange(); }
		}

		public DateTime[] Dates
		{
			get { return _Dates; }
			// The array is stored by reference, so later changes to its elements do not call
			// _RecordItemChange.
			set { _Dates = value; _RecordItemChange(); }
		}

		public ITimerRange[] Ranges
		{
			get { return _Ranges; }
			set { _Ranges = value; _RecordItemChange(); }
		}
	}
}
