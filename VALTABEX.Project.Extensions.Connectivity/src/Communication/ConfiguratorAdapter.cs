using System;
using System.Collections.Generic;
using System.Text;
using VALTABEX.Project.Extensions.Connectivity.DAE;
using VALTABEX.Project.Extensions.Connectivity.Interfaces;
using VALTABEX.Project.Extensions.Connectivity.Static;
using VALTABEX.Project.Extensions.Connectivity.Enums;
using Newtonsoft.Json;
using VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier;
using System.Threading;

namespace VALTABEX.Project.Extensions.Connectivity.Communication
{
    /// <summary>
    /// Takes Over all Data Value adding requests for the Configurator and manages instance for them
    /// </summary>
    public class ConfiguratorAdapter : Identity, IValueDistributor
    {
        /// <summary>
        /// The Queue with Values to be bundled and send
        /// </summary>
        private readonly TimedQueue<QueuedConfiguratorValue> _ValueQueue;

        /// <summary>
        /// Lock down the connection/dictionary operations
        /// </summary>
        private readonly object _ConnectionsLock =  new object();

        /// <summary>
        /// Hold the Pipe Connection
        /// </summary>
        private NamedPipeConnection pipe;


        /// <summary>
        /// Default Ctor, keep a low profile, we intend to be used as singelton
        /// </summary>
        /// <param name="pipeName"></param>
        /// <param name="queueInterval"></param>
        public ConfiguratorAdapter(string pipeName, int queueInterval)
        {
            this.Pipe = new NamedPipeConnection(pipeName);
            // Dispatched values are collected and delivered in batches every queueInterval by
            // sendQueuedValues.
            this._ValueQueue = new TimedQueue<QueuedConfiguratorValue>(this.sendQueuedValues, queueInterval);
        }

        /// <summary>
        /// The Pipe Connection for the Configurator Thick Client, if connected
        /// </summary>
        public NamedPipeConnection Pipe
        {
            get { return pipe; }
            private set { pipe = value; }
        }

        /// <summary>
        /// Sends any remaining values
        /// </summary>
        /// <param name="queueItems"></param>
        private void sendQueuedValues(QueuedConfiguratorValue[] queueItems)
        {
            string values;
            // The lock keeps batches from interleaving on the pipe when timer callbacks overlap.
            lock (this._ConnectionsLock)
            {
                // The whole batch goes out as one JSON array of Tag, Value, Timestamp and Quality
                // objects.
                values = JsonConvert.SerializeObject(queueItems);
                this.Pipe.SendMessage(values,Encoding.UTF8);
            }
            
        }

        /// <summary>
        /// Actual Implementation of the Value Distributor Interface
        /// </summary>
        /// <param name="targetLocations"></param>
        /// <param name="sourceTag"></param>
        /// <param name="value"></param>
        /// <param name="timeStamp"></param>
        /// <param name="quality"></param>
        /// <returns></returns>
        public bool DispatchValue(IEnumerable<string> targetLocations, string sourceTag, object value, DateTime timeStamp, ValueQuality quality)
        {
            // Returns false only if queuing throws; the pipe send happens later and its outcome is
            // not reported here.
            bool success = true;

            try
            {
                if (DebugEngine.WantTagAudit(sourceTag)) DebugEngine.CreateLogEntry(string.Format("[Tag] ConfiguratorAdapter.DispatchValue\t{0}\t{1}\t127.0.0.1", sourceTag, value), System.Diagnostics.EventLogEntryType.SuccessAudit);

                // targetLocations is ignored, since everything goes to the pipe. A null value
                // throws here and makes the call return false.
                QueuedConfiguratorValue qcv = new QueuedConfiguratorValue(sourceTag,value.ToString(),timeStamp,(int)quality);
                this._ValueQueue.EnqueueWithLock(qcv);
            }
            catch (Exception exception)
            {
                success = false;
                string mess = string.Format("[{0}] ", System.Reflection.MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(mess + exception.Message, System.Diagnostics.EventLogEntryType.Error);
            }

            return success;
        }

        /// <summary>
        /// Thread Pool Worker Async Implementation
        /// </summary>
        /// <param name="state"></param>
        private void dispatchValueAsyncWorker(object state)
        {
            ValueDispatchContainer vdc = state as ValueDispatchContainer;
            if (vdc != null)
            {
                this.DispatchValue(vdc.TargetLocations, vdc.SourceTag,vdc.Value,vdc.TimeStamp,vdc.Quality);
            }
        }

        /// <summary>
        /// Actual Async Implementation of the Value Distributor interface
        /// </summary>
        /// <param name="targetLocations"></param>
        /// <param name="sourceTag"></param>
        /// <param name="value"></param>
        /// <param name="timeStamp"></param>
        /// <param name="quality"></param>
        public void DispatchValueAsync(IEnumerable<string> targetLocations, string sourceTag, object value, DateTime timeStamp, ValueQuality quality)
        {
            ValueDispatchContainer vdc = new ValueDispatchContainer(targetLocations,sourceTag,value,timeStamp,quality);
            // The result of DispatchValue is thrown away, so async callers never learn about
            // failures.
            ThreadPool.QueueUserWorkItem(this.dispatchValueAsyncWorker, vdc);
        }
    }
}
