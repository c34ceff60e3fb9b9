/*
 * Keeps a history of data alarms in either a SQL Server table or a Jet database file through OLE
 * DB, and answers filtered, sorted and paged queries against it. UseMSSQLDataStore or the
 * DataStore setter opens a connection, creates the DataAlarmsHistory table when it is absent and
 * sets a ready flag; the store and SQL retrieve paths do nothing until that flag is set. AddAlarm
 * writes the alarm, updates the client cache and raises OnAddAlarm, or else forwards the call to a
 * service proxy. GetAlarms runs _RetrieveAlarms and raises OnGetAlarms. Each connection shares one
 * command object guarded by its own lock, and errors are caught and kept in _LastException instead
 * of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Diagnostics;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data;
using VALTABEX.Interface;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Events;
using VALTABEX.Interface.Project.Events.Alarm;
using VALTABEX.Interface.Internal.Communication;
using VALTABEX.Interface.Static;
using Tools = VALTABEX.Project.Extensions.Connectivity.DAE.Tools;

namespace VALTABEX.Project.Events.Alarm
{
    [Serializable]
    public partial class DataAlarmsHistory : EventCollection<IDataAlarm>, IDataAlarmsHistory 
    {
        #region Private members

        /// <summary>
        /// Path of the Jet data source; only the DataStore setter assigns it, and it ignores null
        /// or empty values.
        /// </summary>
        private string _DataStore = string.Empty;

        /// <summary>
        /// Created and opened by UseMSSQLDataStore; stays null until that call succeeds.
        /// </summary>
        private SqlConnection _sqlConnection = null;
        /// <summary>
        /// The one command reused by every SQL store and retrieve call. Its text and parameters are
        /// overwritten on each use, so it may only be touched while _SqlCommandLock is held.
        /// </summary>
        private SqlCommand _sqlCommand = null;
        /// <summary>
        /// Serialises use of _sqlCommand so that one thread's parameters are never executed with
        /// another thread's command text.
        /// </summary>
        private readonly object _SqlCommandLock = new object();
        /// <summary>
        /// Becomes true only after UseMSSQLDataStore has opened the connection and found or created
        /// the table. While it is false, the SQL store returns false and the SQL retrieve returns
        /// an empty array.
        /// </summary>
        private Boolean _SQLWithTableReady = false;

        /// <summary>
        /// Created by the DataStore setter for the Jet file; null until a non-empty path is
        /// assigned.
        /// </summary>
        private OleDbConnection _odbConnection = null;
        /// <summary>
        /// Shared OLE DB command, reused the same way as _sqlCommand and guarded by
        /// _OdbCommandLock.
        /// </summary>
        private OleDbCommand _odbCommand = null;
        private readonly object _OdbCommandLock = new object();
        /// <summary>
        /// Becomes true once the DataStore setter has found, upgraded or created the Jet table.
        /// _StoreAlarm uses it only when the SQL store is not ready.
        /// </summary>
        private Boolean _MDBWithTableReady = false;

        #endregion

        #region Internal methods
        /// <summary>
        /// Inserts one alarm row and returns true only if the insert ran without an exception.
        /// Times are stored as milliseconds since 1970 in bigint columns. Condition and State are
        /// stored as their ToString text, because _RetrieveAlarmsSQL compares Condition with
        /// bool.TrueString and parses State back with Enum.Parse, so the two forms must match.
        /// </summary>
        private Boolean _StoreAlarmSQL(IDataAlarm NewAlarm)
        {
            Boolean Result = false;

            if (_SQLWithTableReady)
            {
                // The lock covers the whole try/catch, so opening, parameter setup and execution
                // all happen under it.
                lock (_SqlCommandLock)
                try
                {
                    // Reopens the connection when it is not open. An exception thrown here is
                    // caught below and the method returns false.
                    if ((_sqlConnection != null) && (_sqlConnection.State != System.Data.ConnectionState.Open))
                        _sqlConnection.Open();

                    // Count is left out because it is an IDENTITY column filled by the server.
                    // Group is bracketed because GROUP is a reserved word in SQL.
                    _sqlCommand.CommandText = @"INSERT INTO DataAlarmsHistory(ID, TriggerTime, SourceID, Priority, Description, UserID, UserComment, ModificationTime, Condition, State, ModificationValue, AlarmVI, [Group], Instructions) VALUES(@ID, @TRIGGERTIME, @SOURCEID, @PRIORITY, @DESCRIPTION, @USERID, @USERCOMMENT, @MODIFICATIONTIME, @CONDITION, @STATE, @MODIFICATIONVALUE, @ALARMVI, @GROUP, @INSTRUCTIONS)";

                    // The shared command still holds the parameters from its previous use, so they
                    // are cleared before this call's parameters are added.
                    _sqlCommand.Parameters.Clear();
                    _sqlCommand.Parameters.AddWithValue("@ID", NewAlarm.ID);
                    // Converted to milliseconds since 1970 to fit the bigint TriggerTime column.
                    // The filters convert their bounds the same way, so comparisons stay numeric.
                    _sqlCommand.Parameters.AddWithValue("@TRIGGERTIME", Tools.TimeToMsSince1970(NewAlarm.TriggerTime));
                    _sqlCommand.Parameters.AddWithValue("@SOURCEID", NewAlarm.SourceID);
                    _sqlCommand.Parameters.AddWithValue("@PRIORITY", NewAlarm.Priority);
                    _sqlCommand.Parameters.AddWithValue("@DESCRIPTION", NewAlarm.Description);
                    _sqlCommand.Parameters.AddWithValue("@USERID", NewAlarm.UserID);
                    _sqlCommand.Parameters.AddWithValue("@USERCOMMENT", NewAlarm.UserComment);
                    _sqlCommand.Parameters.AddWithValue("@MODIFICATIONTIME", Tools.TimeToMsSince1970(NewAlarm.ModificationTime));
                    _sqlCommand.Parameters.AddWithValue("@CONDITION", NewAlarm.Condition.ToString());
                    _sqlCommand.Parameters.AddWithValue("@STATE", NewAlarm.State.ToString());
                    _sqlCommand.Parameters.AddWithValue("@MODIFICATIONVALUE", NewAlarm.ModificationValue);
                    _sqlCommand.Parameters.AddWithValue("@ALARMVI", NewAlarm.AlarmVI);
                    _sqlCommand.Parameters.AddWithValue("@GROUP", NewAlarm.Group);
                    _sqlCommand.Parameters.AddWithValue("@INSTRUCTIONS", NewAlarm.Instructions);

                    _sqlCommand.ExecuteNonQuery();

                    Result = true;
                }
                catch (Exception Ex)
                {
                    // The failure is recorded rather than thrown, and Result stays false.
                    _LastException = Ex;
                }
            }

            return (Result);
        }

        private IDataAlarm[] _RetrieveAlarmsSQL(String FilterCriteria)
        {
            List<IDataAlarm> Result = new List<IDataAlarm>();

            if (_SQLWithTableReady)
            {
                lock (_SqlCommandLock)
                try
                {
                    if ((_sqlConnection != null) && (_sqlConnection.State != System.Data.ConnectionState.Open))
                        _sqlConnection.Open();

                    _sqlCommand.CommandText = "SELECT * FROM DataAlarmsHistory";
                    _sqlCommand.Parameters.Clear();

                    // Defaults: sort by Count ascending, which is insertion order because Count is
                    // an identity column. A paging size of 0 turns paging off.
                    string SortBy = "Count";
                    Boolean bAscending = true;
                    int PagingSize = 0;
                    int PagingPage = 0;

                    // An empty string splits into a single empty element, and a null string makes
                    // Split throw, which the catch below turns into an empty result.
                    string[] Criteria = FilterCriteria.Split(new string[] { "\t" }, StringSplitOptions.None);
                    // An odd number of elements discards every criterion, not only the last one.
                    // For example, "{SourceID}\tA\t{Priority}" returns all rows in the default
                    // order.
                    if ((Criteria.Length > 0) && (Criteria.Length % 2 == 0))
                    {
                        for (int i = 0; i < Criteria.Length / 2; i++)
                        {
                            // Every filter case adds exactly one parameter and the Meta cases add
                            // none, so a parameter count of zero means no condition has been
                            // written yet. Keys that match no case are ignored.
                            string AndOrWhere = _sqlCommand.Parameters.Count == 0 ? @" WHERE" : @" AND";

                            switch (Criteria[i * 2])
                            {
                                // One leading "{" and one trailing "}" are removed from the value,
                                // so "{abc}" and "abc" both match the stored ID "abc".
                                case "{ID}":
                                    int idx = i * 2 + 1;
                                    if (Criteria[idx].StartsWith("{"))
                                    {
                                        Criteria[idx] = Criteria[idx].Substring(1);
                                    }
                                    if (Criteria[idx].EndsWith("}"))
                                    {
                                        Criteria[idx] = Criteria[idx].Substring(0, Criteria[idx].Length - 1);
                                    }

                                    _sqlCommand.CommandText += AndOrWhere + " (ID = @ID)";
                                    _sqlCommand.Parameters.AddWithValue("@ID", Criteria[idx]);
                                    break;

                                case "{TriggerTime.From}":
                                    // Convert.ToDateTime parses with the current culture, and
                                    // ToUniversalTime treats an Unspecified kind as local time
                                    // before the value becomes milliseconds since 1970. Text that
                                    // cannot be parsed throws, which ends the query with an empty
                                    // result.
                                    DateTime TriggerTimeFrom = Convert.ToDateTime(Criteria[i * 2 + 1]);
                                    TriggerTimeFrom = TriggerTimeFrom.ToUniversalTime();

                                    _sqlCommand.CommandText += AndOrWhere + " (TriggerTime >= @TRIGGERTIMEFROM)";
                                    _sqlCommand.Parameters.AddWithValue("@TRIGGERTIMEFROM", Tools.TimeToMsSince1970(TriggerTimeFrom));
                                    break;

                                case "{TriggerTime.To}":
                                    DateTime TriggerTimeTo = Convert.ToDateTime(Criteria[i * 2 + 1]);
                                    TriggerTimeTo = TriggerTimeTo.ToUniversalTime();

                                    // Both time bounds are inclusive, so a From and To pair with
                                    // the same instant matches alarms triggered at exactly that
                                    // millisecond.
                                    _sqlCommand.CommandText += AndOrWhere + " (TriggerTime <= @TRIGGERTIMETO)";
                                    _sqlCommand.Parameters.AddWithValue("@TRIGGERTIMETO", Tools.TimeToMsSince1970(TriggerTimeTo));
                                    break;

                                case "{SourceID}":
                                    _sqlCommand.CommandText += AndOrWhere + " (SourceID = @SOURCEID)";
                                    _sqlCommand.Parameters.AddWithValue("@SOURCEID", Criteria[i * 2 + 1]);
                                    break;

                                case "{Priority}":
                                    // The value is passed as text and compared with the int
                                    // Priority column.
                                    _sqlCommand.CommandText += AndOrWhere + " (Priority = @PRIORITY)";
                                    _sqlCommand.Parameters.AddWithValue("@PRIORITY", Criteria[i * 2 + 1]);
                                    break;

                                case "{Description}":
                                    // The value is wrapped in % for a substring match. Any % or _
                                    // inside the value still acts as a LIKE wildcard.
                                    _sqlCommand.CommandText += AndOrWhere + " (Description LIKE @DESCRIPTION)";
                                    _sqlCommand.Parameters.AddWithValue("@DESCRIPTION", "%" + Criteria[i * 2 + 1] + "%");
                                    break;

                                case "{UserID}":
                                    _sqlCommand.CommandText += AndOrWhere + " (UserID LIKE @USERID)";
                                    _sqlCommand.Parameters.AddWithValue("@USERID", "%" + Criteria[i * 2 + 1] + "%");
                                    break;

                                case "{UserComment}":
                                    _sqlCommand.CommandText += AndOrWhere + " (UserComment LIKE @USERCOMMENT)";
                                    _sqlCommand.Parameters.AddWithValue("@USERCOMMENT", "%" + Criteria[i * 2 + 1] + "%");
                                    break;

                                case "{ModificationTime.From}":
                                    DateTime ModificationTimeFrom = Convert.ToDateTime(Criteria[i * 2 + 1]);
                                    ModificationTimeFrom = ModificationTimeFrom.ToUniversalTime();

                                    _sqlCommand.CommandText += AndOrWhere + " (ModificationTime >= @MODIFICATIONTIMEFROM)";
                                    _sqlCommand.Parameters.AddWithValue("@MODIFICATIONTIMEFROM", Tools.TimeToMsSince1970(ModificationTimeFrom));
                                    break;

                                case "{ModificationTime.To}":
                                    DateTime ModificationTimeTo = Convert.ToDateTime(Criteria[i * 2 + 1]);
                                    ModificationTimeTo = ModificationTimeTo.ToUniversalTime();

                                    _sqlCommand.CommandText += AndOrWhere + " (ModificationTime <= @MODIFICATIONTIMETO)";
                                    _sqlCommand.Parameters.AddWithValue("@MODIFICATIONTIMETO", Tools.TimeToMsSince1970(ModificationTimeTo));
                                    break;

                                case "{Condition}":
                                    _sqlCommand.CommandText += AndOrWhere + " (Condition = @CONDITION)";
                                    _sqlCommand.Parameters.AddWithValue("@CONDITION", Criteria[i * 2 + 1]);
                                    break;

                                case "{State}":
                                    // This is a substring match, so a short value can match
                                    // several state names. {State.Not} below excludes rows the
                                    // same way.
                                    _sqlCommand.CommandText += AndOrWhere + " (State LIKE @STATE)";
                                    _sqlCommand.Parameters.AddWithValue("@STATE", "%" + Criteria[i * 2 + 1] + "%");
                                    break;

                                case "{State.Not}":
                                    _sqlCommand.CommandText += AndOrWhere + " NOT (State LIKE @STATENOT)";
                                    _sqlCommand.Parameters.AddWithValue("@STATENOT", "%" + Criteria[i * 2 + 1] + "%");
                                    break;

                                case "{ModificationValue}":
                                    _sqlCommand.CommandText += AndOrWhere + " (ModificationValue LIKE @MODIFICATIONVALUE)";
                                    _sqlCommand.Parameters.AddWithValue("@MODIFICATIONVALUE", "%" + Criteria[i * 2 + 1] + "%");
                                    break;

                                case "{AlarmVI}":
                                    _sqlCommand.CommandText += AndOrWhere + " (AlarmVI LIKE @ALARMVI)";
                                    _sqlCommand.Parameters.AddWithValue("@ALARMVI", "%" + Criteria[i * 2 + 1] + "%");
                                    break;

                                case "{Group}":
                                    _sqlCommand.CommandText += AndOrWhere + " ([Group] LIKE @GROUP)";
                                    _sqlCommand.Parameters.AddWithValue("@GROUP", "%" + Criteria[i * 2 + 1] + "%");
                                    break;

                                case "{Instructions}":
                                    _sqlCommand.CommandText += AndOrWhere + " (Instructions LIKE @INSTRUCTIONS)";
                                    _sqlCommand.Parameters.AddWithValue("@INSTRUCTIONS", "%" + Criteria[i * 2 + 1] + "%");
                                    break;

                                case "{Meta.Order.Asc}":
                                    // The value is used as a column name in ORDER BY. Asc and Desc
                                    // share SortBy, so whichever key comes last decides the
                                    // column.
                                    SortBy = Criteria[i * 2 + 1];
                                    break;

                                case "{Meta.Order.Desc}":
                                    SortBy = Criteria[i * 2 + 1];
                                    bAscending = false;
                                    break;

                                case "{Meta.Paging.Size}":
                                    // int.Parse throws on non-numeric text, which ends the query
                                    // with an empty result. A size of 0 or less leaves paging off.
                                    PagingSize = int.Parse(Criteria[i * 2 + 1]);
                                    break;

                                case "{Meta.Paging.Page}":
                                    // Pages are numbered from 0. A page beyond the last one
                                    // returns no rows.
                                    PagingPage = int.Parse(Criteria[i * 2 + 1]);
                                    break;
                            }
                        }
                    }

                    // The column name is bracket-quoted, with each "]" doubled so the whole value
                    // stays one identifier. Count is added as a second key so that rows with equal
                    // sort values keep a fixed order across pages. For example,
                    // "{Meta.Order.Desc}\tPriority" gives "ORDER BY [Priority] DESC, Count DESC".
                    _sqlCommand.CommandText += String.Format(" ORDER BY [{0}] {1}", SortBy.Replace("]", "]]"), bAscending ? "ASC" : "DESC");
                    if (SortBy != "Count")
                        _sqlCommand.CommandText += String.Format(", Count {0}", bAscending ? "ASC" : "DESC");

                    using (SqlDataReader dr = _sqlCommand.ExecuteReader())
                    {
                        // Column positions are looked up by name once, before the row loop, so
                        // they do not depend on the column order that SELECT * returns.
                        int iID = dr.GetOrdinal("ID");
                        int iTriggerTime = dr.GetOrdinal("TriggerTime");
                        int iSourceID = dr.GetOrdinal("SourceID");
                        int iDescription = dr.GetOrdinal("Description");
                        int iPriority = dr.GetOrdinal("Priority");
                        int iUserID = dr.GetOrdinal("UserID");
                        int iUserComment = dr.GetOrdinal("UserComment");
                        int iModificationTime = dr.GetOrdinal("ModificationTime");
                        int iCondition = dr.GetOrdinal("Condition");
                        int iState = dr.GetOrdinal("State");
                        int iModificationValue = dr.GetOrdinal("ModificationValue");
                        int iAlarmVI = dr.GetOrdinal("AlarmVI");
                        // GetOrdinal takes a plain column name, so Group needs no brackets here.
                        int iGroup = dr.GetOrdinal("Group");
                        int iInstructions = dr.GetOrdinal("Instructions");

                        // RowCount counts every row read, and CurrentPage is the index of the page that
                        // the current row falls in. All rows are still read after the wanted page, so
                        // RowCount ends as the total row count.
                        int RowCount = 0;
                        int CurrentPage = 0;

                        while (dr.Read())
                        {
                            if (PagingSize > 0)
                            {
                                // A new page starts at every multiple of PagingSize. With a size of
                                // 10, rows 0 to 9 are page 0 and row 10 moves CurrentPage to 1.
                                if (RowCount > 0 && RowCount % PagingSize == 0)
                                    CurrentPage++;

                                RowCount++;

                                // Rows outside the requested page are skipped, but they are still
                                // counted in RowCount.
                                if (CurrentPage != PagingPage)
                                    continue;
                            }

                            // Columns declared NOT NULL are read directly, and the four later
                            // columns map DBNull to an empty string. Condition is true only when
                            // its text equals bool.TrueString. State must be the name of an
                            // AlarmStateType member, or Enum.Parse throws and the whole result
                            // becomes empty.
                            IDataAlarm Item = new DataAlarm(
                                dr.GetString(iID),
                                Tools.TimeFromMsSince1970(dr.GetInt64(iTriggerTime)),
                                dr.GetString(iSourceID),
                                dr.GetString(iDescription),
                                dr.GetInt32(iPriority),
                                dr.GetString(iUserID),
                                dr.GetString(iUserComment),
                                Tools.TimeFromMsSince1970(dr.GetInt64(iModificationTime)),
                                dr.GetString(iCondition) == bool.TrueString,
                                (AlarmStateType)Enum.Parse(typeof(AlarmStateType), dr.GetString(iState)),
                                dr.IsDBNull(iModificationValue) ? string.Empty : dr.GetString(iModificationValue),
                                dr.IsDBNull(iAlarmVI) ? string.Empty : dr.GetString(iAlarmVI),
                                dr.IsDBNull(iGroup) ? string.Empty : dr.GetString(iGroup),
                                dr.IsDBNull(iInstructions) ? string.Empty : dr.GetString(iInstructions));

                            // With paging on, only rows of the requested page reach this line,
                            // because the others are skipped by the continue above.
                            Result.Add(Item);
                        }

                        // The reader is closed before the metrics are written. The using block
                        // disposes it as well.
                        dr.Close();

                        // The first item carries "total rows, last page index reached, requested
                        // page". For example, 25 rows with a page size of 10 and page 1 yield rows 10
                        // to 19 and "25, 2, 1". Without paging, both RowCount and CurrentPage stay at 0.
                        if (Result.Count > 0)
                            Result[0].AEMmetrics = String.Format("{0}, {1}, {2}", RowCount, CurrentPage, PagingPage);
                    }
                }
                catch (Exception Ex)
                {
                    // Rows already added before the exception are still returned in the array
                    // below.
                    _LastException = Ex;
                }
            }

            return (Result.ToArray());
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Builds a connection string with SQL Server login credentials, opens the connection,
        /// prepares the shared command, and creates the table and its indexes when they do not
        /// exist. It returns the ready flag: true only if every step succeeded, and false with
        /// _LastException set otherwise. Once it is true, _StoreAlarm uses SQL Server in preference
        /// to the Jet file.
        /// </summary>
        public Boolean UseMSSQLDataStore(String ServerInstance, String DatabaseName, String UserID, String Password)
        {
            try
            {
                System.Data.SqlClient.SqlConnectionStringBuilder ConnectionString = new System.Data.SqlClient.SqlConnectionStringBuilder();
                ConnectionString.DataSource = ServerInstance;
                // Set through the builder's keyword indexer; each value becomes part of the
                // connection string.
                ConnectionString["Initial Catalog"] = DatabaseName;
                ConnectionString["User ID"] = UserID;
                ConnectionString["Password"] = Password;

                _sqlConnection = new System.Data.SqlClient.SqlConnection(ConnectionString.ConnectionString);
                _sqlConnection.Open();

                _sqlCommand = _sqlConnection.CreateCommand();
                _sqlCommand.CommandType = System.Data.CommandType.Text;

                // Check if table DataAlarmsHistory is present
                DataTable TablesSchema = _sqlConnection.GetSchema("Tables", new string[] { DatabaseName, "dbo", "DataAlarmsHistory" });
                // The restrictions select catalog DatabaseName, schema dbo and the table name, so
                // only a table in dbo counts as present. An existing table is used as it is,
                // without checking its columns.
                if (TablesSchema.Rows.Count == 0)
                {
                    SqlCommand sqlTable = _sqlConnection.CreateCommand();
                    // Count is the clustered identity key, the two times are bigint milliseconds
                    // since 1970, and Condition and State hold the text forms written by
                    // _StoreAlarmSQL. ID allows 36 characters.
                    sqlTable.CommandText = @"CREATE TABLE [DataAlarmsHistory] ( [Count] int IDENTITY, [ID] nvarchar(36) NOT NULL, [TriggerTime] bigint NOT NULL, [SourceID] nvarchar(256) NOT NULL, [Priority] int NOT NULL, [Description] nvarchar(1024), [UserID] nvarchar(32) NOT NULL, [UserComment] nvarchar(1024), [ModificationTime] bigint NOT NULL, [Condition] nvarchar(16) NOT NULL, [State] nvarchar(32) NOT NULL, [ModificationValue] nvarchar(256), [AlarmVI] nvarchar(256), [Group] nvarchar(256), [Instructions] nvarchar(1024), CONSTRAINT [IDX_DATAALARMS_COUNT] PRIMARY KEY CLUSTERED ([Count]) )";
                    sqlTable.ExecuteNonQuery();

                    // Indexes on ID and TriggerTime support the {ID} equality filter and the
                    // trigger-time range filters.
                    sqlTable.CommandText = "CREATE INDEX [IDX_DATAALARMS_ID] ON [DataAlarmsHistory]([ID])";
                    sqlTable.ExecuteNonQuery();

                    sqlTable.CommandText = "CREATE INDEX [IDX_DATAALARMS_TRIGGERTIME] ON [DataAlarmsHistory]([TriggerTime])";
                    sqlTable.ExecuteNonQuery();
                }

                // Reached only when nothing above threw, including the table creation.
                _SQLWithTableReady = true;
            }
            catch (Exception Ex)
            {
                _LastException = Ex;
                _SQLWithTableReady = false;
            }

            return (_SQLWithTableReady);
        }
        #endregion

        public DataAlarmsHistory()
        {
            // Sets the inherited multicast address to a fixed group and port for every new
            // instance.
            _MulticastAddress = "225.5.5.20:80";
        }

        /// <summary>
        /// Only base-class state is restored. Connections, commands and ready flags keep their
        /// initial values, so a deserialised instance needs UseMSSQLDataStore or DataStore again
        /// before it can store anything.
        /// </summary>
        internal DataAlarmsHistory(SerializationInfo FieldData, StreamingContext Context) : base(FieldData, Context)
        {
            try
            {}
            catch (Exception Ex)
            {
                // A failure is logged as a warning instead of being rethrown.
                DebugEngine.CreateLogEntry("Error while deserializing object of type " + GetType().FullName + ", .NET exception raised: " + Ex.Message, EventLogEntryType.Warning);
            }
        }

        /// <summary>
        /// Sets System.Runtime.Serialization.SerializationInfo with all needed information about object.
        /// </summary>
        /// <param name="FieldData"></param>
        /// <param name="Context"></param>
        public new void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
        {
            // Writes only base-class data, which matches the deserialization constructor reading
            // nothing of its own.
            base.GetObjectData(FieldData, Context);
        }

        /// <summary>
        /// Chooses the store in a fixed order: SQL Server when it is ready, otherwise the Jet file
        /// when it is ready, otherwise nothing is written and the result is false.
        /// </summary>
        private Boolean _StoreAlarm(IDataAlarm NewAlarm)
        {
            Boolean Result = false;

            if (_SQLWithTableReady)
            {
                return (_StoreAlarmSQL(NewAlarm));
            }
            else
            {
                if (_MDBWithTableReady)
                {
                    // As in the SQL path, the lock covers the whole try/catch around the shared
                    // OLE DB command.
                    lock (_OdbCommandLock)
                    try
                    {
                        if ((_odbConnection != null) && (_odbConnection.State != System.Data.ConnectionState.Open))
                            _odbConnection.Open();

                        // The OLE DB provider binds parameters by position rather than by name, so
                        // the Add calls below must stay in the same order as this VALUES list.
                        _odbCommand.CommandText = @"INSERT INTO DataAlarmsHistory(ID, TriggerTime, SourceID, Priority, Description, UserID, UserComment, ModificationTime, Condition, State, ModificationValue, AlarmVI, [Group], Instructions) VALUES(@ID, @TRIGGERTIME, @SOURCEID, @PRIORITY, @DESCRIPTION, @USERID, @USERCOMMENT, @MODIFICATIONTIME, @CONDITION, @STATE, @MODIFICATIONVALUE, @ALARMVI, @GROUP, @INSTRUCTIONS)";

                        _odbCommand.Parameters.Clear();
                        _odbCommand.Parameters.AddWithValue("@ID", NewAlarm.ID);
                        // Passed as DateTime.ToString text rather than milliseconds since 1970,
                        // because the Jet table declares TriggerTime and ModificationTime as
                        // DATETIME.
                        _odbCommand.Parameters.AddWithValue("@TRIGGERTIME", NewAlarm.TriggerTime.ToString());
                        _odbCommand.Parameters.AddWithValue("@SOURCEID", NewAlarm.SourceID);
                        _odbCommand.Parameters.AddWithValue("@PRIORITY", NewAlarm.Priority);
                        _odbCommand.Parameters.AddWithValue("@DESCRIPTION", NewAlarm.Description);
                        _odbCommand.Parameters.AddWithValue("@USERID", NewAlarm.UserID);
                        _odbCommand.Parameters.AddWithValue("@USERCOMMENT", NewAlarm.UserComment);
                        _odbCommand.Parameters.AddWithValue("@MODIFICATIONTIME", NewAlarm.ModificationTime.ToString());
                        _odbCommand.Parameters.AddWithValue("@CONDITION", NewAlarm.Condition.ToString());
                        _odbCommand.Parameters.AddWithValue("@STATE", NewAlarm.State.ToString());
                        _odbCommand.Parameters.AddWithValue("@MODIFICATIONVALUE", NewAlarm.ModificationValue);
                        _odbCommand.Parameters.AddWithValue("@ALARMVI", NewAlarm.AlarmVI);
                        _odbCommand.Parameters.AddWithValue("@GROUP", NewAlarm.Group);
                        _odbCommand.Parameters.AddWithValue("@INSTRUCTIONS", NewAlarm.Instructions);

                        _odbCommand.ExecuteNonQuery();

                        Result = true;
                    }
                    catch (Exception Ex)
                    {
                        // The failure is recorded, and false is returned below.
                        _LastException = Ex;
                    }
                }

                return (Result);
            }
        }

        /// <summary>
        /// Assigning a non-empty path opens a Jet connection through the Jet 4.0 OLE DB provider
        /// and prepares the table. A missing table is created. An existing table with 11 columns
        /// gets four columns added. Any other existing table is used as it is. Null or empty values
        /// are ignored and leave everything unchanged. Any exception clears the Jet ready flag.
        /// </summary>
        public String DataStore
        {
            get
            {
                return (_DataStore);
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    // The path is stored before the connection is tried, so DataStore returns it
                    // even if opening the file fails.
                    _DataStore = value;

                    try
                    {
                        System.Data.OleDb.OleDbConnectionStringBuilder ConnectionString = new System.Data.OleDb.OleDbConnectionStringBuilder();
                        ConnectionString.Provider = @"Microsoft.Jet.Oledb.4.0";
                        ConnectionString.DataSource = _DataStore;

                        _odbConnection = new System.Data.OleDb.OleDbConnection(ConnectionString.ConnectionString);
                        if ((_odbConnection != null) && (_odbConnection.State != System.Data.ConnectionState.Open))
                            _odbConnection.Open();

                        _odbCommand = _odbConnection.CreateCommand();
                        _odbCommand.CommandType = System.Data.CommandType.Text;

                        // Check if table DataAlarmsHistory is present
                        DataTable TablesSchema = _odbConnection.GetOleDbSchemaTable(System.Data.OleDb.OleDbSchemaGuid.Tables, new object[] { null, null, "DataAlarmsHistory", "TABLE" });
                        // The restrictions select user tables (type "TABLE") named
                        // DataAlarmsHistory.
                        if (TablesSchema.Rows.Count > 0)
                        {
                            DataTable ColumnsSchema = _odbConnection.GetOleDbSchemaTable(System.Data.OleDb.OleDbSchemaGuid.Columns, new object[] { null, null, "DataAlarmsHistory", null });
                            // The 11 columns are Count through State. Adding ModificationValue,
                            // AlarmVI, Group and Instructions brings the table to the 15 columns
                            // of the CREATE TABLE below.
                            if (ColumnsSchema.Rows.Count == 11)
                            {
                                _odbCommand.CommandText = @"ALTER TABLE [DataAlarmsHistory] ADD COLUMN [ModificationValue] STRING;";
                                _odbCommand.ExecuteNonQuery();

                                _odbCommand.CommandText = @"ALTER TABLE [DataAlarmsHistory] ADD COLUMN [AlarmVI] STRING;";
                                _odbCommand.ExecuteNonQuery();

                                _odbCommand.CommandText = @"ALTER TABLE [DataAlarmsHistory] ADD COLUMN [Group] STRING;";
                                _odbCommand.ExecuteNonQuery();

                                _odbCommand.CommandText = @"ALTER TABLE [DataAlarmsHistory] ADD COLUMN [Instructions] STRING;";
                                _odbCommand.ExecuteNonQuery();
                            }

                            // Set for any existing table, whatever its column count after the
                            // check above.
                            _MDBWithTableReady = true;
                        }
                        else
                        {
                            // In the Jet layout ID is a GUID, the two times are DATETIME, and only
                            // SourceID gets an extra index.
                            _odbCommand.CommandText = @"CREATE TABLE [DataAlarmsHistory] ( [Count] INTEGER IDENTITY, [ID] GUID NOT NULL, [TriggerTime] DATETIME NOT NULL, [SourceID] STRING NOT NULL, [Priority] INTEGER, [Description] STRING, [UserID] STRING, [UserComment] STRING, [ModificationTime] DATETIME NOT NULL, [Condition] STRING NOT NULL, [State] STRING NOT NULL, [ModificationValue] STRING, [AlarmVI] STRING, [Group] STRING, [Instructions] STRING, CONSTRAINT [IndexOfCount] PRIMARY KEY ([Count]) )";
                            _odbCommand.ExecuteNonQuery();

                            _odbCommand.CommandText = "CREATE INDEX [IndexOfSourceID] ON [DataAlarmsHistory]([SourceID])";
                            _odbCommand.ExecuteNonQuery();

                            _MDBWithTableReady = true;
                        }
                    }
                    catch (Exception Ex)
                    {
                        _LastException = Ex;
                        // A failed setup also disables a Jet store that was ready before this
                        // assignment.
                        _MDBWithTableReady = false;
                    }
                }
            }
        }

        #region Events
        public event DataAlarmsEvent OnAddAlarm;
        /// <summary>
        /// When the client cache is kept, the alarm is added to _Items under its ID, and any
        /// exception from that add is recorded without stopping the event. Handlers run even when
        /// AddedAlarm is null; only the cache step skips it.
        /// </summary>
        public void RaiseOnAddAlarm(IDataAlarm AddedAlarm)
        {
            if ((_MaintainClientCache) && (AddedAlarm != null))
            {
                try
                {
                    _Items.Add(AddedAlarm.ID, AddedAlarm);
                }
                catch (Exception Ex)
                {
                    _LastException = Ex;
                }
            }

            // Handlers are copied to a local first, so a subscriber that detaches between the
            // check and the call cannot cause a null invoke.
            DataAlarmsEvent Handler = OnAddAlarm;
            if (Handler != null)
                Handler(this, new DataAlarmsEventArgs(AddedAlarm));
        }

        public event DataAlarmsEvent OnGetAlarms;
        /// <summary>
        /// When the client cache is kept, each returned alarm replaces the cached entry with the
        /// same ID or is added as a new one. A failing item is recorded and the loop continues with
        /// the rest.
        /// </summary>
        public void RaiseOnGetAlarms(IDataAlarm[] GotAlarms, IMethodMetadata Metadata)
        {
            if ((_MaintainClientCache) && (GotAlarms != null) && (GotAlarms.Length > 0))
            {
                foreach (IDataAlarm Item in GotAlarms)
                {
                    try
                    {
                        if (_Items.ContainsKey(Item.ID))
                        {
                            _Items[Item.ID] = Item;
                        }
                        else
                        {
                            _Items.Add(Item.ID, Item);
                        }
                    }
                    catch (Exception Ex)
                    {
                        _LastException = Ex;
                    }
                }
            }

            DataAlarmsEvent Handler = OnGetAlarms;
            if (Handler != null)
                Handler(this, new DataAlarmsEventArgs(GotAlarms, Metadata));
        }
        #endregion

        #region Service methods

        /// <summary>
        /// ClientID is rejected only when it is exactly empty; null is passed through. Locally the
        /// alarm is stored, cached and raised, and returned even if _StoreAlarm wrote nothing. With
        /// a service proxy the call is forwarded and null is returned right away.
        /// </summary>
        public IDataAlarm AddAlarm(IDataAlarm NewAlarm, String ClientID)
        {
            if (NewAlarm == null)
            {
                _LastException = new Exception("The AddAlarm method call contained invalid parameters: NewAlarm null reference.");
                return (null);
            }
            else if (ClientID == "")
            {
                _LastException = new Exception("The AddAlarm method call contained invalid parameters: ClientID must not be empty.");
                return (null);
            }
            else
            {
                try
                {
                    if (_ServiceProxy == null)
                    {
                        _StoreAlarm(NewAlarm);
                        RaiseOnAddAlarm(NewAlarm);
                        // The result is broadcast only when the call came from this instance's own
                        // ID and a service stub exists.
                        if ((ClientID == _ID) && (_ServiceStub != null)) _ServiceStub.BroadcastFunctionResult("AddAlarm", NewAlarm);
                        return (NewAlarm);
                    }
                    else
                    {
                        _ServiceProxy.ForwardFunctionCall("AddAlarm", new object[] { NewAlarm, ClientID });
                        return (null);
                    }
                }
                catch (Exception Ex)
                {
                    _LastException = Ex;
                    return (null);
                }
            }
        }

        /// <summary>
        /// Uses this instance's own _ID as the client, which also enables the broadcast in the
        /// overload above.
        /// </summary>
        public IDataAlarm AddAlarm(IDataAlarm NewAlarm)
        {
            return (AddAlarm(NewAlarm, _ID));
        }

        /// <summary>
        /// Returns a list of dataAlarms
        /// </summary>
        /// <param name="FilterCriteria">Filter criteria to be used when retrieving a dataAlarms</param>
        /// <param name="ClientID">The ID of the client requesting the method</param>
        /// <param name="Metadata">Method Metadata</param>
        /// <returns>Returns (dataAlarms) if the operation is successful, else returns (null)</returns>
        public IDataAlarm[] GetAlarms(String FilterCriteria, String ClientID, ref IMethodMetadata Metadata)
        {
            // A query runs locally when there is no service proxy or when the client cache is
            // kept. Metadata.MethodResult gets the number of alarms returned, or -1 when the call
            // is forwarded or an exception occurs. An empty ClientID is reported through Metadata
            // rather than _LastException.
            if (ClientID == "")
            {
                Metadata.AddMethodError("ClientID must not be empty.", GetType().FullName, MethodErrorType.InvalidArgument, null);
                return (null);
            }
            else
            {
                try
                {
                    if ((_ServiceProxy == null) || _MaintainClientCache)
                    {
                        IDataAlarm[] Alarms = _RetrieveAlarms(FilterCriteria);

                        Metadata.MethodResult = Alarms.Length;

                        // OnGetAlarms is raised for this instance's own calls, or for any client
                        // when _RaiseClientInfoEvents is set.
                        if ((ClientID == _ID) || _RaiseClientInfoEvents) RaiseOnGetAlarms(Alarms, Metadata);

                        return (Alarms);
                    }
                    else
                    {
                        // Metadata is forwarded along with the query, and null is returned at
                        // once.
                        _ServiceProxy.ForwardFunctionCall("GetAlarms", new object[] { FilterCriteria, ClientID, Metadata }, true);
                        Metadata.MethodResult = -1;
                        return (null);
                    }
                }
                catch (Exception Ex)
                {
                    Metadata.AddMethodException(Ex);
                    Metadata.MethodResult = -1;
                    return (null);
                }
            }
        }

        /// <summary>
        /// Asynchronously returns a list of alarms
        /// </summary>
        /// <param name="FilterCriteria">Filter criteria to be used when retrieving a alarms</param>
        /// <param name="ClientID">The ID of the client requesting the method</param>
        /// <param name="Metadata">Method Metadata</param>
        public void GetAlarmsAsync(String FilterCriteria, String ClientID, ref IMethodMetadata Metadata)
        {
            // Runs synchronously on the caller's thread and discards the returned array. Its
            // result reaches the caller only through OnGetAlarms, under the same conditions as
            // GetAlarms.
            GetAlarms(FilterCriteria, ClientID, ref Metadata);
        }

        /// <summary>
        /// Returns a list of alarms
        /// </summary>
        /// <param name="FilterCriteria">Filter criteria to be used when retrieving a alarms</param>
        /// <param name="Metadata">Method Metadata</param>
        /// <returns>Returns (dataAlarms) if the operation is successful, else returns (null)</returns>
        public IDataAlarm[] GetAlarms(String FilterCriteria, ref IMethodMetadata Metadata)
        {
            // Uses this instance's _ID, so OnGetAlarms is always raised for local queries.
            return (GetAlarms(FilterCriteria, _ID, ref Metadata));
        }

        /// <summary>
        /// Asynchronously returns a list of alarms
        /// </summary>
        /// <param name="FilterCriteria">Filter criteria to be used when retrieving a alarms</param>
        /// <param name="Metadata">Method Metadata</param>
        public void GetAlarmsAsync(String FilterCriteria, ref IMethodMetadata Metadata)
        {
            // Synchronous, like the other Async overloads; results arrive only through
            // OnGetAlarms.
            GetAlarms(FilterCriteria, ref Metadata);
        }

        /// <summary>
        /// Returns a list of alarms
        /// </summary>
        /// <param name="Metadata">Method Metadata</param>
        /// <returns>Returns (dataAlarms) if the operation is successful, else returns (null)</returns>
        public IDataAlarm[] GetAlarms(ref IMethodMetadata Metadata)
        {
            // An empty filter splits into one element, so no criteria apply and all rows are
            // returned in Count order without paging.
            return (GetAlarms(String.Empty, _ID, ref Metadata));
        }

        /// <summary>
        /// Asynchronously returns a list of alarms
        /// </summary>
        /// <param name="Metadata">Method Metadata</param>
        public void GetAlarmsAsync(ref IMethodMetadata Metadata)
        {
            // Delegates to the unfiltered GetAlarms and drops its return value.
            GetAlarms(ref Metadata);
        }

        /// <summary>
        /// Returns a list of alarms
        /// </summary>
        /// <param name="FilterCriteria">Filter criteria to be used when retrieving a alarms</param>
        /// <param name="ClientID">The ID of the client requesting the method</param>
        /// <returns>Returns (dataAlarms) if the operation is successful, else returns (null)</returns>
        public IDataAlarm[] GetAlarms(String FilterCriteria, String ClientID)
        {
            // A fresh metadata object is created and then discarded, so errors and the
            // MethodResult count are not visible to the caller.
            IMethodMetadata Metadata = new MethodMetadata();
            return (GetAlarms(FilterCriteria, ClientID, ref Metadata));
        }

        /// <summary>
        /// Asynchronously returns a list of alarms
        /// </summary>
        /// <param name="FilterCriteria">Filter criteria to be used when retrieving a alarms</param>
        /// <param name="ClientID">The ID of the client requesting the method</param>
        public void GetAlarmsAsync(String FilterCriteria, String ClientID)
        {
            // The returned array is dropped, so only OnGetAlarms delivers the alarms.
            GetAlarms(FilterCriteria, ClientID);
        }

        /// <summary>
        /// Returns a list of alarms
        /// </summary>
        /// <param name="FilterCriteria">Filter criteria to be used when retrieving a alarms</param>
        /// <returns>Returns (dataAlarms) if the operation is successful, else returns (null)</returns>
        public IDataAlarm[] GetAlarms(String FilterCriteria)
        {
            // Like the overload above, but with this instance's _ID as the client, so OnGetAlarms
            // is raised.
            IMethodMetadata Metadata = new MethodMetadata();
            return (GetAlarms(FilterCriteria, _ID, ref Metadata));
        }

        /// <summary>
        /// Asynchronously returns a list of alarms
        /// </summary>
        /// <param name="FilterCriteria">Filter criteria to be used when retrieving a alarms</param>
        public void GetAlarmsAsync(String FilterCriteria)
        {
            // Delegates to GetAlarms(FilterCriteria) and drops its return value.
            GetAlarms(FilterCriteria);
        }

        /// <summary>
        /// Returns a list of alarms
        /// </summary>
        /// <returns>Returns (dataAlarms) if the operation is successful, else returns (null)</returns>
        public IDataAlarm[] GetAlarms()
        {
            IMethodMetadata Metadata = new MethodMetadata();
            // Unfiltered query as this instance, with a throwaway metadata object.
            return (GetAlarms(String.Empty, _ID, ref Metadata));
        }

        /// <summary>
        /// Asynchronously returns a list of alarms
        /// </summary>
        public void GetAlarmsAsync()
        {
            // Runs the unfiltered query synchronously; the alarms reach callers through
            // OnGetAlarms.
            GetAlarms();
        }
        #endregion
    }
}
