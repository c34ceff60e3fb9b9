/*
 * Serves the report-mailing calls exported under the ExtDirect action "AutoMailer": listing,
 * creating, editing and removing scheduled mail reports, plus looking up report templates. A
 * report lives in two places. One is a row in AutoReports, with its data point links in
 * AutoReportDataPoints. The other is a Profile in AutoMailerController.Configuration, found
 * through the row's PROFILE_ID, which holds the recipients and the schedule. Create, edit and
 * remove change both places and then call ActivateChanges and SaveToFile. AutoMailerController is
 * read without a null check, so it has to be assigned before those calls arrive. The constructor
 * starts a background scan of the template directory that fills the list GetTemplates searches.
 */
#region usings

using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Static.Filters;
using VALTABEX.Project.Extensions.AutoMailer;
using VALTABEX.Project.Extensions.Portal._00_Core.ClassExtensions;
using VALTABEX.Project.Extensions.Portal._90_ReportManagement.WebHelper;
using VALTABEX.Project.Extensions.Portal.ClassExtensions;
using ExtDirectStack;
using ExtDirectStack.Attributes;
using ExtDirectStack.ClassExtensions;
using ExtDirectStack.Invoker;

#endregion

namespace VALTABEX.Project.Extensions.Portal._90_ReportManagement.Logic
{
    public class MailReportLogic
    {
        #region Constructors

        /// <summary>
        /// Keeps the project, which is used to resolve data point IDs. It starts BuildTemplateCache
        /// on the thread pool without waiting, so the constructor returns before any template is
        /// listed.
        /// </summary>
        public MailReportLogic(IBCONProject project)
        {
            _HostingProject = project;
            Task.Run(new Action(BuildTemplateCache));
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Supplies Configuration.Profiles, where the recipients and schedule of each report live.
        /// All exported methods except GetTemplates and GetTemplateMetaInformations dereference it.
        /// </summary>
        public AutoMailer.Controller AutoMailerController { get; set; }

        #endregion Properties

        #region ExtDirect

        /// <summary>
        /// Reads every report in one query, then runs a second query per report to attach its data
        /// points. Exceptions are only logged; the result still has success true and holds whatever
        /// was read before the failure, then is filtered, paged and reduced to the requested
        /// properties.
        /// </summary>
        [ExportMethod("AutoMailer")]
        public object GetReportMailingConfigurations(int page, int start, int limit, FilterLink filters, List<Sorter> sorters, List<string> properties)
        {
            var result = new ExtDirectResult();
            var reportList = new List<MailReportData>();
            try
            {
                using (var con = DbConnector.PooledOpenConnection)
                {
                    using (var cmd = con.CreateCommand())
                    {
                        // No WHERE clause, so every report of every user is loaded.
                        cmd.CommandText = "SELECT \"ID\", \"PROFILE_ID\", \"DESCRIPTION\", \"SEND_FREQUENCY\", \"TIME\", \"RANGE\", \"REPRESENTATION\", \"FILE_FORMAT\", \"TEMPLATE_FILE\" FROM \"AutoReports\"";
                        using (var dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                // TIME is stored through ToUniversalTime in create and edit, so
                                // the value read back is marked as UTC.
                                var data = new MailReportData()
                                {
                                    description = dr["DESCRIPTION"].AsType<string>(),
                                    fileFormat = dr["FILE_FORMAT"].AsType<string>(),
                                    id = dr["ID"].AsType<int>(),
                                    range = dr["RANGE"].AsType<int>(),
                                    representation = dr["REPRESENTATION"].AsType<int>(),
                                    sendFrequency = dr["SEND_FREQUENCY"].AsType<int>(),
                                    template = dr["TEMPLATE_FILE"].AsType<string>(),
                                    time = DateTime.SpecifyKind(dr["TIME"].AsType<DateTime>(), DateTimeKind.Utc),
                                };

                                // With an empty PROFILE_ID, recipients stays null, because
                                // MailReportData does not initialise it. With an ID that matches
                                // no profile, recipients becomes an empty list.
                                var profileId = dr["PROFILE_ID"].AsType<string>();
                                if (!string.IsNullOrEmpty(profileId))
                                {
                                    var profile = AutoMailerController.Configuration.Profiles.FirstOrDefault(profile1 => profile1.ID.Equals(profileId));
                                    if (profile != null)
                                        data.recipients = profile.Recipients;
                                    else
                                        data.recipients = new List<Recipient>();
                                }

                                reportList.Add(data);
                            }
                        }
                    }
                    // Runs after the first reader is disposed and reuses the same connection,
                    // issuing one query per report.
                    foreach (var reportData in reportList)
                    {
                        using (var cmd = con.CreateCommand())
                        {
                            cmd.CommandText = "SELECT DATAPOINT_ID FROM \"AutoReportDataPoints\" WHERE \"AUTOREPORT_ID\"=?";
                            cmd.Parameters.AddWithValue("@AUTOREPORT_ID", reportData.id);
                            using (var dr = cmd.ExecuteReader())
                            {
                                while (dr.Read())
                                {
                                    var dataPointId = dr["DATAPOINT_ID"].AsType<string>();
                                    // Link rows whose data point no longer exists in the project
                                    // configuration are skipped silently.
                                    if (_HostingProject.Configuration.DataPoints.Items.ContainsKey(dataPointId))
                                    {
                                        var dataPoint = _HostingProject.Configuration.DataPoints.Items[dataPointId];
                                        // Each data point is reduced to a dictionary of ID, OPCTag
                                        // and Description. Create and edit read the "ID" key from
                                        // this same shape.
                                        reportData.datapoints.Add(dataPoint.SelectProperties(new[] { "ID", "OPCTag", "Description" }));
                                    }
                                }
                            }
                        }
                    }
                    con.Close();
                }
            }
            catch (Exception ex)
            {
                DebugHandler.Cle(ex.Message, EventLogEntryType.Error);
            }
            // Counted before FilterBy, so total is the number of all reports, not the number that
            // match the filter.
            var total = reportList.Count;
            var enumerable = reportList.FilterBy(filters);
            // When page is 0 or less, or start is negative, all filtered items are returned.
            // Otherwise, for example, start 25 and limit 25 pass 25 and 50 to IndexRange.
            var records = page <= 0 || start < 0 ? enumerable : enumerable.IndexRange(start, start + limit);
            result.success = true;
            result.total = total;
            result.result = records.SelectPropertiesFromItems(properties);
            return result;
        }

        /// <summary>
        /// Builds a new Profile from the description and sendFrequency and copies only
        /// CreationTime, MailAddress and Name from each recipient. It then inserts the report row
        /// and its data point links. The profile joins the controller configuration only when the
        /// row ID came back.
        /// </summary>
        [ExportMethod("AutoMailer")]
        public object CreateReportMailingConfiguration(MailReportData data, MetaInformation metaInformation)
        {
            var result = new ExtDirectResult();
            var profile = new Profile()
            {
                Name = data.description,
                Schedule = Schedule.CreateFromValue(data.sendFrequency)
            };
            // Iterates data.recipients outside the try, so the client has to send a recipients
            // list.
            foreach (var recipient in data.recipients)
            {
                profile.Recipients.Add(new Recipient()
                {
                    CreationTime = recipient.CreationTime,
                    MailAddress = recipient.MailAddress,
                    Name = recipient.Name
                });
            }
            int recordID = -1;
            try
            {
                using (var con = DbConnector.PooledOpenConnection)
                {
                    using (var cmd = con.CreateCommand())
                    {
                        // OleDb binds "?" placeholders by position and ignores parameter names, so
                        // the AddWithValue calls must stay in column order.
                        cmd.CommandText = "INSERT INTO AutoReports(\"PROFILE_ID\", \"USER_ID\", \"DESCRIPTION\", \"SEND_FREQUENCY\", \"TIME\", \"RANGE\", \"REPRESENTATION\", \"FILE_FORMAT\", \"TEMPLATE_FILE\") OUTPUT INSERTED.ID\r\n" +
                                          "                                    VALUES(?, ?, ?, ?, ?, ?, ?, ?, ?)";
                        // The new profile's ID is written as the link before the profile is added
                        // to the configuration, which happens only after the insert succeeds.
                        cmd.Parameters.AddWithValue("@PROFILE_ID", profile.ID);
                        cmd.Parameters.AddWithValue("@USER_ID", metaInformation.Session.GetOperator().ID);
                        cmd.Parameters.AddWithValue("@DESCRIPTION", data.description);
                        cmd.Parameters.AddWithValue("@SEND_FREQUENCY", data.sendFrequency);
                        cmd.Parameters.AddWithValue("@TIME", data.time.ToUniversalTime());
                        cmd.Parameters.AddWithValue("@RANGE", data.range);
                        cmd.Parameters.AddWithValue("@REPRESENTATION", data.representation);
                        cmd.Parameters.AddWithValue("@FILE_FORMAT", data.fileFormat);
                        cmd.Parameters.AddWithValue("@TEMPLATE_FILE", data.template);
                        // The OUTPUT INSERTED.ID clause makes ExecuteScalar return the generated
                        // key of the new row.
                        recordID = cmd.ExecuteScalar().AsType<int>();
                        data.id = recordID;
                    }
                    // Each entry needs an "ID" key, as produced by GetReportMailingConfigurations.
                    foreach (Dictionary<string, object> dataPoint in data.datapoints)
                    {
                        using (var cmd = con.CreateCommand())
                        {
                            cmd.CommandText = "INSERT INTO \"AutoReportDataPoints\"(\"DATAPOINT_ID\", \"AUTOREPORT_ID\") VALUES(?, ?)";
                            cmd.Parameters.AddWithValue("DATAPOINT_ID", dataPoint["ID"]);
                            cmd.Parameters.AddWithValue("AUTOREPORT_ID", data.id);
                            cmd.ExecuteNonQuery();
                        }
                    }
                    con.Close();
                }
            }
            catch (Exception ex)
            {
                DebugHandler.Cle(ex.Message, EventLogEntryType.Error);
                // Any negative ID skips registering the profile below and leaves success at its
                // default.
                recordID = -2;
            }
            if (recordID >= 0)
            {
                result.total = 1;
                result.result = data;
                result.success = true;
                AutoMailerController.Configuration.Profiles.Add(profile);
                AutoMailerController.Configuration.ActivateChanges();
                AutoMailerController.Configuration.SaveToFile();
            }
            return result;
        }

        /// <summary>
        /// Loads the report's PROFILE_ID and updates that profile's recipients, name and schedule,
        /// saving the mailer configuration. It then updates the row and, if a row changed, replaces
        /// all data point links. The configuration is saved before the UPDATE runs, so a failure
        /// after that point still leaves the profile changed. success is set once the UPDATE has
        /// run, even when it matched no row.
        /// </summary>
        [ExportMethod("AutoMailer")]
        public object EditReportMailingConfiguration(MailReportData data, MetaInformation metaInformation)
        {
            var result = new ExtDirectResult();
            object profileId = null;
            try
            {
                using (var con = DbConnector.PooledOpenConnection)
                {
                    using (var cmd = con.CreateCommand())
                    {
                        cmd.CommandText = "SELECT PROFILE_ID FROM \"AutoReports\" WHERE ID = ?";
                        cmd.Parameters.AddWithValue("@RECORD_ID", data.id);
                        profileId = cmd.ExecuteScalar();
                        if (profileId != null)
                        {
                            string id = profileId.AsType<string>();
                            var profile = AutoMailerController.Configuration.Profiles.FirstOrDefault(p => p.ID == id);
                            // Recipients without an ID get a new GUID string so each one can be
                            // told apart in the profile.
                            data.recipients.ForEach(recipient =>
                            {
                                if (string.IsNullOrEmpty(recipient.ID))
                                    recipient.ID = Guid.NewGuid().ToString();
                            });
                            // The client's list object is stored directly in the profile,
                            // replacing the old recipients.
                            profile.Recipients = data.recipients;
                            profile.Name = data.description;
// ReSharper disable once PossibleNullReferenceException
                            profile.Schedule.AdoptFromValue(data.sendFrequency, data.time);
                            AutoMailerController.Configuration.ActivateChanges();
                            AutoMailerController.Configuration.SaveToFile();
                        }
                    }
                    using (var cmd = con.CreateCommand())
                    {
                        // PROFILE_ID and USER_ID are not touched, so the report stays bound to its
                        // original profile and user.
                        cmd.CommandText = "UPDATE \"AutoReports\" SET \"DESCRIPTION\"=?, \"SEND_FREQUENCY\"=?, \"TIME\"=?, \"RANGE\"=?, \"REPRESENTATION\"=? , \"FILE_FORMAT\"=?, \"TEMPLATE_FILE\"=? WHERE ID=?";
                        cmd.Parameters.AddWithValue("@DESCRIPTION", data.description);
                        cmd.Parameters.AddWithValue("@SEND_FREQUENCY", data.sendFrequency);
                        cmd.Parameters.AddWithValue("@TIME", data.time.ToUniversalTime());
                        // Lacks the "@" of its neighbours, which has no effect because binding is
                        // positional.
                        cmd.Parameters.AddWithValue("RANGE", data.range);
                        cmd.Parameters.AddWithValue("@REPRESENTATION", data.representation);
                        cmd.Parameters.AddWithValue("@FILE_FORMAT", data.fileFormat);
                        cmd.Parameters.AddWithValue("@TEMPLATE_FILE", data.template);
                        cmd.Parameters.AddWithValue("@ID", data.id);
                        var rowsAffected = cmd.ExecuteNonQuery();
                        if (rowsAffected > 0)
                        {
                            using (var deleteCmd = con.CreateCommand())
                            {
                                // Deleting every link first and then inserting the sent list makes
                                // the stored set equal data.datapoints exactly. An empty list
                                // leaves the report with no data points.
                                deleteCmd.CommandText = "DELETE FROM \"AutoReportDataPoints\" WHERE \"AUTOREPORT_ID\"=?";
                                deleteCmd.Parameters.AddWithValue("AUTOREPORT_ID", data.id);
                                deleteCmd.ExecuteNonQuery();
                            }
                            foreach (var dataPoint in data.datapoints)
                            {
                                using (var addDataPointsCmd = con.CreateCommand())
                                {
                                    addDataPointsCmd.CommandText =
                                        "INSERT INTO \"AutoReportDataPoints\"(\"DATAPOINT_ID\", \"AUTOREPORT_ID\") VALUES(?, ?)";
                                    addDataPointsCmd.Parameters.AddWithValue("DATAPOINT_ID", dataPoint["ID"]);
                                    addDataPointsCmd.Parameters.AddWithValue("AUTOREPORT_ID", data.id);
                                    addDataPointsCmd.ExecuteNonQuery();
                                }
                            }
                            con.Close();
                        }
                        result.success = true;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHandler.Cle(ex.Message, EventLogEntryType.Error);
            }
            return result;
        }

        /// <summary>
        /// Turns a wildcard pattern into a regex by escaping "." and mapping "*" to ".*". For
        /// example, "*.csv" becomes ".*\.csv". There are no anchors, so a match anywhere in the id
        /// counts, and other regex characters pass through unchanged.
        /// </summary>
        [ExportMethod("AutoMailer")]
        public object GetTemplates(string searchPattern)
        {
            var result = new ExtDirectResult();

            var quotedSearchPattern = searchPattern.Replace(".", @"\.").Replace("*", ".*");

            // A deferred query: Count enumerates it once here, and it is enumerated again when the
            // result is serialized.
            var templates = from template in _Templates
                where Regex.IsMatch(template.id, quotedSearchPattern, RegexOptions.IgnoreCase)
                select template;

            result.total = templates.Count();
            result.result = templates;
            result.success = true;

            return result;
        }

        /// <summary>
        /// Decides the report type from the extension alone: ".csv" gives "meter" and anything else
        /// gives "history". The comparison is case-sensitive, so ".CSV" yields "history".
        /// </summary>
        [ExportMethod("AutoMailer")]
        public object GetTemplateMetaInformations(string templatePath)
        {
            var result = new ExtDirectResult();

            if (Path.GetExtension(templatePath).Equals(".csv"))
                result.result = new
                {
                    reportType = "meter"
                };
            else
                result.result = new
                {
                    reportType = "history"
                };

            result.success = true;

            return result;
        }

        /// <summary>
        /// Looks up the profile linked to the report, deletes the row, and removes the profile only
        /// if a row was actually deleted. The first query sits outside the try, so its exceptions
        /// reach the caller.
        /// </summary>
        [ExportMethod("AutoMailer")]
        public object RemoveReportMailingConfiguration(MailReportData reportData, MetaInformation metaInformation)
        {
            var result = new ExtDirectResult();
            Profile profile = null;

            using (var con = DbConnector.PooledOpenConnection)
            {
                using (OleDbCommand cmd = con.CreateCommand())
                {
                    cmd.CommandText = "SELECT \"PROFILE_ID\" FROM \"AutoReports\" WHERE ID=?";
                    cmd.Parameters.AddWithValue("@ID", reportData.id);
                    var databaseQuery = cmd.ExecuteScalar();
                    if (databaseQuery != null)
                    {
                        var profileID = databaseQuery.AsType<string>();
                        profile = AutoMailerController.Configuration.Profiles.FirstOrDefault(p => p.ID == profileID);
                    }
                }
                using (OleDbCommand cmd = con.CreateCommand())
                {
                    cmd.CommandText = "DELETE FROM \"AutoReports\" WHERE \"ID\"=?";
                    cmd.Parameters.AddWithValue("@ID", reportData.id);
                    try
                    {
                        result.success = cmd.ExecuteNonQuery() > 0;
                        if (result.success && profile != null)
                        {
                            AutoMailerController.Configuration.Profiles.Remove(profile);
                            AutoMailerController.Configuration.ActivateChanges();
                            AutoMailerController.Configuration.SaveToFile();
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugHandler.Cle(ex.Message, EventLogEntryType.Error);
                    }
                }
                con.Close();
            }
            return result;
        }

        #endregion ExtDirect

        /// <summary>
        /// An entry of the template cache. id is the file path relative to the template directory
        /// and serves as the value GetTemplates matches against.
        /// </summary>
        public struct TemplateInfo
        {
            #region Properties

            public string name { get; set; }
            public string id { get; set; }
            public string reportType { get; set; }

            #endregion Properties
        }


        /// <summary>
        /// The "Reporttemplates" folder next to the executing assembly. Converting EscapedCodeBase
        /// through Uri.LocalPath yields a plain file system path.
        /// </summary>
        private string _TemplateDirectory = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase).LocalPath),
                                "Reporttemplates"));

        /// <summary>
        /// Written by BuildTemplateCache on its background task and read by GetTemplates.
        /// </summary>
        private List<TemplateInfo> _Templates = new List<TemplateInfo>();

        private IBCONProject _HostingProject;

        /// <summary>
        /// Walks the template directory recursively and keeps only files that
        /// Data.Export.ExportBase.GetDataType classifies as history or meter data. If the directory
        /// is missing, the cache stays empty.
        /// </summary>
        private void BuildTemplateCache()
        {
            var reportTypeDirectory = new DirectoryInfo(_TemplateDirectory);
            if (reportTypeDirectory.Exists)
            {
                foreach (var file in reportTypeDirectory.GetFiles("*.*", SearchOption.AllDirectories))
                {
                    var type = "unknown";
                    var datatype = Data.Export.ExportBase.GetDataType(file.FullName);
                    if (datatype == Data.Export.DataType.HistoryData)
                        type = "history";
                    else if (datatype == Data.Export.DataType.MeterData)
                        type = "meter";
                    if (datatype != Data.Export.DataType.UnknownData)
                    {
                        // Removing the directory prefix turns "<template dir>\meter\a.csv" into
                        // the id "\meter\a.csv", keeping the leading separator. The name for that
                        // file is "a".
                        _Templates.Add(new TemplateInfo() { name = Path.GetFileNameWithoutExtension(file.Name), id = file.FullName.Remove(0, _TemplateDirectory.Length), reportType = type });
                    }
                }
            }

        }
    }
}
