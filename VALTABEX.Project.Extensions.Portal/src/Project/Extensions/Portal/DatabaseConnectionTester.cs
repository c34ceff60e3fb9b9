using VALTABEX.Internal.DataHandling.Static;
using ExtDirectStack;
using System;
using System.Linq;

namespace VALTABEX.Project.Extensions.Portal
{
    public static class DatabaseConnectionTester
    {
        private static bool? _Success = null;

        // The database connection should be tested once even if two modules want to check their connection, if one is failing the second
        // will also notice that, because it tests from the same base, buffer it there and dont test it over and over again.
        public static bool TestConnection()
        {
            // Only the first call tests the connection, and its result stays cached until Reset.
            if (_Success == null)
            {
                bool success = false;

                try
                {
                    System.Data.OleDb.OleDbConnection conn = HistoryDatabase.GetConnection();
                    // Any exception from opening counts as failure, and that failure is cached
                    // too.
                    success = conn != null;

                    if (conn != null)
                    {
                        conn.Close();
                    }
                }
                catch (Exception)
                {
                    // do nothing - success is false per default
                }

                _Success = success;
            }

            return (bool)_Success;
        }

        /// <summary>
        /// Clears the cached result so the next TestConnection call checks the connection again.
        /// </summary>
        public static void Reset()
        {
            _Success = null;
        }

    }
}
