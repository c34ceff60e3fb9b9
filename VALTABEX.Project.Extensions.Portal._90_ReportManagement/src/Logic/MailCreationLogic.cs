/*
 * Turns a scheduled run of an AutoMailer profile into a report mail. Profile_ContentCreation reads
 * the profile's AutoReports row and its data point ids on one pooled connection, resolves the ids
 * against the project configuration, builds an export from the template file and hands the filling
 * to AddMeterSections or AddHistorySections. Both builders add one section per resolved data
 * point, in the order the ids were read. The file is written under the temp folder and attached
 * through SetMailData; any exception is logged and sets Cancel.
 */
#region usings

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Configuration.Data;
using VALTABEX.Interface.Project.Data.Live;
using VALTABEX.Project.Data.Export;
using VALTABEX.Project.Extensions.AutoMailer;
using VALTABEX.Repository;
using ExtDirectStack;
using ExtDirectStack.ClassExtensions;
using Tools = VALTABEX.Project.Extensions.Connectivity.DAE.Tools;

#endregion

namespace VALTABEX.Project.Extensions.Portal._90_ReportManagement.Logic
{
    /// <summary>
    /// Creates the mail of a report mailing when the schedule of its AutoMailer profile fires: the
    /// report of its AutoReports row, exported from its template with the data of the period
    /// before the execution time, is attached to the mail.
    /// </summary>
    public class MailCreationLogic
    {
        #region Constructors

        public MailCreationLogic(IBCONProject project, AutoMailer.Controller autoMailerController)
        {
            _HostingProject = project;
            _AutoMailerController = autoMailerController;
        }

        #endregion Constructors

        private IBCONProject _HostingProject;
        private AutoMailer.Controller _AutoMailerController;

        /// <summary>
        /// Templates live in a Reporttemplates folder beside this assembly's file; going through
        /// Uri.LocalPath turns the escaped code base into a plain local path.
        /// </summary>
        private string _TemplateDirectory = Path.Combine(Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase).LocalPath), "Reporttemplates");

        /// <summary>
        /// Handles Profile.ContentCreation. A profile without a report mailing is left to the other
        /// handlers; a report that cannot be created cancels the mail.
        /// RANGE is the reported period before the execution time, as the send frequency: 0 a day,
        /// 1 a week, 2 a month. REPRESENTATION is the interval of meter values in seconds; zero or
        /// less gives calendar months.
        /// </summary>
        public void Profile_ContentCreation(object sender, ContentCreationEventArgs e)
        {
            // A sender that is not a Profile leaves e untouched and nothing is cancelled.
            var profile = sender as Profile;
            if (profile == null)
                return;

            try
            {
                // reportId stays -1 when the profile has no AutoReports row, and that value later
                // marks the profile as having no report.
                int reportId = -1, range = 0, representation = 0;
                string description = null, template = null, userId = null;
                var datapoints = new List<IConfigurationDataPoint>();

                using (var con = DbConnector.PooledOpenConnection)
                {
                    using (var cmd = con.CreateCommand())
                    {
                        cmd.CommandText = "SELECT \"ID\", \"USER_ID\", \"DESCRIPTION\", \"RANGE\", \"REPRESENTATION\", \"TEMPLATE_FILE\" FROM \"AutoReports\" WHERE \"PROFILE_ID\"=?";
                        cmd.Parameters.AddWithValue("@PROFILE_ID", profile.ID);
                        using (var dr = cmd.ExecuteReader())
                        {
                            // Only the first matching row is used.
                            if (dr.Read())
                            {
                                reportId = dr["ID"].AsType<int>();
                                userId = dr["USER_ID"].AsType<string>();
                                description = dr["DESCRIPTION"].AsType<string>();
                                range = dr["RANGE"].AsType<int>();
                                representation = dr["REPRESENTATION"].AsType<int>();
                                template = dr["TEMPLATE_FILE"].AsType<string>();
                            }
                        }
                    }
                    if (reportId >= 0)
                    {
                        using (var cmd = con.CreateCommand())
                        {
                            cmd.CommandText = "SELECT \"DATAPOINT_ID\" FROM \"AutoReportDataPoints\" WHERE \"AUTOREPORT_ID\"=?";
                            cmd.Parameters.AddWithValue("@AUTOREPORT_ID", reportId);
                            using (var dr = cmd.ExecuteReader())
                            {
                                while (dr.Read())
                                {
                                    var dataPoint = _HostingProject.Configuration.DataPoints.GetDataPoint(dr["DATAPOINT_ID"].AsType<string>());
                                    // Ids that no longer resolve in the configuration are skipped,
                                    // so a report can have fewer sections than stored rows.
                                    if (dataPoint != null)
                                        datapoints.Add(dataPoint);
                                }
                            }
                        }
                    }
                    con.Close();
                }

                // Checked after the using blocks, so the reader and the connection are released
                // before leaving.
                if (reportId < 0)
                    return;

                var to = e.ExecutionTime;
                // For an execution time T: range 1 gives T minus 7 days, range 2 gives T minus one
                // calendar month (AddMonths clamps to the month's last day), and any other value,
                // 0 included, gives one day.
                var from = range == 2 ? to.AddMonths(-1) : to.AddDays(range == 1 ? -7 : -1);

                // Trimming a leading slash or backslash keeps Path.Combine from treating the
                // stored path as rooted and dropping the template folder; a null TEMPLATE_FILE
                // throws here and ends in the catch.
                var export = ExportBase.CreateExport(Path.Combine(_TemplateDirectory, template.TrimStart('/', '\\')));
                var creator = _HostingProject.Configuration.AccessManager.GetOperator(userId);
                // Falls back to the raw user id when the access manager knows no such operator.
                export.Creator = creator != null ? creator.Login : userId;
                export.Description = _HostingProject.Description;
                export.TimestampPeriodBegin = from;
                export.TimestampPeriodEnd = to;

                // The template's data type picks the section kind; representation only matters for
                // meter exports.
                if (export.DataType == DataType.Meter)
                    AddMeterSections(export, datapoints, from, to, representation);
                else
                    AddHistorySections(export, datapoints, from, to);

                var fileDir = Path.Combine(Path.GetTempPath(), "valtabex_data");
                // The name is the description, the period as minute-precise times and the
                // lower-cased export type as extension; FilenameEncode then replaces characters a
                // file name cannot hold, e.g. a description "A/B" gives "A_B (...)".
                var localFile = Path.Combine(fileDir, FileUtility.FilenameEncode(string.Format("{0} ({1} - {2}).{3}", description,
                    from.ToString("yyyy-MM-dd-HH-mm"), to.ToString("yyyy-MM-dd-HH-mm"), export.ExportType.ToString().ToLower())));
                if (!Directory.Exists(fileDir)) Directory.CreateDirectory(fileDir);

                // The subject reads "description: from - to" with both times in the current
                // culture's short general format.
                if (export.CreateFile(localFile))
                    e.SetMailData(_HostingProject.Name, description, string.Format("{0}: {1:g} - {2:g}", description, from, to), new AutoMailerAttachment(localFile, true));
                else
                    e.Cancel = true;
            }
            catch (Exception ex)
            {
                // Any failure on the way, such as a database error or a null template, is logged
                // as an error and cancels this run.
                DebugHandler.Cle(ex.Message, EventLogEntryType.Error);
                e.Cancel = true;
            }
        }

        /// <summary>
        /// One section per data point with its meter values per interval.
        /// </summary>
        private void AddMeterSections(ExportBase export, List<IConfigurationDataPoint> datapoints, DateTime from, DateTime to, int interval)
        {
            var history = _HostingProject.Data.DataPoints.History;
            var ids = datapoints.Select(datapoint => datapoint.ID).ToArray();
            // Times go out as round-trip ("o") strings and all ids in one call; the loop below
            // reads index i of each record's value arrays and so relies on them following the
            // order of ids.
            var meterRecords = interval > 0 ? history.GetHistoryDataPerInterval(from.ToString("o"), to.ToString("o"), 0, interval, ids)
                                            : history.GetHistoryDataPerMonth(from.ToString("o"), to.ToString("o"), 0, ids);

            for (int i = 0; i < datapoints.Count; i++)
            {
                var section = new MeterSection { Description = datapoints[i].Description, OpcTag = datapoints[i].OPCTag, Unit = datapoints[i].Unit, TimestampStart = from, TimestampEnd = to };
                foreach (var meterRecord in meterRecords)
                {
                    // Timestamps are shown in local time, while the UTC one is kept alongside.
                    section.Records.Add(new MeterRecord
                    {
                        IntervalValueDiff = meterRecord.Values[i],
                        IntervalValueEnd = meterRecord.EndValues[i],
                        IntervalValueStart = meterRecord.StartValues[i],
                        Timestamp = meterRecord.TimeStamp.ToLocalTime(),
                        TimestampUtc = meterRecord.TimeStamp,
                        TimestampIntervalBegin = meterRecord.IntervalStart.ToLocalTime(),
                        TimestampIntervalEnd = meterRecord.IntervalEnd.ToLocalTime()
                    });
                }
                if (section.Records.Count > 0)
                {
                    // Totals take the first record's start and the last record's end, so they
                    // assume time-ordered records; with no records the three totals keep their
                    // defaults.
                    section.ValueStart = section.Records.First().AsType<MeterRecord>().IntervalValueStart;
                    section.ValueEnd = section.Records.Last().AsType<MeterRecord>().IntervalValueEnd;
                    section.ValueDiff = section.ValueEnd - section.ValueStart;
                }
                export.Sections.Add(section);
            }
        }

        /// <summary>
        /// One section per data point with its history values.
        /// </summary>
        private void AddHistorySections(ExportBase export, List<IConfigurationDataPoint> datapoints, DateTime from, DateTime to)
        {
            foreach (var datapoint in datapoints)
            {
                // Tab-separated key/value pairs; the doubled braces give literal braces in the
                // keys, and from and to are written with the current culture's default DateTime
                // format.
                var filter = string.Format("{{Meta.TableName}}\tDataValuesNumeric\t{{Meta.DatabaseID}}\t{0}\t{{Timestamp.DateTimeFrom}}\t{1}\t{{Timestamp.DateTimeTo}}\t{2}", datapoint.DatabaseID, from, to);
                // A null result is treated as no values, giving a section without records.
                var values = _HostingProject.Data.DataPoints.History.GetDataPoints(filter) ?? new ILiveDataPoint[0];
                var section = new HistorySection { Description = datapoint.Description, OpcTag = datapoint.OPCTag, Unit = datapoint.Unit };
                foreach (var value in values)
                {
                    // The converted time is kept as TimestampUtc and also shown in local time.
                    var timestamp = Tools.TimeFromSecSince1904(value.Timestamp);
                    section.Records.Add(new HistoryRecord { Value = value.ValueDouble, Timestamp = timestamp.ToLocalTime(), TimestampUtc = timestamp });
                }
                // Guarded because Min, Max and Average throw on an empty sequence; an empty
                // section keeps its defaults.
                if (values.Length > 0)
                {
                    section.Minimum = values.Min(value => value.ValueDouble);
                    section.Maximum = values.Max(value => value.ValueDouble);
                    section.Average = values.Average(value => value.ValueDouble);
                }
                export.Sections.Add(section);
            }
        }
    }
}
