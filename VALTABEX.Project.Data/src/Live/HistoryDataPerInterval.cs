/*
 * Holds the history of one time interval as three parallel double arrays, one slot per queried
 * data point, together with the interval's bounds and a time stamp. IntitializeValues sizes all
 * three arrays and fills them with NaN, and results are then written into them by index. Otherwise
 * the arrays are replaced whole through their setters. Serialization writes the base fields, then
 * the three times, then the three arrays.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using VALTABEX.Interface.Project.Data.Live;
using VALTABEX.Interface.Static;
using Tools = VALTABEX.Project.Extensions.Connectivity.DAE.Tools;

namespace VALTABEX.Project.Data.Live
{
	/// <summary>
	/// The history of one interval: for each data point queried its value, start value and end
	/// value, at the same index in the three arrays. Times are UTC.
	/// </summary>
	[Serializable]
	public class HistoryDataPerInterval : DataBase, IHistoryDataPerInterval
	{
		private DateTime _TimeStamp;
		private DateTime _IntervalStart;
		private DateTime _IntervalEnd;
		private double[] _Values = new double[0];
		private double[] _StartValues = new double[0];
		private double[] _EndValues = new double[0];

		public HistoryDataPerInterval()
		{
		}

		internal HistoryDataPerInterval(SerializationInfo FieldData, StreamingContext Context) : base(FieldData, Context)
		{
			// Reads in order. On failure the warning is logged, and the remaining fields keep
			// their initial values: default times and empty arrays.
			try
			{
				_TimeStamp = FieldData.GetDateTime("_TimeStamp");
				_IntervalStart = FieldData.GetDateTime("_IntervalStart");
				_IntervalEnd = FieldData.GetDateTime("_IntervalEnd");
				_Values = (double[])FieldData.GetValue("_Values", typeof(double[]));
				_StartValues = (double[])FieldData.GetValue("_StartValues", typeof(double[]));
				_EndValues = (double[])FieldData.GetValue("_EndValues", typeof(double[]));
			}
			catch (Exception Ex)
			{
				DebugEngine.CreateLogEntry("Error while deserializing object of type " + GetType().FullName + ", .NET exception raised: " + Ex.Message, EventLogEntryType.Warning);
			}
		}

		public new void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
		{
			base.GetObjectData(FieldData, Context);
			FieldData.AddValue("_TimeStamp", _TimeStamp);
			FieldData.AddValue("_IntervalStart", _IntervalStart);
			FieldData.AddValue("_IntervalEnd", _IntervalEnd);
			FieldData.AddValue("_Values", _Values);
			FieldData.AddValue("_StartValues", _StartValues);
			FieldData.AddValue("_EndValues", _EndValues);
		}

		public DateTime TimeStamp
		{
			get { return _TimeStamp; }
			set { _TimeStamp = value; }
		}

		public DateTime IntervalStart
		{
			get { return _IntervalStart; }
			set { _IntervalStart = value; }
		}

		public DateTime IntervalEnd
		{
			get { return _IntervalEnd; }
			set { _IntervalEnd = value; }
		}

		public string TimeStampISO8601
		{
			// Uses the shared DAE tools format and the invariant culture, so the text doesn't
			// depend on the machine's regional settings. The time is printed as stored, without
			// conversion.
			get { return _TimeStamp.ToString(Tools.DateTimeToStringFormat, CultureInfo.InvariantCulture); }
		}

		public double[] Values
		{
			get { return _Values; }
			set { _Values = value; }
		}

		public double[] StartValues
		{
			get { return _StartValues; }
			set { _StartValues = value; }
		}

		public double[] EndValues
		{
			get { return _EndValues; }
			set { _EndValues = value; }
		}

		/// <summary>
		/// One slot for each data point queried; a slot without history stays NaN.
		/// </summary>
		public void IntitializeValues(int Size)
		{
			// Each array gets its own NaN-filled buffer. Size 3 gives three arrays of three NaN
			// each, Size 0 gives empty arrays, and a negative Size makes Enumerable.Repeat throw.
			_Values = Enumerable.Repeat(double.NaN, Size).ToArray();
			_StartValues = Enumerable.Repeat(double.NaN, Size).ToArray();
			_EndValues = Enumerable.Repeat(double.NaN, Size).ToArray();
		}
	}
}
