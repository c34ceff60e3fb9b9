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
	/// This class implements a collective <see cref="VALTABEX.Interface.Project.Configuration.Timer.ITimerChannel"/>
	/// within a runtime.
	/// </summary>
	[Serializable()]
	public class TimerChannel : ConfigurationBase, ITimerChannel
	{
		private bool _SyncValues;
		/// <summary>
		/// The range is never written by GetObjectData nor read back, so it is always null after
		/// deserialization.
		/// </summary>
		private ITimerRange _Range;
		// Use value
		private ChannelUseType _ValueUse = ChannelUseType.None;
		// Values for setting
		private bool _ValueBool;
		private double _ValueDouble;
		private string _ValueString = string.Empty;

		// Waketimer settings
		private TimerWeekDays _ActiveDays = TimerWeekDays.None;
		/// <summary>
		/// Only hour and minute matter here, so the date part is an arbitrary fixed day.
		/// </summary>
		private DateTime _Time = DateTime.SpecifyKind(new DateTime(2000, 1, 1), DateTimeKind.Local);

		/// <summary>
		/// Initializes the object
		/// </summary>
		public TimerChannel()
		{
		}
		/// <summary>
		/// Initializes the object by deserializing its data from a <i>FieldData</i> and a <i>Context</i>
		/// <para>Warning: It is recommended to use this method ONLY internally, use the C# deserialization to
		/// deserialize an object of this type.</para>
		/// </summary>
		/// <param name="FieldData">The object containing the <b>Key</b>/<b>Value</b> items to deserialize</param>
		/// <param name="Context">The <see cref="System.Runtime.Serialization.StreamingContext"/> to use while deserializing the object</param>
		internal TimerChannel(SerializationInfo FieldData, StreamingContext Context)
			: base(FieldData, Context)
		{
			// Fields are read in order, so if one is missing or has the wrong type, the fields
			// after it keep their defaults and only a warning is logged.
			try
			{
				_ValueUse = (ChannelUseType)FieldData.GetValue("_ValueUse", typeof(ChannelUseType));
				_SyncValues = (bool)FieldData.GetValue("_SyncValues", typeof(bool));
				_ActiveDays = (TimerWeekDays)FieldData.GetValue("_ActiveDays", typeof(TimerWeekDays));
				_Time = (DateTime)FieldData.GetValue("_Time", typeof(DateTime));
				_ValueBool = (bool)FieldData.GetValue("_ValueBool", typeof(bool));
				_ValueDouble = (double)FieldData.GetValue("_ValueDouble", typeof(double));
				_ValueString = (string)FieldData.GetValue("_ValueString", typeof(string));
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
			// Keys must match the names read in the deserialization constructor; renaming either
			// side silently drops that value on load.
			FieldData.AddValue("_ValueUse", _ValueUse);
			FieldData.AddValue("_SyncValues", _SyncValues);
			FieldData.AddValue("_ActiveDays", _ActiveDays);
			FieldData.AddValue("_Time", _Time);
			FieldData.AddValue("_ValueBool", _ValueBool);
			FieldData.AddValue("_ValueDouble", _ValueDouble);
			FieldData.AddValue("_ValueString", _ValueString);
		}

		/// <summary>
		/// Represents the usage of this channel
		/// </summary>
		public ChannelUseType ValueUse
		{
			get
			{
				return this._ValueUse;
			}
			set
			{
				this._ValueUse = value;
				this._RecordItemChange();
			}
		}
		/// <summary>
		/// Gets or sets if the values are synchronized i.e. if
		/// a change in the boolean value also changes the string
		/// and double values.
		/// </summary>
		public bool SyncValues
		{
			get
			{
				return this._SyncValues;
			}
			set
			{
				this._SyncValues = value;
				this._RecordItemChange();
			}
		}
		/// <summary>
		/// Gets or sets the active days-of-week for the channel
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
		/// <summary>
		/// Represents the time-of-day of this timer
		/// (use only Hour and Minute)
		/// </summary>
		public DateTime Time
		{
			get
			{
				return this._Time;
			}
			set
			{
				this._Time = value;
				this._RecordItemChange();
			}
		}
		/// <summary>
		/// Gets or sets the range of the channel,
		/// or <b>null</b> if not desired
		/// </summary>
		public ITimerRange Range
		{
			get
			{
				return this._Range;
			}
			set
			{
				this._Range = value;
				this._RecordItemChange();
			}
		}

		/// <summary>
		/// Represents the value of this channel as a <b>Boolean</b>
		/// </summary>
		public bool ValueBool
		{
			get
			{
				return this._ValueBool;
			}
			set
			{
				this._ValueBool = value;
				// Syncing only acts on later writes; turning SyncValues on does not reconcile
				// values that already differ.
				if (this._SyncValues)
				{
					this._ValueDouble = value ? 1 : 0;
					// These exact spellings compare equal to "true" after lowering, so the string
					// setter maps them back to the same values.
					this._ValueString = value ? "True" : "False";
				}
				this._RecordItemChange();
			}
		}
		/// <summary>
		/// Represents the value of this channel as a <b>Double</b>
		/// </summary>
		public double ValueDouble
		{
			get
			{
				return this._ValueDouble;
			}
			set
			{
				this._ValueDouble = value;
				if (this._SyncValues)
				{
					// Any non-zero number, including a negative or NaN, makes the boolean true.
					this._ValueBool = value != 0;
					// The text is written with the current culture, so 1.5 may appear as "1.5" or
					// "1,5".
					this._ValueString = value.ToString();
				}
				this._RecordItemChange();
			}
		}
		/// <summary>
		/// Represents the value of this channel as a <b>String</b>
		/// </summary>
		public string ValueString
		{
			get
			{
				return this._ValueString;
			}
			set
			{
				this._ValueString = value;
				if (this._SyncValues)
				{
					// With syncing on, a null string throws here before any change is recorded,
					// although the field above has already been replaced.
					if (value.ToLower() == "true")
					{
						this._ValueBool = true;
						this._ValueDouble = 1;
					}
					else
					{
						double Number;
						// TryParse uses the current culture, so the same text can yield different
						// numbers on different machines, and anything unparsable becomes 0 and
						// therefore false.
						this._ValueDouble = double.TryParse(value, out Number)
							? Number
							: 0;
						// The boolean follows the parsed number, so "1" and "2.5" give true while
						// "false", "" and unparsable text give false.
						this._ValueBool = this._ValueDouble != 0;
					}
				}
				this._RecordItemChange();
			}
		}
	}
}
