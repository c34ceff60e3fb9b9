// Stand-in for the BACnet stack BACnAPI: the value types. CBACnetAny holds one value of any data
// type; the classes it holds carry their own text form (see ASN1Parser.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace com.scadaengine.bacnet
{
	/// <summary>
	/// A part of a value that has a text form of its own.
	/// </summary>
	internal interface ITextValue
	{
		string ToText();
		bool FromText(string Text);
	}

	/// <summary>
	/// One value of any BACnet data type: its choice (data type) and its content.
	/// </summary>
	public class CBACnetAny : ITextValue
	{
		/// <summary>
		/// The choice and content; values made over another value share its cell.
		/// </summary>
		private class Cell
		{
			public BACnetApplicationTagNumber Choice = BACnetApplicationTagNumber.bacnetDT_Null;
			public object Content;
		}

		private readonly Cell _Cell;

		private BACnetApplicationTagNumber _Choice { get { return _Cell.Choice; } set { _Cell.Choice = value; } }
		private object _Content { get { return _Cell.Content; } set { _Cell.Content = value; } }

		public CBACnetAny()
		{
			_Cell = new Cell();
		}

		/// <summary>
		/// A value over the same content as the source (e.g. the value of a time value): what is
		/// set through one is read through the other. Copy makes an independent value.
		/// </summary>
		public CBACnetAny(CBACnetAny Source)
		{
			_Cell = Source != null ? Source._Cell : new Cell();
		}

		internal static CBACnetAny CopyOf(CBACnetAny Source)
		{
			CBACnetAny Value = new CBACnetAny();
			Value.Copy(Source);
			return Value;
		}

		internal object Content
		{
			get { return _Content; }
		}

		internal void Set(BACnetApplicationTagNumber Choice, object Content)
		{
			_Choice = Choice;
			_Content = Content;
		}

		public BACnetApplicationTagNumber GetChoice()
		{
			return _Choice;
		}

		public void SetChoice(BACnetApplicationTagNumber Choice)
		{
			if (Choice != _Choice)
				Set(Choice, null);
		}

		public void SetNull() { Set(BACnetApplicationTagNumber.bacnetDT_Null, null); }
		public void SetBoolean(bool Value) { Set(BACnetApplicationTagNumber.bacnetDT_Boolean, Value); }
		public void SetUnsignedInteger(int Value) { Set(BACnetApplicationTagNumber.bacnetDT_UnsignedInteger, Value); }
		public void SetSignedInteger(int Value) { Set(BACnetApplicationTagNumber.bacnetDT_SignedInteger, Value); }
		public void SetReal(float Value) { Set(BACnetApplicationTagNumber.bacnetDT_Real, Value); }
		public void SetEnumerated(int Value) { Set(BACnetApplicationTagNumber.bacnetDT_Enumerated, Value); }
		public void SetString(string Value) { Set(BACnetApplicationTagNumber.bacnetDT_CharacterString, Value ?? string.Empty); }

		public bool GetBoolean() { return _Content != null && Convert.ToBoolean(_Content, CultureInfo.InvariantCulture); }
		public int GetUnsignedInteger() { return _Content == null ? 0 : Convert.ToInt32(_Content, CultureInfo.InvariantCulture); }
		public int GetSignedInteger() { return GetUnsignedInteger(); }
		public int GetEnumerated() { return GetUnsignedInteger(); }
		public float GetReal() { return _Content == null ? 0F : Convert.ToSingle(_Content, CultureInfo.InvariantCulture); }

		/// <summary>
		/// A character string as it is; any other value in its text form.
		/// </summary>
		public string GetText()
		{
			return _Content as string ?? ASN1.Format(this, false);
		}

		public void Copy(CBACnetAny Source)
		{
			if (Source == null || ReferenceEquals(Source, this))
				return;
			// Contents that can change are copied through their text form.
			if (Source._Content == null || Source._Content is string || Source._Content.GetType().IsValueType)
				Set(Source._Choice, Source._Content);
			else
				ASN1.Parse(this, Source.ToText(), Source._Choice);
		}

		public CASN1Parser GetASN1Parser()
		{
			return new CASN1Parser(this);
		}

		/// <summary>
		/// The content as the given type: the held one, one made from a parsed list or text, or a
		/// new empty one that from now on is the value.
		/// </summary>
		private T Held<T>(BACnetApplicationTagNumber Choice) where T : class, ITextValue, new()
		{
			T Result = _Content as T;
			if (Result != null)
				return Result;
			Result = new T();
			string Text = _Content is TextList ? ((TextList)_Content).ToText() : _Content as string;
			if (Text == null || !Result.FromText(Text))
				Result = new T();
			Set(Choice, Result);
			return Result;
		}

		public CBACnetBitString GetBACnetBitString() { return Held<CBACnetBitString>(BACnetApplicationTagNumber.bacnetDT_BitString); }
		public CBACnetObjectIdentifier GetBACnetObjectIdentifier() { return Held<CBACnetObjectIdentifier>(BACnetApplicationTagNumber.bacnetDT_ObjectIdentifier); }
		public CBACnetTimeStamp GetTimeStamp() { return Held<CBACnetTimeStamp>(BACnetApplicationTagNumber.bacnetDT_TimeStamp); }
		public CSequenceOfBACnetObjectIdentifier GetSequenceOfBACnetObjectIdentifier() { return Held<CSequenceOfBACnetObjectIdentifier>(BACnetApplicationTagNumber.bacnetDT_ArrayOfBACnetObjectIdentifier); }
		public CSequenceOfBACnetCalendarEntry GetSequenceOfCalendarEntry() { return Held<CSequenceOfBACnetCalendarEntry>(BACnetApplicationTagNumber.bacnetDT_List); }
		public CSequenceOfBACnetDestination GetSequenceOfDestination() { return Held<CSequenceOfBACnetDestination>(BACnetApplicationTagNumber.bacnetDT_List); }
		public CSequenceOfBACnetDeviceObjectPropertyReference GetSequenceOfDeviceObjectPropertyReference() { return Held<CSequenceOfBACnetDeviceObjectPropertyReference>(BACnetApplicationTagNumber.bacnetDT_List); }
		public CSequenceOfPriority GetSequenceOfPriority() { return Held<CSequenceOfPriority>(BACnetApplicationTagNumber.bacnetDT_ArrayOfUnsigned); }
		public CSequenceOfBACnetDailySchedule GetSequenceOfDailySchedule() { return Held<CSequenceOfBACnetDailySchedule>(BACnetApplicationTagNumber.bacnetDT_ArrayOfBACnetDailySchedule); }
		public CSequenceOfBACnetSpecialEvent GetSequenceOfSpecialEvent() { return Held<CSequenceOfBACnetSpecialEvent>(BACnetApplicationTagNumber.bacnetDT_ArrayOfSpecialEvent); }
		public CSequenceOfBACnetLogRecord GetSequenceOfLogRecord() { return Held<CSequenceOfBACnetLogRecord>(BACnetApplicationTagNumber.bacnetDT_List); }
		public CBACnetAddressBinding GetAddressBinding() { return Held<CBACnetAddressBinding>(BACnetApplicationTagNumber.bacnetDT_AddressBinding); }

		/// <summary>
		/// The text form, character strings quoted (as in lists).
		/// </summary>
		public string ToText()
		{
			return ASN1.Format(this, true);
		}

		public bool FromText(string Text)
		{
			return ASN1.Parse(this, Text, null);
		}
	}

	/// <summary>
	/// The elements of a list or array whose element type is not known yet, in their text form.
	/// </summary>
	internal class TextList : List<string>, ITextValue
	{
		public string ToText() { return "{" + string.Join(",", this) + "}"; }
		public bool FromText(string Text)
		{
			List<string> Items = ASN1.SplitSequence(Text);
			if (Items == null)
				return false;
			Clear();
			AddRange(Items);
			return true;
		}
	}

	/// <summary>
	/// Base of the lists and arrays of one element type.
	/// </summary>
	public abstract class CSequence<T> : ITextValue where T : class, new()
	{
		private readonly List<T> _Items = new List<T>();

		public int GetSize() { return _Items.Count; }
		public T GetItem(int Index) { return _Items[Index]; }
		public T Add()
		{
			T Item = new T();
			_Items.Add(Item);
			return Item;
		}
		internal void Add(T Item) { _Items.Add(Item); }

		public string ToText() { return "{" + string.Join(",", _Items.Select(Item => ((ITextValue)Item).ToText())) + "}"; }
		public bool FromText(string Text)
		{
			List<string> Parts = ASN1.SplitSequence(Text);
			if (Parts == null)
				return false;
			_Items.Clear();
			foreach (string Part in Parts)
			{
				T Item = new T();
				if (!((ITextValue)Item).FromText(Part))
					return false;
				_Items.Add(Item);
			}
			return true;
		}
	}

	public class CSequenceOfBACnetObjectIdentifier : CSequence<CBACnetObjectIdentifier> { }
	public class CSequenceOfBACnetCalendarEntry : CSequence<CBACnetCalendarEntry> { }
	public class CSequenceOfBACnetDestination : CSequence<CBACnetDestination> { }
	public class CSequenceOfBACnetDeviceObjectPropertyReference : CSequence<CBACnetDeviceObjectPropertyReference> { }
	public class CSequenceOfBACnetTimeValue : CSequence<CBACnetTimeValue> { }
	public class CSequenceOfBACnetDailySchedule : CSequence<CBACnetDailySchedule> { }
	public class CSequenceOfBACnetSpecialEvent : CSequence<CBACnetSpecialEvent> { }
	public class CSequenceOfBACnetLogRecord : CSequence<CBACnetLogRecord> { }

	/// <summary>
	/// Priorities of a notification class: to-offnormal, to-fault, to-normal.
	/// </summary>
	public class CSequenceOfPriority : CSequence<CBACnetAny>
	{
		public int GetToOffNormal() { return GetSize() > 0 ? GetItem(0).GetUnsignedInteger() : 0; }
	}

	public class CBACnetBitString : ITextValue
	{
		private bool[] _Bits = new bool[0];

		internal bool[] Bits { get { return _Bits; } }

		public void Copy(CBACnetBitString Source) { _Bits = (bool[])Source._Bits.Clone(); }
		public bool GetBit(int Index) { return Index >= 0 && Index < _Bits.Length && _Bits[Index]; }

		public string ToText() { return "{" + string.Join(",", _Bits.Select(Bit => Bit ? "1" : "0")) + "}"; }
		public bool FromText(string Text)
		{
			List<string> Parts = ASN1.SplitSequence(Text);
			if (Parts == null || Parts.Any(Part => Part != "0" && Part != "1"))
				return false;
			_Bits = Parts.Select(Part => Part == "1").ToArray();
			return true;
		}
	}

	public class CBACnetObjectIdentifier : ITextValue
	{
		private BACnetObjectType _ObjectType;
		private int _Instance;

		public CBACnetObjectIdentifier() { }
		internal CBACnetObjectIdentifier(BACnetObjectType ObjectType, int Instance) { _ObjectType = ObjectType; _Instance = Instance; }

		public BACnetObjectType GetObjectType() { return _ObjectType; }
		public int GetInstance() { return _Instance; }
		public void SetObjectType(BACnetObjectType Value) { _ObjectType = Value; }
		public void SetInstance(int Value) { _Instance = Value; }

		/// <summary>
		/// "(type number,instance)", e.g. "(8,1200)" for device 1200.
		/// </summary>
		public string ToText() { return string.Format(CultureInfo.InvariantCulture, "({0},{1})", (int)_ObjectType, _Instance); }
		public bool FromText(string Text)
		{
			int[] Numbers = ASN1.Numbers(Text, '(', ')', 2);
			if (Numbers == null)
				return false;
			_ObjectType = (BACnetObjectType)Numbers[0];
			_Instance = Numbers[1];
			return true;
		}
	}

	/// <summary>
	/// A date; 255 stands for any (text "*"). Day of week 1 is Monday.
	/// </summary>
	public class CBACnetDate : ITextValue
	{
		private int _Year = 255, _Month = 255, _Day = 255, _DayOfWeek = 255;

		public int GetYear() { return _Year; }
		public int GetMonth() { return _Month; }
		public int GetDay() { return _Day; }
		public int GetDayOfWeek() { return _DayOfWeek; }
		public void SetYear(int Value) { _Year = Value; }
		public void SetMonth(int Value) { _Month = Value; }
		public void SetDay(int Value) { _Day = Value; }
		public void SetDayOfWeek(int Value) { _DayOfWeek = Value; }

		/// <summary>
		/// "year-month-day/day of week", e.g. "2024-12-24/2" or "*-12-24/*".
		/// </summary>
		public string ToText() { return string.Format("{0}-{1}-{2}/{3}", ASN1.Any(_Year), ASN1.Any(_Month), ASN1.Any(_Day), ASN1.Any(_DayOfWeek)); }
		public bool FromText(string Text)
		{
			string[] Parts = Text.Trim().Split('-', '/');
			int[] Values;
			if (Parts.Length != 4 || (Values = ASN1.AnyNumbers(Parts)) == null)
				return false;
			_Year = Values[0]; _Month = Values[1]; _Day = Values[2]; _DayOfWeek = Values[3];
			return true;
		}
	}

	/// <summary>
	/// A time of day; 255 stands for any (text "*").
	/// </summary>
	public class CBACnetTime : ITextValue
	{
		private int _Hour = 255, _Minute = 255, _Second = 255, _MilliSecond = 255;

		public int GetHour() { return _Hour; }
		public int GetMinute() { return _Minute; }
		public int GetSecond() { return _Second; }
		public int GetMilliSecond() { return _MilliSecond; }
		public void SetHour(int Value) { _Hour = Value; }
		public void SetMinute(int Value) { _Minute = Value; }
		public void SetSecond(int Value) { _Second = Value; }
		public void SetMilliSecond(int Value) { _MilliSecond = Value; }
		public void SetTime(int Hour, int Minute, int Second, int MilliSecond) { _Hour = Hour; _Minute = Minute; _Second = Second; _MilliSecond = MilliSecond; }

		/// <summary>
		/// "hour:minute:second.millisecond", e.g. "23:59:59.999".
		/// </summary>
		public string ToText() { return string.Format("{0}:{1}:{2}.{3}", ASN1.Any(_Hour), ASN1.Any(_Minute), ASN1.Any(_Second), ASN1.Any(_MilliSecond)); }
		public bool FromText(string Text)
		{
			string[] Parts = Text.Trim().Split(':', '.');
			int[] Values;
			if (Parts.Length != 4 || (Values = ASN1.AnyNumbers(Parts)) == null)
				return false;
			SetTime(Values[0], Values[1], Values[2], Values[3]);
			return true;
		}
	}

	/// <summary>
	/// "date time", e.g. "2024-12-24/2 18:00:00.0".
	/// </summary>
	public class CBACnetDateTime : ITextValue
	{
		private readonly CBACnetDate _Date = new CBACnetDate();
		private readonly CBACnetTime _Time = new CBACnetTime();

		public CBACnetDate GetDate() { return _Date; }
		public CBACnetTime GetTime() { return _Time; }

		public void SetUTCNow()
		{
			Set(DateTime.UtcNow);
		}

		internal void Set(DateTime Now)
		{
			_Date.SetYear(Now.Year); _Date.SetMonth(Now.Month); _Date.SetDay(Now.Day);
			_Date.SetDayOfWeek(Now.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)Now.DayOfWeek);
			_Time.SetTime(Now.Hour, Now.Minute, Now.Second, Now.Millisecond);
		}

		public string ToText() { return _Date.ToText() + " " + _Time.ToText(); }
		public bool FromText(string Text)
		{
			string[] Parts = Text.Trim().Split(' ');
			return Parts.Length == 2 && _Date.FromText(Parts[0]) && _Time.FromText(Parts[1]);
		}
	}

	/// <summary>
	/// "{start date,end date}".
	/// </summary>
	public class CBACnetDateRange : ITextValue
	{
		private readonly CBACnetDate _StartDate = new CBACnetDate();
		private readonly CBACnetDate _EndDate = new CBACnetDate();

		public CBACnetDate GetStartDate() { return _StartDate; }
		public CBACnetDate GetEndDate() { return _EndDate; }

		public string ToText() { return "{" + _StartDate.ToText() + "," + _EndDate.ToText() + "}"; }
		public bool FromText(string Text)
		{
			List<string> Parts = ASN1.SplitSequence(Text);
			return Parts != null && Parts.Count == 2 && _StartDate.FromText(Parts[0]) && _EndDate.FromText(Parts[1]);
		}
	}

	/// <summary>
	/// "[month,week of month,day of week]", 255 (text "*") for any.
	/// </summary>
	public class CBACnetWeekNDay : ITextValue
	{
		private int _Month = 255, _WeekOfMonth = 255, _DayOfWeek = 255;

		public int GetMonth() { return _Month; }
		public int GetWeekOfMonth() { return _WeekOfMonth; }
		public int GetDayOfWeek() { return _DayOfWeek; }
		public void SetMonth(int Value) { _Month = Value; }
		public void SetWeekOfMonth(int Value) { _WeekOfMonth = Value; }
		public void SetDayOfWeek(int Value) { _DayOfWeek = Value; }

		public string ToText() { return string.Format("[{0},{1},{2}]", ASN1.Any(_Month), ASN1.Any(_WeekOfMonth), ASN1.Any(_DayOfWeek)); }
		public bool FromText(string Text)
		{
			string Trimmed = Text.Trim();
			int[] Values;
			if (!Trimmed.StartsWith("[") || !Trimmed.EndsWith("]") || (Values = ASN1.AnyNumbers(Trimmed.Substring(1, Trimmed.Length - 2).Split(','))) == null || Values.Length != 3)
				return false;
			_Month = Values[0]; _WeekOfMonth = Values[1]; _DayOfWeek = Values[2];
			return true;
		}
	}

	/// <summary>
	/// A date, a date range ("{...}") or a week-and-day ("[...]").
	/// </summary>
	public class CBACnetCalendarEntry : ITextValue
	{
		private BACnetCalendarEntryType _Choice = BACnetCalendarEntryType.BC_DATE;
		private readonly CBACnetDate _Date = new CBACnetDate();
		private readonly CBACnetDateRange _DateRange = new CBACnetDateRange();
		private readonly CBACnetWeekNDay _WeekNDay = new CBACnetWeekNDay();

		public BACnetCalendarEntryType GetChoice() { return _Choice; }
		public void SetChoice(BACnetCalendarEntryType Choice) { _Choice = Choice; }
		public CBACnetDate GetDate() { return _Date; }
		public CBACnetDateRange GetDateRange() { return _DateRange; }
		public CBACnetWeekNDay GetWeekNDay() { return _WeekNDay; }

		public string ToText()
		{
			switch (_Choice)
			{
				case BACnetCalendarEntryType.BC_DATE_RANGE: return _DateRange.ToText();
				case BACnetCalendarEntryType.BC_WEEK_N_DAY: return _WeekNDay.ToText();
				default: return _Date.ToText();
			}
		}
		public bool FromText(string Text)
		{
			string Trimmed = Text.Trim();
			_Choice = Trimmed.StartsWith("{") ? BACnetCalendarEntryType.BC_DATE_RANGE : Trimmed.StartsWith("[") ? BACnetCalendarEntryType.BC_WEEK_N_DAY : BACnetCalendarEntryType.BC_DATE;
			switch (_Choice)
			{
				case BACnetCalendarEntryType.BC_DATE_RANGE: return _DateRange.FromText(Trimmed);
				case BACnetCalendarEntryType.BC_WEEK_N_DAY: return _WeekNDay.FromText(Trimmed);
				default: return _Date.FromText(Trimmed);
			}
		}
	}

	/// <summary>
	/// "{time,value}".
	/// </summary>
	public class CBACnetTimeValue : ITextValue
	{
		private readonly CBACnetTime _Time = new CBACnetTime();
		private readonly CBACnetAny _Value = new CBACnetAny();

		/// <summary>
		/// A new time value is at midnight (a time value's time has no "any").
		/// </summary>
		public CBACnetTimeValue()
		{
			_Time.SetTime(0, 0, 0, 0);
		}

		public CBACnetTime GetTime() { return _Time; }
		public CBACnetAny GetValue() { return _Value; }

		/// <summary>
		/// A real value keeps its decimal point ("21.0"), so that it is read back as a real.
		/// </summary>
		public string ToText()
		{
			string Value = _Value.ToText();
			if (_Value.GetChoice() == BACnetApplicationTagNumber.bacnetDT_Real && Value.All(Character => char.IsDigit(Character) || Character == '-'))
				Value += ".0";
			return "{" + _Time.ToText() + "," + Value + "}";
		}
		public bool FromText(string Text)
		{
			List<string> Parts = ASN1.SplitSequence(Text);
			return Parts != null && Parts.Count == 2 && _Time.FromText(Parts[0]) && _Value.FromText(Parts[1]);
		}
	}

	/// <summary>
	/// The time values of one day of a weekly schedule: "{{time,value},...}".
	/// </summary>
	public class CBACnetDailySchedule : ITextValue
	{
		private readonly CSequenceOfBACnetTimeValue _TimeValues = new CSequenceOfBACnetTimeValue();

		public CSequenceOfBACnetTimeValue GetListOfTimeValues() { return _TimeValues; }

		public string ToText() { return _TimeValues.ToText(); }
		public bool FromText(string Text) { return _TimeValues.FromText(Text); }
	}

	/// <summary>
	/// An entry of an exception schedule: "{period,{time values},priority}", its period a
	/// calendar entry or the reference to a calendar object ("(6,instance)").
	/// </summary>
	public class CBACnetSpecialEvent : ITextValue
	{
		private BACnetSpecialEventPeriodType _Choice = BACnetSpecialEventPeriodType.SE_CALENDAR_ENTRY;
		private readonly CBACnetCalendarEntry _CalendarEntry = new CBACnetCalendarEntry();
		private readonly CBACnetObjectIdentifier _CalendarReference = new CBACnetObjectIdentifier(BACnetObjectType.BACnetObjectTypeCalendar, 0);
		private readonly CSequenceOfBACnetTimeValue _TimeValues = new CSequenceOfBACnetTimeValue();
		private int _EventPriority = 16;

		public BACnetSpecialEventPeriodType GetChoice() { return _Choice; }
		public void SetChoice(BACnetSpecialEventPeriodType Choice) { _Choice = Choice; }
		public CBACnetCalendarEntry GetCalendarEntry() { return _CalendarEntry; }
		public CBACnetObjectIdentifier GetCalendarReference() { return _CalendarReference; }
		public CSequenceOfBACnetTimeValue GetListOfTimeValues() { return _TimeValues; }
		public int GetEventPriority() { return _EventPriority; }
		public void SetEventPriority(int Value) { _EventPriority = Value; }

		public string ToText()
		{
			string Period = _Choice == BACnetSpecialEventPeriodType.SE_CALENDAR_REFERENCE ? _CalendarReference.ToText() : _CalendarEntry.ToText();
			return "{" + Period + "," + _TimeValues.ToText() + "," + _EventPriority.ToString(CultureInfo.InvariantCulture) + "}";
		}
		public bool FromText(string Text)
		{
			List<string> Parts = ASN1.SplitSequence(Text);
			if (Parts == null || Parts.Count != 3 || !int.TryParse(Parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out _EventPriority) || !_TimeValues.FromText(Parts[1]))
				return false;
			_Choice = Parts[0].StartsWith("(") ? BACnetSpecialEventPeriodType.SE_CALENDAR_REFERENCE : BACnetSpecialEventPeriodType.SE_CALENDAR_ENTRY;
			return _Choice == BACnetSpecialEventPeriodType.SE_CALENDAR_REFERENCE ? _CalendarReference.FromText(Parts[0]) : _CalendarEntry.FromText(Parts[0]);
		}
	}

	/// <summary>
	/// A record of a trend log's buffer: "{date time,logged value,status flags}".
	/// </summary>
	public class CBACnetLogRecord : ITextValue
	{
		private readonly CBACnetDateTime _TimeStamp = new CBACnetDateTime();
		private readonly CBACnetAny _LogDatum = new CBACnetAny();
		private readonly CBACnetBitString _StatusFlags = new CBACnetBitString();

		public CBACnetDateTime GetTimeStamp() { return _TimeStamp; }
		public CBACnetAny GetLogDatum() { return _LogDatum; }
		public CBACnetBitString GetStatusFlags() { return _StatusFlags; }

		public string ToText() { return "{" + _TimeStamp.ToText() + "," + _LogDatum.ToText() + "," + _StatusFlags.ToText() + "}"; }
		public bool FromText(string Text)
		{
			List<string> Parts = ASN1.SplitSequence(Text);
			return Parts != null && Parts.Count == 3 && _TimeStamp.FromText(Parts[0]) && _LogDatum.FromText(Parts[1]) && _StatusFlags.FromText(Parts[2]);
		}
	}

	/// <summary>
	/// "{(object),property,array index,(device)}"; array index -1 for none, device instance -1 for
	/// the object's own device.
	/// </summary>
	public class CBACnetDeviceObjectPropertyReference : ITextValue
	{
		private BACnetPropertyIdentifier _PropertyIdentifier;
		private int _PropertyArrayIndex = -1;
		private BACnetObjectType _ObjectType, _DeviceType = BACnetObjectType.BACnetObjectTypeDevice;
		private int _ObjectInstance, _DeviceInstance = -1;

		public BACnetPropertyIdentifier GetPropertyIdentifier() { return _PropertyIdentifier; }
		public void SetPropertyIdentifier(BACnetPropertyIdentifier Value) { _PropertyIdentifier = Value; }
		public int GetPropertyArrayIndex() { return _PropertyArrayIndex; }
		public void SetPropertyArrayIndex(int Value) { _PropertyArrayIndex = Value; }
		public BACnetObjectType GetObjectIdentifierObjectType() { return _ObjectType; }
		public void SetObjectIdentifierObjectType(BACnetObjectType Value) { _ObjectType = Value; }
		public int GetObjectIdentifierObjectInstance() { return _ObjectInstance; }
		public void SetObjectIdentifierInstance(int Value) { _ObjectInstance = Value; }
		public BACnetObjectType GetDeviceIdentifierObjectType() { return _DeviceType; }
		public void SetDeviceIdentifierObjectType(BACnetObjectType Value) { _DeviceType = Value; }
		public int GetDeviceIdentifierObjectInstance() { return _DeviceInstance; }
		public void SetDeviceIdentifierInstance(int Value) { _DeviceInstance = Value; }

		public string ToText()
		{
			return string.Format(CultureInfo.InvariantCulture, "{{{0},{1},{2},{3}}}", new CBACnetObjectIdentifier(_ObjectType, _ObjectInstance).ToText(),
				(int)_PropertyIdentifier, _PropertyArrayIndex, new CBACnetObjectIdentifier(_DeviceType, _DeviceInstance).ToText());
		}
		public bool FromText(string Text)
		{
			List<string> Parts = ASN1.SplitSequence(Text);
			CBACnetObjectIdentifier Object = new CBACnetObjectIdentifier(), Device = new CBACnetObjectIdentifier();
			int Property, Index;
			if (Parts == null || Parts.Count != 4 || !Object.FromText(Parts[0]) || !int.TryParse(Parts[1], out Property) || !int.TryParse(Parts[2], out Index) || !Device.FromText(Parts[3]))
				return false;
			_ObjectType = Object.GetObjectType(); _ObjectInstance = Object.GetInstance();
			_PropertyIdentifier = (BACnetPropertyIdentifier)Property; _PropertyArrayIndex = Index;
			_DeviceType = Device.GetObjectType(); _DeviceInstance = Device.GetInstance();
			return true;
		}
	}

	/// <summary>
	/// A time stamp: a time ("12:00:00.0"), a sequence number ("#5") or a date and time.
	/// </summary>
	public class CBACnetTimeStamp : ITextValue
	{
		private BACnetTimeStampTypes _Choice = BACnetTimeStampTypes.PROP_EVENT_TIME_STAMP_TYPE_DATETIME;
		private CBACnetTime _Time = new CBACnetTime();
		private int _SequenceNumber;
		private CBACnetDateTime _DateTime = new CBACnetDateTime();

		public BACnetTimeStampTypes GetChoice() { return _Choice; }
		public CBACnetDateTime GetDateTime() { return _DateTime; }

		public int Copy(CBACnetTimeStamp Source)
		{
			return Source != null && FromText(Source.ToText()) ? 0 : (int)BACnetErrorCode.ERR_FAILED;
		}

		public string ToText()
		{
			switch (_Choice)
			{
				case BACnetTimeStampTypes.PROP_EVENT_TIME_STAMP_TYPE_TIME: return _Time.ToText();
				case BACnetTimeStampTypes.PROP_EVENT_TIME_STAMP_TYPE_SEQUENCE: return "#" + _SequenceNumber.ToString(CultureInfo.InvariantCulture);
				default: return _DateTime.ToText();
			}
		}
		public bool FromText(string Text)
		{
			string Trimmed = Text.Trim();
			if (Trimmed.StartsWith("#"))
			{
				_Choice = BACnetTimeStampTypes.PROP_EVENT_TIME_STAMP_TYPE_SEQUENCE;
				return int.TryParse(Trimmed.Substring(1), NumberStyles.Integer, CultureInfo.InvariantCulture, out _SequenceNumber);
			}
			_Choice = Trimmed.Contains(" ") ? BACnetTimeStampTypes.PROP_EVENT_TIME_STAMP_TYPE_DATETIME : BACnetTimeStampTypes.PROP_EVENT_TIME_STAMP_TYPE_TIME;
			return _Choice == BACnetTimeStampTypes.PROP_EVENT_TIME_STAMP_TYPE_TIME ? _Time.FromText(Trimmed) : _DateTime.FromText(Trimmed);
		}
	}

	/// <summary>
	/// The recipient of a destination: a device ("(8,instance)").
	/// </summary>
	public class CBACnetRecipient
	{
		private int _Instance;

		/// <summary>
		/// This stub always reports a device recipient. In the BACnet standard a recipient is
		/// either a device or a network address, so the address case never occurs here.
		/// </summary>
		public BACnetRecipientType GetRecipientType() { return BACnetRecipientType.Device; }
		public int GetObjectIdentifierInstance() { return _Instance; }
		internal void SetObjectIdentifierInstance(int Value) { _Instance = Value; }
	}

	/// <summary>
	/// An entry of a recipient list: "{valid days,from time,to time,(8,device),process,confirmed,transitions}".
	/// </summary>
	public class CBACnetDestination : ITextValue
	{
		private CBACnetBitString _ValidDays = new CBACnetBitString();
		private CBACnetTime _FromTime = new CBACnetTime();
		private CBACnetTime _ToTime = new CBACnetTime();
		private CBACnetRecipient _Recipient = new CBACnetRecipient();
		private int _ProcessIdentifier;
		private bool _Confirmed;
		private CBACnetBitString _Transitions = new CBACnetBitString();

		public CBACnetTime GetFromTime() { return _FromTime; }
		public CBACnetTime GetToTime() { return _ToTime; }
		public CBACnetRecipient GetRecipient() { return _Recipient; }

		internal int ProcessIdentifier { get { return _ProcessIdentifier; } }

		/// <summary>
		/// Whether the destination sends the transition (0 to-offnormal, 1 to-fault, 2 to-normal)
		/// to the device.
		/// </summary>
		internal bool Notifies(int DeviceInstance, int Transition)
		{
			return _Recipient.GetObjectIdentifierInstance() == DeviceInstance && _Transitions.GetBit(Transition);
		}

		/// <summary>
		/// A destination for the device on every day and for every transition.
		/// </summary>
		public void Set(int DeviceInstance)
		{
			_ValidDays.FromText("{1,1,1,1,1,1,1}");
			_Transitions.FromText("{1,1,1}");
			_Recipient.SetObjectIdentifierInstance(DeviceInstance);
		}

		public void Copy(CBACnetDestination Source)
		{
			FromText(Source.ToText());
		}

		public string ToText()
		{
			return string.Format(CultureInfo.InvariantCulture, "{{{0},{1},{2},{3},{4},{5},{6}}}", _ValidDays.ToText(), _FromTime.ToText(), _ToTime.ToText(),
				new CBACnetObjectIdentifier(BACnetObjectType.BACnetObjectTypeDevice, _Recipient.GetObjectIdentifierInstance()).ToText(), _ProcessIdentifier, _Confirmed ? "true" : "false", _Transitions.ToText());
		}
		public bool FromText(string Text)
		{
			List<string> Parts = ASN1.SplitSequence(Text);
			CBACnetObjectIdentifier Device = new CBACnetObjectIdentifier();
			if (Parts == null || Parts.Count != 7 || !_ValidDays.FromText(Parts[0]) || !_FromTime.FromText(Parts[1]) || !_ToTime.FromText(Parts[2]) || !Device.FromText(Parts[3])
				|| !int.TryParse(Parts[4], out _ProcessIdentifier) || !bool.TryParse(Parts[5], out _Confirmed) || !_Transitions.FromText(Parts[6]))
				return false;
			_Recipient.SetObjectIdentifierInstance(Device.GetInstance());
			return true;
		}
	}

	/// <summary>
	/// A network address: network number and MAC address (IP address and UDP port).
	/// </summary>
	public class CBACnetAddress
	{
		private int _NetworkNumber;
		private byte[] _MACAddress = new byte[6];

		internal int NetworkNumber { get { return _NetworkNumber; } }

		public void SetNetworkNumber(int Value) { _NetworkNumber = Value; }
		public void SetMACAddress(byte[] Value, int Length) { _MACAddress = Value.Take(Length).ToArray(); }
		public byte[] GetMACAddressData() { return (byte[])_MACAddress.Clone(); }
	}

	/// <summary>
	/// An entry of a device address binding: "{(8,device),network,MAC address as hex}".
	/// </summary>
	public class CBACnetAddressBinding : ITextValue
	{
		private int _DeviceID;
		private readonly CBACnetAddress _Address = new CBACnetAddress();

		internal int DeviceID { get { return _DeviceID; } }

		public CBACnetAddress GetAddress() { return _Address; }
		public void SetDeviceID(int Value) { _DeviceID = Value; }

		public string ToText()
		{
			return string.Format(CultureInfo.InvariantCulture, "{{{0},{1},{2}}}", new CBACnetObjectIdentifier(BACnetObjectType.BACnetObjectTypeDevice, _DeviceID).ToText(),
				_Address.NetworkNumber, string.Concat(_Address.GetMACAddressData().Select(Byte => Byte.ToString("X2"))));
		}
		public bool FromText(string Text)
		{
			List<string> Parts = ASN1.SplitSequence(Text);
			CBACnetObjectIdentifier Device = new CBACnetObjectIdentifier();
			int Network;
			if (Parts == null || Parts.Count != 3 || !Device.FromText(Parts[0]) || !int.TryParse(Parts[1], out Network) || Parts[2].Length % 2 != 0)
				return false;
			byte[] Mac = Enumerable.Range(0, Parts[2].Length / 2).Select(Index => Convert.ToByte(Parts[2].Substring(Index * 2, 2), 16)).ToArray();
			_DeviceID = Device.GetInstance();
			_Address.SetNetworkNumber(Network);
			_Address.SetMACAddress(Mac, Mac.Length);
			return true;
		}
	}

	/// <summary>
	/// A character string of the local device (name, vendor, model, version).
	/// </summary>
	public class CBACnetCharacterString
	{
		private string _Value = string.Empty;

		public string GetString() { return _Value; }
		public void SetString(string Value) { _Value = Value ?? string.Empty; }
	}
}
