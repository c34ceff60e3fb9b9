/*
 * Wraps a BACnet date-list property and its calendar entries in serializable objects that mirror
 * the native library's ASN.1 structures. BACnetDateList.Populate parses the property's Value text
 * into a native sequence and builds one BACnetCalendarEntry per item; each entry reads its choice
 * and wraps the matching date, range or week-n-day. Copy goes the other way: it creates a fresh
 * native sequence, appends one item per source entry and writes the source values into each
 * through the template constructors. Native handles are excluded from binary and JSON
 * serialization, so a deserialized object holds only the plain values.
 */
using VALTABEX.Project.Extensions.Connectivity;
using VALTABEX.Project.Extensions.Connectivity.DAE;
using com.scadaengine.bacnet;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine
{
	[Serializable]
	public class BACnetDateList : SimpleBACnetProperty
	{
		/// <summary>
		/// Native sequence last built by Populate or Copy, and null before either has succeeded in
		/// building one. GetString checks it to choose between the parser's text and the plain
		/// fields; it is null again after deserialization.
		/// </summary>
		[NonSerialized]
		[JsonIgnore]
		private CSequenceOfBACnetCalendarEntry _BackingDateList;
		/// <summary>
		/// Holds the parser state: Populate parses into it, GetString reads text back from it, and
		/// Copy replaces it with a new instance.
		/// </summary>
		[NonSerialized]
		[JsonIgnore]
		private CBACnetAny _BackingHelper = new CBACnetAny();

		/// <summary>
		/// The only list state that is serialized. Populate replaces it every time it runs, and
		/// Copy replaces it only on success.
		/// </summary>
		private BACnetCalendarEntry[] _CalendarEntries;

		/// <summary>
		/// Binds to the dummy object and starts with an empty array, so GetString returns "()"
		/// until entries are loaded.
		/// </summary>
		public BACnetDateList()
			: base( SimpleBACnetObject.DummyObject, BACnetPropertyIdentifier.BACNET_PROP_ID_DATE_LIST )
		{
			CalendarEntries = new BACnetCalendarEntry[0];
		}

		#region Serialization/Deserialization

		/// <summary>
		/// A failure reading "CalendarEntries" is logged as a warning rather than thrown, which
		/// leaves CalendarEntries null.
		/// </summary>
		internal BACnetDateList( SerializationInfo info, StreamingContext context )
			: base( info, context )
		{
			try
			{
				CalendarEntries = (BACnetCalendarEntry[]) info.GetValue( "CalendarEntries", typeof( BACnetCalendarEntry[] ) );
			}
			catch ( Exception ex )
			{
				DebugEngine.CreateLogEntry( $"Error while deserializing object of type {GetType().FullName}, .NET exception raised: {ex.Message}", EventLogEntryType.Warning );
			}
		}

		public override void GetObjectData( SerializationInfo info, StreamingContext context )
		{
			base.GetObjectData( info, context );

			// The key must match the one read in the deserialization constructor.
			info.AddValue( "CalendarEntries", CalendarEntries );
		}

		#endregion

		/// <summary>
		/// Unlike the parameterless constructor, this one leaves CalendarEntries null until
		/// Populate, Copy or the setter assigns it.
		/// </summary>
		public BACnetDateList( SimpleBACnetObject hostingObject )
			: base( hostingObject, BACnetPropertyIdentifier.BACNET_PROP_ID_DATE_LIST ) { }

		public BACnetCalendarEntry[] CalendarEntries
		{
			get { return _CalendarEntries; }
			set { _CalendarEntries = value; }
		}

		/// <summary>
		/// Returns true only when the parser accepts Value's text as an unnamed sequence.
		/// CalendarEntries is reassigned on every call: if the parse is rejected it becomes an
		/// empty array, and if the third item throws it holds just the first two.
		/// </summary>
		public bool Populate()
		{
			bool success = false;
			List<BACnetCalendarEntry> temp = new List<BACnetCalendarEntry>();

			try
			{
				if ( _BackingHelper.GetASN1Parser().SetString( Value.ToString(), BACnetApplicationTagNumber.BACNET_APPLICATION_TAG_UNNAMED_SEQUENCE ) == CBACnetErrorCode.BACNET_STATUS_OK )
				{
					// Assigned only after a successful parse, so a rejected parse leaves the
					// previous sequence reference in place.
					_BackingDateList = _BackingHelper.GetSequenceOfCalendarEntry();
					for ( int i = 0; i < _BackingDateList.GetSize(); i++ )
					{
						var backingItem = _BackingDateList.GetItem( i );

						// Each wrapper keeps the native item and reads its choice and sub-values
						// once, at construction.
						temp.Add( new BACnetCalendarEntry( backingItem ) );
					}

					success = true;
				}
			}
			catch ( Exception ex )
			{
				string methodName = string.Format( "[{0}] ", MethodBase.GetCurrentMethod().Name );
				DebugEngine.CreateLogEntry( methodName + ex.Message, EventLogEntryType.Error );
			}

			// Runs after the catch, so the array always holds exactly the entries converted before
			// any failure.
			CalendarEntries = temp.ToArray();

			return success;
		}

		/// <summary>
		/// Builds new native items instead of sharing the source's, using each source entry as a
		/// template. Success means the native size equals the number of wrappers; for example, 3
		/// source entries give 3 Add calls, size 3 and true. On false or an exception,
		/// CalendarEntries keeps its previous array even though the backing sequence was already
		/// replaced.
		/// </summary>
		public bool Copy( BACnetDateList source )
		{
			if ( DebugEngine.WantMethodAudit( "BACnetDateList.Copy" ) )
				DebugEngine.CreateLogEntry( $"BACnetDateList.Copy\tSTART\t{source.GetString()}", EventLogEntryType.SuccessAudit );

			bool success = false;

			try
			{
				// A fresh backing value and sequence are created before copying, so GetString
				// writes the copied entries and the old backing entries are dropped even when the
				// copy then fails.
				_BackingDateList = ( _BackingHelper = new CBACnetAny() ).GetSequenceOfCalendarEntry();

				List<BACnetCalendarEntry> temp = new List<BACnetCalendarEntry>();
				for ( int i = 0; i < source.CalendarEntries.Length; i++ )
				{
					// Add appends an empty native item, and the template constructor writes the
					// source entry's choice and values into it.
					temp.Add( new BACnetCalendarEntry( _BackingDateList.Add(), source.CalendarEntries[i] ));
				}

				success = temp.Count() == _BackingDateList.GetSize();
				if (success)
				{
					CalendarEntries = temp.ToArray();
				}
			}
			catch ( Exception ex )
			{
				string methodName = string.Format( "[{0}] ", MethodBase.GetCurrentMethod().Name );
				DebugEngine.CreateLogEntry( methodName + ex.Message, EventLogEntryType.Error );

				if ( DebugEngine.WantMethodAudit( "BACnetDateList.Copy" ) )
					DebugEngine.CreateLogEntry( $"BACnetDateList.Copy\tEXCEPTION\t{ex.Message}", EventLogEntryType.FailureAudit );
			}

			if ( DebugEngine.WantMethodAudit( "BACnetDateList.Copy" ) )
				DebugEngine.CreateLogEntry( $"BACnetDateList.Copy\tEND\t{success}", EventLogEntryType.SuccessAudit );

			return success;
		}

		/// <summary>
		/// Any exception is logged and yields an empty string. Without a native sequence, each
		/// entry's text is joined with "/" inside parentheses, so two entries give
		/// "(first/second)".
		/// </summary>
		public string GetString()
		{
			string output = string.Empty;
			
			try
			{
				if ( _BackingDateList != null )
				{
					output = _BackingHelper.GetASN1Parser().GetString();
				}
				else
				{
					string[] values = CalendarEntries.Select( ce => ce.GetString() ).ToArray();

					output = $"({string.Join( "/", values )})";
				}
			}
			catch ( Exception ex )
			{
				string methodName = string.Format( "[{0}] ", MethodBase.GetCurrentMethod().Name );
				DebugEngine.CreateLogEntry( methodName + ex.Message, EventLogEntryType.Error );
			}

			return output;
		}
	}

	[Serializable]
	public class BACnetCalendarEntry : Identity
	{
		/// <summary>
		/// Null for the parameterless constructor and after deserialization. In that case
		/// SetCalendarEntryType does nothing and returns false, so Copy on such an entry reports
		/// false.
		/// </summary>
		[NonSerialized]
		[JsonIgnore]
		private readonly CBACnetCalendarEntry _BackingCalendarEntry;
		
		private BACnetCalendarEntryType _CalendarEntryType;
		private BACnetDate _Date;
		private BACnetDateRange _DateRange;
		private BACnetWeekNDay _WeekNDay;

		/// <summary>
		/// Fills all three sub-values with defaults so GetString and Copy have objects to work on;
		/// CalendarEntryType stays at the enum's default.
		/// </summary>
		public BACnetCalendarEntry()
		{
			Date = new BACnetDate();
			DateRange = new BACnetDateRange();
			WeekNDay = new BACnetWeekNDay();
		}
		/// <summary>
		/// Only the field that matches the choice is filled; the other two stay null, so Copy on
		/// such an entry will dereference null.
		/// </summary>
		public BACnetCalendarEntry( CBACnetCalendarEntry calendarEntry )
		{
			_BackingCalendarEntry = calendarEntry;

			CalendarEntryType = GetCalendarEntryType();
			switch ( CalendarEntryType )
			{
				case BACnetCalendarEntryType.BC_DATE:
					Date = new BACnetDate( calendarEntry.GetDate() );
					break;
				case BACnetCalendarEntryType.BC_DATE_RANGE:
					DateRange = new BACnetDateRange( calendarEntry.GetDateRange() );
					break;
				case BACnetCalendarEntryType.BC_WEEK_N_DAY:
					WeekNDay = new BACnetWeekNDay( calendarEntry.GetWeekNDay() );
					break;
			}
		}
		/// <summary>
		/// The choice is written to the native entry before the switch, so CalendarEntryType
		/// matches the template's, and only the matching sub-value is built from the native
		/// sub-object plus the template's values.
		/// </summary>
		public BACnetCalendarEntry( CBACnetCalendarEntry calendarEntry, BACnetCalendarEntry calendarEntryTemplate )
		{
			_BackingCalendarEntry = calendarEntry;

			SetCalendarEntryType( calendarEntryTemplate.CalendarEntryType );
			switch ( CalendarEntryType )
			{
				case BACnetCalendarEntryType.BC_DATE:
					Date = new BACnetDate( calendarEntry.GetDate(), calendarEntryTemplate.Date );
					break;
				case BACnetCalendarEntryType.BC_DATE_RANGE:
					DateRange = new BACnetDateRange( calendarEntry.GetDateRange(), calendarEntryTemplate.DateRange );
					break;
				case BACnetCalendarEntryType.BC_WEEK_N_DAY:
					WeekNDay = new BACnetWeekNDay( calendarEntry.GetWeekNDay(), calendarEntryTemplate.WeekNDay );
					break;
			}
		}

		public BACnetCalendarEntryType CalendarEntryType
		{
			get { return _CalendarEntryType; }
			set { _CalendarEntryType = value; }
		}
		/// <summary>
		/// Falls back to BC_DATE when there is no native entry or the read throws.
		/// </summary>
		private BACnetCalendarEntryType GetCalendarEntryType()
		{
			BACnetCalendarEntryType output = BACnetCalendarEntryType.BC_DATE;

			try
			{
				if ( _BackingCalendarEntry != null )
				{
					output = _BackingCalendarEntry.GetChoice();
				}
			}
			catch ( Exception ex )
			{
				string methodName = string.Format( "[{0}] ", MethodBase.GetCurrentMethod().Name );
				DebugEngine.CreateLogEntry( methodName + ex.Message, EventLogEntryType.Error );
			}

			return output;
		}
		/// <summary>
		/// Writes the native choice first and updates the mirrored property only after that
		/// succeeds, so the property never shows a choice the native entry did not accept.
		/// </summary>
		private bool SetCalendarEntryType( BACnetCalendarEntryType calendarEntryType )
		{
			bool success = false;

			try
			{
				if ( _BackingCalendarEntry != null )
				{
					_BackingCalendarEntry.SetChoice( calendarEntryType );

					CalendarEntryType = calendarEntryType;

					success = true;
				}
			}
			catch ( Exception ex )
			{
				string methodName = string.Format( "[{0}] ", MethodBase.GetCurrentMethod().Name );
				DebugEngine.CreateLogEntry( methodName + ex.Message, EventLogEntryType.Error );
			}

			return success;
		}

		public BACnetDate Date
		{
			get { return _Date; }
			set { _Date = value; }
		}

		public BACnetDateRange DateRange
		{
			get { return _DateRange; }
			set { _DateRange = value; }
		}

		public BACnetWeekNDay WeekNDay
		{
			get { return _WeekNDay; }
			set { _WeekNDay = value; }
		}

		/// <summary>
		/// Results are combined with &amp;=, so a failing step makes the result false while later
		/// steps still run. For example, if the type update returns false and the three copies
		/// return true, the result is false. All three sub-values are copied whatever the entry
		/// type is.
		/// </summary>
		public bool Copy( BACnetCalendarEntry source )
		{
			if ( DebugEngine.WantMethodAudit( "BACnetCalendarEntry.Copy" ) )
				DebugEngine.CreateLogEntry( $"BACnetCalendarEntry.Copy\tSTART\t{source.GetString()}", EventLogEntryType.SuccessAudit );

			bool success = true;

			try
			{
				success &= SetCalendarEntryType( source.CalendarEntryType );

				success &= Date.Copy( source.Date );
				success &= DateRange.Copy( source.DateRange );
				success &= WeekNDay.Copy( source.WeekNDay );
			}
			catch ( Exception ex )
			{
				success = false;

				string methodName = string.Format( "[{0}] ", MethodBase.GetCurrentMethod().Name );
				DebugEngine.CreateLogEntry( methodName + ex.Message, EventLogEntryType.Error );

				if ( DebugEngine.WantMethodAudit( "BACnetCalendarEntry.Copy" ) )
					DebugEngine.CreateLogEntry( $"BACnetCalendarEntry.Copy\tEXCEPTION\t{ex.Message}", EventLogEntryType.FailureAudit );
			}

			if ( DebugEngine.WantMethodAudit( "BACnetCalendarEntry.Copy" ) )
				DebugEngine.CreateLogEntry( $"BACnetCalendarEntry.Copy\tEND\t{source.GetString()}", EventLogEntryType.SuccessAudit );

			return success;
		}

		public string GetString()
		{
			// Null-conditional calls render missing sub-values as empty text. A date-only entry
			// built from a native item therefore ends in "//)".
			return $"({CalendarEntryType}/{Date?.GetString()}/{DateRange?.GetString()}/{WeekNDay?.GetString()})";
		}
	}

	[Serializable]
	public class BACnetDate : Identity
	{
		[NonSerialized]
		[JsonIgnore]
		private readonly CBACnetDate _BackingDate;

		private int _Year;
		private int _Month;
		private int _Day;
		private int _DayOfWeek;

		/// <summary>
		/// GetString renders these defaults as "(2155-255-255/255)".
		/// </summary>
		public BACnetDate()
		{
			Year = 2155;
			Month = 255;
			Day = 255;
			DayOfWeek = 255;
		}
		/// <summary>
		/// Each getter returns 0 when there is no native date or the read throws, so a failed read
		/// shows up as a 0 field.
		/// </summary>
		public BACnetDate( CBACnetDate date )
		{
			_BackingDate = date;

			Year = GetYear();
			Month = GetMonth();
			Day = GetDay();
			DayOfWeek = GetDayOfWeek();
		}
		/// <summary>
		/// Each setter is tried independently. A field whose native write throws or is skipped
		/// keeps its default of 0, while the other fields are still set.
		/// </summary>
		public BACnetDate( CBACnetDate date, BACnetDate dateTemplate )
		{
			_BackingDate = date;

			SetYear( dateTemplate.Year );
			SetMonth( dateTemplate.Month );
			SetDay( dateTemplate.Day );
			SetDayOfWeek( dateTemplate.DayOfWeek );
		}

		public int Year
		{
			get { return _Year; }
			set { _Year = value; }
		}
		private int GetYear()
		{
			int output = 0;

			try
			{
				if ( _BackingDate != null )
				{
					output = _BackingDate.GetYear();
				}
			}
			catch ( Exception ex )
			{
				string methodName = string.Format( "[{0}] ", MethodBase.GetCurrentMethod().Name );
				DebugEngine.CreateLogEntry( methodName + ex.Message, EventLogEntryType.Error );
			}

			return output;
		}
		/// <summary>
		/// SetYear, SetMonth, SetDay and SetDayOfWeek follow one pattern: write to the native date,
		/// then update the property. They return false, leaving both sides unchanged, when there is
		/// no native date.
		/// </summary>
		private bool SetYear( int year )
		{
			bool success = false;

			try
			{
				if ( _BackingDate != null )
				{
					_BackingDate.SetYear( year );

					Year = year;

					success = true;
				}
			}
			catch ( Exception ex )
			{
				string methodName = string.Format( "[{0}] ", MethodBase.GetCurrentMethod().Name );
				DebugEngine.CreateLogEntry( methodName + ex.Message, EventLogEntryType.Error );
			}

			return success;
		}

		public int Month
		{
			get { return _Month; }
			set { _Month = value; }
		}
		private int GetMonth()
		{
			int output = 0;

			try
			{
				if ( _BackingDate != null )
				{
					output = _BackingDate.GetMonth();
				}
			}
			catch ( Exception ex )
			{
				string methodName = string.Format( "[{0}] ", MethodBase.GetCurrentMethod().Name );
				DebugEngine.CreateLogEntry( methodName + ex.Message, EventLogEntryType.Error );
			}

			return output;
		}
		private bool SetMonth( int month )
		{
			bool success = false;

			try
			{
				if ( _BackingDate != null )
				{
					_BackingDate.SetMonth( month );

					Month = month;

					success = true;
				}
			}
			catch ( Exception ex )
			{
				string methodName = string.Format( "[{0}] ", MethodBase.GetCurrentMethod().Name );
				DebugEngine.CreateLogEntry( methodName + ex.Message, EventLogEntryType.Error );
			}

			return success;
		}

		public int Day
		{
			get { return _Day; }
			set { _Day = value; }
		}
		private int GetDay()
		{
			int output = 0;

			try
			{
				if ( _BackingDate != null )
				{
					output = _BackingDate.GetDay();
				}
			}
			catch ( Exception ex )
			{
				string methodName = string.Format( "[{0}] ", MethodBase.GetCurrentMethod().Name );
				DebugEngine.CreateLogEntry( methodName + ex.Message, EventLogEntryType.Error );
			}

			return output;
		}
		private bool SetDay( int day )
		{
			bool success = false;

			try
			{
				if ( _BackingDate != null )
				{
					_BackingDate.SetDay( day );

					Day = day;

					success = true;
				}
			}
			catch ( Exception ex )
			{
				string methodName = string.Format( "[{0}] ", MethodBase.GetCurrentMethod().Name );
				DebugEngine.CreateLogEntry( methodName + ex.Message, EventLogEntryType.Error );
			}

			return success;
		}

		public int DayOfWeek
		{
			get { return _DayOfWeek; }
			set { _DayOfWeek = value; }
		}
		private int GetDayOfWeek()
		{
			int output = 0;

			try
			{
				if ( _BackingDate != null )
				{
					output = _BackingDate.GetDayOfWeek();
				}
			}
			catch ( Exception ex )
			{
				string methodName = string.Format( "[{0}] ", MethodBase.GetCurrentMethod().Name );
				DebugEngine.CreateLogEntry( methodName + ex.Message, EventLogEntryType.Error );
			}

			return output;
		}
		private bool SetDayOfWeek( int dayOfWeek )
		{
			bool success = false;

			try
			{
				if ( _BackingDate != null )
				{
					_BackingDate.SetDayOfWeek( dayOfWeek );

					DayOfWeek = dayOfWeek;

					success = true;
				}
			}
			catch ( Exception ex )
			{
				string methodName = string.Format( "[{0}] ", MethodBase.GetCurrentMethod().Name );
				DebugEngine.CreateLogEntry( methodName + ex.Message, EventLogEntryType.Error );
			}

			return success;
		}

		/// <summary>
		/// On an instance without a native date, such as a parameterless or deserialized one, all
		/// four setters return false, nothing changes, and the result is false.
		/// </summary>
		public bool Copy( BACnetDate source )
		{
			if ( DebugEngine.WantMethodAudit( "BACnetDate.Copy" ) )
				DebugEngine.CreateLogEntry( $"BACnetDate.Copy\tSTART\t{source.GetString()}", EventLogEntryType.SuccessAudit );

			bool success = true;

			try
			{
				success &= SetYear( source.Year );
				success &= SetMonth( source.Month );
				success &= SetDay( source.Day );
				success &= SetDayOfWeek( source.DayOfWeek );
			}
			catch ( Exception ex )
			{
				success = false;

				string methodName = string.Format( "[{0}] ", MethodBase.GetCurrentMethod().Name );
				DebugEngine.CreateLogEntry( methodName + ex.Message, EventLogEntryType.Error );

				if ( DebugEngine.WantMethodAudit( "BACnetDate.Copy" ) )
					DebugEngine.CreateLogEntry( $"BACnetDate.Copy\tEXCEPTION\t{ex.Message}", EventLogEntryType.FailureAudit );
			}

			if ( DebugEngine.WantMethodAudit( "BACnetDate.Copy" ) )
				DebugEngine.CreateLogEntry( $"BACnetDate.Copy\tEND\t{success}", EventLogEntryType.SuccessAudit );

			return success;
		}

		public string GetString()
		{
			// The year is padded to four digits and month and day to two. Wider values print in
			// full, so 255 stays "255".
			return $"({Year:0000}-{Month:00}-{Day:00}/{DayOfWeek})";
		}
	}

	[Serializable]
	public class BACnetDateRange : Identity
	{
		[NonSerialized]
		[JsonIgnore]
		private readonly CBACnetDateRange _BackingDateRange;

		private BACnetDate _StartDate;
		private BACnetDate _EndDate;

		public BACnetDateRange()
		{
			StartDate = new BACnetDate();
			EndDate = new BACnetDate();
		}
		/// <summary>
		/// Both ends wrap native date handles, so a later Copy on StartDate or EndDate writes
		/// through to this range's native value.
		/// </summary>
		public BACnetDateRange( CBACnetDateRange dateRange )
		{
			_BackingDateRange = dateRange;

			StartDate = new BACnetDate( dateRange.GetStartDate() );
			EndDate = new BACnetDate( dateRange.GetEndDate() );
		}
		/// <summary>
		/// Each end is built from its native sub-date with the matching end of the template as its
		/// value source.
		/// </summary>
		public BACnetDateRange( CBACnetDateRange dateRange, BACnetDateRange dateRangeTemplate )
		{
			_BackingDateRange = dateRange;

			StartDate = new BACnetDate( dateRange.GetStartDate(), dateRangeTemplate.StartDate );
			EndDate = new BACnetDate( dateRange.GetEndDate(), dateRangeTemplate.EndDate );
		}

		public BACnetDate StartDate
		{
			get { return _StartDate;}
			set { _StartDate = value; }
		}

		public BACnetDate EndDate
		{
			get { return _EndDate; }
			set { _EndDate = value; }
		}

		/// <summary>
		/// Both ends are attempted even if the first fails; the result is true only if both copies
		/// succeed.
		/// </summary>
		public bool Copy( BACnetDateRange source )
		{
			if ( DebugEngine.WantMethodAudit( "BACnetDateRange.Copy" ) )
				DebugEngine.CreateLogEntry( $"BACnetDateRange.Copy\tSTART\t{source.GetString()}", EventLogEntryType.SuccessAudit );

			bool success = true;
			
			try
			{
				success &= StartDate.Copy( source.StartDate );
				success &= EndDate.Copy( source.EndDate );
			}
			catch ( Exception ex )
			{
				success = false;
				
				string methodName = string.Format( "[{0}] ", MethodBase.GetCurrentMethod().Name );
				DebugEngine.CreateLogEntry( methodName + ex.Message, EventLogEntryType.Error );

				if ( DebugEngine.WantMethodAudit( "BACnetDateRange.Copy" ) )
					DebugEngine.CreateLogEntry( $"BACnetDateRange.Copy\tEXCEPTION\t{ex.Message}", EventLogEntryType.FailureAudit );
			}

			if ( DebugEngine.WantMethodAudit( "BACnetDateRange.Copy" ) )
				DebugEngine.CreateLogEntry( $"BACnetDateRange.Copy\tEND\t{source.GetString()}", EventLogEntryType.SuccessAudit );

			return success;
		}

		public string GetString()
		{
			// With default ends this gives "((2155-255-255/255)/(2155-255-255/255))".
			return $"({StartDate.GetString()}/{EndDate.GetString()})";
		}
	}
}
