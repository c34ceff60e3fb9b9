/*
 * Implements the module's two exported calls for one datapoint: reading the newest stored numeric
 * history value and writing a timestamped value. Reads go through a pooled connection to the
 * DataValuesNumeric table. Writes first push the value as a local override into the live project
 * data and then insert a history row through a separate history connection. Both return an
 * ExtDirectResult and log exceptions instead of rethrowing them.
 */
namespace VALTABEX.Project.Extensions.Portal._32_MeasurementDataLogging.Logic
{
    using ExtDirectStack.Attributes;
    using VALTABEX.Interface.Project;
    using System;
    using System.Linq;

    using VALTABEX.Interface.Static;
    using Tools = VALTABEX.Project.Extensions.Connectivity.DAE.Tools;
    using VALTABEX.Internal.DataHandling.Static;
    using ExtDirectStack.ClassExtensions;
    using VALTABEX.Interface.Project.Data.Live;
    using System.Data.OleDb;
    using VALTABEX.Project.Extensions.Portal._32_MeasurementDataLogging.ClassExtensions;

    class HistoryLogic
    {
        IBCONProject _HostingProject;
        Controller _HostingController;

        public HistoryLogic(IBCONProject project, Controller controller)
        {
            this._HostingProject = project;
            this._HostingController = controller;
        }

        [ExportMethod("MeasurementDataLogging")]
        public object GetLastHistoryValue(string datapointId)
        {
            // An unknown id skips the query, and the result object is returned without result or
            // success being set.
            VALTABEX.Interface.Project.Configuration.Data.IConfigurationDataPoint dataPoint = this._HostingProject.Configuration.DataPoints.GetDataPoint(datapointId);

            ExtDirectStack.ExtDirectResult eDR = new ExtDirectStack.ExtDirectResult();
            if (dataPoint != null)
            {
                try
                {
                    using (OleDbConnection conn = DbConnector.PooledOpenConnection)
                    {
                        using (OleDbCommand cmd = conn.CreateCommand())
                        {
                            // The subquery finds the largest sec for this datapoint, and only the
                            // first row at that time is read. OleDb binds ? markers by position,
                            // which is why the same id is added twice, in order.
                            cmd.CommandText = "SELECT \"tim\", \"sec\", \"value\" FROM DataValuesNumeric WHERE db_obj_id=? AND sec = ( SELECT MAX(sec) FROM DataValuesNumeric where db_obj_id=? )";
                            cmd.Parameters.AddWithValue("@DB_OBJ_ID", dataPoint.DatabaseID);
                            cmd.Parameters.AddWithValue("@DB_OBJ_ID", dataPoint.DatabaseID);

                            using (OleDbDataReader reader = cmd.ExecuteReader())
                            {
                                if (reader.Read())
                                {
                                    // sec holds seconds since 1904 and is converted back to a
                                    // DateTime for the response.
                                    double timestamp = reader["sec"].AsType<double>();
                                    double value = reader["value"].AsType<double>();

                                    eDR.result = new { timestamp = Tools.TimeFromSecSince1904(timestamp), value = value };
                                    eDR.success = true;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExtDirectStack.DebugHandler.Cle(ex.Message, System.Diagnostics.EventLogEntryType.Error);
                }
            }
            
            return eDR;
        }

        [ExportMethod("MeasurementDataLogging")]
        public object WriteData(string datapointId, DateTime timestamp, double value)
        {
            ExtDirectStack.ExtDirectResult eDR = new ExtDirectStack.ExtDirectResult();
            bool success = false;
            VALTABEX.Interface.Project.Data.Live.ILiveDataPoint dataPoint = this._HostingProject.Data.DataPoints.GetDataPoint(datapointId);

            if (dataPoint != null)
            {
                var historyConnection = HistoryDatabase.GetConnection();

                // The live point gets the UTC time in seconds since 1904, while the history row
                // below stores the same instant as sec and the caller's DateTime as tim.
                dataPoint.Timestamp = Tools.TimeToSecSince1904(timestamp.ToUniversalTime());
                dataPoint.ValueString = value.ToString();
                dataPoint.ValueDouble = value;

                // The live value is overridden and its update requested before the history insert,
                // so it changes even when the insert fails.
                dataPoint.ValueState = DataPointValueState.LocalOverride;
                _HostingProject.Data.DataPoints.UpdateDataPointRequest(dataPoint);

                if (historyConnection != null)
                {
                    try
                    {
                        // A negative DatabaseID means the point has no history id yet; one refresh
                        // is attempted, and the insert is skipped if the id stays negative.
                        if (dataPoint.DatabaseID < 0)
                        {
                            dataPoint.ConfigReference.UpdateHistoryDatabaseID();
                        }

                        if (dataPoint.DatabaseID >= 0)
                        {
                            using (var command = historyConnection.CreateCommand())
                            {
                                command.CommandText = "INSERT INTO DataValuesNumeric(sec, tim, value, db_obj_id) VALUES(?, ?, ?, ?)";

                                command.Parameters.AddWithValue("@SEC", Tools.TimeToSecSince1904(timestamp.ToUniversalTime()));
                                command.Parameters.AddWithValue("@TIM", timestamp);
                                command.Parameters.AddWithValue("@VALUE", value);
                                command.Parameters.AddWithValue("@DB_OBJ_ID", dataPoint.DatabaseID);

                                success = command.ExecuteNonQuery() > 0;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ExtDirectStack.DebugHandler.Cle(ex.Message, System.Diagnostics.EventLogEntryType.Error);
                    }
                    finally
                    {
                        // The history connection is disposed on every path, whether the insert
                        // ran, was skipped or threw.
                        historyConnection.Dispose();
                    }


                }

                double parsedValue = double.NaN;
                // Without a history connection, success depends only on the stored text parsing
                // back to a number; with one, the insert must also have affected a row. Both
                // ToString and TryParse use the current culture, so 3.5 written as "3,5" under a
                // German culture still parses.
                success = double.TryParse(dataPoint.ValueString, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture, out parsedValue) && (success || historyConnection == null);

                if (success)
                {
                    eDR.result = new
                    {
                        value = value,
                        time = timestamp
                    };
                }
            }

            eDR.success = success;
          
            return eDR;
        }
    }
}
