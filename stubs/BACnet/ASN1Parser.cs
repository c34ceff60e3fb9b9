// Stand-in for the BACnet stack BACnAPI: the text form of values (CASN1Parser) and the data types
// of the standard properties that a written text is parsed into.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace com.scadaengine.bacnet
{
	/// <summary>
	/// Reads and writes the value it belongs to in text form. Methods answer 0 on success.
	/// </summary>
	public class CASN1Parser
	{
		private readonly CBACnetAny _Value;

		internal CASN1Parser(CBACnetAny Value)
		{
			_Value = Value;
		}

		/// <summary>
		/// The value in text form: numbers in invariant notation, a character string as it is,
		/// lists and arrays as "{item,item}" (character strings in them quoted), object
		/// identifiers as "(type,instance)", dates as "year-month-day/weekday", times as
		/// "hour:minute:second.millisecond", "*" for any.
		/// </summary>
		public string GetString()
		{
			return ASN1.Format(_Value, false);
		}

		/// <summary>
		/// Sets the value from text in the given data type.
		/// </summary>
		public int SetString(string Text, BACnetApplicationTagNumber DataType)
		{
			return ASN1.Parse(_Value, Text, DataType) ? (int)BACnetErrorCode.ERR_OK : (int)BACnetErrorCode.ERR_FAILED;
		}

		/// <summary>
		/// Sets the value from text in the data type of the property of that object type; for an
		/// array index of 0 the array size, above 0 one element.
		/// </summary>
		public int SetString(string Text, BACnetObjectType ObjectType, BACnetPropertyIdentifier PropertyIdentifier, int ArrayIndex)
		{
			BACnetApplicationTagNumber? DataType = ASN1.DataTypeOf(ObjectType, PropertyIdentifier, ArrayIndex);
			return Text != null && ASN1.Parse(_Value, Text, DataType) ? (int)BACnetErrorCode.ERR_OK : (int)BACnetErrorCode.ERR_FAILED;
		}
	}

	internal static class ASN1
	{
		/// <summary>
		/// Data types of lists and arrays (Array up to SequenceOfElements, and the later ones).
		/// </summary>
		private static readonly HashSet<BACnetApplicationTagNumber> _Collections = new HashSet<BACnetApplicationTagNumber>(
			Enumerable.Range((int)BACnetApplicationTagNumber.bacnetDT_Array, 39).Select(Number => (BACnetApplicationTagNumber)Number).Concat(new[]
			{
				BACnetApplicationTagNumber.bacnetDT_DailySchedule, BACnetApplicationTagNumber.bacnetDT_ArrayOfConstructed,
				BACnetApplicationTagNumber.bacnetDT_SequenceOfEventSummaryElement, BACnetApplicationTagNumber.bacnetDT_SequenceOfCOVSubscription,
				BACnetApplicationTagNumber.bacnetDT_ArrayOfEnumerated, BACnetApplicationTagNumber.bacnetDT_ArrayOfReal,
				BACnetApplicationTagNumber.bacnetDT_SequenceOfBACnetLogDataElement, BACnetApplicationTagNumber.bacnetDT_SequenceOfBACnetEventLogRecord,
				BACnetApplicationTagNumber.bacnetDT_SequenceOfBACnetLogMultipleRecord, BACnetApplicationTagNumber.bacnetDT_SequenceOfBACnetDeviceObjectReference
			}));

		private static readonly Dictionary<BACnetApplicationTagNumber, Func<ITextValue>> _Constructed = new Dictionary<BACnetApplicationTagNumber, Func<ITextValue>>
		{
			{ BACnetApplicationTagNumber.bacnetDT_BitString, () => new CBACnetBitString() },
			{ BACnetApplicationTagNumber.bacnetDT_ObjectIdentifier, () => new CBACnetObjectIdentifier() },
			{ BACnetApplicationTagNumber.bacnetDT_Date, () => new CBACnetDate() },
			{ BACnetApplicationTagNumber.bacnetDT_Time, () => new CBACnetTime() },
			{ BACnetApplicationTagNumber.bacnetDT_DateTime, () => new CBACnetDateTime() },
			{ BACnetApplicationTagNumber.bacnetDT_DateRange, () => new CBACnetDateRange() },
			{ BACnetApplicationTagNumber.bacnetDT_WeekNDay, () => new CBACnetWeekNDay() },
			{ BACnetApplicationTagNumber.bacnetDT_CalendarEntry, () => new CBACnetCalendarEntry() },
			{ BACnetApplicationTagNumber.bacnetDT_TimeValue, () => new CBACnetTimeValue() },
			{ BACnetApplicationTagNumber.bacnetDT_TimeStamp, () => new CBACnetTimeStamp() },
			{ BACnetApplicationTagNumber.bacnetDT_Destination, () => new CBACnetDestination() },
			{ BACnetApplicationTagNumber.bacnetDT_DeviceObjectPropertyReference, () => new CBACnetDeviceObjectPropertyReference() },
			{ BACnetApplicationTagNumber.bacnetDT_AddressBinding, () => new CBACnetAddressBinding() },
		};

		private static readonly Dictionary<Tuple<BACnetObjectType, BACnetPropertyIdentifier>, BACnetApplicationTagNumber> _ProprietaryDataTypes
			= new Dictionary<Tuple<BACnetObjectType, BACnetPropertyIdentifier>, BACnetApplicationTagNumber>();

		#region Text form
		internal static string Any(int Value)
		{
			return Value == 255 ? "*" : Value.ToString(CultureInfo.InvariantCulture);
		}

		internal static int[] AnyNumbers(IEnumerable<string> Parts)
		{
			List<int> Values = new List<int>();
			foreach (string Part in Parts.Select(Part => Part.Trim()))
			{
				int Value;
				if (Part == "*")
					Value = 255;
				else if (!int.TryParse(Part, NumberStyles.Integer, CultureInfo.InvariantCulture, out Value))
					return null;
				Values.Add(Value);
			}
			return Values.ToArray();
		}

		internal static int[] Numbers(string Text, char Open, char Close, int Count)
		{
			string Trimmed = Text.Trim();
			if (Trimmed.Length < 2 || Trimmed[0] != Open || Trimmed[Trimmed.Length - 1] != Close)
				return null;
			int[] Values = AnyNumbers(Trimmed.Substring(1, Trimmed.Length - 2).Split(','));
			return Values != null && Values.Length == Count ? Values : null;
		}

		/// <summary>
		/// The items of "{item,item}" at the top level; null for other text.
		/// </summary>
		internal static List<string> SplitSequence(string Text)
		{
			string Trimmed = Text == null ? string.Empty : Text.Trim();
			if (Trimmed.Length < 2 || Trimmed[0] != '{' || Trimmed[Trimmed.Length - 1] != '}')
				return null;
			List<string> Items = new List<string>();
			string Inner = Trimmed.Substring(1, Trimmed.Length - 2);
			if (Inner.Trim().Length == 0)
				return Items;
			int Depth = 0, Start = 0;
			bool Quoted = false;
			for (int Index = 0; Index < Inner.Length; Index++)
			{
				char Character = Inner[Index];
				if (Quoted)
				{
					if (Character == '\\') Index++;
					else if (Character == '"') Quoted = false;
				}
				else if (Character == '"') Quoted = true;
				else if (Character == '{' || Character == '(' || Character == '[') Depth++;
				else if (Character == '}' || Character == ')' || Character == ']') Depth--;
				else if (Character == ',' && Depth == 0)
				{
					Items.Add(Inner.Substring(Start, Index - Start).Trim());
					Start = Index + 1;
				}
			}
			Items.Add(Inner.Substring(Start).Trim());
			return Items;
		}

		private static string Quote(string Text)
		{
			return "\"" + Text.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
		}

		private static string Unquote(string Text)
		{
			return Text.Length >= 2 && Text[0] == '"' && Text[Text.Length - 1] == '"'
				? Regex.Replace(Text.Substring(1, Text.Length - 2), @"\\(.)", Match => Match.Groups[1].Value)
				: Text;
		}

		internal static string Format(CBACnetAny Value, bool QuoteStrings)
		{
			object Content = Value.Content;
			switch (Value.GetChoice())
			{
				case BACnetApplicationTagNumber.bacnetDT_Null:
					return "null";
				case BACnetApplicationTagNumber.bacnetDT_Boolean:
					return Value.GetBoolean() ? "true" : "false";
				case BACnetApplicationTagNumber.bacnetDT_UnsignedInteger:
				case BACnetApplicationTagNumber.bacnetDT_SignedInteger:
				case BACnetApplicationTagNumber.bacnetDT_Enumerated:
					return Value.GetUnsignedInteger().ToString(CultureInfo.InvariantCulture);
				case BACnetApplicationTagNumber.bacnetDT_Real:
					return Value.GetReal().ToString("R", CultureInfo.InvariantCulture);
				case BACnetApplicationTagNumber.bacnetDT_Double:
					return Convert.ToDouble(Content ?? 0.0, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture);
				case BACnetApplicationTagNumber.bacnetDT_CharacterString:
				case BACnetApplicationTagNumber.bacnetDT_OctetString:
					return QuoteStrings ? Quote(Content as string ?? string.Empty) : Content as string ?? string.Empty;
			}
			if (Content is ITextValue)
				return ((ITextValue)Content).ToText();
			return Content as string ?? (_Collections.Contains(Value.GetChoice()) ? "{}" : string.Empty);
		}

		/// <summary>
		/// Sets the value from text; without a data type the type is taken from the text's shape.
		/// </summary>
		internal static bool Parse(CBACnetAny Value, string Text, BACnetApplicationTagNumber? DataType)
		{
			if (Text == null)
				return false;
			string Trimmed = Text.Trim();
			BACnetApplicationTagNumber Choice = DataType ?? Infer(Trimmed);
			if (Trimmed == "null" && Choice != BACnetApplicationTagNumber.bacnetDT_CharacterString)
			{
				Value.SetNull();
				return true;
			}
			int Integer;
			switch (Choice)
			{
				case BACnetApplicationTagNumber.bacnetDT_Null:
					Value.SetNull();
					return Trimmed.Length == 0;
				case BACnetApplicationTagNumber.bacnetDT_Boolean:
					if (Trimmed == "1" || Trimmed == "0")
						Trimmed = Trimmed == "1" ? "true" : "false";
					bool Boolean;
					if (!bool.TryParse(Trimmed, out Boolean))
						return false;
					Value.SetBoolean(Boolean);
					return true;
				case BACnetApplicationTagNumber.bacnetDT_UnsignedInteger:
				case BACnetApplicationTagNumber.bacnetDT_Enumerated:
					uint Unsigned;
					if (!uint.TryParse(Trimmed, NumberStyles.None, CultureInfo.InvariantCulture, out Unsigned))
						return false;
					Value.Set(Choice, unchecked((int)Unsigned));
					return true;
				case BACnetApplicationTagNumber.bacnetDT_SignedInteger:
					if (!int.TryParse(Trimmed, NumberStyles.Integer, CultureInfo.InvariantCulture, out Integer))
						return false;
					Value.SetSignedInteger(Integer);
					return true;
				case BACnetApplicationTagNumber.bacnetDT_Real:
					float Real;
					if (!float.TryParse(Trimmed, NumberStyles.Float, CultureInfo.InvariantCulture, out Real))
						return false;
					Value.SetReal(Real);
					return true;
				case BACnetApplicationTagNumber.bacnetDT_Double:
					double Double;
					if (!double.TryParse(Trimmed, NumberStyles.Float, CultureInfo.InvariantCulture, out Double))
						return false;
					Value.Set(Choice, Double);
					return true;
				case BACnetApplicationTagNumber.bacnetDT_CharacterString:
				case BACnetApplicationTagNumber.bacnetDT_OctetString:
					Value.Set(Choice, DataType.HasValue ? Text : Unquote(Trimmed));
					return true;
			}
			ITextValue Content;
			Func<ITextValue> Create;
			if (_Constructed.TryGetValue(Choice, out Create))
				Content = Create();
			else if (_Collections.Contains(Choice))
				Content = new TextList();
			else
				return false;
			if (!Content.FromText(Trimmed))
				return false;
			Value.Set(Choice, Content);
			return true;
		}

		private static BACnetApplicationTagNumber Infer(string Text)
		{
			if (Text == "null") return BACnetApplicationTagNumber.bacnetDT_Null;
			if (Text == "true" || Text == "false") return BACnetApplicationTagNumber.bacnetDT_Boolean;
			if (Text.StartsWith("\"")) return BACnetApplicationTagNumber.bacnetDT_CharacterString;
			if (Text.StartsWith("(")) return BACnetApplicationTagNumber.bacnetDT_ObjectIdentifier;
			if (Text.StartsWith("{")) return BACnetApplicationTagNumber.bacnetDT_Array;
			if (Text.StartsWith("[")) return BACnetApplicationTagNumber.bacnetDT_WeekNDay;
			if (Text.StartsWith("#")) return BACnetApplicationTagNumber.bacnetDT_TimeStamp;
			if (Regex.IsMatch(Text, @"^[0-9*]+-[0-9*]+-[0-9*]+/[0-9*]+ ")) return BACnetApplicationTagNumber.bacnetDT_DateTime;
			if (Regex.IsMatch(Text, @"^[0-9*]+-[0-9*]+-[0-9*]+/[0-9*]+$")) return BACnetApplicationTagNumber.bacnetDT_Date;
			if (Regex.IsMatch(Text, @"^[0-9*]+:[0-9*]+:[0-9*]+\.[0-9*]+$")) return BACnetApplicationTagNumber.bacnetDT_Time;
			if (Regex.IsMatch(Text, @"^[0-9]+$")) return BACnetApplicationTagNumber.bacnetDT_UnsignedInteger;
			if (Regex.IsMatch(Text, @"^-[0-9]+$")) return BACnetApplicationTagNumber.bacnetDT_SignedInteger;
			double Number;
			if (double.TryParse(Text, NumberStyles.Float, CultureInfo.InvariantCulture, out Number)) return BACnetApplicationTagNumber.bacnetDT_Real;
			return BACnetApplicationTagNumber.bacnetDT_CharacterString;
		}
		#endregion

		#region Data types of the standard properties
		internal static void SetProprietaryDataType(BACnetObjectType ObjectType, BACnetPropertyIdentifier PropertyIdentifier, BACnetApplicationTagNumber DataType)
		{
			lock (_ProprietaryDataTypes)
				_ProprietaryDataTypes[Tuple.Create(ObjectType, PropertyIdentifier)] = DataType;
		}

		private static BACnetApplicationTagNumber? PresentValueType(BACnetObjectType ObjectType)
		{
			switch (ObjectType)
			{
				case BACnetObjectType.BACnetObjectTypeAnalogInput:
				case BACnetObjectType.BACnetObjectTypeAnalogOutput:
				case BACnetObjectType.BACnetObjectTypeAnalogValue:
				case BACnetObjectType.BACnetObjectTypeLoop:
				case BACnetObjectType.BACnetObjectTypePulseConverter:
					return BACnetApplicationTagNumber.bacnetDT_Real;
				case BACnetObjectType.BACnetObjectTypeBinaryInput:
				case BACnetObjectType.BACnetObjectTypeBinaryOutput:
				case BACnetObjectType.BACnetObjectTypeBinaryValue:
				case BACnetObjectType.BACnetObjectTypeLifeSafetyPoint:
				case BACnetObjectType.BACnetObjectTypeLifeSafetyZone:
				case BACnetObjectType.BACnetObjectTypeAccessDoor:
					return BACnetApplicationTagNumber.bacnetDT_Enumerated;
				case BACnetObjectType.BACnetObjectTypeMultistateInput:
				case BACnetObjectType.BACnetObjectTypeMultistateOutput:
				case BACnetObjectType.BACnetObjectTypeMultistateValue:
				case BACnetObjectType.BACnetObjectTypeAccumulator:
				case BACnetObjectType.BACnetObjectTypeCommand:
					return BACnetApplicationTagNumber.bacnetDT_UnsignedInteger;
				case BACnetObjectType.BACnetObjectTypeCalendar:
					return BACnetApplicationTagNumber.bacnetDT_Boolean;
				default:
					return null;
			}
		}

		/// <summary>
		/// The data type of a property, or null where the type follows the value (schedules) or
		/// is not known here.
		/// </summary>
		internal static BACnetApplicationTagNumber? DataTypeOf(BACnetObjectType ObjectType, BACnetPropertyIdentifier PropertyIdentifier, int ArrayIndex)
		{
			BACnetApplicationTagNumber Proprietary;
			lock (_ProprietaryDataTypes)
				if (_ProprietaryDataTypes.TryGetValue(Tuple.Create(ObjectType, PropertyIdentifier), out Proprietary))
					return Proprietary;
			BACnetApplicationTagNumber? Element = null, Whole = null;
			switch (PropertyIdentifier)
			{
				case BACnetPropertyIdentifier.Property_presentValue:
				case BACnetPropertyIdentifier.Property_relinquishDefault:
					Whole = PresentValueType(ObjectType);
					break;
				case BACnetPropertyIdentifier.Property_priorityArray:
					Whole = BACnetApplicationTagNumber.bacnetDT_PriorityArray;
					Element = PresentValueType(ObjectType);
					break;
				case BACnetPropertyIdentifier.Property_objectList:
					Whole = BACnetApplicationTagNumber.bacnetDT_ArrayOfBACnetObjectIdentifier;
					Element = BACnetApplicationTagNumber.bacnetDT_ObjectIdentifier;
					break;
				case BACnetPropertyIdentifier.Property_stateText:
				case BACnetPropertyIdentifier.Property_shedLevelDescriptions:
					Whole = BACnetApplicationTagNumber.bacnetDT_ArrayOfCharacterString;
					Element = BACnetApplicationTagNumber.bacnetDT_CharacterString;
					break;
				case BACnetPropertyIdentifier.Property_priority:
					Whole = BACnetApplicationTagNumber.bacnetDT_ArrayOfUnsigned;
					Element = BACnetApplicationTagNumber.bacnetDT_UnsignedInteger;
					break;
				case BACnetPropertyIdentifier.Property_eventTimeStamps:
					Whole = BACnetApplicationTagNumber.bacnetDT_EventTimeStamps;
					Element = BACnetApplicationTagNumber.bacnetDT_TimeStamp;
					break;
				case BACnetPropertyIdentifier.Property_weeklySchedule:
					Whole = BACnetApplicationTagNumber.bacnetDT_ArrayOfBACnetDailySchedule;
					Element = BACnetApplicationTagNumber.bacnetDT_DailySchedule;
					break;
				case BACnetPropertyIdentifier.Property_exceptionSchedule:
					Whole = BACnetApplicationTagNumber.bacnetDT_ArrayOfSpecialEvent;
					Element = BACnetApplicationTagNumber.bacnetDT_SpecialEvent;
					break;
				case BACnetPropertyIdentifier.Property_recipientList:
				case BACnetPropertyIdentifier.Property_dateList:
				case BACnetPropertyIdentifier.Property_listOfObjectReferences:
				case BACnetPropertyIdentifier.Property_deviceAddressBinding:
				case BACnetPropertyIdentifier.Property_logBuffer:
				case BACnetPropertyIdentifier.Property_listOfGroupMembers:
				case BACnetPropertyIdentifier.Property_activeCOVSubscriptions:
					Whole = BACnetApplicationTagNumber.bacnetDT_List;
					break;
				case BACnetPropertyIdentifier.Property_objectName:
				case BACnetPropertyIdentifier.Property_description:
				case BACnetPropertyIdentifier.Property_vendorName:
				case BACnetPropertyIdentifier.Property_modelName:
				case BACnetPropertyIdentifier.Property_firmwareRevision:
				case BACnetPropertyIdentifier.Property_applicationSoftwareVersion:
				case BACnetPropertyIdentifier.Property_location:
				case BACnetPropertyIdentifier.Property_activeText:
				case BACnetPropertyIdentifier.Property_inactiveText:
				case BACnetPropertyIdentifier.Property_deviceType:
				case BACnetPropertyIdentifier.Property_profileName:
					Whole = BACnetApplicationTagNumber.bacnetDT_CharacterString;
					break;
				case BACnetPropertyIdentifier.Property_covIncrement:
				case BACnetPropertyIdentifier.Property_highLimit:
				case BACnetPropertyIdentifier.Property_lowLimit:
				case BACnetPropertyIdentifier.Property_deadband:
				case BACnetPropertyIdentifier.Property_resolution:
				case BACnetPropertyIdentifier.Property_minPresValue:
				case BACnetPropertyIdentifier.Property_maxPresValue:
				case BACnetPropertyIdentifier.Property_setpoint:
					Whole = BACnetApplicationTagNumber.bacnetDT_Real;
					break;
				case BACnetPropertyIdentifier.Property_outOfService:
				case BACnetPropertyIdentifier.Property_enable:
				case BACnetPropertyIdentifier.Property_stopWhenFull:
				case BACnetPropertyIdentifier.Property_inProcess:
				case BACnetPropertyIdentifier.Property_allWritesSuccessful:
					Whole = BACnetApplicationTagNumber.bacnetDT_Boolean;
					break;
				case BACnetPropertyIdentifier.Property_statusFlags:
				case BACnetPropertyIdentifier.Property_eventEnable:
				case BACnetPropertyIdentifier.Property_ackedTransitions:
				case BACnetPropertyIdentifier.Property_ackRequired:
				case BACnetPropertyIdentifier.Property_limitEnable:
				case BACnetPropertyIdentifier.Property_protocolServicesSupported:
				case BACnetPropertyIdentifier.Property_protocolObjectTypesSupported:
					Whole = BACnetApplicationTagNumber.bacnetDT_BitString;
					break;
				case BACnetPropertyIdentifier.Property_eventState:
				case BACnetPropertyIdentifier.Property_units:
				case BACnetPropertyIdentifier.Property_outputUnits:
				case BACnetPropertyIdentifier.Property_reliability:
				case BACnetPropertyIdentifier.Property_polarity:
				case BACnetPropertyIdentifier.Property_systemStatus:
				case BACnetPropertyIdentifier.Property_segmentationSupported:
				case BACnetPropertyIdentifier.Property_notifyType:
				case BACnetPropertyIdentifier.Property_eventType:
				case BACnetPropertyIdentifier.Property_objectType:
				case BACnetPropertyIdentifier.Property_loggingType:
				case BACnetPropertyIdentifier.Property_alarmValue:
				case BACnetPropertyIdentifier.Property_action:
					Whole = BACnetApplicationTagNumber.bacnetDT_Enumerated;
					break;
				case BACnetPropertyIdentifier.Property_numberOfStates:
				case BACnetPropertyIdentifier.Property_notificationClass:
				case BACnetPropertyIdentifier.Property_timeDelay:
				case BACnetPropertyIdentifier.Property_vendorIdentifier:
				case BACnetPropertyIdentifier.Property_protocolVersion:
				case BACnetPropertyIdentifier.Property_protocolRevision:
				case BACnetPropertyIdentifier.Property_maxAPDUlengthAccepted:
				case BACnetPropertyIdentifier.Property_apduTimeout:
				case BACnetPropertyIdentifier.Property_numberOfAPDUretries:
				case BACnetPropertyIdentifier.Property_databaseRevision:
				case BACnetPropertyIdentifier.Property_priorityForWriting:
				case BACnetPropertyIdentifier.Property_bufferSize:
				case BACnetPropertyIdentifier.Property_recordCount:
				case BACnetPropertyIdentifier.Property_totalRecordCount:
				case BACnetPropertyIdentifier.Property_logInterval:
					Whole = BACnetApplicationTagNumber.bacnetDT_UnsignedInteger;
					break;
				case BACnetPropertyIdentifier.Property_objectIdentifier:
					Whole = BACnetApplicationTagNumber.bacnetDT_ObjectIdentifier;
					break;
				case BACnetPropertyIdentifier.Property_effectivePeriod:
					Whole = BACnetApplicationTagNumber.bacnetDT_DateRange;
					break;
				case BACnetPropertyIdentifier.Property_localDate:
					Whole = BACnetApplicationTagNumber.bacnetDT_Date;
					break;
				case BACnetPropertyIdentifier.Property_localTime:
					Whole = BACnetApplicationTagNumber.bacnetDT_Time;
					break;
			}
			if (ArrayIndex == 0 && Element.HasValue)
				return BACnetApplicationTagNumber.bacnetDT_UnsignedInteger;
			return ArrayIndex > 0 ? Element : Whole;
		}
		#endregion
	}
}
