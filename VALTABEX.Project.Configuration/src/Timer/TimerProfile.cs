using System;
using System.Runtime.Serialization;
using VALTABEX.Interface;
using VALTABEX.Interface.Static;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Configuration;
using VALTABEX.Interface.Project.Configuration.Timer;

namespace VALTABEX.Project.Configuration.Timer
{
	/// <summary>
	/// This class implements a collective <see cref="VALTABEX.Interface.Project.Configuration.Timer.ITimerProfile"/>
	/// within a runtime.
	/// </summary>
	[Serializable()]
	public class TimerProfile : ConfigurationBase, ITimerProfile
	{
		private ITimerChannel[] _Channels = new ITimerChannel[]
		{
		};
		/// <summary>
		/// The dates are kept as text with no format check, so comparing them to a day depends on
		/// whatever format the writer used.
		/// </summary>
		private string[] _ExceptionDates = new string[]
		{
		};
		private DateTime _DateFrom = DateTime.SpecifyKind(new DateTime(2000, 1, 1), DateTimeKind.Local);
		/// <summary>
		/// Default span; nothing here enforces that DateFrom is not after DateTo.
		/// </summary>
		private DateTime _DateTo = DateTime.SpecifyKind(new DateTime(2020, 12, 31), DateTimeKind.Local);
		private TimerWeekDays _ActiveDays = TimerWeekDays.None;

		/// <summary>
		/// Initializes the object
		/// </summary>
		public TimerProfile()
		{
		}
		/// <summary>
		/// Initializes the object by deserializing its data from a <i>FieldData</i> and a <i>Context</i>
		/// <para>Warning: It is recommended to use this method ONLY internally, use the C# deserialization to
		/// deserialize an object of this type.</para>
		/// </summary>
		/// <param name="FieldData">The object containing the <b>Key</b>/<b>Value</b> items to deserialize</param>
		/// <param name="Context">The <see cref="System.Runtime.Serialization.StreamingContext"/> to use while deserializing the object</param>
		internal TimerProfile(SerializationInfo FieldData, StreamingContext Context)
			: base(FieldData, Context)
		{
			// A read failure here leaves every later field at its initializer, for example a
			// missing date range falls back to the default span, and only a warning is logged.
			try
			{
				// Channels are restored through their own serialization, so a failure inside a
				// channel is logged there and does not stop this profile.
				_Channels = (ITimerChannel[])FieldData.GetValue("_Channels", typeof(ITimerChannel[]));
				_ExceptionDates = (string[])FieldData.GetValue("_ExceptionDates", typeof(string[]));
				_DateFrom = (DateTime)FieldData.GetValue("_DateFrom", typeof(DateTime));
				_DateTo = (DateTime)FieldData.GetValue("_DateTo", typeof(DateTime));
				_ActiveDays = (TimerWeekDays)FieldData.GetValue("_ActiveDays", typeof(TimerWeekDays));
			}
			catch (Exception Ex)
			{
				DebugEngine.CreateLogEntry("Error while deserializing object of type " + this.GetType().FullName + ", .NET exception raised: " + Ex.Message, System.Diagnostics.EventLogEntryType.Warning);
			}
		}
		/// <summary>
		/// Serializes an object to a <i>FieldData</i> with an appropriate <i>Context</i>.
		/// <para>Warning: This method is to be used internally, use the standard C# serialization
		/// to serialize objects of this type</para>
		/// </summary>
		/// <param name="FieldData">The object which will hold the serialized data</param>
		/// <param name="Context">An object holding the desired <see cref="System.Runtime.Serialization.StreamingContext"/> of the object</param>
		public void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
		{
			base.GetObjectData(FieldData, Context);
			// Keys must stay identical to those read in the deserialization constructor, or the
			// value falls back to its default on load.
			FieldData.AddValue("_Channels", _Channels);
			FieldData.AddValue("_ExceptionDates", _ExceptionDates);
			FieldData.AddValue("_DateFrom", _DateFrom);
			FieldData.AddValue("_DateTo", _DateTo);
			FieldData.AddValue("_ActiveDays", _ActiveDays);
		}

		/// <summary>
		/// Gets or sets the channels which all
		/// belong to this profile
		/// </summary>
		public ITimerChannel[] Channels
		{
			get
			{
				// The array itself is returned, so changing its elements bypasses change
				// recording; assign a new array to record an edit.
				return this._Channels;
			}
			set
			{
				// Null is accepted and stored, so readers cannot assume a non-null array.
				this._Channels = value;
				this._RecordItemChange();
			}
		}
		/// <summary>
		/// Gets or sets the dates which are exceptions
		/// for the week day check in date intervall
		/// </summary>
		public string[] ExceptionDates
		{
			get
			{
				return this._ExceptionDates;
			}
			set
			{
				this._ExceptionDates = value;
				this._RecordItemChange();
			}
		}
		/// <summary>
		/// Gets or sets the start activation timestamp
		/// </summary>
		public DateTime DateFrom
		{
			get
			{
				return this._DateFrom;
			}
			set
			{
				this._DateFrom = value;
				this._RecordItemChange();
			}
		}
		/// <summary>
		/// Gets or sets the end activation timestamp
		/// </summary>
		public DateTime DateTo
		{
			get
			{
				return this._DateTo;
			}
			set
			{
				this._DateTo = value;
				this._RecordItemChange();
			}
		}
		/// <summary>
		/// Gets or sets the days-of-week when the profile is active
		/// </summary>
		public TimerWeekDays ActiveDays
		{
			get
			{
				return this._ActiveDays;
			}
			set
			{
				this._ActiveDays = value;
				this._RecordItemChange();
			}
		}
	}
}
