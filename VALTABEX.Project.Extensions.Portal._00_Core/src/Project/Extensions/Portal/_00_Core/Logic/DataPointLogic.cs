/*
 * Serves the portal's remote-callable data point operations, exported under the DataPoints and
 * LiveDataPoints groups. It pages, filters and edits configured data points, reads and writes live
 * values, exports recorded history as a CSV download and manages per-session change subscriptions.
 * Push subscriptions from RegisterForDataPointChanges are kept in a shared
 * session-to-handler-to-ID map that is locked on itself. The project's update event feeds
 * HandleLiveDataPointUpdates, which matches changed IDs against that map and queues events into
 * each subscribing session; session removal drops that session's entries. Polled handlers instead
 * keep their IDs on the session itself, and configuration writes and deletes end by recording the
 * affected IDs in a shared user record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VALTABEX.Project.Extensions.Portal._00_Core.ClassExtensions;
using VALTABEX.Interface;
using VALTABEX.Interface.Project;
using VALTABEX.Project.Extensions.Portal._00_Core.LiveData;
using ExtDirectStack;
using ExtDirectStack.Attributes;
using ExtDirectStack.ClassExtensions;
using ExtDirectStack.Invoker;
using VALTABEX.Project.Configuration.Data.Complex;
using VALTABEX.Project.Configuration.Data;
using VALTABEX.Project.Configuration.User;
using VALTABEX.Interface.Static.Filters;
using VALTABEX.Interface.Project.Data.Live;
using VALTABEX.Project.Configuration.Access;
using VALTABEX.Project.Extensions.Portal._00_Core.Web;
using System.IO;
using VALTABEX.Interface.Project.Configuration.Data;
using System.Reflection;
using VALTABEX.Project.Events.Log;
using VALTABEX.Interface.Static;
using Tools = VALTABEX.Project.Extensions.Connectivity.DAE.Tools;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Threading;
using VALTABEX.Project.Extensions.Portal.ClassExtensions;
using VALTABEX.Interface.Project.Data;
using VALTABEX.Interface.Project.Configuration;
using VALTABEX.Interface.Project.Configuration.User;

namespace VALTABEX.Project.Extensions.Portal._00_Core.Logic
{
    /// <summary>
    /// One instance works for one hosting project and controller; the constructor attaches it to
    /// session removal and to the project's live data updates.
    /// </summary>
    public class DataPointLogic
    {
        /// <summary>
        /// Maps each public instance property name of ILiveDataPoint to its PropertyInfo. It is
        /// built on first access under the write lock and reused afterwards. WriteDataPoints
        /// applies client-sent property names through it, so a name missing here is ignored.
        /// </summary>
        private Dictionary<string, System.Reflection.PropertyInfo> LiveDataPointProperties
        {
            get
            {
                lock (_LiveDataPointWriteLockObj)
                {
                    if (_LiveDataPointProperties == null)
                    {
                        var type = typeof(ILiveDataPoint);
                        _LiveDataPointProperties = new Dictionary<string, PropertyInfo>();
                        foreach (var pi in type.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
                        {
                            _LiveDataPointProperties[pi.Name] = pi;
                        }
                    }
                }
                return _LiveDataPointProperties;
            }
        }

        private VALTABEX.Interface.Project.IBCONProject _HostingProject;
        private Controller _Controller;
        /// <summary>
        /// Push subscriptions: a session ID maps to handler IDs, and each handler ID maps to the
        /// data point IDs it watches. Every access locks on this dictionary itself, because the
        /// update and session-removed handlers reach it from other threads.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>> _LiveDataPointCovHandler = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>>();
        private object _LiveDataPointWriteLockObj = new object();
        /// <summary>
        /// Matches unsigned decimal strings with at most one fractional part after '.' or ','. For
        /// example "12" and "3,75" match, while "-2", "1e3" and "1.2.3" do not.
        /// </summary>
        private System.Text.RegularExpressions.Regex _IsNumericRegex = new System.Text.RegularExpressions.Regex(@"^\d+((\.|,)\d+)?$", RegexOptions.Compiled);
        private Dictionary<string, PropertyInfo> _LiveDataPointProperties;


        /// <summary>
        /// Subscribes to the static session-removed event and to the project's live update event;
        /// both handlers work on the subscription map under its lock.
        /// </summary>
        public DataPointLogic(IBCONProject project, Controller controller)
        {
            this._HostingProject = project;
            this._Controller = controller;
            Session2.OnSessionRemoved += new Session2.SessionRemoved(Session2_OnSessionRemoved);
            this._HostingProject.Data.DataPoints.OnUpdateDataPoints += DataPoints_OnUpdateDataPoints;
        }

        /// <summary>
        /// Reduces the update event's payload to the changed IDs. It uses the tab-separated strings
        /// if present, otherwise the data point objects.
        /// </summary>
        private void DataPoints_OnUpdateDataPoints(object sender, VALTABEX.Interface.Project.Data.LiveDataPointsEventArgs e)
        {
            List<string> dataPointIds = null;
            if (e.LiveDataPointStrings != null)
            {
                dataPointIds = new List<string>(e.LiveDataPointStrings.Length);
                foreach (string existing in e.LiveDataPointStrings)
                {
                    // The ID is the first tab-separated field, so "A\tB\tC" yields "A"; a string
                    // with no tab is used whole.
                    string id = existing.Split('\t')[0];
                    dataPointIds.Add(id);
                }
            }
            else if (e.LiveDataPoints != null)
            {
                dataPointIds = e.LiveDataPoints.Select(dp => dp.ID).ToList();
            }
            else
            {
                // With neither carrier set, this throws on the raiser's thread and no update is
                // forwarded.
                throw new Exception("No ILiveDataPoint-Carrier found!!!\nNo updates will be processed");
            }

            HandleLiveDataPointUpdates(dataPointIds);
        }

        /// <summary>
        /// Drops every push subscription of a session that ends, so later updates prepare no events
        /// for it.
        /// </summary>
        private void Session2_OnSessionRemoved(Session2 session)
        {
            lock (this._LiveDataPointCovHandler)
            if (this._LiveDataPointCovHandler.ContainsKey(session.ID))
            {
                this._LiveDataPointCovHandler.Remove(session.ID);
            }
        }

        private void HandleLiveDataPointUpdates(IEnumerable<string> changedDatapoints)
        {
            // Builds a deferred query that flattens each session's handlers and intersects each
            // handler's watched IDs with the changed IDs. Handlers with no overlap are dropped and
            // the rest are grouped by session ID. Example: session S with h1 watching [A,B] and h2
            // watching [C], with changed IDs [B,D], gives one group S holding (h1,[B]).
            var handlingDictionaries = this._LiveDataPointCovHandler
                    .SelectMany(sessionWithHandlers => sessionWithHandlers.Value, (sessionWithHandlers, handler) => new { sessionWithHandlers, handler })
                    .Select(e => new { e, datapoints = e.handler.Value.Intersect(changedDatapoints) })
                    .Where(e => e.datapoints.Count() > 0)
                    .Select(e => new { e, handlerList = new { datapoints = e.datapoints, handlerName = e.e.handler.Key } })
                    .GroupBy(e => e.e.e.sessionWithHandlers.Key, e => e.handlerList);

            // The query above first runs in this foreach, so reading the map and enqueuing happen
            // under one lock.
            lock (this._LiveDataPointCovHandler)
            foreach (var dpHandler in handlingDictionaries)
            {
                // A session ID that still has subscriptions but no longer resolves to a session is
                // skipped here.
                var session = Session2.GetSession(dpHandler.Key);
                if (session != null)
                {
                    var events = new ExtDirectEvent[dpHandler.Count()];
                    int eventIdx = 0;
                    foreach (var dp in dpHandler)
                    {
                        // This Select is deferred, so each value is read from the project whenever
                        // dps is enumerated, not while the event is built.
                        var dps = dp.datapoints.Select(dpId =>
                        {
                            var dataPoint = this._HostingProject.Data.DataPoints.GetDataPoint(dpId);
                            object val = null;
                            if (dataPoint != null)
                            {
                                switch ((DataPointDataType)dataPoint.ConfigReference.DataType)
                                {
                                    case DataPointDataType.Boolean:
                                        val = dataPoint.ValueBool;
                                        break;
                                    case DataPointDataType.Integer:
                                    case DataPointDataType.Float:
                                        val = dataPoint.ValueDouble;
                                        break;
                                    case DataPointDataType.String:
                                        var valueString = dataPoint.ValueString;
                                        val = valueString;
                                        double parsed;
                                        // Numeric-looking strings are sent as numbers. "3,75"
                                        // matches the regex, becomes "3.75" and parses invariantly
                                        // to 3.75. "-2" does not match, so it stays a string.
                                        if (_IsNumericRegex.IsMatch(dataPoint.ValueString)
                                            && double.TryParse(valueString.Replace(',', '.'), NumberStyles.Number, NumberFormatInfo.InvariantInfo, out parsed))
                                        {
                                            val = parsed;
                                        }
                                        break;
                                    default:
                                        val = dataPoint.ValueString;
                                        break;
                                }
                            }
                            // An ID that no longer resolves still gets an entry, with value and
                            // the three raw fields null.
                            return new { ID = dpId, value = val, ValueString = dataPoint?.ValueString, ValueDouble = dataPoint?.ValueDouble, ValueBool = dataPoint?.ValueBool };
                        });

                        // The event name carries the handler ID, so each handler of a session gets
                        // its own event; all events of the session are queued in one call.
                        events[eventIdx++] = new ExtDirectEvent("UpdateDatapoints_" + dp.handlerName, new { type = "update", data = dps });
                    }
                    session.EnqueueEvents(events);
                }
            }
        }

        /// <summary>
        /// Returns fixed figures: limit, used and free are all 100000, while every maximum and both
        /// valid flags are 0. Nothing is read from the project.
        /// </summary>
        [ExportMethod("DataPoints")]
        public Object GetLicenseInformations()
        {
            ExtDirectResult retVal = new ExtDirectResult();
            int dpLimit = 100000;
            int usedDps = dpLimit;
            int freeDps = dpLimit;

            int maxDps = 0;
            int maxPages = 0;
            int maxUsers = 0;
            int valid = 0;

            var current = new { limit = dpLimit, used = usedDps, free = freeDps, valid = valid };

            var maximum = new { dp = maxDps, pages = maxPages, users = maxUsers, valid = valid };

            retVal.result = new { current = current, max = maximum };
            retVal.success = true;
            return retVal;
        }

        /// <summary>
        /// IDs not found in the configuration are left out, so total can be lower than the number
        /// requested. If an exception occurs, the entries collected so far are dropped and the
        /// result returns without success being set.
        /// </summary>
        [ExportMethod("DataPoints")]
        public Object GetConfigDpDescriptions(List<String> datapointIds)
        {
            ExtDirectResult retVal = new ExtDirectResult();
            try
            {
                List<object> localRetVal = new List<object>();
                IConfigurationDataPoint dataPoint;
                foreach (string dataPointId in datapointIds)
                {
                    dataPoint = _HostingProject.Configuration.DataPoints.GetDataPoint(dataPointId);
                    if (dataPoint != null)
                    {
                        localRetVal.Add(new { id = dataPoint.ID, description = dataPoint.Description });
                    }
                }

                retVal.result = localRetVal;
                retVal.total = localRetVal.Count;
                retVal.success = true;
            }
            catch (Exception)
            { }
            return retVal;
        }

        /// <summary>
        /// Filters, sorts, counts, pages and projects the configuration data points. When no sorter
        /// is given, it sorts by ID. total counts every filtered item, not just the page, and a
        /// negative start returns all of them. Example: start 50 with limit 25 asks IndexRange for
        /// 50 to 75.
        /// </summary>
        [ExportMethodAttribute("DataPoints")]
        public Object GetConfigDpList(int page, int start, int limit, FilterLink filters, List<Sorter> sorters, List<String> properties)
        {
            ExtDirectResult retVal = new ExtDirectResult();
            var loc_dataPoints = _HostingProject.Configuration.DataPoints.GetDataPoints();

            // Filter
            var dataPoints = loc_dataPoints.FilterBy(filters);

            // Order
            var orderedDps = dataPoints.OrderBy(sorters.DefaultIfEmpty(new Sorter("ID")));

            // Get Total
            long totalCount = orderedDps.Count();

            // Get Page
            IEnumerable<IConfigurationDataPoint> pagedDps = start >= 0 ? orderedDps.IndexRange(start, start + limit) : orderedDps;

            // Remap Properties
            var mappedDps = pagedDps.SelectPropertiesFromItems(properties);

            retVal.total = totalCount;
            retVal.result = mappedDps.ToArray();
            retVal.success = true;
            return retVal;
        }

        /// <summary>
        /// Fordert die aufgezeichneten Werte eines Datenpunktes im angegebenen Zeitraum an und wartet bis zu einer Minute auf die Antwort.
        /// </summary>
        /// <param name="datapointId">ID des zu ladenden Datenpunktes</param>
        /// <param name="from">Anfangsdatum der Werteaufzeichnung</param>
        /// <param name="to">Enddatum der Werteaufzeichnung</param>
        /// <returns>Die geladenen Datenpunkte oder null, wenn keine Antwort eingegangen ist</returns>
        private ILiveDataPoint[] GetHistoryData(string datapointId, DateTime from, DateTime to)
        {
            // MetaData vbereithalten (Request-ID angeben)
            IMethodMetadata metaData = new MethodMetadata();
            // A new GUID under the context "requestId" tags this request. The handler below
            // accepts only a response whose metadata carries the same pair, so concurrent requests
            // on the shared history event do not take each other's results.
            IMethodInformation mi = new MethodInformation();
            mi.Message = System.Guid.NewGuid().ToString();
            mi.MethodContext = "requestId";
            metaData.AddMethodInformation(mi);

            // Event am History-Service registrieren
            AutoResetEvent waitHandle = new AutoResetEvent(false);
            ILiveDataPoint[] resultDatapoints = null;
            // Runs on the thread that raises the history event; it stores the points and releases
            // the waiting caller.
            LiveDataPointsEvent ev = new LiveDataPointsEvent((object sender, LiveDataPointsEventArgs e) =>
            {
                foreach (var metaInformation in e.Metadata.MethodInformation)
                    if (metaInformation.MethodContext == "requestId"
                        && metaInformation.Message == mi.Message)
                    {
                        resultDatapoints = e.LiveDataPoints;
                        waitHandle.Set();
                        return;
                    }
            });

            // The history request addresses the point by its legacy index plus one, so legacy
            // index 4 gives object_id5 and index 5. An unknown ID fails on this line, before any
            // subscription is made.
            var legacyIndex = _HostingProject.Data.DataPoints.Items[datapointId].LegacyIndex + 1;
            // Subscribed before the request is sent, so a response raised during GetDataPoints
            // itself is still caught.
            _HostingProject.Data.DataPoints.History.OnGetDataPoints += ev;
            StringBuilder sb = new StringBuilder();
            // Builds tab-separated placeholder/value pairs for table name, legacy index, start
            // time and end time. Doubled braces yield literal braces, and the times use the
            // current culture's ToString format.
            sb.AppendFormat("{{Meta.TableName}}\tobject_id{0}\t{{Meta.LegacyIndex}}\t{0}\t{{Timestamp.DateTimeFrom}}\t{1}\t{{Timestamp.DateTimeTo}}\t{2}",
                legacyIndex,
                from.ToString(),
                to.ToString());
            var request = sb.ToString();
            _HostingProject.Data.DataPoints.History.GetDataPoints(request, ref metaData);

            // Waits at most 60 seconds. On timeout resultDatapoints stays null, and that null is
            // the only sign of the timeout.
            waitHandle.WaitOne(60000);    // 1 minute
            // After unsubscribing, a response that arrives late is no longer seen.
            _HostingProject.Data.DataPoints.History.OnGetDataPoints -= ev;

            return resultDatapoints;
        }

        /// <summary>
        /// Fetches history for each data point in turn, each fetch waiting up to a minute. It
        /// writes the series side by side into a temporary UTF-8 CSV and returns a download ticket
        /// for that file. Points that throw, time out or return nothing get no columns at all.
        /// </summary>
        [ExportMethodAttribute("DataPoints")]
        public Object GetHistoryDataAsCsv(List<string> datapoints, DateTime from, DateTime to, MetaInformation metaInformation)
        {
            ExtDirectResult retVal = new ExtDirectResult();

            Dictionary<string, ILiveDataPoint[]> data = new Dictionary<string, ILiveDataPoint[]>();
            foreach (string datapoint in datapoints)
            {
                ILiveDataPoint[] result = null;

                try
                {
                    result = GetHistoryData(datapoint, from, to);
                }
                catch (Exception)
                {
                }

                if (result != null && result.Length > 0)
                    data[datapoint] = result;
            }

            var RealDumpLocation = Path.GetTempFileName();
            using (var sw = new System.IO.StreamWriter(RealDumpLocation, false, Encoding.UTF8))
            {
                var theStringBuilder = new StringBuilder();

                // Column order follows the dictionary's key order. count is the length of the
                // longest series, which sets the number of data rows.
                var keySet = new List<string>(data.Keys);
                int count = 0;
                foreach (var array in data.Values)
                    if (array.Length > count) count = array.Length;

                for (int i = 0; i < keySet.Count; i++)
                {
                    // The header has two columns per point; keys A and B give "Timestamp (A);Value
                    // (A);Timestamp (B);Value (B)" and then CRLF. With no data, nothing is written
                    // and the file stays empty.
                    theStringBuilder.Append(String.Format("Timestamp ({0})", keySet[i])).Append(";").Append(String.Format("Value ({0})", keySet[i])).Append(i < keySet.Count - 1 ? ";" : "\r\n");
                }
                sw.Write(theStringBuilder.ToString());
                // Resetting length and capacity empties the builder before it is reused for the
                // cells.
                theStringBuilder.Length = 0;
                theStringBuilder.Capacity = 0;

                for (int i = 0; i < count; i++)
                {
                    for (int j = 0; j < keySet.Count; j++)
                    {
                        var key = keySet[j];
                        // Shorter series are padded with empty cells. If A has 3 values and B has
                        // 1, rows 2 and 3 end in ";;" where B's pair would be.
                        var performInclude = data[key].Length > i;
                        // Timestamps are seconds since 1904, converted by the connectivity tools.
                        // Timestamps and values are both formatted with the current culture, so
                        // separators follow the server's locale.
                        var TimeStamp = performInclude ? Tools.TimeFromSecSince1904(data[key][i].Timestamp).ToString() : String.Empty;
                        var Value = performInclude ? Convert.ToString(data[key][i].ValueDouble) : String.Empty;
                        theStringBuilder.Append(TimeStamp).Append(';').Append(Value).Append(j < keySet.Count - 1 ? ";" : "\r\n");
                        // Each cell pair is written at once and the builder cleared, so it never
                        // holds more than one pair.
                        sw.Write(theStringBuilder.ToString());
                        theStringBuilder.Length = 0;
                    }
                }
            }

            // The download file name embeds the local server time as
            // year-month-day_hour-minute-second, with hour and seconds unpadded.
            retVal.result = metaInformation.Session.CreateFileSystemDownloadTicket(
                                 RealDumpLocation, true,
                                 mimeType: "text/x-comma-separated-values",
                                 downloadFileName: String.Format("Export_{0}.csv", DateTime.Now.ToString(@"yyyy-MM-dd_H-mm-s"))
                            );
            retVal.success = true;
            return retVal;
        }

        /// <summary>
        /// Creates a polled change handler over the project's live data points and records its ID
        /// in the session's own list. The dispose and read methods check that list before touching
        /// a handler. The ID is recorded before the data points are added, and any exception is
        /// swallowed, leaving the result without success.
        /// </summary>
        [ExportMethodAttribute("LiveDataPoints")]
        public Object CreateLiveDataCovHandler(List<string> datapointIds, MetaInformation metaInfo)
        {
            CovHandler handler = null;
            ExtDirectResult retVal = new ExtDirectResult();

            try
            {
                handler = CovHandler.CreateNewHandler(this._HostingProject.Data.DataPoints);
                metaInfo.Session.GetOwnCovHandlerIds().Add(handler.Id);
                handler.AddDataPointsToList(datapointIds);

                retVal.result = new { id = handler.Id, count = handler.Items.Count };
                retVal.success = true;
            }
            catch
            {

            }

            return retVal;
        }

        /// <summary>
        /// Deletes a handler only if its ID is in the calling session's own list, so one session
        /// cannot remove another session's handler. An unknown ID returns without success.
        /// </summary>
        [ExportMethodAttribute("LiveDataPoints")]
        public Object DisposeCovHandler(string handlerId, MetaInformation metaInfo)
        {
            var ownCovHandlerIds = metaInfo.Session.GetOwnCovHandlerIds();

            ExtDirectResult retVal = new ExtDirectResult();
            if (ownCovHandlerIds.Contains(handlerId))
            {
                CovHandler.DeleteCovHandler(handlerId);
                ownCovHandlerIds.Remove(handlerId);
                retVal.success = true;
            }

            return retVal;
        }

        /// <summary>
        /// Returns every item of an owned handler as ID, Quality and ValueString. This is the full
        /// snapshot, whereas GetUpdatedDataPointValues returns only changes.
        /// </summary>
        [ExportMethodAttribute("LiveDataPoints")]
        public Object GetAllDataPointValues(string handlerId, MetaInformation metaInfo)
        {
            var ownCovHandlerIds = metaInfo.Session.GetOwnCovHandlerIds();
            ExtDirectResult retVal = new ExtDirectResult();

            if (ownCovHandlerIds.Contains(handlerId))
            {
                retVal.result = CovHandler.GetHandler(handlerId).Items.Values.SelectPropertiesFromItems(new string[] { "ID", "Quality", "ValueString" });
                retVal.success = true;
                retVal.total = CovHandler.GetHandler(handlerId).Items.Values.Count;
            }

            return retVal;
        }

        /// <summary>
        /// Registers a push subscription. The filter is evaluated once, now, and fixes the
        /// handler's ID list, so points added later are not picked up. If nothing matches, no
        /// handler is created and neither success nor result is set.
        /// </summary>
        [ExportMethodAttribute("LiveDataPoints")]
        public Object RegisterForDataPointChanges(FilterLink filters, MetaInformation metaInformation)
        {
            ExtDirectResult retVal = new ExtDirectResult();
            var lvDps = _HostingProject.Data.DataPoints.GetDataPoints().FilterBy(filters);
            if (lvDps.Count() > 0)
            {
                var handlerId = System.Guid.NewGuid().ToString();

                // Handler unter Session speichern 
                Session2 session = metaInformation.Session;
                // Creates the session entry on first use. Because the handler ID is a new GUID, a
                // registration never overwrites an existing list.
                lock (this._LiveDataPointCovHandler)
                {
                    if (!this._LiveDataPointCovHandler.ContainsKey(session.ID))
                    {
                        this._LiveDataPointCovHandler[session.ID] = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>();
                    }

                    this._LiveDataPointCovHandler[session.ID][handlerId] = new System.Collections.Generic.List<string>();
                    foreach (var lvDp in lvDps)
                    {
                        this._LiveDataPointCovHandler[session.ID][handlerId].Add(lvDp.ID);
                    }

                    retVal.total = this._LiveDataPointCovHandler[session.ID][handlerId].Count;
                }

                retVal.success = true;
                retVal.result = handlerId;
            }

            return retVal;
        }

        /// <summary>
        /// Removes one push subscription of the calling session and drops the session entry once
        /// its last handler is gone. The lookup goes through the caller's session ID, so another
        /// session's handler is never found.
        /// </summary>
        [ExportMethodAttribute("LiveDataPoints")]
        public Object UnregisterForDataPointChanges(string handlerId, MetaInformation metaInformation)
        {
            ExtDirectResult retVal = new ExtDirectResult();

            Session2 session = metaInformation.Session;
            lock (this._LiveDataPointCovHandler)
            if (this._LiveDataPointCovHandler.ContainsKey(session.ID) && this._LiveDataPointCovHandler[session.ID].ContainsKey(handlerId))
            {
                this._LiveDataPointCovHandler[session.ID].Remove(handlerId);
                if (this._LiveDataPointCovHandler[session.ID].Count <= 0)
                    this._LiveDataPointCovHandler.Remove(session.ID);
                retVal.success = true;
            }

            return retVal;
        }

        /// <summary>
        /// Follows the same flow as GetConfigDpList on live data points, adding grouping. Sorters
        /// are passed through as given, with no ID fallback.
        /// </summary>
        [ExportMethodAttribute("LiveDataPoints")]
        public Object GetLiveDataPoints(int page, int start, int limit, FilterLink filters, List<Sorter> sorters, List<Grouper> groups, List<string> properties)
        {
            ExtDirectResult retVal = new ExtDirectResult();
            var dataPoints = _HostingProject.Data.DataPoints.GetDataPoints();

            // Filter
            var filtered = dataPoints.FilterBy(filters);

            // Order
            IEnumerable<ILiveDataPoint> ordered = null;
            // With groupers, only the first one counts. Points are grouped by that property's
            // value and each group is sorted on its own. The groups are then concatenated in the
            // order their keys first appear, so values X, Y, X give the X group before the Y
            // group.
            if (groups.Count == 0)
            {
                ordered = filtered.OrderBy(sorters);
            }
            else
            {
                var grouped = filtered.GroupBy(x => x.GetValue<object>(groups.First().Property));
                var tmplist = new List<ILiveDataPoint>();
                foreach (var subgrouped in grouped)
                {
                    var subordered = subgrouped.OrderBy(sorters);
                    tmplist.AddRange(subordered);
                }
                ordered = tmplist;
            }

            // Get Total
            long totalCount = ordered.Count();

            // Get Page
            var paged = (page >= 0 && start >= 0 && limit > 0) ? ordered.IndexRange(start, start + limit) : ordered;

            // Remap Properties
            retVal.success = true;
            retVal.total = totalCount;
            // Paging applies only when page and start are non-negative and limit is positive;
            // otherwise all ordered items are returned. total stays the unpaged count.
            retVal.result = paged.SelectPropertiesFromItems(properties);
            return retVal;
        }

        /// <summary>
        /// Returns only the values the owned handler reports as changed, with the same three
        /// properties as the full snapshot. GetChangedValues is called once per request.
        /// </summary>
        [ExportMethodAttribute("LiveDataPoints")]
        public Object GetUpdatedDataPointValues(string handlerId, MetaInformation metaInfo)
        {
            var ownCovHandlerIds = metaInfo.Session.GetOwnCovHandlerIds();
            ExtDirectResult retVal = new ExtDirectResult();

            if (ownCovHandlerIds.Contains(handlerId))
            {
                var changedValues = CovHandler.GetHandler(handlerId).GetChangedValues();
                retVal.result = changedValues.SelectPropertiesFromItems(new string[] { "ID", "Quality", "ValueString" });
                retVal.success = true;
                retVal.total = changedValues.Count;
            }

            return retVal;
        }

        /// <summary>
        /// Looks up each requested ID directly. Any exception during lookup or projection aborts
        /// the whole call, which then returns without success.
        /// </summary>
        [ExportMethodAttribute("LiveDataPoints")]
        public Object GetLiveDataSimple(List<string> datapointIds)
        {
            ILiveDataPoint[] dps = new ILiveDataPoint[datapointIds.Count];
            ExtDirectResult retVal = new ExtDirectResult();

            try
            {
                for (int i = 0; i < datapointIds.Count; i++)
                {
                    dps[i] = this._HostingProject.Data.DataPoints.Items[datapointIds[i]];
                }

                retVal.success = true;
                retVal.total = dps.Length;
                retVal.result = dps.SelectPropertiesFromItems(new string[] { "ID", "Quality", "ValueString" });
            }
            catch
            {

            }

            return retVal;
        }

        /// <summary>
        /// Puts the points into edit state, deletes them, marks the project changed and publishes
        /// the deleted points through the shared record. total counts the points the delete
        /// returned.
        /// </summary>
        [ExportMethodAttribute("DataPoints")]
        public Object DeleteConfigDataPoints(List<String> dataPointIds)
        {
            ExtDirectResult retVal = new ExtDirectResult();

            // Only IEditable
            _HostingProject.Configuration.DataPoints.EditDataPointsSync(dataPointIds.ToArray());

            // Delete
            var deletedDataPoints = _HostingProject.Configuration.DataPoints.DeleteDataPointsSync(dataPointIds.ToArray());
            _HostingProject.HostingCollection.SetProjectState(_HostingProject.ID, ProjectStateType.Changed);

            SignalingConfigDpUpdates(null, null, deletedDataPoints);
            retVal.total = deletedDataPoints.Length;
            retVal.success = true;
            return retVal;
        }

        /// <summary>
        /// Saves client DTOs as configuration data points. An existing ID is updated in place, and
        /// an unknown ID creates a new ConfigurationDataPoint or AggregateDataPoint according to
        /// the DTO's DataType. DTOs without an ID are skipped.
        /// </summary>
        [ExportMethodAttribute("DataPoints")]
        public Object WriteConfigDataPoints(List<BasicDaeTransferObject> datapoints)
        {
            ExtDirectResult retVal = new ExtDirectResult();
            var listToSave = new List<IConfigurationDataPoint>(datapoints.Count);

            var changedDps = new List<IConfigurationDataPoint>();
            var addedDps = new List<IConfigurationDataPoint>();

            foreach (var dto in datapoints)
            {
                var dpID = dto["ID"] as string;
                if (string.IsNullOrEmpty(dpID)) continue;

                var dp = _HostingProject.Configuration.DataPoints.GetDataPoint(dpID) as ConfigurationDataPoint;
                if (dp != null)
                {
                    // Copies the DTO's values onto the stored object. The aggregate branch treats
                    // that same stored object as an AggregateDataPoint.
                    if (typeof(ConfigurationDataPoint).Equals(dto.DataType))
                    {
                        listToSave.Add((IConfigurationDataPoint)dto.CopyToObj<ConfigurationDataPoint>(dp));
                    }
                    else if (typeof(AggregateDataPoint).Equals(dto.DataType))
                    {
                        listToSave.Add((IConfigurationDataPoint)dto.CopyToObj<AggregateDataPoint>((dp as AggregateDataPoint)));
                    }
                }
                else
                {
                    // A new point is created, added to listToSave, given its ID by
                    // AdoptIDfromOPCTag and added on its own. Because it is also in listToSave, it
                    // then goes through the batch update as well.
                    IConfigurationDataPoint instandiated = null;
                    if (typeof(ConfigurationDataPoint).Equals(dto.DataType))
                    {
                        instandiated = new ConfigurationDataPoint();
                        listToSave.Add(dto.CopyToObj<IConfigurationDataPoint>(instandiated));
                    }
                    else if (typeof(AggregateDataPoint).Equals(dto.DataType))
                    {
                        instandiated = new AggregateDataPoint();
                        listToSave.Add((IConfigurationDataPoint)dto.CopyToObj<AggregateDataPoint>(instandiated as AggregateDataPoint));
                    }
                    // Runs before the add, so the add sees whatever ID this call sets.
                    instandiated.AdoptIDfromOPCTag();
                    // Add new
                    var result = _HostingProject.Configuration.DataPoints.AddDataPointSync(instandiated);
                    // A null result from the add is not counted as added.
                    if (result != null)
                    {
                        addedDps.Add(result);
                    }
                }
            }

            IConfigurationDataPoint[] updatedDps;
            // total adds the points returned by the batch update to the added ones, and success is
            // set only when that sum is positive. With nothing to save, total and success stay
            // unset.
            if (listToSave.Count > 0)
            {
                updatedDps = _HostingProject.Configuration.DataPoints.UpdateDataPointsSync(listToSave);
                changedDps.AddRange(updatedDps);
                retVal.total = changedDps.Count + addedDps.Count;
                retVal.success = retVal.total > 0;
            }

            // The project is marked changed and the record is signalled even when nothing was
            // saved; the record text is then just two line breaks.
            _HostingProject.HostingCollection.SetProjectState(_HostingProject.ID, ProjectStateType.Changed);
            SignalingConfigDpUpdates(addedDps, changedDps, null);
            return retVal;
        }

        /// <summary>
        /// Publishes the added, modified and removed IDs in a user record identified by a fixed
        /// three-part descriptor, and creates that record when it is missing. It writes only when
        /// the record's edit state is Released. The text has three CRLF-separated lines, each a
        /// semicolon-joined ID list: adding A and B and removing C gives "A;B", an empty line, then
        /// "C".
        /// </summary>
        private void SignalingConfigDpUpdates(IEnumerable<IConfigurationDataPoint> newDataPoints, IEnumerable<IConfigurationDataPoint> modifiedDataPoints, IEnumerable<IConfigurationDataPoint> removedDataPoints)
        {
            string[] recordDescriptor = new string[] { "B-CON_SYSTEM", "ConfigDB", "SysUpdDBAny" };
            IConfigurationUserRecord usr = this._HostingProject.Configuration.UserRecords.GetRecord(recordDescriptor);
            if (usr == null)
            {
                usr = new ConfigurationUserRecord();
                usr.RecordDescriptor = recordDescriptor;
                this._HostingProject.Configuration.UserRecords.AddRecord(usr);
            }

            // Kann auch von aussen veraendert sein, deshalb dies pruefen.
            bool writeNow = usr.EditState.StateType == VALTABEX.Interface.Project.EditStateType.Released;

            if (writeNow)
            {
                // Null arguments become empty arrays, so each missing list produces an empty line.
                if (newDataPoints == null)
                    newDataPoints = new IConfigurationDataPoint[] { };

                if (modifiedDataPoints == null)
                    modifiedDataPoints = new IConfigurationDataPoint[] { };

                if (removedDataPoints == null)
                    removedDataPoints = new IConfigurationDataPoint[] { };

                // tmp is a 3-by-maxlength staging array used only to read each ID. The three lines
                // come from the string arrays joined below.
                var maxlength = Math.Max(Math.Max(newDataPoints.Count(), modifiedDataPoints.Count()), removedDataPoints.Count());
                var tmp = new IConfigurationDataPoint[3, maxlength];
                var mergingArray = new string[3];

                string[] newDp = new string[newDataPoints.Count()];
                for (var i = 0; i < newDataPoints.Count(); i++)
                {
                    tmp[0, i] = newDataPoints.ElementAt(i);
                    newDp[i] = tmp[0, i].ID;
                }
                mergingArray[0] = string.Join(";", newDp);

                string[] modDp = new string[modifiedDataPoints.Count()];
                for (var i = 0; i < modifiedDataPoints.Count(); i++)
                {
                    tmp[1, i] = modifiedDataPoints.ElementAt(i);
                    modDp[i] = tmp[1, i].ID;
                }
                mergingArray[1] = string.Join(";", modDp);

                string[] remDP = new string[removedDataPoints.Count()];
                for (var i = 0; i < removedDataPoints.Count(); i++)
                {
                    tmp[2, i] = removedDataPoints.ElementAt(i);
                    remDP[i] = tmp[2, i].ID;
                }
                mergingArray[2] = string.Join(";", remDP);

                // Edit, update and release run in this order, so the record leaves this call
                // Released again and the next signal can write it.
                this._HostingProject.Configuration.UserRecords.EditRecord(usr.ID);
                usr.DataObject = string.Join("\r\n", mergingArray);
                this._HostingProject.Configuration.UserRecords.UpdateRecord(usr);
                this._HostingProject.Configuration.UserRecords.ReleaseRecord(usr.ID);
            }
        }

        /// <summary>
        /// Unknown IDs are skipped. An exception ends the loop, and the points already processed
        /// keep their changes. The call reports success in every case.
        /// </summary>
        [ExportMethodAttribute("LiveDataPoints")]
        public Object WriteDataPoints(List<LiveDataPointCarrier> changedDatapoints, MetaInformation metaInfo)
        {
            //
            // Ein Aufruf von ExtDirect, welche die Änderung der Werte an den Datenpunkten mitteilt.
            // Bei vorhandenem Datenpunkt wird dieser angepasst und die Veränderung an den Core weitergeteilt.
            //

            try
            {

                foreach (var dpCarrier in changedDatapoints)
                {
                    if (this._HostingProject.Data.DataPoints.Items.ContainsKey(dpCarrier.ID))
                    {
                        var dataPoint = this._HostingProject.Data.DataPoints.Items[dpCarrier.ID];
                        // The log entry is built before any property is set, so
                        // dataPoint.ValueString is still the old value and the message holds both
                        // the old and the new value. The detail text also carries the operator
                        // login and the client IP.
                        if (dpCarrier.ChangedProperties.Contains("ValueString"))
                        {
                            //
                            // Eintrag ins SystemLog wegen Wertänderung
                            //
                            var op = metaInfo.Session.GetOperator();
                            var messagedetail = String.Format("Handeingabe:|^°Wertänderung von \"{0}\" auf \"{1}\"|^°{2} (Browser: {3})"
                                                                    , dataPoint.ValueString
                                                                    , dpCarrier.ValueString
                                                                    , op.Login
                                                                    , metaInfo.Context.Request.RemoteEndPoint.Address.ToString()
                                                                    );
                            var log = new SystemEvent()
                            {
                                Reference = "SystemLog",
                                OperatorDetail = op.Login,
                                OperatorID = op.ID,
                                SourceID = "2FC1B792-AD4F-44FE-8340-CEAD5A0F9365",
                                SourceDetail = messagedetail
                            };
                            this._HostingProject.Events.SystemEvents.AddEvent(log);
                            //
                            // END Eintrag ins SystemLog wegen Wertänderung
                            //
                        }

                        // Each changed name is applied by reflection only if ILiveDataPoint has a
                        // public instance property of that name. The value is read from the
                        // carrier under the same name, and the point is marked UserModified. Names
                        // with no match are ignored.
                        foreach (var changedProp in dpCarrier.ChangedProperties)
                        {
                            if (this.LiveDataPointProperties.ContainsKey(changedProp))
                            {
                                this.LiveDataPointProperties[changedProp].SetValue(dataPoint, dpCarrier.GetValue<object>(changedProp), null);
                                dataPoint.ValueState = DataPointValueState.UserModified;
                            }
                        }
                        this._HostingProject.Data.DataPoints.UpdateDataPointRequest(dataPoint); // analog zum Query, Update Request ist der Einstiegspunkt für die Wertänderung
                    }
                }
            }
            catch
            {
            }
            return new ExtDirectResult(true); // bei nicht ordentlich geparstem Datenpunkt wird der Request trotzdem quittiert.
        }

        /// <summary>
        /// For each description, proposes a tag "VALTABEX|Complex|&lt;description&gt;" that no
        /// configuration data point uses as its ID yet. It tries the plain description first, then
        /// the suffixes 1 to 255. If "VALTABEX|Complex|Pump" and "VALTABEX|Complex|Pump 1" exist,
        /// "VALTABEX|Complex|Pump 2" is returned. If all 256 are taken, a new GUID is appended
        /// unchecked. Proposals are not reserved, so two equal descriptions in one call get the
        /// same tag.
        /// </summary>
        [ExportMethodAttribute("DataPoints")]
        public Object GetUniqueDatapointTags(List<string> descriptions)
        {
            ExtDirectResult retVal = new ExtDirectResult();
            var uniqueTags = new List<string>(descriptions.Count);
            foreach (var descr in descriptions)
            {
                var adapter = "VALTABEX";
                var protokol = "Complex";
                var plc = "";
                var unique = false;
                var count = 256;
                for (int i = 0; i < count; i++)
                {
                    var tagName = descr;
                    if (i != 0)
                        tagName += " " + i.ToString();

                    plc = adapter + "|" + protokol + "|" + tagName;

                    if (this._HostingProject.Configuration.DataPoints.GetDataPoint(plc) == null)
                    {
                        unique = true;
                        break;
                    }
                }
                if (!unique)
                    plc = adapter + "|" + protokol + "|" + descr + " " + System.Guid.NewGuid().ToString();
                uniqueTags.Add(plc);
            }
            retVal.result = uniqueTags;
            retVal.total = uniqueTags.Count;
            retVal.success = true;
            return retVal;
        }

        /// <summary>
        /// Collects the distinct non-empty unit strings over all configuration data points. The
        /// result is the deferred query itself, so Count() walks it once and whoever reads the
        /// result walks it again.
        /// </summary>
        [ExportMethodAttribute("DataPoints")]
        public Object GetUnitList()
        {
            ExtDirectResult retVal = new ExtDirectResult();
            var units = _HostingProject.Configuration.DataPoints.Items.Values.Where(dp => !string.IsNullOrEmpty(dp.Unit)).Select(dp => dp.Unit).Distinct();
            retVal.total = units.Count();
            retVal.result = units;
            retVal.success = true;
            return retVal;
        }

    }
}
