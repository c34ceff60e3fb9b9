/*
 * Serves the client-callable "Alarms" methods, which list, count, edit and fetch the history of
 * alarms from the hosting project, and pushes change notifications to client sessions. The
 * constructor subscribes to alarm add, delete and update events and to session removal. Each alarm
 * event resolves the affected alarms and tests them against the filters that sessions registered
 * through RegisterForAlarmChanges. A session with a matching filter gets a "Alarms.StateChanged"
 * event queued. Registrations live in one dictionary shared by the event handlers and the exported
 * methods, and every access to it locks on it. GetAlarmHistory turns an event-answered request
 * into a blocking call with a wait handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALTABEX.Interface.Project;
using ExtDirectStack;
using ExtDirectStack.Invoker;
using ExtDirectStack.Attributes;
using ExtDirectStack.ClassExtensions;
using VALTABEX.Interface.Project.Events.Alarm;
using VALTABEX.Interface.Project.Events;
using VALTABEX.Project.Extensions.Portal.ClassExtensions;
using VALTABEX.Interface.Static.Filters;
using VALTABEX.Interface.Project.Configuration.Access;
using System.Threading;
using System.Security;

namespace VALTABEX.Project.Extensions.Portal._20_Aem.Logic{
	internal class AemLogic
	{
        /// <summary>
        /// Source of every alarm read and every alarm update request made by this class.
        /// </summary>
        private IBCONProject _HostingProject = null;

        public AemLogic(IBCONProject project)
		{
            this._HostingProject = project;

            // Ending a session drops its registrations; the three alarm events all feed
            // HandleAlarmChanges.
            Session2.OnSessionRemoved += Session2_OnSessionRemoved;
            _HostingProject.Events.DataAlarms.OnAddAlarms += DataAlarms_OnAddAlarms;
            _HostingProject.Events.DataAlarms.OnDeleteAlarms += DataAlarms_OnDeleteAlarms;
            _HostingProject.Events.DataAlarms.OnUpdateAlarms += DataAlarms_OnUpdateAlarms;
		}

        /// <summary>
        /// Alarm events carry either tab-separated alarm strings or ready alarm objects. Strings
        /// are turned into alarms by looking up their ID, giving an array of the same length;
        /// otherwise the event's own array is returned.
        /// </summary>
        private IDataAlarm[] ExtractAlarmsFromEventArgs(DataAlarmsEventArgs e)
        {
            IDataAlarm[] alarms = null;

            if(e.DataAlarmStrings != null)
            {
                alarms = new IDataAlarm[e.DataAlarmStrings.Length];

                for (int i = 0; i < e.DataAlarmStrings.Length; i++)
                {
                    // The ID is the text before the first tab, so "A1\tfoo\tbar" yields "A1"; a
                    // string without a tab is used whole.
                    var alarmID = e.DataAlarmStrings[i].Split('\t')[0];
                    var alarm = _HostingProject.Events.DataAlarms.GetAlarm(alarmID);
                    alarms[i] = alarm;
                }
            }
            else
            {
                alarms = e.DataAlarms;
            }
            return alarms;
        }

        void DataAlarms_OnUpdateAlarms(object sender, DataAlarmsEventArgs e)
        {
            foreach (var alarm in ExtractAlarmsFromEventArgs(e))
            {
                HandleAlarmChanges(alarm);
            }
        }

        void DataAlarms_OnDeleteAlarms(object sender, DataAlarmsEventArgs e)
        {
            foreach (var alarm in ExtractAlarmsFromEventArgs(e))
            {
                HandleAlarmChanges(alarm);
            }
        }

        void DataAlarms_OnAddAlarms(object sender, DataAlarmsEventArgs e)
        {
            foreach (var alarm in ExtractAlarmsFromEventArgs(e))
            {
                HandleAlarmChanges(alarm);
            }
        }

        /// <summary>
        /// Queues at most one notification per session for each changed alarm, however many of that
        /// session's filters match it.
        /// </summary>
        private void HandleAlarmChanges(IDataAlarm changedAlarm)
        {
            lock (this._CovHandler)
            foreach (var covSession in this._CovHandler)
            {
                string sessionId = covSession.Key;
                bool fireEvent = false;

                foreach (var filterHolder in covSession.Value)
                {
                    var filter = filterHolder.Value;
                    // Stops checking a session's filters at the first one that matches the alarm.
                    fireEvent = fireEvent || filter.Eval(changedAlarm);
                    if (fireEvent)
                    {
                        break;
                    }
                }

                if (fireEvent)
                {
                    var session = Session2.GetSession(sessionId);

                    if (session != null)
                    {
                        // The event carries no data, so clients must query again to see what
                        // changed.
                        session.EnqueueEvent(new ExtDirectEvent("Alarms.StateChanged", null));
                    }
                }
            }
        }

        void Session2_OnSessionRemoved(Session2 session)
        {
            // Takes the same lock as the registration methods, so no handler loop runs while a
            // session's entry is removed.
            lock (this._CovHandler)
            if (this._CovHandler.ContainsKey(session.ID))
            {
                this._CovHandler.Remove(session.ID);
            }
        }


        /// <summary>
        /// Filters, sorts, optionally groups and then pages the current alarms, returning the total
        /// before paging plus only the requested properties.
        /// </summary>
        [ExportMethod("Alarms", NeedsAuthentication = true)]
        public object GetAlarms(int page, int start, int limit, FilterLink filters, List<Sorter> sorters, List<Grouper> groups, List<string> properties)
        {
            var alarms = _HostingProject.Events.DataAlarms.GetAlarms();

            var records = alarms.FilterBy(filters);

            if (sorters == null || sorters.Count <= 0)
            {
                sorters = new List<Sorter>() { new Sorter("State", ExtDirectStack.Sorter.DIRECTION.ASC) };
            }

            // A single sorter such as State ascending gets ModificationTime descending added as a
            // tie-breaker. A single ModificationTime sorter, or two or more sorters, stay as
            // given.
            if (sorters.Count == 1 && sorters.First().Property != "ModificationTime")
            {
                sorters.Add(new Sorter("ModificationTime", ExtDirectStack.Sorter.DIRECTION.DESC));
            }

            // Only the first grouper is used. Alarms are grouped by its property's value, each
            // group is sorted on its own, and the groups are joined in the order GroupBy yields
            // them.
            if (groups.Count == 0)
            {
                records = records.OrderBy<IDataAlarm>(sorters);
            }
            else
            {
                var grouped = records.GroupBy<IDataAlarm, object>(x => x.GetValue<object>(groups.First().Property));
                List<IDataAlarm> ordered = new List<IDataAlarm>();

                foreach (var groupSegment in grouped)
                {
                    var groupInItem = groupSegment.OrderBy<IDataAlarm>(sorters);
                    ordered.AddRange(groupInItem);
                }

                records = ordered;
            }

            // Counted before paging, so the client gets the full match count for its pager.
            long resultCount = records.Count();

            // The end is passed as start plus limit, so start 50 with limit 25 gives 75.
            records = records.IndexRange<IDataAlarm>(start, (start+limit));

            return new ExtDirectResult(true, resultCount, records.SelectPropertiesFromItems<IDataAlarm>(properties));
        }

        /// <summary>
        /// Maps a session ID to that session's registrations, each keyed by its handler ID and
        /// holding one filter.
        /// </summary>
        private Dictionary<string, Dictionary<string, FilterLink>> _CovHandler = new Dictionary<string,Dictionary<string,FilterLink>>();

        [ExportMethod("Alarms")]
        public object RegisterForAlarmChanges(FilterLink filters, MetaInformation metaInformation)
        {
            var retVal = new ExtDirectResult();

            // Each call gets a fresh GUID, so repeated calls from one session add separate
            // registrations and never replace earlier ones.
            string covHandlerId = System.Guid.NewGuid().ToString();
            var session = metaInformation.Session;

            lock (this._CovHandler)
            {
                if (!this._CovHandler.ContainsKey(session.ID))
                {
                    this._CovHandler[session.ID] = new Dictionary<string, FilterLink>();
                }

                this._CovHandler[session.ID][covHandlerId] = filters;
            }

            retVal.success = true;
            retVal.result = covHandlerId;

            return retVal;
        }

        [ExportMethod("Alarms")]
        public object UnregisterForAlarmChanges(string handlerId, MetaInformation metainformation)
        {
            var retVal = new ExtDirectResult();

            var session = metainformation.Session;
            lock (this._CovHandler)
            if (this._CovHandler.ContainsKey(session.ID) && this._CovHandler[session.ID].ContainsKey(handlerId))
            {
                this._CovHandler[session.ID].Remove(handlerId);
                // Drops a session's entry once its last registration is gone, so the dictionary
                // only holds sessions that still have registrations.
                if (this._CovHandler[session.ID].Count() <= 0)
                {
                    this._CovHandler.Remove(session.ID);
                }
                // Set only here, so an unknown session or handler ID leaves the result unset.
                retVal.success = true;
            }

            return retVal;
        }




        [ExportMethod("Alarms",NeedsAuthentication=true)]
        public object GetAlarmHistory(string alarmId, int page, int start, int limit, FilterLink filters, List<Sorter> sorters, List<Grouper> groups, List<string> properties)
        {
            // History comes back through an event rather than a return value, so the handler
            // stores the alarms and signals this handle.
            AutoResetEvent waitHandle = new AutoResetEvent(false);
            IDataAlarm[] records = null;
            
            DataAlarmsEvent handler = (object sender, DataAlarmsEventArgs e) =>
            {
                records = e.DataAlarms;
                waitHandle.Set();
            };

            // The handler is attached before the request is sent, so a reply that arrives right
            // away is still caught.
            _HostingProject.Events.DataAlarms.History.OnGetAlarms += handler;

            _HostingProject.Events.DataAlarms.History.GetAlarms("{ID}\t" + alarmId);

            // Waits at most 20000 ms (20 s). With no reply, records stays null and an empty result
            // is returned. The handler is removed after the wait in both cases.
            waitHandle.WaitOne(20000);

            _HostingProject.Events.DataAlarms.History.OnGetAlarms -= handler;

            if (records != null)
            {
                // Sorts by ModificationTime descending when no sorter is given.
                var result = records.FilterBy(filters).OrderBy<IDataAlarm>(sorters.DefaultIfEmpty(new Sorter("ModificationTime", ExtDirectStack.Sorter.DIRECTION.DESC)));

                return new ExtDirectResult(true, result.Count(), result.SelectPropertiesFromItems<IDataAlarm>(properties));
            }
            else
            {
                return new ExtDirectResult();
            }
            
        }

        /// <summary>
        /// Request cluster filled by String.Format in this order: 0 the edit action as state, 1 the
        /// set-all flag, 2 the alarm ID, 3 the user login, 4 the comment.
        /// </summary>
        private readonly string _AlarmXmlTemplate = @"<Cluster><Name>UpdateAlarmRequestTypDef</Name><NumElts>5</NumElts><U8><Name>State</Name><Val>{0}</Val></U8><Boolean><Name>Set All?</Name><Val>{1}</Val></Boolean><String><Name>ID (GUID)</Name><Val>{2}</Val></String><String><Name>UserID</Name><Val>{3}</Val></String><String><Name>UserComment</Name><Val>{4}</Val></String></Cluster>";

		/// <summary>
		/// peforms alarm actions (acknowledge, reset, ...) on alarm(s)
		/// </summary>
        [ExportMethod("Alarms",NeedsAuthentication=true)]
        public object EditAlarm(string alarmId, long editAction, string comment, FilterLink filters, MetaInformation metaInformation)
        {
            bool allAlarms = false;

            try
            {
                // determine filterset
                var alarmSet = _HostingProject.Events.DataAlarms.GetAlarms();
                var alarms = alarmSet.FilterBy(filters);
                // With no alarm ID and no filter children, every request carries the set-all flag
                // "1".
                if (String.IsNullOrEmpty(alarmId) && filters.LinkedChilds.Count <= 0)
                {
                    allAlarms = true;
                }
                else if (!String.IsNullOrEmpty(alarmId))
                {
                    // An alarm ID narrows the filtered set to that alarm, so an ID outside the
                    // filter matches nothing and sends no request.
                    alarms = alarms.Where(alarm => alarm.ID == alarmId);
                }

                // build request xml
                IOperator user = metaInformation.Session.Data["operator"].AsType<IOperator>();
                List<string> editRequests = new List<string>();
                foreach (var alarm in alarms)
                {
                    // Each value is XML-escaped before it is placed into the template. One request
                    // is built per selected alarm.
                    editRequests.Add(String.Format(_AlarmXmlTemplate, editAction, allAlarms ? "1" : "0", SecurityElement.Escape(alarm.ID), SecurityElement.Escape(user.Login), SecurityElement.Escape(comment)));
                }

                // send request xml
                if (editRequests.Count > 0)
                {
                    _HostingProject.Events.DataAlarms.UpdateAlarmsRequest(editRequests.ToArray());
                }

                // Reports how many requests were sent; any exception instead yields the default
                // result.
                return new ExtDirectResult(true, editRequests.Count, null);
            }
            catch
            {
                return new ExtDirectResult();
            }
        }

        [ExportMethod("Alarms",NeedsAuthentication=true)]
        public object GetAlarmCount(FilterLink filters)
        {
            var alarms = _HostingProject.Events.DataAlarms.GetAlarms();

            var records = alarms.FilterBy(filters);

            // Counts alarms per state. States with no matching alarms get no key in the result.
            var result = records.GroupBy<IDataAlarm, AlarmStateType>(x => x.State);

            Dictionary<AlarmStateType, int> overall = new Dictionary<AlarmStateType, int>();
            foreach (var type in result)
            {
                overall[type.Key] = type.Count();
            }

            return new ExtDirectResult(overall);
        }
    }
}
