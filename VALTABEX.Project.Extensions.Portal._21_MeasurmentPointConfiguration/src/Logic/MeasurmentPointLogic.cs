/*
 * Manages measurement points, which are complex data points in the hosting project whose OPC tag
 * is B-CON|COMPLEX|<description>. Each one is mirrored, together with its list of assigned data
 * points, in a JSON file keyed by data point ID. Ext Direct methods create, edit and delete these
 * points and list locations, mediums and aggregation rules. At startup the constructor restores
 * stored points that are missing from the project, and an update handler keeps the file in step
 * afterwards. Every call that adds, updates or deletes in the project's data point store
 * subscribes to the matching event first and then waits up to 5 s for it. Every file change reads
 * the whole dictionary and writes it back in full.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExtDirectStack.Attributes;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Configuration;
using VALTABEX.Interface.Static;
using Del = VALTABEX.Interface.Project.Configuration.Data;
using ExtDirectStack;
using System.Threading;
using VALTABEX.Project.Extensions.Portal._21_MeasurmentPointConfiguration.WebHelper;
using Newtonsoft.Json;
using System.IO;
using System.Reflection;
using System.Globalization;
using VALTABEX.Interface.Project.Configuration.Data.Complex;

namespace VALTABEX.Project.Extensions.Portal._21_MeasurmentPointConfiguration.Logic
{
    public class MeasurmentPointLogic
    {
        private IBCONProject _HostingProject;
        private Controller _HostingController;

        private string _FileName;

        /// <summary>
        /// Taken around each single File.ReadAllText and File.WriteAllText of _FileName.
        /// </summary>
        private object _MeasurementPointListReadWriteLock = new object();

        public MeasurmentPointLogic(IBCONProject project, Controller controller)
        {
            _HostingProject = project;
            _HostingController = controller;

            Uri codeBaseUrl = new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
            _FileName = codeBaseUrl.LocalPath;

            // The path is relative to the process's current directory: the executing assembly's
            // name plus ".json".
            _FileName = ".\\" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".json";

            // The handler is subscribed before RestoreMeasurmentPoints runs, so updates to complex
            // points are written to the file from construction on.
            _HostingProject.Configuration.DataPoints.OnUpdateDataPoint += DataPoints_OnUpdateDataPoint;

            RestoreMeasurmentPoints();
        }

        /// <summary>
        /// Only data points whose OPC tag starts with "B-CON|COMPLEX" are tracked; an update
        /// refreshes the stored data point or creates a wrapper with no assigned data points.
        /// </summary>
        private void DataPoints_OnUpdateDataPoint(object sender, ConfigurationDataPointsEventArgs e)
        {
            if (e.ConfigurationDataPoint != null
                && e.ConfigurationDataPoint.OPCTag.StartsWith("B-CON|COMPLEX"))
            {
                // A known point keeps its stored AssignedDataPoints; only the data point object is
                // replaced.
                MeasurmentPointWrapper mpw = ReadMeasurmentPointConfig(e.ConfigurationDataPoint.ID);
                if (mpw != null)
                {
                    mpw.Datapoint = e.ConfigurationDataPoint;
                    AddMeasurmentPointConfig(mpw);
                }
                else
                {
                    // A point not yet in the file is stored with an empty assignment list.
                    mpw = new MeasurmentPointWrapper(e.ConfigurationDataPoint);
                    SaveMeasurementPointConfig(mpw);
                }
            }
        }

        private void RestoreMeasurmentPoints()
        {
            Dictionary<string, MeasurmentPointWrapper> wrappers = ReadMeasurmentPointConfigs();
            foreach (MeasurmentPointWrapper wrapper in wrappers.Values)
            {
                // Each stored wrapper gets its own wait handle and handler, so a signal can only
                // come from the add event for that wrapper's ID.
                using (AutoResetEvent waitHandle = new AutoResetEvent(false))
                {
                    ConfigurationDataPointsEvent onAddConfigurationDatatPoint = (object sender, ConfigurationDataPointsEventArgs e) =>
                    {
                        if (e.ConfigurationDataPoint != null
                            && e.ConfigurationDataPoint.ID == wrapper.Datapoint.ID)
                            waitHandle.Set();
                    };

                    // Points already present in the project are left untouched; only missing ones
                    // are added back from the stored copy.
                    if (!_HostingProject.Configuration.DataPoints.Items.ContainsKey(wrapper.Datapoint.ID))
                    {
                        // The handler is subscribed before AddDataPoint so that an event raised
                        // during the call is not missed.
                        _HostingProject.Configuration.DataPoints.OnAddDataPoint += onAddConfigurationDatatPoint;
                        _HostingProject.Configuration.DataPoints.AddDataPoint(wrapper.Datapoint);
                        // The wait times out after 5 s, and the loop then moves on whether or not
                        // the add was confirmed.
                        waitHandle.WaitOne(5000);
                        _HostingProject.Configuration.DataPoints.OnAddDataPoint -= onAddConfigurationDatatPoint;
                    }
                }
            }
        }

        #region Ext Direct methods

        [ExportMethod("MeasurementPoints")]
        public object ModifyMeasurementPoint(MeasurmentPointConfiguration modifiedMeasurmentPointConfiguration, ExtDirectStack.Invoker.MetaInformation metaInformation)
        {
            ExtDirectResult result = new ExtDirectResult();
            MeasurmentPointWrapper mpw = null;

            // An empty ID means a new measurement point is created first; otherwise the stored
            // wrapper for that ID is edited.
            if (string.IsNullOrEmpty(modifiedMeasurmentPointConfiguration.ID))
            {
                string opcTagFormat = "B-CON|COMPLEX|" + "{0}";
                string opcTag = string.Format(opcTagFormat, modifiedMeasurmentPointConfiguration.Description);

                // For description "Hall", the tag is "B-CON|COMPLEX|Hall"; if that is taken, "_0",
                // "_1" and so on up to "_1023" are tried, and the loop stops at the first free
                // tag.
                if (_HostingProject.Configuration.DataPoints.Items.ContainsKey(opcTag))
                {
                    for (int i = 0; i < 1024; i++)
                    {
                        opcTag = string.Format(opcTagFormat + "_{1}", modifiedMeasurmentPointConfiguration.Description, i);
                        if (!_HostingProject.Configuration.DataPoints.Items.ContainsKey(opcTag))
                            break;
                    }
                }

                Del.IConfigurationDataPoint measurmentPoint = ObjectFactory.CreateInstance<Del.IConfigurationDataPoint>();
                measurmentPoint.OPCTag = opcTag;
                measurmentPoint.ObjectType = Del.DataPointObjectType.COMPLEX;
                measurmentPoint.History = true;
                // The ID is derived from the OPC tag, so the add handler and the stored wrapper
                // both key on the tag chosen above.
                measurmentPoint.AdoptIDfromOPCTag();
                measurmentPoint.SymbolicName = "Zähler";

                using (AutoResetEvent onAddDatapointWait = new AutoResetEvent(false))
                {
                    ConfigurationDataPointsEvent onAddDatapointEvent = (object sender, ConfigurationDataPointsEventArgs e) =>
                    {
                        if (e.ConfigurationDataPoint.ID == measurmentPoint.ID)
                            onAddDatapointWait.Set();
                    };

                    _HostingProject.Configuration.DataPoints.OnAddDataPoint += onAddDatapointEvent;
                    _HostingProject.Configuration.DataPoints.AddDataPoint(measurmentPoint);
                    // Waits up to 5 s for OnAddDataPoint with this ID, then carries on whether or
                    // not the event arrived.
                    onAddDatapointWait.WaitOne(5000);
                    _HostingProject.Configuration.DataPoints.OnAddDataPoint -= onAddDatapointEvent;
                }

                mpw = new MeasurmentPointWrapper(measurmentPoint);
                AddMeasurmentPointConfig(mpw);
            }
            else
            {
                mpw = ReadMeasurmentPointConfig(modifiedMeasurmentPointConfiguration.ID);
            }

            // An ID that is in the project but not in the file, such as a point created outside
            // this class, is wrapped here so it can still be edited.
            if (mpw == null && !string.IsNullOrEmpty(modifiedMeasurmentPointConfiguration.ID))
            {
                Del.IConfigurationDataPoint cdp = _HostingProject.Configuration.DataPoints.GetDataPoint(modifiedMeasurmentPointConfiguration.ID);
                if (cdp != null)
                {
                    mpw = new MeasurmentPointWrapper(cdp);
                }
            }

            if (mpw != null)
            {
                Del.IConfigurationDataPoint dp = mpw.Datapoint;
                // The data point is re-fetched from the project by ID, so the edit applies to the
                // project's current object rather than the stored copy.
                dp = _HostingProject.Configuration.DataPoints.GetDataPoint(dp.ID);
                // The point is opened with EditDataPoint before its fields change and released
                // with ReleaseDataPoint after the update.
                _HostingProject.Configuration.DataPoints.EditDataPoint(dp.ID);
                dp.Description = modifiedMeasurmentPointConfiguration.Description;

                int unitIndex = 3;
                int businessDayAlarmBorderIndex = 5;
                int weekendAlarmBorderIndex = 6;
                // The formula is a '|'-separated list padded to at least 7 fields, so indices 3, 5
                // and 6 always exist; for example "a|b" becomes "a|b|||||" before the unit and
                // borders are written.
                List<string> intervalParameters = dp.Formula.Split('|').ToList<string>();
                while (intervalParameters.Count < 7)
                    intervalParameters.Add("");

                intervalParameters[unitIndex] = modifiedMeasurmentPointConfiguration.Unit;
                // NaN, which is the request default, writes an empty field; numbers use the
                // invariant culture, so 12.5 is stored as "12.5" and not "12,5".
                intervalParameters[businessDayAlarmBorderIndex] = !double.IsNaN(modifiedMeasurmentPointConfiguration.AlarmBorderBussinesDay) ? modifiedMeasurmentPointConfiguration.AlarmBorderBussinesDay.ToString(CultureInfo.InvariantCulture) : "";
                intervalParameters[weekendAlarmBorderIndex] = !double.IsNaN(modifiedMeasurmentPointConfiguration.AlarmBorderWeekend) ? modifiedMeasurmentPointConfiguration.AlarmBorderWeekend.ToString(CultureInfo.InvariantCulture) : "";

                dp.Formula = string.Join("|", intervalParameters.ToArray());
                _HostingProject.Configuration.DataPoints.EditDataPoint(dp.ID);

                using (AutoResetEvent onUpdateDatapointWait = new AutoResetEvent(false))
                {
                    ConfigurationDataPointsEvent onUpdateDatapointEvent = (object sender, ConfigurationDataPointsEventArgs e) =>
                    {
                        if (e.ConfigurationDataPoint != null
                            && e.ConfigurationDataPoint.ID == dp.ID)
                            onUpdateDatapointWait.Set();
                    };

                    // DataPoints_OnUpdateDataPoint, subscribed in the constructor, also receives
                    // this update because the tag starts with B-CON|COMPLEX.
                    _HostingProject.Configuration.DataPoints.OnUpdateDataPoint += onUpdateDatapointEvent;

                    _HostingProject.Configuration.DataPoints.UpdateDataPoint(dp);

                    onUpdateDatapointWait.WaitOne(5000);

                    _HostingProject.Configuration.DataPoints.OnUpdateDataPoint -= onUpdateDatapointEvent;
                }

                _HostingProject.Configuration.DataPoints.ReleaseDataPoint(dp.ID);


                mpw.Datapoint = dp;
                // The stored assignment list is replaced as a whole by the one from the request.
                mpw.AssignedDataPoints.Clear();
                mpw.AssignedDataPoints = modifiedMeasurmentPointConfiguration.AssignedDataPoints;
                // The wrapper is saved after the update wait, so the file ends up with the new
                // assignments and the refreshed data point.
                SaveMeasurementPointConfig(mpw);

                result.success = true;
                // The result carries the data point ID, which for a new point is derived from the
                // generated tag.
                result.result = dp.ID;
            }
            return result;
        }


        [ExportMethod("MeasurementPoints")]
        public object DeleteMeasurementPoint(string id)
        {
            ExtDirectResult result = new ExtDirectResult();
            MeasurmentPointWrapper mpw = ReadMeasurmentPointConfig(id);
            // When no wrapper is stored for the ID, nothing is deleted and the result is returned
            // as created.
            if (mpw != null)
            {
                using (AutoResetEvent waitHandle = new AutoResetEvent(false))
                {
                    ConfigurationDataPointsEvent onDeleteDatapointEvent = (object sender, ConfigurationDataPointsEventArgs e) =>
                    {
                        if (e.ConfigurationDataPoint != null
                            && e.ConfigurationDataPoint.ID == id)
                            waitHandle.Set();
                    };

                    // The handler is subscribed before the delete call and matches on the
                    // requested ID.
                    _HostingProject.Configuration.DataPoints.OnDeleteDataPoint += onDeleteDatapointEvent;

                    _HostingProject.Configuration.DataPoints.EditDataPoint(id);
                    _HostingProject.Configuration.DataPoints.DeleteDataPoint(mpw.Datapoint.ID);

                    waitHandle.WaitOne(5000);

                    _HostingProject.Configuration.DataPoints.OnDeleteDataPoint -= onDeleteDatapointEvent;
                }
                // The file entry is removed even if the delete event did not arrive within 5 s.
                RemoveMeasurmentPointConfig(mpw.Datapoint.ID);
                // Success is judged by whether the ID is still present in the project, not by the
                // wait having been signalled.
                result.success = !_HostingProject.Configuration.DataPoints.Items.ContainsKey(mpw.Datapoint.ID);
            }
            return result;
        }

        [ExportMethod("MeasurementPoints")]
        public object GetLocationList()
        {
            ExtDirectResult result = new ExtDirectResult();
            // Only points with a non-empty MeasurementSetting.Location count, and duplicates are
            // merged; the query is deferred, so Count() enumerates it and result holds the query
            // rather than a list.
            IEnumerable<string> distinctLocations = _HostingProject.Configuration.DataPoints.GetDataPoints().Where(dp => dp.MeasurementSetting != null && !string.IsNullOrEmpty(dp.MeasurementSetting.Location)).Select(dp => dp.MeasurementSetting.Location).Distinct();
            result.result = distinctLocations;
            result.total = distinctLocations.Count();
            result.success = true;
            return result;
        }

        [ExportMethod("MeasurementPoints")]
        public object GetMediumsList()
        {
            ExtDirectResult result = new ExtDirectResult();
            IEnumerable<string> distinctMediums = _HostingProject.Configuration.DataPoints.GetDataPoints().Where(dp => dp.MeasurementSetting != null && !string.IsNullOrEmpty(dp.MeasurementSetting.Medium)).Select(dp => dp.MeasurementSetting.Medium).Distinct();
            result.result = distinctMediums;
            result.total = distinctMediums.Count();
            result.success = true;
            return result;
        }

        [ExportMethod("AggregateDataPoints")]
        public object GetAggregateDataPointRules(string datapointID)
        {
            ExtDirectResult result = new ExtDirectResult();
            // IDs that are unknown or that are not aggregate data points leave the result without
            // success being set.
            IAggregateDataPoint adp = _HostingProject.Configuration.DataPoints.GetDataPoint(datapointID) as IAggregateDataPoint;
            if (adp != null)
            {
                // Null rules are returned as an empty array with total 0.
                IAggregationRule[] rules = new IAggregationRule[0];
                if (adp.Rules != null)
                    rules = adp.Rules;
                result.result = rules;
                result.total = rules.Length;
                result.success = true;
            }
            return result;
        }

        [ExportMethod("MeasurementPoints")]
        public object GetMeasurmentPointConfig(string datapointId)
        {
            ExtDirectResult result = new ExtDirectResult();
            MeasurmentPointWrapper mpw = ReadMeasurmentPointConfig(datapointId);
            if (mpw != null)
            {
                result.result = mpw;
                result.success = true;
            }
            return result;
        }

        #endregion

        private void SaveMeasurementPointConfig(MeasurmentPointWrapper config)
        {
            // The entry is read, modified and written back as a whole dictionary, and any entry
            // with the same ID is overwritten.
            Dictionary<string, MeasurmentPointWrapper> wrappers = ReadMeasurmentPointConfigs();
            wrappers[config.Datapoint.ID] = config;
            SaveMeasurmentPointConfigs(wrappers);
        }

        private void SaveMeasurmentPointConfigs(Dictionary<string, MeasurmentPointWrapper> configs)
        {
            string configAsString;

            lock (_MeasurementPointListReadWriteLock)
            {
                // TypeNameHandling.Auto writes the concrete type of each Datapoint, which is
                // declared as an interface, so deserialization can recreate it.
                configAsString = JsonConvert.SerializeObject(configs, new JsonSerializerSettings()
                {
                    Formatting = Formatting.Indented,
                    TypeNameHandling = TypeNameHandling.Auto,
                    TypeNameAssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple
                });

                File.WriteAllText(_FileName, configAsString);
            }
        }

        private Dictionary<string, MeasurmentPointWrapper> ReadMeasurmentPointConfigs()
        {
            // A missing file is first created empty; the empty-content branch below then fills it
            // with a serialized empty dictionary.
            if (File.Exists(_FileName) == false)
                File.WriteAllText(_FileName, "");

            string configAsString = null;
            lock (_MeasurementPointListReadWriteLock)
            {
                configAsString = File.ReadAllText(_FileName);
            }

            // Empty content is replaced on disk by "{}" and read again, so deserialization always
            // receives a JSON object.
            if (string.IsNullOrEmpty(configAsString))
            {
                SaveMeasurmentPointConfigs(new Dictionary<string, MeasurmentPointWrapper>());
                lock (_MeasurementPointListReadWriteLock)
                {
                    configAsString = File.ReadAllText(_FileName);
                }
            }

            // The same type-name settings as in saving are required to resolve the interface-typed
            // Datapoint.
            return JsonConvert.DeserializeObject<Dictionary<string, MeasurmentPointWrapper>>(configAsString, new JsonSerializerSettings()
            {
                TypeNameHandling = TypeNameHandling.Auto,
                TypeNameAssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple
            });
        }

        private void AddMeasurmentPointConfig(MeasurmentPointWrapper config)
        {
            Dictionary<string, MeasurmentPointWrapper> wrappers = ReadMeasurmentPointConfigs();
            wrappers[config.Datapoint.ID] = config;
            SaveMeasurmentPointConfigs(wrappers);
        }

        private MeasurmentPointWrapper ReadMeasurmentPointConfig(string datapointId)
        {
            MeasurmentPointWrapper result = null;
            Dictionary<string, MeasurmentPointWrapper> wrappers = ReadMeasurmentPointConfigs();
            // An unknown ID returns null rather than throwing.
            if (wrappers.ContainsKey(datapointId))
                result = wrappers[datapointId];
            return result;
        }

        private void RemoveMeasurmentPointConfig(string datapointId)
        {
            Dictionary<string, MeasurmentPointWrapper> wrappers = ReadMeasurmentPointConfigs();
            // Removing an ID that is not stored leaves the dictionary unchanged, but the file is
            // still rewritten.
            wrappers.Remove(datapointId);
            SaveMeasurmentPointConfigs(wrappers);
        }
    }
}
