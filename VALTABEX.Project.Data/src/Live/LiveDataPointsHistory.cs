/*
 * Serves stored numeric history for live data points from a SQL Server table in three shapes: raw
 * rows picked by a filter string, fixed-second intervals, or calendar months. One of the
 * UseMSSQLDataStore overloads must run first. It opens the connection, creates the single
 * SqlCommand that every query here reuses, and sets the ready flag that each query checks before
 * touching the database. Each public query rejects an empty client ID, then computes locally when
 * no service proxy is set or forwards the call and returns null, and raises its event only for
 * this instance's own ID. Most errors are caught and stored in _LastException, so callers get
 * empty, partly filled or null results rather than exceptions.
 */
namespace VALTABEX.Project.Data.Live
{
	using System;
	using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Text.RegularExpressions;
    using VALTABEX.Interface;
    using VALTABEX.Interface.Project;
    using VALTABEX.Interface.Project.Data;
    using VALTABEX.Interface.Project.Data.Live;
    using VALTABEX.Interface.Project.Configuration;
    using VALTABEX.Interface.Project.Configuration.Data;
    using VALTABEX.Interface.Project.Configuration.Data.Complex;
    using VALTABEX.Interface.Project.Configuration.Data.Settings;
    using VALTABEX.Interface.Static;
    using Tools = VALTABEX.Project.Extensions.Connectivity.DAE.Tools;

    /// <summary>
    /// GetObjectData and the serialization constructor only defer to the base collection and never
    /// touch the SQL fields, so after deserialization _SQLWithTableReady is false until
    /// UseMSSQLDataStore runs again.
    /// </summary>
    [Serializable]
    public class LiveDataPointsHistory : DataCollection<ILiveDataPoint>, ILiveDataPointsHistory, ISerializable
    {
        /// <summary>
        /// Opened by UseMSSQLDataStore; the query methods reopen it when they find it in any state
        /// other than open.
        /// </summary>
        private SqlConnection _sqlConnection;
        /// <summary>
        /// Created from _sqlConnection; every query method overwrites its CommandText and clears
        /// its parameters before use, so queries on it run one after another.
        /// </summary>
        private SqlCommand _sqlCommand;
        /// <summary>
        /// True only after UseMSSQLDataStore opened the connection and created the command; while
        /// false, every query path returns an empty or default result.
        /// </summary>
        private bool _SQLWithTableReady;
        /// <summary>
        /// Set by UseMSSQLDataStore(IBCONProject) even when opening fails; its configuration maps
        /// data point IDs to database IDs, aggregates and measurement settings, and the interval
        /// and month queries do nothing while it is null.
        /// </summary>
        private IBCONProject _HostingProject;

        /// <summary>
        /// Accepts only non-empty names made of ASCII letters, digits, underscores and dots:
        /// "dbo.DataValuesNumeric" passes, while "Data Values" or "x;y" fail. It guards names that
        /// are pasted into SQL text, because identifiers cannot be sent as parameters.
        /// </summary>
        private static bool IsSafeSqlIdentifier(string name)
        {
            return !string.IsNullOrEmpty(name) && Regex.IsMatch(name, @"^[A-Za-z0-9_\.]+$");
        }

        private ILiveDataPoint[] _RetrieveDataPointsSQL(string FilterCriteria)
        {
            List<ILiveDataPoint> result = new List<ILiveDataPoint>();

            if (_SQLWithTableReady)
            {
                try
                {
                    // Reopens the shared connection if it was closed after UseMSSQLDataStore
                    // opened it.
                    if (_sqlConnection != null && _sqlConnection.State != System.Data.ConnectionState.Open)
                        _sqlConnection.Open();

                    // Only a {Meta.TableName} pair whose value passes IsSafeSqlIdentifier replaces
                    // this placeholder. Because Replace works on the whole text, that pair may
                    // appear at any position in the criteria, even after WHERE clauses were
                    // appended.
                    _sqlCommand.CommandText = "SELECT * FROM {Meta.TableName}";
                    _sqlCommand.Parameters.Clear();

                    // Stays -1 unless a {Meta.LegacyIndex} pair is given, and is stamped on every
                    // returned point.
                    int legacyIndex = -1;
                    string tableName = string.Empty;
                    // Rows sort by sec ascending unless an order key overrides the column or the
                    // direction.
                    string orderColumn = "sec";
                    bool orderAscending = true;
                    // A page size of 0 turns paging off and returns all rows; page numbers count
                    // from zero.
                    int pageSize = 0;
                    int pageNumber = 0;

                    // Pairs are split on tabs only. An empty FilterCriteria splits into one empty
                    // element, and any odd element count makes the whole criteria list be ignored.
                    string[] criteria = FilterCriteria.Split(new string[] { "\t" }, StringSplitOptions.None);

                    if (criteria.Length > 0 && criteria.Length % 2 == 0)
                    {
                        for (int i = 0; i < criteria.Length / 2; i++)
                        {
                            // The first clause that adds a parameter gets WHERE and later ones get
                            // AND. Table name, legacy index, order and paging keys add no
                            // parameter, so they never use up the WHERE.
                            string conjunction = _sqlCommand.Parameters.Count == 0 ? " WHERE" : " AND";
                            string criteriaValue = criteria[i * 2 + 1];

                            switch (criteria[i * 2])
                            {
                                // Parsed with DateTime.Parse under the current culture, converted
                                // to UTC (an unspecified kind counts as local time), then to
                                // 1904-based seconds to match the sec column. A parse failure
                                // aborts the whole query through the catch below.
                                case "{Timestamp.DateTimeFrom}":
                                    DateTime dateTimeFrom = DateTime.Parse(criteriaValue);
                                    dateTimeFrom = dateTimeFrom.ToUniversalTime();
                                    _sqlCommand.CommandText += conjunction + " (sec >= @SECDATETIMEFROM)";
                                    _sqlCommand.Parameters.AddWithValue("@SECDATETIMEFROM", Tools.TimeToSecSince1904(dateTimeFrom));
                                    break;

                                case "{Timestamp.DateTimeTo}":
                                    DateTime dateTimeTo = DateTime.Parse(criteriaValue);
                                    dateTimeTo = dateTimeTo.ToUniversalTime();
                                    _sqlCommand.CommandText += conjunction + " (sec <= @SECDATETIMETO)";
                                    _sqlCommand.Parameters.AddWithValue("@SECDATETIMETO", Tools.TimeToSecSince1904(dateTimeTo));
                                    break;

                                // Unlike the DateTime keys, these keys pass the raw string as the
                                // parameter value, so the caller must already supply seconds on
                                // the sec column's scale.
                                case "{Timestamp.From}":
                                    _sqlCommand.CommandText += conjunction + " (sec >= @SECFROM)";
                                    _sqlCommand.Parameters.AddWithValue("@SECFROM", criteriaValue);
                                    break;

                                case "{Timestamp.To}":
                                    _sqlCommand.CommandText += conjunction + " (sec <= @SECTO)";
                                    _sqlCommand.Parameters.AddWithValue("@SECTO", criteriaValue);
                                    break;

                                // Limits rows to the database ID of one data point.
                                case "{Meta.DatabaseID}":
                                    _sqlCommand.CommandText += conjunction + " (db_obj_id = @DBOBJID)";
                                    _sqlCommand.Parameters.AddWithValue("@DBOBJID", criteriaValue);
                                    break;

                                case "{Meta.TableName}":
                                    tableName = criteriaValue;
                                    if (IsSafeSqlIdentifier(tableName))
                                        _sqlCommand.CommandText = _sqlCommand.CommandText.Replace("{Meta.TableName}", tableName);
                                    break;

                                // int.Parse throws on non-numeric text, and the outer catch
                                // records it before any row is read.
                                case "{Meta.LegacyIndex}":
                                    legacyIndex = int.Parse(criteriaValue);
                                    break;

                                // A name that fails the identifier check is ignored and sec stays
                                // the sort column; the Desc key below still switches the direction
                                // in that case.
                                case "{Meta.Order.Asc}":
                                    if (IsSafeSqlIdentifier(criteriaValue))
                                        orderColumn = criteriaValue;
                                    break;

                                case "{Meta.Order.Desc}":
                                    if (IsSafeSqlIdentifier(criteriaValue))
                                        orderColumn = criteriaValue;
                                    orderAscending = false;
                                    break;

                                case "{Meta.Paging.Size}":
                                    pageSize = int.Parse(criteriaValue);
                                    break;

                                case "{Meta.Paging.Page}":
                                    pageNumber = int.Parse(criteriaValue);
                                    break;
                            }
                        }
                    }

                    // When another column is chosen, sec is appended as a tie-breaker in the same
                    // direction, giving for example "ORDER BY value DESC, sec DESC".
                    _sqlCommand.CommandText += string.Format(" ORDER BY {0} {1}", orderColumn, orderAscending ? "ASC" : "DESC");

                    if (orderColumn != "sec")
                        _sqlCommand.CommandText += string.Format(", sec {0}", orderAscending ? "ASC" : "DESC");

                    using (SqlDataReader dr = _sqlCommand.ExecuteReader())
                    {
                        // The chosen table must have both "value" and "sec" columns; GetOrdinal
                        // throws otherwise, and the catch leaves the result empty.
                        int ordinalValue = dr.GetOrdinal("value");
                        int ordinalSec = dr.GetOrdinal("sec");

                        int currentPage = 0;
                        int rowCount = 0;

                        while (dr.Read())
                        {
                            // Paging skips rows on the client, so every row up to the wanted page
                            // is still read. With pageSize 10 and pageNumber 1, rows 1 to 10 count
                            // as page 0. The 11th row raises currentPage to 1 before its own
                            // count, so rows 11 to 20 are kept and later rows are read but
                            // skipped.
                            if (pageSize > 0)
                            {
                                if (rowCount > 0 && rowCount % pageSize == 0)
                                    currentPage++;

                                rowCount++;

                                if (currentPage != pageNumber)
                                    continue;
                            }

                            ILiveDataPoint dataPoint = new LiveDataPoint();
                            dataPoint.SyncValues = true;
                            // The value becomes text through ToString in the current culture,
                            // while the timestamp stays the raw sec number.
                            dataPoint.ValueString = dr.GetDouble(ordinalValue).ToString();
                            dataPoint.Timestamp = dr.GetDouble(ordinalSec);
                            dataPoint.LegacyIndex = legacyIndex;
                            result.Add(dataPoint);
                        }

                        dr.Close();
                    }
                }
                catch (Exception e)
                {
                    // The exception is only recorded; rows added before the failure are still
                    // returned.
                    _LastException = e;
                }
            }

            return result.ToArray();
        }

		#region OnGetHistoryDataPerInterval Event
		/// <summary>
		/// Raised by GetHistoryDataPerInterval when the call's client ID equals this instance's ID.
		/// </summary>
		public event LiveDataPointsHistoryEvent OnGetHistoryDataPerInterval;

		public void RaiseOnGetHistoryDataPerInterval(IHistoryDataPerInterval[] HistoryData)
		{
			// Copying the delegate first means a handler removed on another thread between the
			// null check and the call cannot cause a NullReferenceException.
			LiveDataPointsHistoryEvent OnGetHistoryDataPerIntervalLocal = OnGetHistoryDataPerInterval;
			if (OnGetHistoryDataPerIntervalLocal != null)
				OnGetHistoryDataPerIntervalLocal(this, new LiveDataPointsHistoryEventArgs(HistoryData));
		}
		#endregion

		#region OnGetHistoryDataPerMonth Event
		/// <summary>
		/// Raised by GetHistoryDataPerMonth for this instance's own client ID.
		/// </summary>
		public event LiveDataPointsHistoryEvent OnGetHistoryDataPerMonth;

		public void RaiseOnGetHistoryDataPerMonth(IHistoryDataPerInterval[] HistoryData)
		{
			LiveDataPointsHistoryEvent OnGetHistoryDataPerMonthLocal = OnGetHistoryDataPerMonth;
			if (OnGetHistoryDataPerMonthLocal != null)
				OnGetHistoryDataPerMonthLocal(this, new LiveDataPointsHistoryEventArgs(HistoryData));
		}
		#endregion

		#region OnGetMSSQLDataStoreState Event
		/// <summary>
		/// Carries the 1-or-0 readiness value from GetMSSQLDataStoreState.
		/// </summary>
		public event LiveDataPointsHistoryEvent OnGetMSSQLDataStoreState;

		public void RaiseOnGetMSSQLDataStoreState(int MSSQLDataStoreState)
		{
			LiveDataPointsHistoryEvent OnGetMSSQLDataStoreStateLocal = OnGetMSSQLDataStoreState;
			if (OnGetMSSQLDataStoreStateLocal != null)
				OnGetMSSQLDataStoreStateLocal(this, new LiveDataPointsHistoryEventArgs(MSSQLDataStoreState));
		}
		#endregion

        /// <summary>
        /// Reads the rows of one database ID in the half-open range [timeFromUtc, timeToUtc),
        /// ordered by sec, and collects them as LegacySqlHistoryItem values with whole seconds.
        /// Errors for single rows and for the whole query go to _LastException. The interval and
        /// month methods call it once per slot for each correlation data point.
        /// </summary>
        private double GetCorrelationValue(long databaseId, DateTime timeFromUtc, DateTime timeToUtc)
        {
            double correlationValue = 1.0d;
            
            try
            {
                // get start and end time as sec since 1.1.1904 UTC
                double secFrom = Tools.TimeToSecSince1904(timeFromUtc);
                double secTo = Tools.TimeToSecSince1904(timeToUtc);

                // Reuses the shared command. The interval and month methods call this while
                // building slots, before their own per-point queries set new text on the command.
                _sqlCommand.CommandText = "SELECT * FROM DataValuesNumeric WHERE db_obj_id = @DATABASEID AND sec >= @SECFROM1904UTC AND sec < @SECTO1904UTC ORDER BY sec ASC";
                _sqlCommand.Parameters.Clear();
                _sqlCommand.Parameters.AddWithValue("@DATABASEID", databaseId);
                _sqlCommand.Parameters.AddWithValue("@SECFROM1904UTC", secFrom);
                _sqlCommand.Parameters.AddWithValue("@SECTO1904UTC", secTo);

                SqlDataReader dr = _sqlCommand.ExecuteReader();
                int ordinalValue = dr.GetOrdinal("value");
                int ordinalSec = dr.GetOrdinal("sec");

                List<LegacySqlHistoryItem> decHistoricalData = new List<LegacySqlHistoryItem>();

                while (dr.Read())
                {
                    try
                    {
                        double theValue = dr.GetDouble(ordinalValue);
                        double theSec = dr.GetDouble(ordinalSec);
                        LegacySqlHistoryItem item = new LegacySqlHistoryItem(theValue, theSec);

                        decHistoricalData.Add(item);
                    }
                    catch (Exception e)
                    {
                        _LastException = e;
                    }
                }

                dr.Close();

            }
            catch (Exception e)
            {
                _LastException = e;
            }

            return correlationValue;
        }

		/// <summary>
		/// Splits [timeFrom, timeTo) into ceil(duration / interval) slots and fills a slot value, a
		/// start value and an end value for each requested point, in that point's column.
		/// Aggregates come from a recursive call on their member points, correlation points from
		/// GetCorrelationValue per slot, and all others from one range query per point bucketed by
		/// ConsumptionFinder. Returns null for an empty client ID, a forwarded call or an outer
		/// exception, and an empty array when the store or hosting project is missing.
		/// </summary>
		public IHistoryDataPerInterval[] GetHistoryDataPerInterval(string timeFrom, string timeTo, int timeZoneOffset, int interval, string[] dataPoints, string ClientID)
		{
			// Only the empty string is rejected here; a null ClientID passes this check.
			if (ClientID == "")
			{
				string errorMessage = "The GetHistoryDataPerInterval method call contained invalid parameters: ClientID must not be empty.";
				_LastException = new Exception(errorMessage);
				return null;
			}

			try
			{
                // Without a proxy the data is computed locally; with one, the call is forwarded
                // and no data is returned from here.
                if (_ServiceProxy == null)
                {
                    IHistoryDataPerInterval[] ResultData = new HistoryDataPerInterval[0];

                    if (_SQLWithTableReady && _HostingProject != null)
                    {
                        try
                        {
                            if (_sqlConnection != null && _sqlConnection.State != System.Data.ConnectionState.Open)
                            {
                                _sqlConnection.Open();
                            }

                            // Bookkeeping by position in dataPoints: aggregate results,
                            // correlation database IDs, database IDs still to query (null or empty
                            // means skip), and flags for consumption points whose slot values are
                            // summed.
                            Dictionary<int, IHistoryDataPerInterval[]> aggDataPoints = new Dictionary<int, IHistoryDataPerInterval[]>();
                            Dictionary<int, long> corDataPoints = new Dictionary<int, long>();
                            string[] dataPointsToProcess = new string[dataPoints.Length];
                            bool[] specDataPoints = new bool[dataPoints.Length];

                            for (int i = 0; i < dataPointsToProcess.Length; i++)
                            {
                                // Null or unknown IDs leave their column as IntitializeValues set
                                // it.
                                if (dataPoints[i] == null)
                                    continue;

                                IConfigurationDataPoint dp = _HostingProject.Configuration.DataPoints.GetDataPoint(dataPoints[i]);
                                if (dp == null)
                                    continue;

                                // Aggregates are resolved in this first loop, before any per-point
                                // query uses _sqlCommand, so the recursive call can reuse the
                                // shared command.
                                if (dp is IAggregateDataPoint)
                                {
                                    try
                                    {
                                        IAggregateDataPoint aggDataPoint = dp as IAggregateDataPoint;
                                        string[] subMemberDataPoints = aggDataPoint.Rules.Select(r => r.DataPointID).ToArray();
                                        // The same range and interval give the recursive call the
                                        // same slot count, so subData[i] lines up with
                                        // ResultData[i] later. If the call returns null, the
                                        // foreach throws, the catch records it, and this column
                                        // stays unfilled.
                                        IHistoryDataPerInterval[] subData = GetHistoryDataPerInterval(timeFrom, timeTo, timeZoneOffset, interval, subMemberDataPoints, ClientID);

                                        foreach (IHistoryDataPerInterval slot in subData)
                                        {
                                            slot.StartValues[0] = double.NaN;
                                            slot.EndValues[0] = double.NaN;
                                            // Member values go to Evaluate as strings in member
                                            // order, with NaN replaced by "0". The result
                                            // overwrites column 0 of each sub slot, and that
                                            // column is later copied into this point's column.
                                            slot.Values[0] = aggDataPoint.Evaluate(slot.Values.Select(v => double.IsNaN(v) ? "0" : v.ToString()).ToArray());
                                        }

                                        aggDataPoints[i] = subData;
                                    }
                                    catch (Exception e)
                                    {
                                        _LastException = e;
                                    }

                                    // prevent database query because value is already fetched
                                    dataPointsToProcess[i] = string.Empty;

                                    continue;
                                }

                                // Correlation points only record their database ID here; their
                                // values are computed per slot below.
                                if (dp.MeasurementSetting != null && dp.MeasurementSetting.Use == MeasurmentUse.Correlation)
                                {
                                    corDataPoints[i] = dp.DatabaseID;
                                    // prevent database query because value is already fetched
                                    dataPointsToProcess[i] = string.Empty;
                                    continue;
                                }

                                dataPointsToProcess[i] = dp.DatabaseID.ToString();

                                // Consumption points are summed within a slot instead of taking
                                // maximum minus minimum.
                                if (dp.MeasurementSetting != null && dp.MeasurementSetting.Use == MeasurmentUse.Consumption)
                                {
                                    specDataPoints[i] = true;
                                }
                            }

                            // We regard the meaning of the date fields submitted
                            // to be in the browser's time zone, not in UTC and
                            // also not in the server's time zone.
                            // Therefore we treat the date fields'
                            // values as they are in the browser's time zone.
                            // And thus we ensure that even if we call them local,
                            // there would not be a difference when using
                            // the server's local time, the regular browser local time
                            // or whatsoever other casual time zone,
                            // because we regard them to be in the browser's time zone.

                            DateTime baseData = DateTime.Parse(timeFrom).ToLocalTime().Untick();
                            // All SQL bounds use the UTC form converted to 1904-based seconds.
                            DateTime baseDataUtc = baseData.ToUniversalTime();
                            double secBaseData = Tools.TimeToSecSince1904(baseDataUtc);

                            DateTime timeEnd = DateTime.Parse(timeTo).ToLocalTime().Untick();
                            DateTime timeEndUtc = timeEnd.ToUniversalTime();
                            double secTimeEnd = Tools.TimeToSecSince1904(timeEndUtc);

                            // A partial trailing interval still gets a slot. One hour with
                            // interval 900 gives 4 slots; interval 1000 gives ceil(3.6) = 4 as
                            // well, and the last slot then ends 400 seconds after timeTo.
                            int slotCount = (int)Math.Ceiling((timeEnd - baseData).TotalSeconds / interval);

                            ResultData = new HistoryDataPerInterval[slotCount];

                            for (int i = 0; i < ResultData.Length; i++)
                            {
                                ResultData[i] = new HistoryDataPerInterval();
                                // TimeStamp is in UTC
                                ResultData[i].TimeStamp = baseDataUtc.AddSeconds((i * interval) + (interval / 2));
                                // IntervalStart and IntervalEnd are in UTC
                                ResultData[i].IntervalStart = baseDataUtc.AddSeconds(i * interval);
                                // Slot i covers [base + i*interval, base + (i+1)*interval) in UTC.
                                // The timestamp above sits at the midpoint computed with integer
                                // division, so an interval of 901 puts it 450 seconds into the
                                // slot.
                                ResultData[i].IntervalEnd = baseDataUtc.AddSeconds((i + 1) * interval);
                                // Sizes the value arrays to dataPoints.Length, so column i always
                                // belongs to dataPoints[i], skipped entries included.
                                ResultData[i].IntitializeValues(dataPoints.Length);

                                foreach (KeyValuePair<int, IHistoryDataPerInterval[]> dp in aggDataPoints)
                                {
                                    // Aggregates supply only column 0 of their sub result, whose
                                    // start and end were already set to NaN.
                                    ResultData[i].StartValues[dp.Key] = dp.Value[i].StartValues[0];
                                    ResultData[i].EndValues[dp.Key] = dp.Value[i].EndValues[0];
                                    ResultData[i].Values[dp.Key] = dp.Value[i].Values[0];
                                }

                                foreach (KeyValuePair<int, long> dp in corDataPoints)
                                {
                                    // Runs one correlation query per slot and correlation point,
                                    // each overwriting the shared command.
                                    ResultData[i].Values[dp.Key] = GetCorrelationValue(dp.Value, ResultData[i].IntervalStart, ResultData[i].IntervalEnd);
                                }
                            }

                            for (int i = 0; i < dataPointsToProcess.Length; i++)
                            {
                                // Skips aggregates, correlation points, and null or unknown IDs.
                                if (string.IsNullOrEmpty(dataPointsToProcess[i]))
                                    continue;

                                try
                                {
                                    // es werden alle daten die in der wertetabelle > baseDate sind geholt
                                    _sqlCommand.CommandText = "SELECT * FROM DataValuesNumeric WHERE db_obj_id = @DATABASEID AND sec >= @SECFROM1904UTC AND sec < @SECTO1904UTC ORDER BY sec ASC";
                                    _sqlCommand.Parameters.Clear();
                                    // The database ID is passed in its string form.
                                    _sqlCommand.Parameters.AddWithValue("@DATABASEID", dataPointsToProcess[i]);
                                    _sqlCommand.Parameters.AddWithValue("@SECFROM1904UTC", secBaseData);
                                    // we add 1 second because legacy data contains fractions of seconds
                                    _sqlCommand.Parameters.AddWithValue("@SECTO1904UTC", secTimeEnd + 1d);

                                    SqlDataReader dr = _sqlCommand.ExecuteReader();
                                    int ordinalValue = dr.GetOrdinal("value");
                                    int ordinalSec = dr.GetOrdinal("sec");

                                    List<LegacySqlHistoryItem> decHistoricalData = new List<LegacySqlHistoryItem>();

                                    while (dr.Read())
                                    {
                                        try
                                        {
                                            double theValue = dr.GetDouble(ordinalValue);
                                            double theSec = dr.GetDouble(ordinalSec);
                                            // LegacySqlHistoryItem floors sec by default, so a row
                                            // at base + 900.4 counts as base + 900.
                                            LegacySqlHistoryItem item = new LegacySqlHistoryItem(theValue, theSec);

                                            decHistoricalData.Add(item);
                                        }
                                        catch (Exception e)
                                        {
                                            _LastException = e;
                                        }
                                    }

                                    dr.Close();

                                    // fasse die gelesenen werten in zeitslots zusammen
                                    ConsumptionFinder[] consumptions = new ConsumptionFinder[slotCount];

                                    for (int k = 0; k < slotCount; k++)
                                    {
                                        consumptions[k] = new ConsumptionFinder();
                                    }

                                    foreach (LegacySqlHistoryItem item in decHistoricalData)
                                    {
                                        LegacySqlHistoryItem localItem = item;
                                        // diff is the row's position measured in slots. With
                                        // interval 900, a row at base + 1350 gives diff 1.5 and
                                        // lands only in slot 1. A row at base + 900 gives diff
                                        // 1.0, a start border: it goes to slot 0 as that slot's
                                        // last reading, without joining its sum, and then to slot
                                        // 1 as its first reading.
                                        double diff = (localItem.Sec - secBaseData) / interval;
                                        int zeitSlotIndex = (int)Math.Floor(diff);
                                        bool isStartBorder = (diff % 1) == 0;

                                        if (isStartBorder)
                                        {
                                            if (zeitSlotIndex > 0)
                                            {
                                                consumptions[zeitSlotIndex - 1].SetVal(localItem.Val);
                                            }
                                        }

                                        // Rows past the last slot are dropped. For one hour with
                                        // interval 900, the row at exactly timeTo gives index 4,
                                        // equal to the slot count, so it only closes slot 3
                                        // through the border rule above.
                                        if (zeitSlotIndex < ResultData.Length)
                                            consumptions[zeitSlotIndex].SetVal(localItem.Val, specDataPoints[i]);
                                    }

                                    // finale daten liste fuellen
                                    for (int k = 0; k < slotCount; k++)
                                    {
                                        // A slot that received no rows gets NaN for all three
                                        // values from ConsumptionFinder.
                                        ResultData[k].Values[i] = consumptions[k].Consumption;
                                        ResultData[k].StartValues[i] = consumptions[k].StartValue;
                                        ResultData[k].EndValues[i] = consumptions[k].EndValue;
                                    }
                                }
                                catch (Exception e)
                                {
                                    // A failure for one data point is recorded and the loop moves
                                    // on, leaving that column as initialized and the other columns
                                    // intact.
                                    _LastException = e;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            _LastException = e;
                        }
                    }

                    // The event fires only when the caller passed this instance's own ID.
                    if (ClientID == _ID) RaiseOnGetHistoryDataPerInterval(ResultData);
                    return ResultData;
                }

                // The proxy carries the call elsewhere; this method returns null for forwarded
                // calls.
                _ServiceProxy.ForwardFunctionCall("GetHistoryDataPerInterval", new object[] { timeFrom, timeTo, timeZoneOffset, interval, dataPoints, ClientID });
                return null;
			}
			catch (Exception e)
			{
				_LastException = e;
				return null;
			}
		}

        /// <summary>
        /// Passes this instance's own ID, so a local result also raises
        /// OnGetHistoryDataPerInterval.
        /// </summary>
        public IHistoryDataPerInterval[] GetHistoryDataPerInterval(string timeFrom, string timeTo, int timeZoneOffset, int interval, string[] dataPoints)
        {
            return GetHistoryDataPerInterval(timeFrom, timeTo, timeZoneOffset, interval, dataPoints, _ID);
        }

		/// <summary>
		/// Works like GetHistoryDataPerInterval, but each slot is a calendar month counted from
		/// dateFrom. Each point that is neither an aggregate nor a correlation point is read by one
		/// batched SQL text, which stores a first and last row, or a sum, per month in a table
		/// variable. Results for an empty client ID, a forwarded call or a missing store match the
		/// interval method.
		/// </summary>
		public IHistoryDataPerInterval[] GetHistoryDataPerMonth(string dateFrom, string dateTo, int timeZoneOffset, string[] dataPoints, string ClientID)
		{
			if (ClientID == "")
			{
				string errorMessage = "The GetHistoryDataPerMonth method call contained invalid parameters: ClientID must not be empty.";
				_LastException = new Exception(errorMessage);
				return null;
			}

			try
			{
                if (_ServiceProxy == null)
                {
                    IHistoryDataPerInterval[] ResultData = new HistoryDataPerInterval[0];

                    if (_SQLWithTableReady && _HostingProject != null)
                    {
                        try
                        {
                            if (_sqlConnection != null && _sqlConnection.State != System.Data.ConnectionState.Open)
                            {
                                _sqlConnection.Open();
                            }

                            Dictionary<int, IHistoryDataPerInterval[]> aggDataPoints = new Dictionary<int, IHistoryDataPerInterval[]>();
                            Dictionary<int, long> corDataPoints = new Dictionary<int, long>();
                            string[] dataPointsToProcess = new string[dataPoints.Length];
                            bool[] specDataPoints = new bool[dataPoints.Length];

                            for (int i = 0; i < dataPointsToProcess.Length; i++)
                            {
                                if (dataPoints[i] == null)
                                    continue;

                                IConfigurationDataPoint dp = _HostingProject.Configuration.DataPoints.GetDataPoint(dataPoints[i]);
                                if (dp == null)
                                    continue;

                                if (dp is IAggregateDataPoint)
                                {
                                    try
                                    {
                                        IAggregateDataPoint aggDataPoint = dp as IAggregateDataPoint;
                                        string[] subMemberDataPoints = aggDataPoint.Rules.Select(r => r.DataPointID).ToArray();
                                        // Recursing with the same dates gives the same month
                                        // count, so sub slots line up with ResultData by index.
                                        IHistoryDataPerInterval[] subData = GetHistoryDataPerMonth(dateFrom, dateTo, timeZoneOffset, subMemberDataPoints, ClientID);

                                        foreach (IHistoryDataPerInterval slot in subData)
                                        {
                                            slot.StartValues[0] = double.NaN;
                                            slot.EndValues[0] = double.NaN;
                                            slot.Values[0] = aggDataPoint.Evaluate(slot.Values.Select(v => double.IsNaN(v) ? "0" : v.ToString()).ToArray());
                                        }

                                        aggDataPoints[i] = subData;
                                    }
                                    catch (Exception e)
                                    {
                                        _LastException = e;
                                    }

                                    // prevent database query because value is already fetched
                                    dataPointsToProcess[i] = string.Empty;

                                    continue;
                                }

                                if (dp.MeasurementSetting != null && dp.MeasurementSetting.Use == MeasurmentUse.Correlation)
                                {
                                    corDataPoints[i] = dp.DatabaseID;
                                    // prevent database query because value is already fetched
                                    dataPointsToProcess[i] = string.Empty;
                                    continue;
                                }

                                dataPointsToProcess[i] = dp.DatabaseID.ToString();

                                if (dp.MeasurementSetting != null && dp.MeasurementSetting.Use == MeasurmentUse.Consumption)
                                {
                                    specDataPoints[i] = true;
                                }
                            }

                            // We regard the meaning of the date fields submitted
                            // to be in the browser's time zone, not in UTC and
                            // also not in the server's time zone.
                            // Therefore we treat the date fields'
                            // values as they are in the browser's time zone.
                            // And thus we ensure that even if we call them local,
                            // there would not be a difference when using
                            // the server's local time, the regular browser local time
                            // or whatsoever other casual time zone,
                            // because we regard them to be in the browser's time zone.

                            DateTime baseDate = DateTime.Parse(dateFrom).ToLocalTime().Untick();
                            DateTime endDate = DateTime.Parse(dateTo).ToLocalTime().Untick();

                            // An end at midnight excludes that day. With the first day of month 1
                            // as start and the first day of month 3 as end, endDate becomes the
                            // last millisecond of month 2, and the slot formula gives (0 * 12) +
                            // (2 - 1) + 1 = 2 months.
                            if (endDate.TimeOfDay == new TimeSpan(0, 0, 0))
                            {
                                // when the interval is selected from
                                // 19000101 to 19000201, we would get
                                // the whole February which we do not
                                // want, our situation to end is to get
                                // 19000101 only
                                endDate = endDate.AddMilliseconds(-1);
                            }

                            // the number of slots is the number of month between
                            var slots = (endDate.Year - baseDate.Year) * 12 + (endDate.Month - baseDate.Month) + 1;

                            ResultData = new HistoryDataPerInterval[slots];

                            for (int i = 0; i < slots; i++)
                            {
                                // Each boundary is computed from baseDate, and AddMonths clamps to
                                // the last valid day. A start on day 31 therefore gives a boundary
                                // on day 28 or 29 of month 2 but on day 31 of month 3.
                                DateTime timeStart = baseDate.AddMonths(i);
                                DateTime timeEnd = baseDate.AddMonths(i + 1);
                                // Month lengths differ, so each timestamp uses its own slot's
                                // length; a 30-day month has 2,592,000 seconds, which puts the
                                // timestamp 1,296,000 seconds after the start.
                                double monthSeconds = (timeEnd - timeStart).TotalSeconds;

                                ResultData[i] = new HistoryDataPerInterval
                                {
                                    IntervalStart = timeStart.ToUniversalTime(),
                                    IntervalEnd = timeEnd.ToUniversalTime(),

                                    TimeStamp = timeStart.ToUniversalTime().AddSeconds(monthSeconds / 2),
                                };

                                // Keeps column i bound to dataPoints[i], as in the interval
                                // method.
                                ResultData[i].IntitializeValues(dataPoints.Length);

                                foreach (KeyValuePair<int, IHistoryDataPerInterval[]> dp in aggDataPoints)
                                {
                                    ResultData[i].StartValues[dp.Key] = dp.Value[i].StartValues[0];
                                    ResultData[i].EndValues[dp.Key] = dp.Value[i].EndValues[0];
                                    ResultData[i].Values[dp.Key] = dp.Value[i].Values[0];
                                }

                                foreach (KeyValuePair<int, long> dp in corDataPoints)
                                {
                                    ResultData[i].Values[dp.Key] = GetCorrelationValue(dp.Value, ResultData[i].IntervalStart, ResultData[i].IntervalEnd);
                                }
                            }

                            for (int i = 0; i < dataPointsToProcess.Length; i++)
                            {
                                if (string.IsNullOrEmpty(dataPointsToProcess[i]))
                                    continue;

                                try
                                {
                                    // Each data point gets a fresh batch. A table variable with an
                                    // identity ID keeps the inserted rows in insertion order, one
                                    // or two per slot, and the final SELECT reads them back by ID.
                                    _sqlCommand.CommandText = "DECLARE @TEMPTABLE TABLE (ID int IDENTITY(1,1) PRIMARY KEY, value float, sec float); ";
                                    _sqlCommand.Parameters.Clear();

                                    for (int k = 0; k < slots; k++)
                                    {
                                        var secSlotStartUtc = Tools.TimeToSecSince1904(ResultData[k].IntervalStart);
                                        var secSlotEndUtc = Tools.TimeToSecSince1904(ResultData[k].IntervalEnd);

                                        // Consumption points insert one row per slot: the SUM of
                                        // values with the earliest sec over [start, end). Other
                                        // points insert the first row and, through the second
                                        // statement, the last row over [start, end + 1), giving up
                                        // to two rows per slot.
                                        string commandString = specDataPoints[i]
                                            ? "INSERT INTO @TEMPTABLE (value, sec) SELECT SUM(value), MIN(sec) FROM DataValuesNumeric WHERE db_obj_id = {0} AND sec >= {1} AND sec < {2}; "
                                            : "INSERT INTO @TEMPTABLE (value, sec) SELECT TOP 1 value, sec FROM DataValuesNumeric WHERE db_obj_id = {0} AND sec >= {1} AND sec < {2} ORDER BY sec ASC; ";

                                        string commandStringEnd = specDataPoints[i]
                                            ? string.Empty
                                            : "INSERT INTO @TEMPTABLE (value, sec) SELECT TOP 1 value, sec FROM DataValuesNumeric WHERE db_obj_id = {0} AND sec >= {1} AND sec < {2} ORDER BY sec DESC; ";

                                        // Values are formatted into the text rather than sent as
                                        // parameters. Seconds are formatted with
                                        // Config.DecimalDotNumber, and the database ID is the
                                        // string stored by the classification loop.
                                        _sqlCommand.CommandText += string.Format(
                                                                commandString + commandStringEnd,
                                                                dataPointsToProcess[i],
                                                                secSlotStartUtc.ToString(Config.DecimalDotNumber),
                                                                (specDataPoints[i] ? secSlotEndUtc : secSlotEndUtc + 1).ToString(Config.DecimalDotNumber));
                                    }

                                    _sqlCommand.CommandText += "SELECT * FROM @TEMPTABLE ORDER BY ID ASC;";

                                    SqlDataReader dr = _sqlCommand.ExecuteReader();

                                    int ordinalValue = dr.GetOrdinal("value");
                                    int ordinalSec = dr.GetOrdinal("sec");

                                    // resultIndex walks through the slots as rows are consumed in
                                    // insertion order; the do-while advances it once per handled
                                    // row group and stops after the last slot.
                                    int resultIndex = 0;

                                    do
                                    {
                                        try
                                        {
                                            if (!dr.Read())
                                                break;

                                            // Values go through decimal so that the
                                            // end-minus-start difference below avoids binary
                                            // rounding noise: 0.3 minus 0.1 gives 0.2 rather than
                                            // 0.19999999999999998.
                                            decimal val1 = (decimal)dr.GetDouble(ordinalValue);
                                            double sec1 = dr.GetDouble(ordinalSec);
                                            // The start time is rounded up, and the end time below
                                            // is rounded down, so fractional seconds still fit the
                                            // slot bounds check.
                                            var time1 = Tools.TimeFromSecSince1904(Math.Ceiling(sec1));

                                            // special dataitems like for example counter fetch only one value
                                            if (!specDataPoints[i])
                                            {
                                                // omit the last row containing a min or max value
                                                if (!dr.Read())
                                                    break;
                                            }

                                            // For consumption points the single row serves as both
                                            // start and end.
                                            decimal val2 = specDataPoints[i] ? val1 : (decimal)dr.GetDouble(ordinalValue);
                                            double sec2 = specDataPoints[i] ? sec1 : dr.GetDouble(ordinalSec);
                                            var time2 = specDataPoints[i] ? time1 : Tools.TimeFromSecSince1904(Math.Floor(sec2));

                                            // get matching data
                                            while (!(time1 >= ResultData[resultIndex].IntervalStart && time2 <= ResultData[resultIndex].IntervalEnd))
                                            {
                                                // A slot whose TOP 1 queries found no rows inserted
                                                // nothing, so the next row pair belongs to a later
                                                // slot; this loop skips forward until a slot
                                                // encloses both times.
                                                resultIndex++;

                                                if (resultIndex >= ResultData.Length)
                                                    break;
                                            }

                                            // calculate real value
                                            ResultData[resultIndex].Values[i] = specDataPoints[i] ? (double)val1 : (double)(val2 - val1);

                                            // Start and end hold the first and last reading; for
                                            // consumption points both hold the slot's sum.
                                            ResultData[resultIndex].StartValues[i] = (double)val1;
                                            ResultData[resultIndex].EndValues[i] = (double)val2;
                                        }
                                        catch (Exception e)
                                        {
                                            // A failed row group, such as a NULL sum from a month
                                            // with no rows, is recorded, and the do-while moves on
                                            // to the next slot.
                                            _LastException = e;
                                        }
                                    }
                                    while (++resultIndex < ResultData.Length);

                                    dr.Close();
                                }
                                catch (Exception e)
                                {
                                    _LastException = e;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            _LastException = e;
                        }
                    }

                    // As in the interval method, the event fires only for this instance's own ID.
                    if (ClientID == _ID) RaiseOnGetHistoryDataPerMonth(ResultData);
                    return ResultData;
                }

				_ServiceProxy.ForwardFunctionCall("GetHistoryDataPerMonth", new object[] { dateFrom, dateTo, timeZoneOffset, dataPoints, ClientID });
				return null;
			}
			catch (Exception e)
			{
				_LastException = e;
				return null;
			}
		}

        /// <summary>
        /// Passes this instance's own ID, so a local result also raises OnGetHistoryDataPerMonth.
        /// </summary>
        public IHistoryDataPerInterval[] GetHistoryDataPerMonth(string dateFrom, string dateTo, int timeZoneOffset, string[] dataPoints)
        {
            return GetHistoryDataPerMonth(dateFrom, dateTo, timeZoneOffset, dataPoints, _ID);
        }

        /// <summary>
        /// Looks up the data point's database ID through the hosting project's configuration and
        /// reads its rows into HistoryRecord objects ordered by tim. With
        /// includeFirstRecordsOutsideBorders set, the query also asks for the last row before from
        /// and the first row after to, so that records bracketing the range are included.
        /// </summary>
        private List<HistoryRecord> GetHistoryDataFromDatabase(string datapointId, DateTime from, DateTime to, bool includeFirstRecordsOutsideBorders)
        {
            // The database ID is formatted into the SQL text below rather than sent as a
            // parameter.
            var databaseId = this._HostingProject.Configuration.DataPoints.GetDataPoint(datapointId).DatabaseID;
            var data = new List<HistoryRecord>();

            // Preparing the frist command to read the data
            if (includeFirstRecordsOutsideBorders)
            {
                _sqlCommand.CommandText =
                    string.Format(
                                 @"(SELECT sec, tim, value FROM DataValuesNumeric WHERE db_obj_id = {0} AND sec IN
                                    (SELECT MAX(sec) FROM DataValuesNumeric WHERE db_obj_id = {0} AND tim < ?)
                                 UNION ALL 
                                    (SELECT sec, tim, value FROM DataValuesNumeric WHERE db_obj_id = {0} AND tim >= ? AND tim <= ?)
                                 UNION
                                    SELECT sec, tim, value FROM DataValuesNumeric WHERE db_obj_id = {0} AND sec IN
                                        (SELECT MIN(sec) FROM DataValuesNumeric where db_obj_id = {0} and tim > ?))
                                    ORDER BY tim ASC",
                                 databaseId);
                _sqlCommand.Parameters.AddWithValue("@TIM_START", from);
                _sqlCommand.Parameters.AddWithValue("@TIM_START", from);
                _sqlCommand.Parameters.AddWithValue("@TIM_END", to);
                _sqlCommand.Parameters.AddWithValue("@TIM_END", to);
            }
            else
            {
                _sqlCommand.CommandText =
                    string.Format(@"SELECT sec, tim, value FROM DataValuesNumeric where db_obj_id = {0} and tim >= ? AND tim <= ? ORDER BY tim ASC",
                                 databaseId);
                _sqlCommand.Parameters.AddWithValue("@TIM_START", from).DbType = System.Data.DbType.DateTime;
                _sqlCommand.Parameters.AddWithValue("@TIM_END", to).DbType = System.Data.DbType.DateTime;
            }

            // Reading the data and save them into a data container
            using (SqlDataReader dr = _sqlCommand.ExecuteReader())
            {
                var ordinalSec = dr.GetOrdinal("sec");
                var ordinalTim = dr.GetOrdinal("tim");
                var ordinalValue = dr.GetOrdinal("value");

                double tempSecValue = 0.0;
                string tempTimValue = string.Empty;
                double tempValue = 0.0;

                while (dr.Read())
                {
                    tempSecValue = dr.GetDouble(ordinalSec);
                    tempValue = dr.GetDouble(ordinalValue);
                    
                    // Timestamp holds the raw sec number, as in _RetrieveDataPointsSQL, and
                    // ValueString is formatted in the current culture.
                    var record = new HistoryRecord
                    {
                        Timestamp = tempSecValue,
                        ValueDouble = tempValue,
                        ValueString = tempValue.ToString(System.Globalization.CultureInfo.CurrentCulture),
                    };
                    data.Add(record);
                }
            }

            return data;
        }

		/// <summary>
		/// Returns 1 when the store is ready and 0 when it is not; -1 means an empty client ID, a
		/// forwarded call or an exception.
		/// </summary>
		public int GetMSSQLDataStoreState(string ClientID)
		{
			if (ClientID == "")
			{
				string errorMessage = "The GetMSSQLDataStoreState method call contained invalid parameters: ClientID must not be empty.";
				_LastException = new Exception(errorMessage);
				return -1;
			}

			try
			{
                if (_ServiceProxy == null)
                {
                    int ResultData = (_SQLWithTableReady ? 1 : 0);
                    if (ClientID == _ID) RaiseOnGetMSSQLDataStoreState(ResultData);
                    return ResultData;
                }

				_ServiceProxy.ForwardFunctionCall("GetMSSQLDataStoreState", new object[1] { ClientID });
				return -1;
			}
			catch (Exception e)
			{
				_LastException = e;
				return -1;
			}
		}

        public int GetMSSQLDataStoreState()
        {
            return GetMSSQLDataStoreState(_ID);
        }

		/// <summary>
		/// The flag is cleared first, so any failure below leaves the store marked not ready, and
		/// that flag is the return value.
		/// </summary>
		public bool UseMSSQLDataStore(System.String ServerInstance, System.String DatabaseName, System.String UserID, System.String Password)
		{
			_SQLWithTableReady = false;

			try
			{
				// The builder quotes values as needed, so a password containing a semicolon stays
				// one value.
				System.Data.SqlClient.SqlConnectionStringBuilder cnnStr = new System.Data.SqlClient.SqlConnectionStringBuilder();
				cnnStr.DataSource = ServerInstance;
				cnnStr["Initial Catalog"] = (object)DatabaseName;
				cnnStr["User ID"] = (object)UserID;
				cnnStr["Password"] = (object)Password;

				_sqlConnection = new SqlConnection(cnnStr.ConnectionString);
				_sqlConnection.Open();

				// Every query in this class reuses this one command on this one connection.
				_sqlCommand = _sqlConnection.CreateCommand();
				_sqlCommand.CommandType = System.Data.CommandType.Text;

				_SQLWithTableReady = true;
			}
			catch (Exception e)
			{
				_LastException = e;
			}

			return _SQLWithTableReady;
		}

		/// <summary>
		/// Reads connection settings from the hosting project's SysString array. Entry 0 is a
		/// "key=value;" list, and entries 1 and 2 supply the user ID and password unless that list
		/// sets Persist Security Info to true. The project is stored even when this fails; the
		/// result is that of the string overload, or false.
		/// </summary>
		public bool UseMSSQLDataStore(IBCONProject HostingProject)
		{
			_HostingProject = HostingProject;

			// Entries 0 to 2 are all read, so an array with fewer than three entries skips the
			// connection and returns false.
			if (HostingProject.SysString.Length > 2)
			{
				try
				{
					string dataSource = string.Empty;
					string initialCatalog = string.Empty;
					string userInfo = string.Empty;
					string passwordInfo = string.Empty;
					bool persistSecurityInfo = false;

					string[] parts = _HostingProject.SysString[0].Split(';');
					foreach (string part in parts)
					{
						// Parts that do not split into exactly two pieces are ignored, so a value
						// containing '=' is dropped; keys must match exactly, including case and
						// spacing.
						string[] param = part.Split('=');
						if (param.Length == 2)
						{
							switch (param[0])
							{
								case "Data Source": dataSource = param[1];
									break;

								case "Initial Catalog": initialCatalog = param[1];
									break;

								case "User ID": userInfo = param[1];
									break;

								case "Password": passwordInfo = param[1];
									break;

								// "true" in any letter case counts; any other value keeps the
								// external credentials.
								case "Persist Security Info": persistSecurityInfo = ((param[1].ToLower() == "true") ? true : false);
									break;

								default:
									break;
							}
						}
					}

					// Without persisted security info, SysString entries 1 and 2 replace any
					// credentials found in the list.
					if (!persistSecurityInfo)
					{
						userInfo = _HostingProject.SysString[1];
						passwordInfo = _HostingProject.SysString[2];
					}

					return UseMSSQLDataStore(dataSource, initialCatalog, userInfo, passwordInfo);
				}
				catch (Exception e)
				{
					_LastException = e;
				}
			}

			return false;
		}

        public LiveDataPointsHistory()
        {
            // Every instance made with this constructor starts with this multicast address.
            _MulticastAddress = "225.5.5.17:80";
        }

        /// <summary>
        /// Restores only base collection state; the SQL fields start null or false.
        /// </summary>
        internal LiveDataPointsHistory(SerializationInfo FieldData, StreamingContext Context)
            : base(FieldData, Context)
        {
        }

        /// <summary>
        /// Hides the base method with new and writes only what the base collection writes.
        /// </summary>
        public new void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
        {
            base.GetObjectData(FieldData, Context);
        }

		#region OnGetDataPoints Event
		public event LiveDataPointsEvent OnGetDataPoints;

		/// <summary>
		/// With _MaintainClientCache set, each returned point replaces or adds the cache entry
		/// under its ID, inside its own try so that one failing point does not stop the rest. The
		/// event is raised afterwards whether or not caching happened.
		/// </summary>
		public void RaiseOnGetDataPoints(ILiveDataPoint[] GotDataPoints, IMethodMetadata Metadata)
		{
			if (_MaintainClientCache && GotDataPoints != null && GotDataPoints.Length > 0)
			{
				foreach (ILiveDataPoint dataPoint in GotDataPoints)
				{
					try
					{
						if (_Items.ContainsKey(dataPoint.ID))
							_Items[dataPoint.ID] = dataPoint;
						else
							_Items.Add(dataPoint.ID, dataPoint);
					}
					catch (Exception e)
					{
						_LastException = e;
					}
				}
			}

			LiveDataPointsEvent OnGetDataPointsLocal = OnGetDataPoints;
			if (OnGetDataPointsLocal != null)
				OnGetDataPointsLocal(this, new LiveDataPointsEventArgs(GotDataPoints, Metadata));
		}
		#endregion

		/// <summary>
		/// Runs the SQL query locally when there is no proxy or when the client cache is
		/// maintained, stores the row count in Metadata.MethodResult, and raises OnGetDataPoints
		/// for this instance's ID or when _RaiseClientInfoEvents is set. An empty ClientID adds an
		/// InvalidParameters error to Metadata and returns null; a forwarded call also returns
		/// null.
		/// </summary>
		public ILiveDataPoint[] GetDataPoints(string FilterCriteria, string ClientID, ref IMethodMetadata Metadata)
		{
			if (ClientID == "")
			{
				Metadata.AddMethodError("ClientID must not be empty.", GetType().FullName, MethodErrorType.InvalidParameters, null);
				return null;
			}

			try
			{
				if (_ServiceProxy == null || _MaintainClientCache)
				{
					ILiveDataPoint[] ResultData = _RetrieveDataPointsSQL(FilterCriteria);
					Metadata.MethodResult = ResultData.Length;
					if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnGetDataPoints(ResultData, Metadata);
					return ResultData;
				}

				_ServiceProxy.ForwardFunctionCall("GetDataPoints", new object[] { FilterCriteria, ClientID, Metadata }, true);
				return null;
			}
			catch (Exception e)
			{
				_LastException = e;
				return null;
			}
		}

		/// <summary>
		/// This and the overloads below fill in this instance's own ID, an empty filter or a new
		/// MethodMetadata, and all end in the full GetDataPoints.
		/// </summary>
		public ILiveDataPoint[] GetDataPoints(string FilterCriteria, ref IMethodMetadata Metadata)
		{
			return GetDataPoints(FilterCriteria, _ID, ref Metadata);
		}

		/// <summary>
		/// An empty filter applies no criteria, since its split has an odd element count.
		/// </summary>
		public ILiveDataPoint[] GetDataPoints(ref IMethodMetadata Metadata)
		{
			return GetDataPoints(string.Empty, _ID, ref Metadata);
		}

		public ILiveDataPoint[] GetDataPoints(string FilterCriteria, string ClientID)
		{
			IMethodMetadata metadata = new MethodMetadata();
			return GetDataPoints(FilterCriteria, ClientID, ref metadata);
		}

		public ILiveDataPoint[] GetDataPoints(string FilterCriteria)
		{
			IMethodMetadata metadata = new MethodMetadata();
			return GetDataPoints(FilterCriteria, _ID, ref metadata);
		}

		public ILiveDataPoint[] GetDataPoints()
		{
			IMethodMetadata metadata = new MethodMetadata();
			return GetDataPoints(string.Empty, _ID, ref metadata);
		}

		/// <summary>
		/// Despite the name, these overloads run GetDataPoints synchronously and discard the array,
		/// so callers see results only through OnGetDataPoints when it is raised.
		/// </summary>
		public void GetDataPointsAsync(string FilterCriteria, string ClientID, ref IMethodMetadata Metadata)
		{
			GetDataPoints(FilterCriteria, ClientID, ref Metadata);
		}

		public void GetDataPointsAsync(string FilterCriteria, ref IMethodMetadata Metadata)
		{
			GetDataPoints(FilterCriteria, _ID, ref Metadata);
		}

		public void GetDataPointsAsync(ref IMethodMetadata Metadata)
		{
			GetDataPoints(string.Empty, _ID, ref Metadata);
		}

		public void GetDataPointsAsync(string FilterCriteria, string ClientID)
		{
			IMethodMetadata metadata = new MethodMetadata();
			GetDataPoints(FilterCriteria, ClientID, ref metadata);
		}

		public void GetDataPointsAsync(string FilterCriteria)
		{
			IMethodMetadata metadata = new MethodMetadata();
			GetDataPoints(FilterCriteria, _ID, ref metadata);
		}

		public void GetDataPointsAsync()
		{
			IMethodMetadata metadata = new MethodMetadata();
			GetDataPoints(string.Empty, _ID, ref metadata);
		}

        /// <summary>
        /// Wraps one database row for interval bucketing; Sec is floored on construction while the
        /// static flag is true.
        /// </summary>
        private class LegacySqlHistoryItem
        {
            /// <summary>
            /// Static, so changing it affects every item created afterwards, in every instance.
            /// </summary>
            public static bool DiscardSECsecondsFraction = true;

            public LegacySqlHistoryItem(double val, double sec)
            {
                Val = val;
                // With the flag set, a sec of 12345.7 becomes 12345.
                Sec = DiscardSECsecondsFraction ? Math.Floor(sec) : sec;
            }

            public double Val { get; private set; }

            public double Sec { get; private set; }
        }

        /// <summary>
        /// Gathers one slot's readings: the first reading becomes the start, minimum and maximum,
        /// later readings move the maximum, minimum and end, and readings flagged for summing are
        /// also kept in a list.
        /// </summary>
        private class ConsumptionFinder
        {
            private double? _StartValue;
            private double? _EndValue;
            private double? _Minimum;
            private double? _Maximum;
            private List<double> _SumCalculationValues;

            /// <summary>
            /// NaN when the slot received no reading; EndValue below behaves the same way.
            /// </summary>
            public double StartValue
            {
                get { return _StartValue.HasValue ? _StartValue.Value : double.NaN; }
            }

            public double EndValue
            {
                get { return _EndValue.HasValue ? _EndValue.Value : double.NaN; }
            }

            /// <summary>
            /// A slot with any summed readings reports their sum; otherwise it reports maximum
            /// minus minimum through decimal, not end minus start. Readings 100, 103.5 and 102 give
            /// start 100, end 102 and consumption 3.5, and no readings give NaN.
            /// </summary>
            public double Consumption
            {
                get
                {
                    if (_SumCalculationValues != null)
                        return _SumCalculationValues.Sum();

                    if (!_Minimum.HasValue || !_Maximum.HasValue)
                        return double.NaN;

                    return System.Convert.ToDouble((decimal)_Maximum.Value - (decimal)_Minimum.Value);
                }
            }

            public void SetVal(double value, bool keepForSumCalculation)
            {
                try
                {
                    if (!_StartValue.HasValue)
                    {
                        _StartValue = value;
                        _EndValue = value;
                        _Minimum = value;
                        _Maximum = value;
                    }
                    else
                    {
                        // The first reading sets both bounds, so these comparisons always have
                        // values; a reading above the maximum cannot also be below the minimum, so
                        // else-if misses no case.
                        if (value > _Maximum)
                            _Maximum = value;
                        else if (value < _Minimum)
                            _Minimum = value;

                        _EndValue = value;
                    }

                    // Border readings arrive through the one-argument overload and are never
                    // summed, so a consumption slot's sum covers only the readings inside it.
                    if (keepForSumCalculation)
                    {
                        if (_SumCalculationValues == null)
                            _SumCalculationValues = new List<double>();

                        _SumCalculationValues.Add(value);
                    }
                }
                catch (Exception e)
                {
                    // Failures are only written to debug output; the finder keeps whatever state
                    // it had reached.
                    System.Diagnostics.Debug.WriteLine(e.Message);
                }
            }

            public void SetVal(double value)
            {
                SetVal(value, false);
            }
        }
    }
}
