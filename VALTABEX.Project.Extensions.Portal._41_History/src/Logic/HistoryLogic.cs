/*
 * Serves stored history values of numeric data points to a web client in three shapes: chart
 * series, paged grid rows and a CSV download. Each public method resolves the data point through
 * the hosting project's configuration to its database ID. It then reads rows from the
 * DataValuesNumeric table through one of the two private query methods. Rows become HistoryRecord
 * objects that carry the 1904-based second count as Timestamp and the value as both a double and
 * text. The public methods project the chosen properties into dictionaries, turn Timestamp into a
 * date through Tools.TimeFromSecSince1904, and wrap everything in an ExtDirectResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.OleDb;
using System.IO;
using System.Text;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Globalization;

using VALTABEX.Interface;
using VALTABEX.Interface.Project.Data;
using VALTABEX.Interface.Project.Data.Live;
using VALTABEX.Interface.Static.Filters;
using VALTABEX.Interface.Static;
using Tools = VALTABEX.Project.Extensions.Connectivity.DAE.Tools;
using VALTABEX.Repository;
using VALTABEX.Project.Extensions.Portal;
using VALTABEX.Project.Extensions.Portal.ClassExtensions;
using VALTABEX.Project.Extensions.Portal._00_Core.ClassExtensions;

using ExtDirectStack;
using ExtDirectStack.Attributes;
using ExtDirectStack.Invoker;

namespace VALTABEX.Project.Extensions.Portal._41_History.Logic
{
    /// <summary>
    /// Keeps no state besides the hosting project; every query method opens and closes its own
    /// connection.
    /// </summary>
    internal class HistoryLogic
    {
        /// <summary>
        /// Used to look up configuration data points by ID; their DatabaseID selects the rows in
        /// DataValuesNumeric.
        /// </summary>
        private VALTABEX.Interface.Project.IBCONProject _HostingProject;

        public HistoryLogic(VALTABEX.Interface.Project.IBCONProject project)
        {
            _HostingProject = project;
        }


        /// <summary>
        /// Class for creating values with numeric timestamps
        /// The timestamp is read from VALTABEX.NET in seconds since 1904
        /// </summary>
        public class HistoryRecord : ILiveDataPoint, IDataBase, IDataCore, VALTABEX.Interface.Project.IProjectCore, VALTABEX.Interface.Internal.DataHandling.IDataStringHandlerSingle, VALTABEX.Interface.Internal.DataHandling.IDataHandlingCore, VALTABEX.Interface.Internal.IInternalCore, IBCONObject, ISerializable
        {
            /// <summary>
            /// Creates a new instance and generates an unique ID
            /// </summary>
            public HistoryRecord()
            {
                // Each record gets a new GUID string, so records with equal timestamp and value
                // still have distinct IDs.
                ID = Guid.NewGuid().ToString();
            }
            /// <summary>
            /// Not supported. This method will throw an NotSupportedException.
            /// </summary>
            public void AdoptIDfromOPCTag()
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Of the members below, the query methods in HistoryLogic set only Timestamp,
            /// ValueDouble and ValueString; the rest keep their default values.
            /// </summary>
            public double DBCycleSync { get; set; }
            public double DBNextCycle { get; set; }
            public string Formula { get; set; }
            public string LastHistVal { get; set; }
            public string LastVal { get; set; }
            public int LegacyIndex { get; set; }
            public string OPCTag { get; set; }
            public bool OutOfRangeA { get; set; }
            public bool OutOfRangeM { get; set; }
            public int Quality { get; set; }
            public bool SyncValues { get; set; }
            public double Timestamp { get; set; }
            public bool ValueBool { get; set; }
            public double ValueDouble { get; set; }
            public DataPointValueState ValueState { get; set; }
            public string ValueString { get; set; }
            public DataPointUseType ValueUse { get; set; }
            /// <summary>
            /// The referenced ConfigurationItem
            /// </summary>
            public VALTABEX.Interface.Project.Configuration.Data.IConfigurationDataPoint ConfigReference { get; set; }

            /// <summary>
            /// Not supported. This method will throw an NotSupportedException.
            /// </summary>
            public void WriteDataToDll()
            {
                throw new NotSupportedException();
            }

            public bool Active { get; set; }
            public DataExecutionType ExecutionType { get; set; }
            public string Name { get; set; }
            public string ServerLocation { get; set; }
            public string AssemblyInfo { get; set; }
            public DateTime CreationTime { get; set; }
            public string ID { get; set; }

            public event VALTABEXError OnError;

            /// <summary>
            /// Not supported. This method will throw an NotSupportedException.
            /// </summary>
            public string ToString(string FormatString, string[] ValueReplacements)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Not supported. This method will throw an NotSupportedException.
            /// </summary>
            public string ToString(string FormatString)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Not supported. This method will throw an NotSupportedException.
            /// </summary>
            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Not supported. This method will throw an NotSupportedException.
            /// </summary>
            public string UpdateItemFromDataString(string Data)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Not supported. This method will throw an NotSupportedException.
            /// </summary>
            public string UpdateItemFromDataString(string Data, string ColumnSeparator)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Not supported. This method will throw an NotSupportedException.
            /// </summary>
            public void UpdateItemFromDataStringAsync(string Data)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Not supported. This method will throw an NotSupportedException.
            /// </summary>
            public void UpdateItemFromDataStringAsync(string Data, string ColumnSeparator)
            {
                throw new NotSupportedException();
            }

            public VALTABEX.Interface.Project.Configuration.Data.IConfigurationDataPoint[] AggregateReferences { get; set; }
            public ILiveDataPoint DefaultItem { get; set; }
            public long DatabaseID { get; set; }
            public int DataType { get; set; }
        }

        /// <summary>
        /// Reads every numeric value of one data point whose tim lies in [from, to], oldest first.
        /// With includeFirstRecordsOutsideBorders, the latest record before from and the earliest
        /// record after to are added as well, so a range that falls between two samples still
        /// yields its neighbours. The data point ID must exist in the configuration, or reading
        /// DatabaseID fails.
        /// </summary>
        private List<HistoryRecord> GetHistoryDataFromDatabase(string datapointId, DateTime from, DateTime to, bool includeFirstRecordsOutsideBorders)
        {
            long _dbIndex = _HostingProject.Configuration.DataPoints.GetDataPoint(datapointId).DatabaseID;
            List<HistoryRecord> _HistoryData = new List<HistoryRecord>();

            using (OleDbConnection _Connection = DbConnector.PooledOpenConnection)
            {

                using (OleDbCommand _Command = _Connection.CreateCommand())
                {

                    if (includeFirstRecordsOutsideBorders)
                    {
                        _Command.CommandText = string.Format(
                                @"(SELECT sec, tim, value FROM DataValuesNumeric WHERE db_obj_id = {0} AND sec IN
                                    (SELECT MAX(sec) FROM DataValuesNumeric WHERE db_obj_id = {0} AND tim < ?)
                                 UNION ALL 
                                    (SELECT sec, tim, value FROM DataValuesNumeric WHERE db_obj_id = {0} AND tim >= ? AND tim <= ?)
                                UNION
                                    SELECT sec, tim, value FROM DataValuesNumeric WHERE db_obj_id = {0} AND sec IN
                                        (SELECT MIN(sec) FROM DataValuesNumeric where db_obj_id = {0} and tim > ?))
                                    ORDER BY tim ASC", _dbIndex);
                        // OLE DB binds ? markers by position and ignores the names, so the order
                        // matters. The four markers read tim < from, tim >= from, tim <= to and
                        // tim > to, hence from, from, to, to and the repeated names.
                        _Command.Parameters.AddWithValue(@"@TIM_START", from);
                        _Command.Parameters.AddWithValue(@"@TIM_START", from);
                        _Command.Parameters.AddWithValue(@"@TIM_END", to);
                        _Command.Parameters.AddWithValue(@"@TIM_END", to);
                    }
                    else
                    {
                        // Both bounds are inclusive, so a record exactly at from or at to is
                        // returned.
                        _Command.CommandText = string.Format("SELECT sec, tim, value FROM DataValuesNumeric where db_obj_id = {0} and tim >= ? AND tim <= ? ORDER BY tim ASC", _dbIndex);
                        _Command.Parameters.AddWithValue(@"@TIM_START", from).DbType = System.Data.DbType.DateTime;
                        _Command.Parameters.AddWithValue(@"@TIM_END", to).DbType = System.Data.DbType.DateTime;
                    }




                    using (OleDbDataReader _DataReader = _Command.ExecuteReader())
                    {
                        int indexSec = _DataReader.GetOrdinal(@"sec");
                        int indexTime = _DataReader.GetOrdinal(@"tim");
                        int indexValue = _DataReader.GetOrdinal(@"value");
                        double sectime = 0;
                        string value = string.Empty;
                        double valueDouble = 0;
                        while (_DataReader.Read())
                        {
                            // sec is the 1904-based second count stored as Timestamp; it is turned
                            // into a date only in the public methods.
                            sectime = _DataReader.GetDouble(indexSec);
                            valueDouble = _DataReader.GetDouble(indexValue);
                            // ValueString follows the server's current culture, so 3.5 may become
                            // "3,5"; the CSV export writes this text unchanged.
                            HistoryRecord newHistData = new HistoryRecord()
                            {
                                Timestamp = sectime,
                                ValueDouble = valueDouble,
                                ValueString = valueDouble.ToString(CultureInfo.CurrentCulture)
                            };

                            _HistoryData.Add(newHistData);
                        }
                    }



                }
                _Connection.Close();
            }

            return _HistoryData;
        }


        /// <summary>
        /// Returns one page of a data point's values in [from, to] in the requested order, and
        /// through totalCount the number of all rows in that range. A pageSize of zero or less
        /// returns the whole range. sorters must not be null, since DefaultIfEmpty throws on a null
        /// source.
        /// </summary>
        private List<HistoryRecord> GetPagedHistoryDataFromDatabase(string datapointId, DateTime from, DateTime to, int fromIndex, int pageSize, out long totalCount, List<Sorter> sorters)
        {
            long _dbIndex = _HostingProject.Configuration.DataPoints.GetDataPoint(datapointId).DatabaseID;
            List<HistoryRecord> _HistoryData = new List<HistoryRecord>();

            string orderStatement = "ORDER BY ";
            // An empty list falls back to one ascending sort on TIM, which matches none of the
            // names below and so becomes tim. Example: Timestamp DESC then ValueDouble ASC builds
            // "ORDER BY tim DESC ,value ASC,", and the trailing comma is cut below, giving "ORDER
            // BY tim DESC ,value ASC".
            foreach (Sorter sorter in sorters.DefaultIfEmpty(new Sorter("TIM", Sorter.DIRECTION.ASC)))
            {

                if (sorter.Property.Equals("Timestamp", StringComparison.InvariantCultureIgnoreCase))
                {
                    orderStatement += "tim ";
                }
                else if (sorter.Property.Equals("ValueDouble", StringComparison.InvariantCultureIgnoreCase))
                {
                    orderStatement += "value ";
                }
                else if (sorter.Property.Equals("SEC", StringComparison.InvariantCultureIgnoreCase))
                {
                    orderStatement += "sec ";
                }
                else
                {
                    // Unknown property names sort by tim instead of failing.
                    orderStatement += "tim ";
                }

                // Any direction other than ASC sorts descending.
                orderStatement += (sorter.Direction == Sorter.DIRECTION.ASC) ? "ASC" : "DESC ";
                orderStatement += ",";
            }
            if (orderStatement.EndsWith(","))
            {
                orderStatement = orderStatement.Remove(orderStatement.Length - 1);
            }


            using (OleDbConnection _Connection = DbConnector.PooledOpenConnection)
            {

                using (OleDbCommand countCommand = _Connection.CreateCommand())
                {
                    // The count ignores paging and sort order, so the grid can show the full size
                    // of the range while receiving only one page.
                    countCommand.CommandText = @"SELECT COUNT(tim) FROM DataValuesNumeric WHERE db_obj_id=? AND tim >= ? AND tim <= ?";
                    countCommand.Parameters.AddWithValue(@"@DB_OBJ_ID", _dbIndex).DbType =  System.Data.DbType.Int64;
                    countCommand.Parameters.AddWithValue(@"@TIM_START", from).DbType = System.Data.DbType.DateTime;
                    countCommand.Parameters.AddWithValue(@"@TIM_END", to).DbType = System.Data.DbType.DateTime;
                    totalCount = Convert.ToInt64(countCommand.ExecuteScalar());
                }



                using (OleDbCommand _Command = _Connection.CreateCommand())
                {

                    if (pageSize > 0)
                    {

                        // ROW_NUMBER starts at 1 and fromIndex is zero-based: rows fromIndex + 1
                        // through fromIndex + pageSize. For example, start 0 and limit 25
                        // returns rows 1 to 25.
                        _Command.CommandText = string.Format(@"SELECT tim, value, sec
                                            FROM (SELECT tim, value, sec,
                                                  ROW_NUMBER() OVER ({0}) AS RowNumber
                                                  FROM DataValuesNumeric WHERE db_obj_id = ? AND tim >= ? AND tim <= ?) DataValuesNumeric
                                            WHERE RowNumber > ? AND RowNumber <= ?", orderStatement);
                        // Markers are bound by position: object ID, range start, range end, then
                        // the lower and upper row numbers.
                        _Command.Parameters.AddWithValue(@"@DB_OBJ_ID", _dbIndex);                    
                        _Command.Parameters.AddWithValue(@"@TIM_START", from);
                        _Command.Parameters.AddWithValue(@"@TIM_END", to);
                        _Command.Parameters.AddWithValue(@"@ROW_START", fromIndex);
                        _Command.Parameters.AddWithValue(@"@ROW_END", fromIndex + pageSize);
                    }
                    else
                    {
                        _Command.CommandText = string.Format(@"SELECT tim, value, sec FROM DataValuesNumeric WHERE db_obj_id=? AND tim >= ? AND tim <= ? {0}", orderStatement);
                        _Command.Parameters.AddWithValue(@"@DB_OBJ_ID", _dbIndex);
                        _Command.Parameters.AddWithValue(@"@TIM_START", from);
                        _Command.Parameters.AddWithValue(@"@TIM_END", to);
                    }


                    using (OleDbDataReader _DataReader = _Command.ExecuteReader())
                    {
                        int indexSec = _DataReader.GetOrdinal(@"sec");
                        int indexTime = _DataReader.GetOrdinal(@"tim");
                        int indexValue = _DataReader.GetOrdinal(@"value");
                        double sec = 0;
                        string value = string.Empty;
                        double valueDouble = 0;

                        double.TryParse(value, out valueDouble);

                        while (_DataReader.Read())
                        {
                            sec = _DataReader.GetDouble(indexSec);
                            DateTime time = _DataReader.GetDateTime(indexTime);
                            valueDouble = _DataReader.GetDouble(indexValue);
                            // Unlike GetHistoryDataFromDatabase, ValueString uses the invariant
                            // culture here, so 3.5 always prints as "3.5".
                            HistoryRecord newHistData = new HistoryRecord()
                            {
                                Timestamp = sec,
                                ValueDouble = valueDouble, 
                                ValueString = valueDouble.ToString(CultureInfo.InvariantCulture)
                            };

                            _HistoryData.Add(newHistData);
                        }
                    }



                }
                _Connection.Close();
            }

            return _HistoryData;
        }






        /// <summary>
        /// Marked for export under "History" through ExtDirectStack. Returns the chart series for
        /// one data point, including one record beyond each border. When maxCount is positive and
        /// exceeded, DataManipulation.ReduceByTimeline thins the series; filters and the property
        /// selection are applied after that reduction.
        /// </summary>
        [ExportMethod("History")]
        public object GetChartData(string datapointId, DateTime from, DateTime to, int maxCount, Interface.Static.Filters.FilterLink filters, List<string> properties)
        {
            ExtDirectResult result = new ExtDirectResult();
            // Any exception skips the assignments below, so the result is returned without
            // success, total or result being set here.
            try
            {
                VALTABEX.Interface.Project.Data.Live.ILiveDataPoint[] projectedItems = GetHistoryDataFromDatabase(datapointId, from, to, true).ToArray();
                if (projectedItems != null)
                {
                    // Example: 5000 records with maxCount 500 are reduced, while maxCount 0 or
                    // 5000 keeps all records.
                    if(projectedItems.Length > maxCount && maxCount > 0)
                    {
                        projectedItems = DataManipulation.ReduceByTimeline(projectedItems, from, to, maxCount);
                    }
                    IEnumerable<Dictionary<string, object>> filteredItems = projectedItems.FilterBy(filters).SelectPropertiesFromItems(properties);

                    List<object> linqResult = new List<object>(projectedItems.Length);
                    foreach (Dictionary<string, object> item in filteredItems)
                    {
                        // The cast requires the selected Timestamp entry to be a double, as
                        // HistoryRecord.Timestamp is.
                        if (item.ContainsKey("Timestamp"))
                        {
                            item["Timestamp"] = Tools.TimeFromSecSince1904((double)item["Timestamp"]);
                        }
                        linqResult.Add(item);
                    }

                    // total is the count after reduction but before filtering, so it may exceed
                    // the number of entries in result.
                    result.total = projectedItems.Length;
                    result.result = linqResult;
                    result.success = true;
                }
            }
            catch (Exception ex)
            {

            }
            return result;
        }


        /// <summary>
        /// Marked for export under "History". Serves one grid page: start is the zero-based row
        /// offset and limit is the page size, so start 50 with limit 25 returns rows 51 to 75 of
        /// the sorted range. total is the size of the whole range, taken from the count query.
        /// </summary>
        [ExportMethod("History")]
        public object GetGridDataPaged(string datapointId, DateTime from, DateTime to, int page, int start, int limit, FilterLink filters, List<Sorter> sorters, List<Grouper> groups, List<string> properties)
        {
            ExtDirectResult result = new ExtDirectResult();
            long totalCount = -1L;
            // Unlike GetChartData, exceptions from the query are not caught here and leave this
            // method.
            VALTABEX.Interface.Project.Data.Live.ILiveDataPoint[] projectedItems = GetPagedHistoryDataFromDatabase(datapointId, from, to, start, limit, out totalCount, sorters).ToArray();
            if (projectedItems != null)
            {
                IEnumerable<Dictionary<string, object>> filteredItems = projectedItems.SelectPropertiesFromItems(properties);

                List<object> linqResult = new List<object>(projectedItems.Length);
                foreach (Dictionary<string, object> item in filteredItems)
                {
                    if (item.ContainsKey("Timestamp"))
                    {
                        item["Timestamp"] = Tools.TimeFromSecSince1904((double)item["Timestamp"]);
                    }
                    linqResult.Add(item);                    
                }
                
                result.total = totalCount;
                result.result = linqResult;
                result.success = true;
            }
            return result;
        }


        /// <summary>
        /// Marked for export under "History". Writes the values of several data points in [from,
        /// to] into a semicolon-separated UTF-8 temp file and returns a download ticket and the
        /// file size instead of the data.
        /// </summary>
        [ExportMethod("History")]
        public object GetHistoryDataAsCsv(List<string> datapointIds, DateTime from, DateTime to, MetaInformation metaInformation)
        {
            ExtDirectResult result = new ExtDirectResult();

            List<VALTABEX.Interface.Project.Configuration.Data.IConfigurationDataPoint> datapoints = new List<VALTABEX.Interface.Project.Configuration.Data.IConfigurationDataPoint>();
            Dictionary<string, VALTABEX.Interface.Project.Data.Live.ILiveDataPoint[]> datapointData = new Dictionary<string, VALTABEX.Interface.Project.Data.Live.ILiveDataPoint[]>();

            // IDs not found in the configuration are dropped and get no columns.
            foreach (string datapointId in datapointIds)
            {
                VALTABEX.Interface.Project.Configuration.Data.IConfigurationDataPoint configDatapoint = _HostingProject.Configuration.DataPoints.GetDataPoint(datapointId);
                if (configDatapoint != null)
                {
                    datapoints.Add(configDatapoint);
                }
            }

            foreach (VALTABEX.Interface.Project.Configuration.Data.IConfigurationDataPoint datapoint in datapoints)
            {
                VALTABEX.Interface.Project.Data.Live.ILiveDataPoint[] rawData = null;
                // A data point whose query fails, or that has no rows, gets no entry in
                // datapointData but keeps its three columns, which then stay empty.
                try
                {
                    rawData = GetHistoryDataFromDatabase(datapoint.ID, from, to, false).ToArray();
                }
                catch(Exception ex)
                {
                }

                if (rawData != null && rawData.Length > 0)
                {
                    datapointData[datapoint.ID] = rawData;
                }
            }

            // GetTempFileName creates an empty file, which the writer then overwrites because
            // append is false; Encoding.UTF8 writes a byte order mark first.
            string tempFileName = Path.GetTempFileName();
            using (var stream = new StreamWriter(tempFileName, false, Encoding.UTF8))
            {
                StringBuilder sb = new StringBuilder();

                // rows will be equal, just ensure we have all
                int maxRows = 0;
                // Series can differ in length; the longest sets the row count, and shorter ones
                // are padded with empty cells.
                foreach (VALTABEX.Interface.Project.Data.Live.ILiveDataPoint[] values in datapointData.Values)
                {
                    if (values.Length > maxRows)
                    {
                        maxRows = values.Length;
                    }
                }

                // header
                foreach (VALTABEX.Interface.Project.Configuration.Data.IConfigurationDataPoint datapoint in datapoints)
                {
                    // Three columns per data point; for data points A and B the header reads
                    // "Timestamp (A);Timestamp UTC (A);Value (A);Timestamp (B);…".
                    sb.Append(string.Format("Timestamp ({0})", datapoint.Description)).Append(";")
                      .Append(string.Format("Timestamp UTC ({0})", datapoint.Description)).Append(";")
                      .Append(string.Format("Value ({0})", datapoint.Description)).Append(";");
                }
                // With no data points nothing is written here, and maxRows stays 0, so no rows
                // follow either.
                if (sb.Length > 0) // - last ';'
                {
                    sb.Length -= 1;
                    sb.Append("\r\n");
                }
                stream.Write(sb.ToString());
                sb.Length = 0;
                sb.Capacity = 0;

                for (int i = 0; i < maxRows; i++)
                {
                    foreach (VALTABEX.Interface.Project.Configuration.Data.IConfigurationDataPoint datapoint in datapoints)
                    {
                        // Row i holds the i-th record of each data point, matched by position and
                        // not by timestamp.
                        bool datapointValueExists = datapointData.ContainsKey(datapoint.ID) && datapointData[datapoint.ID].Length > i;
                        // The first column passes the converted time through ToLocalTime on the
                        // server, and the second prints it as converted; both use the current
                        // culture's date format.
                        string datapointTimestampLocal = datapointValueExists ? Tools.TimeFromSecSince1904(datapointData[datapoint.ID][i].Timestamp).ToLocalTime().ToString() : string.Empty;
                        string datapointTimestampUtc = datapointValueExists ? Tools.TimeFromSecSince1904(datapointData[datapoint.ID][i].Timestamp).ToString() : string.Empty;
                        string datapointValue = datapointValueExists ? datapointData[datapoint.ID][i].ValueString : string.Empty;

                        sb.Append(datapointTimestampLocal).Append(';')
                          .Append(datapointTimestampUtc).Append(';')
                          .Append(datapointValue).Append(";");
                    }

                    sb.Length -= 1;            // last ';'
                    sb.Append("\r\n");
                    stream.Write(sb.ToString());
                    sb.Length = 0;
                }
            }

            // The writer is disposed before this point, so the file is complete when the ticket
            // and its size are read. The download name comes from the server's local time, and the
            // H and s formats leave hour and second unpadded.
            string downloadTicket = metaInformation.Session.CreateFileSystemDownloadTicket(tempFileName, true, @"text/x-comma-separated-values", string.Format(@"Export_{0}.csv", DateTime.Now.ToString("yyyy-MM-dd_H-mm-s")), true);
            long downloadTicketFileSize = metaInformation.Session.GetDownloadTicket(downloadTicket).FileSize;
            // The client receives the ticket and the file size, not the CSV text.
            result.result = new
            {
                downloadTicket = downloadTicket,
                downloadFileSize = downloadTicketFileSize
            };
            result.success = true;
            return result;
        }
    }
}
