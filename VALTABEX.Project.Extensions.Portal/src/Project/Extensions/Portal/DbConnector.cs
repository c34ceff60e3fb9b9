/*
 * Keeps the OLE DB connection string and credentials taken from the project, and hands out newly
 * opened connections built from them. Init must run first: it copies SysString entries 0 to 2 and
 * checks the setup by opening and disposing one connection. PooledOpenConnection merges the
 * credentials into the stored connection string and reports open failures through the DbOpenFailed
 * event instead of throwing. ReleaseConnectionPool clears the OLE DB pool at shutdown.
 */
using ExtDirectStack;
using System;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;

namespace VALTABEX.Project.Extensions.Portal
{
    public static class DbConnector
    {
        /// <summary>
        /// Carries the connection that failed to open and the OleDbException raised by Open.
        /// </summary>
        public class DbConnectorEventArgs : EventArgs
        {
            public DbConnectorEventArgs(OleDbConnection connection, OleDbException exception)
            {
                this.Connection = connection;
                this.OleDbException = exception;
            }

            public OleDbConnection Connection { get; private set; }
            public OleDbException OleDbException { get; private set; }
        }

        public delegate void DbOpenFailedHandler(object sender, DbConnectorEventArgs e);
        private static string _ConnectionString = null;
        private static string _ValtabexDbUserName = null;
        private static string _ValtabexDbUserPassword = null;

        public static string ConnectionString
        {
            get
            {
                return _ConnectionString;
            }
        }

        #region Events

        public static event DbOpenFailedHandler DbOpenFailed;

        private static void RaiseDbOpenFailed(OleDbConnection connection, OleDbException e)
        {
            // Copying the delegate first stops an unsubscribe on another thread from nulling it
            // between the check and the call; the sender is typeof(DbConnector) because the class
            // is static.
            DbOpenFailedHandler handler = DbOpenFailed;
            if(handler != null)
            {
                handler(typeof(DbConnector), new DbConnectorEventArgs(connection, e));
            }
        }

        #endregion

        public static OleDbConnection PooledOpenConnection
        {
            get
            {
                OleDbConnectionStringBuilder conStrBuilder = new OleDbConnectionStringBuilder(_ConnectionString);
                // With no user name configured, any credentials already in the stored string are
                // left as they are.
                if (!string.IsNullOrEmpty(_ValtabexDbUserName))
                {
                    conStrBuilder["User ID"] = _ValtabexDbUserName;
                    conStrBuilder["Password"] = _ValtabexDbUserPassword;
                }

                // The merged string replaces _ConnectionString, so ConnectionString shows the
                // credentials too, and later calls merge into an already merged string.
                _ConnectionString = conStrBuilder.ToString();
                // Each get returns a new connection that the caller owns and must dispose.
                OleDbConnection connection = new OleDbConnection(ConnectionString);
                try
                {
                    connection.Open();
                }
                catch (OleDbException e)
                {
                    // Only OleDbException is caught here; the connection is still returned in the
                    // Closed state, so callers must check State.
                    RaiseDbOpenFailed(connection, e);
                }
                return connection;
            }
        }

        private static void connection_StateChange(object sender, StateChangeEventArgs e)
        {
            OleDbConnection connection = sender as OleDbConnection;
            if (e.CurrentState == ConnectionState.Closed)
            {
                DebugHandler.Cle("Database Connection Closed!", System.Diagnostics.EventLogEntryType.Information);
                connection.StateChange -= connection_StateChange;
            }
            else if (e.CurrentState == ConnectionState.Broken)
            {
                DebugHandler.Cle("Database Connection is broken!", System.Diagnostics.EventLogEntryType.Error);
            }
        }

        public static bool Init(VALTABEX.Interface.Project.IBCONProject project)
        {
            // SysString entries 0, 1 and 2 are read as the connection string, the user name and
            // the password.
            _ConnectionString = project.SysString[0];
            _ValtabexDbUserName = project.SysString[1];
            _ValtabexDbUserPassword= project.SysString[2];

            bool success = false;
            // An empty connection string yields false without any attempt to open.
            if (!string.IsNullOrEmpty(_ConnectionString))
            {
                // Disposing the test connection hands it back to the pool.
                using (OleDbConnection c = PooledOpenConnection)
                {
                    try
                    {
                        // A failed open has already raised DbOpenFailed and leaves the state
                        // Closed, so success is false.
                        success = c.State == System.Data.ConnectionState.Open;
                    }
                    catch (Exception ex)
                    {
                        success = false;
                        DebugHandler.Cle(string.Format("Portal First Database Init Failed: {0}", ex.Message), System.Diagnostics.EventLogEntryType.Warning);
                    }
                }
            }

            return success;
        }

        public static void ReleaseConnectionPool()
        {
            System.Data.OleDb.OleDbConnection.ReleaseObjectPool();
        }
    }
}
