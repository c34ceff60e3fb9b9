using System;
using System.Data.OleDb;
using System.Diagnostics;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Static;
using VALTABEX.Project;

namespace VALTABEX.Internal.DataHandling.Static
{
    /// <summary>
    /// The history database of the projects this server runs: the OleDb connection string is the
    /// project's SysString[0], user and password are SysString[1] and SysString[2].
    /// </summary>
    public static class HistoryDatabase
    {
        /// <summary>
        /// Returns an open connection to the history database of the first project that names one,
        /// or null when no project does or the database cannot be opened.
        /// </summary>
        public static OleDbConnection GetConnection()
        {
            if (VALTABEXProjects.Instance == null)
                return null;

            foreach (IBCONProject project in VALTABEXProjects.Instance.GetProjects())
            {
                if (project.SysString == null || project.SysString.Length < 3 || string.IsNullOrEmpty(project.SysString[0]))
                    continue;

                OleDbConnectionStringBuilder conStrBuilder = new OleDbConnectionStringBuilder(project.SysString[0]);
                // Without a user name, the credentials of the connection string itself are used.
                if (!string.IsNullOrEmpty(project.SysString[1]))
                {
                    conStrBuilder["User ID"] = project.SysString[1];
                    conStrBuilder["Password"] = project.SysString[2];
                }

                OleDbConnection connection = new OleDbConnection(conStrBuilder.ToString());
                try
                {
                    connection.Open();
                    return connection;
                }
                catch (Exception e)
                {
                    connection.Dispose();
                    DebugEngine.CreateLogEntry("History database of project " + project.Name + " cannot be opened: " + e.Message, EventLogEntryType.Warning);
                    return null;
                }
            }
            return null;
        }
    }
}
