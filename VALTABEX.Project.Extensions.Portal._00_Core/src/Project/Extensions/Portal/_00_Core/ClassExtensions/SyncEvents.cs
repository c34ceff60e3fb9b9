/*
 * Turns the event-driven data point operations of IConfigurationDataPoints into blocking calls.
 * Each method attaches a handler to the matching completion event, sends the request, waits on an
 * AutoResetEvent for up to timeout milliseconds (15 seconds by default), then detaches the handler
 * and returns what the handler captured. The handler is attached before the request so an event
 * raised while the request runs is not missed. If no suitable event arrives in time, the result is
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALTABEX.Interface.Project.Configuration;
using VALTABEX.Interface.Project.Configuration.Data;
using VALTABEX.Project.Configuration;
using System.Threading;

namespace VALTABEX.Project.Extensions.Portal._00_Core.ClassExtensions
{
    public static class SyncEvents
    {
        public static IConfigurationDataPoint AddDataPointSync(this IConfigurationDataPoints me, IConfigurationDataPoint datapoint, int timeout = 15 * 1000)
        {
            var wait = new AutoResetEvent(false);
            IConfigurationDataPoint returnedDataPoint = null;
            ConfigurationDataPointsEvent eventHandler = new ConfigurationDataPointsEvent((sender, e) =>
            {
                // Only the event for this data point's ID releases the wait, so adds of other data
                // points at the same time are ignored.
                if (e.ConfigurationDataPoint != null && e.ConfigurationDataPoint.ID == datapoint.ID)
                {
                    returnedDataPoint = e.ConfigurationDataPoint;
                    wait.Set();
                }
            });


            me.OnAddDataPoint += eventHandler;
            me.AddDataPoint(datapoint);
            // Returns after a match or after timeout; on timeout returnedDataPoint is still null.
            wait.WaitOne(timeout);
            // Detaching stops this closure from reacting to later adds.
            me.OnAddDataPoint -= eventHandler;

            return returnedDataPoint;
        }

        public static IConfigurationDataPoint[] UpdateDataPointsSync(this IConfigurationDataPoints me, IEnumerable<IConfigurationDataPoint> datapoints, int timeout = 15 * 1000)
        {
            // A fresh GUID per call tags the sent data points, so the handler can pick this call's
            // points out of update events that may carry others.
            var eventId = Guid.NewGuid().ToString();
            var UPDATE_DATAPOINTS_EVENT_KEY = "UpdateDataPoints";
            var wait = new AutoResetEvent(false);
            List<IConfigurationDataPoint> foundDatapoints = null;
            ConfigurationDataPointsEvent eventHandler = new ConfigurationDataPointsEvent((sender, e) =>
            {
                if (e.ConfigurationDataPoints != null)
                {
                    foreach (var returnedDataPoint in e.ConfigurationDataPoints)
                    {
                        // Only data points whose Storage holds this call's eventId under the key
                        // are collected.
                        if (returnedDataPoint.Storage.ContainsKey(UPDATE_DATAPOINTS_EVENT_KEY) && eventId.Equals(returnedDataPoint.Storage.Get(UPDATE_DATAPOINTS_EVENT_KEY)))
                        {
                            if (foundDatapoints == null)
                            {
                                foundDatapoints = new List<IConfigurationDataPoint>();
                            }
                            foundDatapoints.Add(returnedDataPoint);
                        }
                    }
                    // The wait ends on the first event that carries at least one tagged point, so
                    // the result holds what was collected until the handler is detached and may
                    // contain fewer points than were sent.
                    if (foundDatapoints != null && foundDatapoints.Count > 0)
                    {
                        wait.Set();
                    }
                }
            });

            me.OnUpdateDataPoints += eventHandler;
            // The order is edit the IDs, tag the points, update, wait, then release the same IDs.
            me.EditDataPoints(datapoints.Select((dp) => dp.ID).ToArray());
            foreach (var datapoint in datapoints)
            {
                // The tag must be set before UpdateDataPoints so the points sent, and those echoed
                // back, carry it.
                datapoint.Storage.Set(UPDATE_DATAPOINTS_EVENT_KEY, eventId);
            }
            me.UpdateDataPoints(datapoints.ToArray());
            wait.WaitOne(timeout);
            // The IDs are released even when the wait timed out.
            me.ReleaseDataPoints(datapoints.Select((dp) => dp.ID).ToArray());
            me.OnUpdateDataPoints -= eventHandler;


            // No tagged point arrived before the timeout.
            if (foundDatapoints == null)
            {
                return null;
            }

            return foundDatapoints.ToArray();
        }

        public static IConfigurationDataPoint[] EditDataPointsSync(this IConfigurationDataPoints me, IEnumerable<string> dataPointIds, int timeout = 15 * 1000)
        {
            var wait = new AutoResetEvent(false);
            IConfigurationDataPoint[] returnedDataPoints = null;
            ConfigurationDataPointsEvent eventHandler = new ConfigurationDataPointsEvent((sender, e) =>
            {
                if (e.ConfigurationDataPoints != null)
                {
                    // The first event with a non-null array is taken as the result; its contents
                    // are not checked against the requested IDs.
                    returnedDataPoints = e.ConfigurationDataPoints;

                    wait.Set();
                }
            });

            me.OnEditDataPoints += eventHandler;
            me.EditDataPoints(dataPointIds.ToArray());
            wait.WaitOne(timeout);
            me.OnEditDataPoints -= eventHandler;

            return returnedDataPoints;
        }

        public static IConfigurationDataPoint[] DeleteDataPointsSync(this IConfigurationDataPoints me, IEnumerable<string> dataPointIds, int timeout = 15 * 1000)
        {
            var wait = new AutoResetEvent(false);
            IConfigurationDataPoint[] returnedDataPoints = null;
            ConfigurationDataPointsEvent eventHandler = new ConfigurationDataPointsEvent((sender, e) =>
            {
                if (e.ConfigurationDataPoints != null)
                {
                    // Like the edit variant, the first non-null array from the delete event is
                    // returned without comparing IDs.
                    returnedDataPoints = e.ConfigurationDataPoints;

                    wait.Set();
                }
            });

            me.OnDeleteDataPoints += eventHandler;
            me.DeleteDataPoints(dataPointIds.ToArray());
            wait.WaitOne(timeout);
            me.OnDeleteDataPoints -= eventHandler;

            return returnedDataPoints;
        }
    }
}
