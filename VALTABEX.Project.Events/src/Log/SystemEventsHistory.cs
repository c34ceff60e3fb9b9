/*
 * Persists system events to a historical table in either SQL Server or an Access .mdb file, reads
 * them back using a tab-separated filter string, and writes a monthly tab-delimited text logbook.
 * UseMSSQLDataStore or the DataStore setter must run first. Each opens a shared connection and
 * command, creates the SystemEventsHistory table if it is absent, and sets the ready flag that the
 * store and retrieve methods check. AddEvent and GetEvents either act locally, storing or querying
 * and then raising OnAddEvent or OnGetEvents, which also update the client cache, or forward the
 * call through the service proxy and return null. Most failures are kept in _LastException rather
 * than thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using VALTABEX.Interface;
using VALTABEX.Interface.Project.Events;
using VALTABEX.Interface.Project.Events.Log;
using VALTABEX.Interface.Static;
using Tools = VALTABEX.Project.Extensions.Connectivity.DAE.Tools;

namespace VALTABEX.Project.Events.Log
{
    #region SystemEventsHistory

    /// <summary>Implements an event collection type for storing system events in a historical database.</summary>
    [Serializable()]
    public partial class SystemEventsHistory : EventCollection<ISystemEvent>, ISystemEventsHistory, ISerializable
    {
        #region Members

        /// <summary>
        /// Connection and command shared by every SQL Server call. UseMSSQLDataStore creates and
        /// opens them, and they are reused under _SqlCommandLock so that only one query or insert
        /// uses them at a time.
        /// </summary>
        SqlConnection _sqlConnection = null;
        SqlCommand _sqlCommand = null;
        /// <summary>
        /// Set only after UseMSSQLDataStore has opened the connection and found or created the
        /// table. While it is false, the SQL store and retrieve methods do nothing and return false
        /// or an empty array. It also gives SQL Server precedence over the .mdb store in
        /// _StoreEvent.
        /// </summary>
        bool _SQLWithTableReady = false;
        readonly object _SqlCommandLock = new object();

        /// <summary>
        /// Connection and command for the .mdb store. The DataStore setter sets them up, and
        /// _StoreEvent uses them under _OdbCommandLock.
        /// </summary>
        OleDbConnection _odbConnection = null;
        OleDbCommand _odbCommand = null;
        readonly object _OdbCommandLock = new object();
        /// <summary>
        /// True once the .mdb table exists. _StoreEvent consults it only when _SQLWithTableReady is
        /// false.
        /// </summary>
        bool _MDBWithTableReady = false;

        #endregion
        #region Auxiliary members

        /// <summary>
        /// Inserts one event as a row of SystemEventsHistory and returns true only if the insert
        /// ran. When the SQL store is not ready it returns false without touching the database. On
        /// any error it records the exception in _LastException and returns false.
        /// </summary>
        bool _StoreEventSQL(ISystemEvent NewEvent)
        {
            bool TaskResult = false;
            if (_SQLWithTableReady)
            {
                // The lock covers the whole try block, so reopening the connection, rewriting
                // CommandText and refilling the shared parameter list cannot interleave with
                // another thread's query on the same command.
                lock (_SqlCommandLock)
                try
                {
                    // The shared connection may have been closed since setup, so it is reopened
                    // before use. This shared command is synchronised across threads.
                    if (_sqlConnection != null && _sqlConnection.State != ConnectionState.Open) _sqlConnection.Open();

                    // The Count identity column is left out so that the server assigns it. That
                    // value later serves as the default ordering in _RetrieveEventsSQL.
                    _sqlCommand.CommandText = "INSERT INTO SystemEventsHistory(ID, CreationTime, EventContext, Reference, SourceID, SourceDetail, OperatorID, OperatorDetail) " +
                        "VALUES(@ID, @CREATIONTIME, @EVENTCONTEXT, @REFERENCE, @SOURCEID, @SOURCEDETAIL, @OPERATORID, @OPERATORDETAIL)";

                    // Parameters from the previous use of the shared command must be cleared, or
                    // adding @ID again would duplicate the name.
                    _sqlCommand.Parameters.Clear();
                    _sqlCommand.Parameters.AddWithValue("@ID", NewEvent.ID);
                    // CreationTime is stored as the number returned by Tools.TimeToMsSince1970 in
                    // the bigint column and is read back with Tools.TimeFromMsSince1970. The range
                    // filters convert their bounds the same way, so comparisons happen on these
                    // numbers.
                    _sqlCommand.Parameters.AddWithValue("@CREATIONTIME", Tools.TimeToMsSince1970(NewEvent.CreationTime));
                    // The enum is stored by its name, and _RetrieveEventsSQL turns it back with
                    // Enum.Parse, so a stored name that is no longer a SystemEventContext member
                    // makes that row fail to load.
                    _sqlCommand.Parameters.AddWithValue("@EVENTCONTEXT", NewEvent.EventContext.ToString());
                    _sqlCommand.Parameters.AddWithValue("@REFERENCE", NewEvent.Reference);
                    _sqlCommand.Parameters.AddWithValue("@SOURCEID", NewEvent.SourceID);
                    _sqlCommand.Parameters.AddWithValue("@SOURCEDETAIL", NewEvent.SourceDetail);
                    _sqlCommand.Parameters.AddWithValue("@OPERATORID", NewEvent.OperatorID);
                    _sqlCommand.Parameters.AddWithValue("@OPERATORDETAIL", NewEvent.OperatorDetail);

                    _sqlCommand.ExecuteNonQuery();

                    TaskResult = true;
                }
                catch(Exception Exc)
                {
                    _LastException = Exc;
                }
            }
            return TaskResult;
        }
        /// <summary>
        /// Builds a SELECT from the filter string, runs it and turns each row into a SystemEvent,
        /// applying paging on the client side by skipping rows. Returns an empty array when the SQL
        /// store is not ready. If an exception occurs mid-read, the events built so far are still
        /// returned and the exception is kept in _LastException.
        /// </summary>
        ISystemEvent[] _RetrieveEventsSQL(String FilterCriteria)
        {
            List<ISystemEvent> Events = new List<ISystemEvent>();
            if (_SQLWithTableReady)
            {
                lock (_SqlCommandLock)
                try
                {
                    if (_sqlConnection != null && _sqlConnection.State != ConnectionState.Open) _sqlConnection.Open();

                    _sqlCommand.CommandText = "SELECT * FROM SystemEventsHistory";
                    _sqlCommand.Parameters.Clear();
                    // The defaults sort ascending by the identity column Count, which is insertion
                    // order, and apply no paging while the size stays 0.
                    String MetaOrderColumn = "Count";
                    Boolean MetaOrderDirection = true;
                    int MetaPagingSize = 0;
                    int MetaPagingPage = 0;

                    // Segments alternate key and value. An empty string splits into one segment,
                    // so the odd-count check below skips filtering and every row is selected. Any
                    // odd count, such as a key without a value, likewise drops all filters,
                    // including ordering and paging.
                    string[] FilterSegments = FilterCriteria.Split(new string[] {"\t"}, StringSplitOptions.None);
                    // Process all filter parameters
                    if (FilterSegments.Length > 0 && FilterSegments.Length % 2 == 0)
                    {
                        for (int i = 0; i < (FilterSegments.Length / 2); i++)
                        {
                            // Meta keys add no parameter, so the parameter count tells whether a
                            // WHERE clause has been started. For example, {Meta.Paging.Size}
                            // followed by {SourceID} gives " WHERE (SourceID = @SOURCEID)".
                            string KeyWord = _sqlCommand.Parameters.Count == 0 ? " WHERE" : " AND";

                            // Unknown keys fall through the switch and are ignored. A key given
                            // twice adds a second parameter of the same name, which SQL Server
                            // rejects when the command runs, leaving an empty result and the error
                            // in _LastException.
                            switch (FilterSegments[i * 2])
                            {
                                case "{ID}":
                                    {
                                        int ValueIndex = (i * 2)+1;
                                        // Braces around the ID value are optional: "{abc}" and
                                        // "abc" both match a stored ID of "abc".
                                        if (FilterSegments[ValueIndex].StartsWith("{"))
                                        {
                                            FilterSegments[ValueIndex] = FilterSegments[ValueIndex].Substring(1);
                                        }
                                        if (FilterSegments[ValueIndex].EndsWith("}"))
                                        {
                                            FilterSegments[ValueIndex] = FilterSegments[ValueIndex].Substring(0, FilterSegments[ValueIndex].Length - 1);
                                        }
                                        _sqlCommand.CommandText += String.Format("{0} (ID = @ID)", KeyWord);
                                        _sqlCommand.Parameters.AddWithValue("@ID", FilterSegments[ValueIndex]);
                                    }
                                    break;
                                case "{CreationTime.From}":
                                    {
                                        // DateTime.Parse follows the current culture and throws on
                                        // text it cannot read, which ends the query with an empty
                                        // result. ToUniversalTime treats a value without a zone as
                                        // local time before it is converted for comparison.
                                        DateTime FilterUtcDateTime = DateTime.Parse(FilterSegments[(i * 2) + 1]);
                                        FilterUtcDateTime = FilterUtcDateTime.ToUniversalTime();
                                        _sqlCommand.CommandText += String.Format("{0} (CreationTime >= @CREATIONTIMEFROM)", KeyWord);
                                        _sqlCommand.Parameters.AddWithValue("@CREATIONTIMEFROM", Tools.TimeToMsSince1970(FilterUtcDateTime));
                                    }
                                    break;
                                // The upper bound is inclusive like the lower one, so setting From
                                // and To to the same instant selects events at exactly that time.
                                case "{CreationTime.To}":
                                    {
                                        DateTime FilterUtcDateTime = DateTime.Parse(FilterSegments[(i * 2) + 1]);
                                        FilterUtcDateTime = FilterUtcDateTime.ToUniversalTime();
                                        _sqlCommand.CommandText += String.Format("{0} (CreationTime <= @CREATIONTIMETO)", KeyWord);
                                        _sqlCommand.Parameters.AddWithValue("@CREATIONTIMETO", Tools.TimeToMsSince1970(FilterUtcDateTime));
                                    }
                                    break;
                                case "{EventContext}":
                                    _sqlCommand.CommandText += String.Format("{0} (EventContext = @EVENTCONTEXT)", KeyWord);
                                    _sqlCommand.Parameters.AddWithValue("@EVENTCONTEXT", FilterSegments[(i * 2) + 1]);
                                    break;
                                case "{Reference}":
                                    _sqlCommand.CommandText += String.Format("{0} (Reference = @REFERENCE)", KeyWord);
                                    _sqlCommand.Parameters.AddWithValue("@REFERENCE", FilterSegments[(i * 2) + 1]);
                                    break;
                                case "{SourceID}":
                                    _sqlCommand.CommandText += String.Format("{0} (SourceID = @SOURCEID)", KeyWord);
                                    _sqlCommand.Parameters.AddWithValue("@SOURCEID", FilterSegments[(i * 2) + 1]);
                                    break;
                                case "{SourceDetail}":
                                    // SourceDetail and OperatorDetail match as substrings because
                                    // the value is wrapped in % wildcards. Any % or _ inside the
                                    // value also acts as a wildcard.
                                    _sqlCommand.CommandText += String.Format("{0} (SourceDetail LIKE @SOURCEDETAIL)", KeyWord);
                                    _sqlCommand.Parameters.AddWithValue("@SOURCEDETAIL", "%" + FilterSegments[(i * 2) + 1] + "%");
                                    break;
                                case "{OperatorID}":
                                    _sqlCommand.CommandText += String.Format("{0} (OperatorID = @OPERATORID)", KeyWord);
                                    _sqlCommand.Parameters.AddWithValue("@OPERATORID", FilterSegments[(i * 2) + 1]);
                                    break;
                                case "{OperatorDetail}":
                                    _sqlCommand.CommandText += String.Format("{0} (OperatorDetail LIKE @OPERATORDETAIL)", KeyWord);
                                    _sqlCommand.Parameters.AddWithValue("@OPERATORDETAIL", "%" + FilterSegments[(i * 2) + 1] + "%");
                                    break;
                                // The ordering keys only name the column, and the last one given
                                // wins. A Desc followed by an Asc still sorts descending, because
                                // Asc never resets the direction.
                                case "{Meta.Order.Asc}":
                                    MetaOrderColumn = FilterSegments[(i * 2) + 1];
                                    break;
                                case "{Meta.Order.Desc}":
                                    MetaOrderColumn = FilterSegments[(i * 2) + 1];
                                    MetaOrderDirection = false;
                                    break;
                                case "{Meta.Paging.Size}":
                                    // int.Parse throws on non-numeric text, which aborts the whole
                                    // query with an empty result. Page numbers start at 0.
                                    MetaPagingSize = int.Parse (FilterSegments[(i * 2) + 1]);
                                    break;
                                case "{Meta.Paging.Page}":
                                    MetaPagingPage = int.Parse(FilterSegments[(i * 2) + 1]);
                                    break;
                            }
                        }
                    }
                    // Accept only known column names for ordering
                    string[] OrderableColumns = new string[] { "Count", "ID", "CreationTime", "EventContext", "Reference", "SourceID", "SourceDetail", "OperatorID", "OperatorDetail" };
                    // The column name is spliced into the SQL text, so it is checked against the
                    // table's columns and anything else falls back to Count. The check ignores
                    // case, and the name is then used as given, e.g. "creationtime".
                    if (!OrderableColumns.Any(Column => Column.Equals(MetaOrderColumn, StringComparison.OrdinalIgnoreCase))) MetaOrderColumn = "Count";
                    _sqlCommand.CommandText += String.Format(" ORDER BY {0} {1}", MetaOrderColumn, MetaOrderDirection ? "ASC" : "DESC");
                    // Count is appended as a tiebreaker so that rows with equal values in the
                    // chosen column keep a stable order across pages.
                    if (MetaOrderColumn != "Count") _sqlCommand.CommandText += String.Format(", Count {0}", MetaOrderDirection ? "ASC" : "DESC");
                    using (SqlDataReader reader = _sqlCommand.ExecuteReader())
                    {

                        // Column ordinals are resolved once before the loop rather than on every
                        // row.
                        int ID_COL = reader.GetOrdinal("ID");
                        int CREATIONTIME_COL = reader.GetOrdinal("CreationTime");
                        int EVENTCONTEXT_COL = reader.GetOrdinal("EventContext");
                        int REFERENCE_COL = reader.GetOrdinal("Reference");
                        int SOURCEID_COL = reader.GetOrdinal("SourceID");
                        int SOURCEDETAIL_COL = reader.GetOrdinal("SourceDetail");
                        int OPERATORID_COL = reader.GetOrdinal("OperatorID");
                        int OPERATORDETAIL_COL = reader.GetOrdinal("OperatorDetail");
                        int PagedPage = 0;
                        int PagedRowCount = 0;
                        while (reader.Read())
                        {
                            // Paging counts every row the query returns and keeps only those on
                            // the requested page. With size 10 and page 1, rows 1 to 10 fall on
                            // page 0. At the eleventh row PagedRowCount is 10, so PagedPage
                            // becomes 1, and rows 11 to 20 are kept. Later rows are still read and
                            // counted but skipped.
                            if (MetaPagingSize > 0)
                            {
                                if (PagedRowCount > 0 && PagedRowCount % MetaPagingSize == 0) PagedPage++;
                                PagedRowCount++;
                                if (PagedPage != MetaPagingPage) continue;
                            }
                            // The internal constructor marks the read time as UTC. A NULL in any
                            // string column, or an EventContext name that Enum.Parse does not
                            // know, throws here and ends the loop with the events read so far.
                            ISystemEvent SEvent = new SystemEvent(
                                reader.GetString(ID_COL),
                                Tools.TimeFromMsSince1970(reader.GetInt64(CREATIONTIME_COL)),
                                (SystemEventContext)Enum.Parse(typeof(SystemEventContext), reader.GetString(EVENTCONTEXT_COL)),
                                reader.GetString(REFERENCE_COL),
                                reader.GetString(SOURCEID_COL),
                                reader.GetString(SOURCEDETAIL_COL),
                                reader.GetString(OPERATORID_COL),
                                reader.GetString(OPERATORDETAIL_COL));
                            Events.Add(SEvent);
                        }
                        // After reading, the first event carries "total rows, last page index,
                        // requested page" in AEMmetrics. With no page size, the first two figures
                        // are 0. Nothing is recorded when no event is returned.
                        reader.Close();
                        // Add AEM metrics for result set
                        if (Events.Count > 0) Events[0].AEMmetrics = String.Format("{0}, {1}, {2}", PagedRowCount, PagedPage, MetaPagingPage);
                    }
                }
                catch (Exception Exc)
                {
                    _LastException = Exc;
                }
            }
            // A new array is always returned, empty on failure, never null.
            return Events.ToArray();
        }

        #endregion

        #region Public functionality

        /// <summary>Prepares server feature for running against a database using SQLServer.</summary>
        public bool UseMSSQLDataStore(String ServerInstance, String DatabaseName, String UserID, String Password)
        {
            // Builds a SQL Server login from the four arguments and opens the connection that
            // every later SQL call reuses. If dbo has no table of that name, it creates the table
            // with its indexes. Returns the ready flag. On any failure the flag is false, the
            // exception is in _LastException, and a store that was ready before is switched off.
            try
            {
                SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder();
                csb.DataSource = ServerInstance;
                csb["Initial Catalog"] = DatabaseName;
                csb["User ID"] = UserID;
                csb["Password"] = Password;
                _sqlConnection = new SqlConnection(csb.ConnectionString);
                _sqlConnection.Open();
                _sqlCommand = _sqlConnection.CreateCommand();
                _sqlCommand.CommandType = CommandType.Text;
                // The restrictions are catalog, schema and table name, and zero rows means no
                // dbo.SystemEventsHistory table was found.
                DataTable TableDT = _sqlConnection.GetSchema("Tables", new[] { DatabaseName, "dbo", "SystemEventsHistory" });
                if (TableDT.Rows.Count == 0)
                {
                    SqlCommand CreateTableCmd = _sqlConnection.CreateCommand();

                    // Count is an identity primary key that gives insertion order for the default
                    // sort. ID and CreationTime are indexed, matching the equality and range
                    // filters on them. The column sizes cap what an insert may store, and longer
                    // values make that insert fail.
                    CreateTableCmd.CommandText = "CREATE TABLE [SystemEventsHistory] (" +
                        "[Count] int IDENTITY, " +
                        "[ID] nvarchar(36) NOT NULL, " +
                        "[CreationTime] bigint NOT NULL, " +
                        "[EventContext] nvarchar(32) NOT NULL, " +
                        "[Reference] nvarchar(256) NOT NULL, " +
                        "[SourceID] nvarchar(256) NOT NULL, " +
                        "[SourceDetail] nvarchar(1024), " +
                        "[OperatorID] nvarchar(256) NOT NULL, " +
                        "[OperatorDetail] nvarchar(1024), " +
                        "CONSTRAINT [IDX_SYSTEMEVENTS_COUNT] PRIMARY KEY CLUSTERED ([Count]) " +
                        ")";
                    CreateTableCmd.ExecuteNonQuery();

                    CreateTableCmd.CommandText = "CREATE INDEX [IDX_SYSTEMEVENTS_ID] ON [SystemEventsHistory]([ID])";
                    CreateTableCmd.ExecuteNonQuery();

                    CreateTableCmd.CommandText = "CREATE INDEX [IDX_SYSTEMEVENTS_CREATIONTIME] ON [SystemEventsHistory]([CreationTime])";
                    CreateTableCmd.ExecuteNonQuery();
                }
                _SQLWithTableReady = true;
            }
            catch (Exception Exc)
            {
                _LastException = Exc;
                _SQLWithTableReady = false;
            }
            return _SQLWithTableReady;
        }

        #endregion

        #region Local members

        /// <summary>
        /// Path of the .mdb file last given to the DataStore setter. It is kept even when setting
        /// up that store fails.
        /// </summary>
        String _DataStore = String.Empty;
        String _LogFileFullName = String.Empty;
        /// <summary>
        /// Guards log file writes so that concurrent CreateLogFileEntry calls neither interleave
        /// lines nor both write the header.
        /// </summary>
        object _LogFileLock = new object();

        #endregion

        #region Constructors

        /// <summary>Default constructor.</summary>
        public SystemEventsHistory()
        {
            _MulticastAddress = "225.5.5.22:80";
        }
        /// <summary>.NET Remoting constructor.</summary>
        internal SystemEventsHistory(SerializationInfo FieldData, StreamingContext Context) : base(FieldData, Context)
        {
            // Nothing beyond the base state is read back, so a deserialized instance has no open
            // data store or log file until they are set up again.
            try
            {
            }
            catch (Exception Exc)
            {
                DebugEngine.CreateLogEntry(String.Format("Error while deserializing object of type {0}, .NET exception raised: {1}", GetType().FullName, Exc.Message), EventLogEntryType.Warning);
            }
        }
        /// <summary>.NET Remoting support.</summary>
        public void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
        {
            // Writes only the base state. Connections, ready flags and log file settings are not
            // included.
            base.GetObjectData(FieldData, Context);
        }

        #endregion
        #region Functionality

        /// <summary>
        /// Sends an insert to SQL Server when that store is ready, otherwise to the .mdb store,
        /// otherwise does nothing and returns false. Only one store receives each event even if
        /// both are set up.
        /// </summary>
        bool _StoreEvent(ISystemEvent NewEvent)
        {
            bool TaskResult = false;
            if (_SQLWithTableReady) 
            {
                TaskResult = _StoreEventSQL(NewEvent);
            }
            else if (_MDBWithTableReady)
            {
                // Follows the same pattern as _StoreEventSQL: the lock covers the try block, and
                // the shared command is rewritten with its parameters cleared before each insert.
                lock (_OdbCommandLock)
                try
                {
                    if (_odbConnection != null && _odbConnection.State != ConnectionState.Open) _odbConnection.Open();

                    _odbCommand.CommandText = "INSERT INTO SystemEventsHistory(ID, CreationTime, EventContext, Reference, SourceID, SourceDetail, OperatorID, OperatorDetail) " +
                        "VALUES(@ID, @CREATIONTIME, @EVENTCONTEXT, @REFERENCE, @SOURCEID, @SOURCEDETAIL, @OPERATORID, @OPERATORDETAIL)";

                    // OleDb binds parameters by position, not by name, so these must be added in
                    // the order of the VALUES list.
                    _odbCommand.Parameters.Clear();
                    _odbCommand.Parameters.AddWithValue("@ID", NewEvent.ID);
                    // The .mdb path passes the time as its ToString text for the DATETIME column,
                    // unlike the numeric form used for SQL Server, so the provider has to parse
                    // that text.
                    _odbCommand.Parameters.AddWithValue("@CREATIONTIME", NewEvent.CreationTime.ToString());
                    _odbCommand.Parameters.AddWithValue("@EVENTCONTEXT", NewEvent.EventContext.ToString());
                    _odbCommand.Parameters.AddWithValue("@REFERENCE", NewEvent.Reference);
                    _odbCommand.Parameters.AddWithValue("@SOURCEID", NewEvent.SourceID);
                    _odbCommand.Parameters.AddWithValue("@SOURCEDETAIL", NewEvent.SourceDetail);
                    _odbCommand.Parameters.AddWithValue("@OPERATORID", NewEvent.OperatorID);
                    _odbCommand.Parameters.AddWithValue("@OPERATORDETAIL", NewEvent.OperatorDetail);

                    _odbCommand.ExecuteNonQuery();

                    TaskResult = true;
                }
                catch (Exception Exc)
                {
                    _LastException = Exc;
                }
            }
            return TaskResult;
        }

        /// <summary>Sets the system event database location (.mdb file).</summary>
        public string DataStore
        {
            get { return _DataStore; }
            set
            {
                // A null or empty path is ignored and leaves the current store in place.
                if (!String.IsNullOrEmpty(value))
                {
                    _DataStore = value;
                    try
                    {
                        OleDbConnectionStringBuilder csb = new OleDbConnectionStringBuilder();
                        csb.Provider = "Microsoft.Jet.Oledb.4.0";
                        csb.DataSource = _DataStore;
                        _odbConnection  = new OleDbConnection(csb.ConnectionString);
                        // The connection is opened at once so that the schema check below can run.
                        if (_odbConnection != null && _odbConnection.State != ConnectionState.Open) _odbConnection.Open();

                        _odbCommand = _odbConnection.CreateCommand();
                        _odbCommand.CommandType = CommandType.Text;

                        // The restrictions are catalog, schema, table name and table type. A
                        // matching row means the table exists, so setup ends here with the store
                        // ready.
                        DataTable TableDT = _odbConnection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, "SystemEventsHistory", "TABLE" });
                        if (TableDT.Rows.Count != 0)
                        {
                            _MDBWithTableReady = true;
                            return;
                        }

                        // In the Jet schema, ID is a GUID, CreationTime a DATETIME and the detail
                        // columns MEMO. Only SourceID gets an index besides the Count key.
                        _odbCommand.CommandText = "CREATE TABLE [SystemEventsHistory] (" +
                            "[Count] INTEGER IDENTITY, " +
                            "[ID] GUID NOT NULL, " +
                            "[CreationTime] DATETIME NOT NULL, " +
                            "[EventContext] STRING NOT NULL, " +
                            "[Reference] STRING NOT NULL, " +
                            "[SourceID] STRING NOT NULL, " +
                            "[SourceDetail] MEMO NOT NULL, " +
                            "[OperatorID] STRING NOT NULL, " +
                            "[OperatorDetail] MEMO NOT NULL, " +
                            "CONSTRAINT [IndexOfCount] PRIMARY KEY ([Count]) " +
                            ")";
                        _odbCommand.ExecuteNonQuery();

                        _odbCommand.CommandText = "CREATE INDEX [IndexOfSourceID] ON [SystemEventsHistory]([SourceID])";
                        _odbCommand.ExecuteNonQuery();

                        _MDBWithTableReady = true;
                    }
                    catch(Exception Exc)
                    {
                        // On failure the path stays set but the store is marked not ready.
                        _LastException = Exc;
                        _MDBWithTableReady = false;
                    }
                }
            }
        }

        /// <summary>Fired when a new event occurred.</summary>
        new public event SystemEventsEvent OnAddEvent;
        /// <summary>(Called by server logic). Broadcasts the added event. Raises the OnAddEvent event.</summary>
        new public void RaiseOnAddEvent(ISystemEvent AddedEvent)
        {
            // With the client cache on, the added event is kept in _Items under its ID. If adding
            // fails, the exception is recorded and the event is still raised.
            if (_MaintainClientCache && AddedEvent != null)
            {
                try
                {
                    _Items.Add(AddedEvent.ID, AddedEvent);                                
                }
                catch (Exception Exc)
                {
                    _LastException = Exc;
                }
            }
            // Subscribers are notified even when caching is off or AddedEvent is null.
            if (OnAddEvent != null) OnAddEvent(this, new SystemEventsEventArgs(AddedEvent));
        }
        /// <summary>Fired when a list of system events has been retrieved.</summary>
        new public event SystemEventsEvent OnGetEvents;
        /// <summary>(Called by server logic). Broadcasts system events that were retrieved. Raises the OnGetEvents event.</summary>
        new public void RaiseOnGetEvents(ISystemEvent[] GotEvents)
        {
            // Unlike RaiseOnAddEvent, retrieved events overwrite cached entries with the same ID,
            // so repeated queries refresh the cache rather than fail.
            if (_MaintainClientCache && GotEvents != null && GotEvents.Length > 0)
            {
                foreach (ISystemEvent SSEvent in GotEvents)
                {
                    try
                    {
                        if (_Items.ContainsKey(SSEvent.ID))
                        {
                            _Items[SSEvent.ID] = SSEvent;
                        }
                        else
                        {
                            _Items.Add(SSEvent.ID, SSEvent);
                        }
                    }
                    catch(Exception Exc)
                    {
                        _LastException = Exc;
                    }
                }
            }
            // The event is raised even for null or empty results.
            if (OnGetEvents != null) OnGetEvents(this, new SystemEventsEventArgs(GotEvents));
        }

        /// <summary>Adds a system event.</summary>
        public ISystemEvent AddEvent(ISystemEvent NewEvent, String ClientID)
        {
            // Invalid input is reported through _LastException and a null return rather than an
            // exception. Only an empty ClientID is rejected; a null one passes.
            if (NewEvent == null)
            {
                _LastException = new Exception("The AddEvent method call contained invalid parameters: NewEvent null reference.");
                return null;
            }
            if (ClientID == "")
            {
                _LastException = new Exception("The AddEvent method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }
            try
            {
                // With no service proxy, this instance does the work itself: it stores the event,
                // raises it locally, then broadcasts it. The store result is not checked, so
                // NewEvent is returned and raised even if no store is ready or the insert failed.
                if (_ServiceProxy == null)
                {
                    // Store event
                    _StoreEvent(NewEvent);
                    // Raise OnAdd event at server only
                    RaiseOnAddEvent(NewEvent);
                    // Broadcast current add result to all client-side instances in case of service installation
                    if (ClientID == _ID && _ServiceStub != null) _ServiceStub.BroadcastFunctionResult("AddEvent", NewEvent);
                    return NewEvent;
                }
                // On a client, the call is passed on with the caller's ClientID and null is
                // returned, since the result is not available here.
                _ServiceProxy.ForwardFunctionCall("AddEvent", new object[] { NewEvent, ClientID });
                return null;
            }
            catch (Exception Exc)
            {
                _LastException = Exc;
                return null;
            }
        }
        /// <summary>Adds a system event.</summary>
        new public ISystemEvent AddEvent(ISystemEvent NewEvent)
        {
            // Uses this instance's own ID as the client, so on the server-side path the result is
            // also broadcast.
            return AddEvent(NewEvent, _ID);
        }

        /// <summary>Retrieves system events by filter criteria.</summary>
        /// <remarks>FilterCriteria consists of tab-separated key/value pairs, e.g. "{ID}\t{48b42c44-fd90-4a3a-8b49-2c6beadc1a5c}\t{CreationTime.From}\t2007-01-01T14:39:00"</remarks>
        public ISystemEvent[] GetEvents(String FilterCriteria, String ClientID)
        {
            // Only an empty ClientID is rejected here; FilterCriteria is not checked.
            if (ClientID == "")
            {
                _LastException = new Exception("The GetEvents method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }
            try
            {
                // Queries run locally on the server and also on clients that keep a cache. Other
                // clients forward the request and return null.
                if (_ServiceProxy == null || (_ServiceProxy != null && _MaintainClientCache))
                {
                    // Results go through OnGetEvents, which also refreshes the cache, only for the
                    // caller's own request or when _RaiseClientInfoEvents is set.
                    ISystemEvent[] SSEvents = _RetrieveEvents(FilterCriteria);
                    // At server, send reply to asking client. At all client's. (just to let raise the event in case they configured to do this continuously)
                    if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnGetEvents(SSEvents);
                    return SSEvents;
                }
                // Forward change request to server
                _ServiceProxy.ForwardFunctionCall("GetEvents", new Object[] { FilterCriteria, ClientID }, true);
                // The forwarded call passes true as its third argument. Its answer is not returned
                // here, so the caller gets null.
                return null;
            }
            catch (Exception Exc)
            {
                _LastException = Exc;
                return null;
            }
        }
        /// <summary>Retrieves system events by filter criteria.</summary>
        /// <remarks>FilterCriteria consists of tab-separated key/value pairs, e.g. "{ID}\t{48b42c44-fd90-4a3a-8b49-2c6beadc1a5c}\t{CreationTime.From}\t2007-01-01T14:39:00"</remarks>
        new public ISystemEvent[] GetEvents(String FilterCriteria)
        {
            return GetEvents(FilterCriteria, _ID);
        }
        /// <summary>Retrieves all system events.</summary>
        new public ISystemEvent[] GetEvents()
        {
            // In _RetrieveEventsSQL an empty filter splits into one segment, so there is no WHERE
            // clause, ordering is by Count and there is no paging: every stored event is returned.
            return GetEvents(String.Empty, _ID);
        }

        /// <summary>
        /// These are set by UseLogFile and read by CreateLogFileEntry. Entries are written only
        /// while _LogFileReady is true.
        /// </summary>
        string[] _ColumnHeaders = null;
        string _LogFilePath = null;
        bool _LogFileReady = false;
        /// <summary>Publishes the logbook to a tab-delimited log text file.</summary>
        public String UseLogFile(String[] ColumnHeaders)
        {
            // Unlike the other methods, a bad argument here throws instead of being stored in
            // _LastException.
            if (ColumnHeaders.IsNullOrEmpty()) throw new ArgumentException("Parameter must not be null or empty.", "ColumnHeaders");
            try
            {
                _ColumnHeaders = ColumnHeaders;
                // The folder comes from the shared Tools.Clipboard store under "DataFolder". A
                // failure here leaves logging off and returns the previous file name.
                _LogFilePath = Tools.Clipboard["DataFolder"];
                // There is one file per calendar month, named from the local year and month.
                String LogFileName = String.Format("Logbook_{0}.txt", DateTime.Now.ToString("yyyy-MM"));
                LogFileFullName = System.IO.Path.Combine(_LogFilePath, LogFileName);
                _LogFileReady = true;
            }
            catch (Exception Exc)
            {
                _LogFileReady = false;
                _LastException = Exc;
            }
            return LogFileFullName;
        }
        /// <summary>Gets or sets the full name of the log file to which the logbook is published.</summary>
        public String LogFileFullName
        {
            get { return _LogFileFullName; }
            set { _LogFileFullName = value; }
        }
        /// <summary>(Called by server logic). Creates the log file entry for a system event, respecting server-local regional settings.</summary> 
        internal void CreateLogFileEntry(ISystemEvent NewEvent)
        {
            // Does nothing until UseLogFile has succeeded.
            if (_LogFileReady)
            {
                lock (_LogFileLock)
                {
                    // Check whether month has elapsed
                    DateTime Now = DateTime.Now;
                    // The name is recomputed on every entry, so the first entry of a new month
                    // starts a new file.
                    String LogFileName = String.Format("Logbook_{0}.txt", Now.ToString("yyyy-MM"));
                    LogFileFullName = System.IO.Path.Combine(_LogFilePath, LogFileName);
                    // Setup log file if needed
                    if (!System.IO.File.Exists(LogFileFullName))
                    {
                        // A header row is written only when the file does not exist yet, so a file
                        // deleted mid-month gets a fresh header on the next entry.
                        System.IO.File.AppendAllText(LogFileFullName, String.Join("\t", _ColumnHeaders) + "\r\n", Encoding.Default);
                    }
                    // Add system event
                    String NowString = Now.ToString("yyyy-MM-dd HH:mm:ss");
                    // Each line holds the local time of writing, not the event's CreationTime,
                    // followed by SourceDetail with every occurrence of the marker sequence turned
                    // into a tab so that its parts fill the header's remaining columns.
                    // Encoding.Default follows the system's default encoding.
                    System.IO.File.AppendAllText(LogFileFullName, String.Format("{0}\t{1}\r\n", NowString, NewEvent.SourceDetail.Replace("|^°", "\t")), Encoding.Default);
                }
            }
        }
        #endregion
    }

    #endregion
}
