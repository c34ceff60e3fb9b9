using System;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;
using System.Text;

namespace VALTABEX.Project.Extensions.Portal._00_Core.Web
{
    /// <summary>
    /// implementation for a download ticket that retrieves its data out of the database
    /// </summary>
    public class DatabaseDownloadTicket : AbstractDownloadTicket
    {
        #region Members

        /// <summary>
        /// the id of the record to extract
        /// </summary>
        private int _RecordId;

        #endregion Members

        #region Constructor

        /// <summary>
        /// constructor setting the filename separately
        /// </summary>
        /// <param name="downloadFilename">download filename to use</param>
        /// <param name="recordId">database record Id to extract datafrom</param>
        public DatabaseDownloadTicket(string downloadFilename, int recordId)
            : base(downloadFilename)
        {
            _RecordId = recordId;
        }

        #endregion Constructor

        #region AbstractDownloadTicket

        /// <summary>
        /// Retrieve the data stored in a database record
        /// </summary>
        public override byte[] GetData()
        {
            // Stays null when no row matches or the query throws, so callers get null instead of
            // an exception.
            byte[] returnValue = null;
            try
            {
                using (OleDbConnection ole = DbConnector.PooledOpenConnection)
                {
                    using (OleDbCommand comm = ole.CreateCommand())
                    {
                        // CommandText
                        comm.CommandText = "SELECT DATA, MIMETYPE FROM BinaryData WHERE ID = ?";

                        // Parameters
                        comm.Parameters.AddWithValue("@ID", _RecordId);

                        // execute
                        OleDbDataReader dr = comm.ExecuteReader();


                        // Only the first row for the id is read; with no row, both the data and
                        // MimeType are left untouched.
                        if (dr.HasRows && dr.Read())
                        {
                            int iDataOrdinal = dr.GetOrdinal("DATA");
                            int iMimeTypeOrdinal = dr.GetOrdinal("MIMETYPE");
                            // The "as" cast gives null for a NULL DATA column instead of throwing.
                            returnValue = dr[iDataOrdinal] as byte[];
                            // GetString throws on a NULL MIMETYPE. The catch below takes it, and
                            // the bytes already assigned above are still returned.
                            MimeType = dr.GetString(iMimeTypeOrdinal);
                        }
                    }
                    ole.Close();
                }
            }
            catch (Exception e)
            {
                // Failures are only logged by message and never rethrown.
                ExtDirectStack.DebugHandler.Cle(e.Message, EventLogEntryType.Error);
            }

            return returnValue;
        }

        /// <summary>
        /// Determine the length of the data stored at a database record
        /// </summary>
        protected override long GetDataSize()
        {
            // -2 is kept when the query or conversion fails. A missing record makes ExecuteScalar
            // return null, which Convert turns into 0. A NULL DATA gives DBNull, which makes
            // Convert throw and leaves -2.
            long returnValue = -2;
            try
            {
                using (OleDbConnection ole = DbConnector.PooledOpenConnection)
                {
                    using (OleDbCommand comm = ole.CreateCommand())
                    {
                        // CommandText
                        comm.CommandText = "SELECT DATALENGTH(DATA) AS DATALENGTH FROM BinaryData WHERE ID = ?";

                        // Parameters
                        comm.Parameters.AddWithValue("@ID", _RecordId);

                        // execute
                        returnValue = Convert.ToInt64(comm.ExecuteScalar());
                    }
                    ole.Close();
                }
            }
            catch (Exception e)
            {
                ExtDirectStack.DebugHandler.Cle(e.Message, EventLogEntryType.Error);
            }

            return returnValue;
        }

        #endregion AbstractDownloadTicket
    }
}
