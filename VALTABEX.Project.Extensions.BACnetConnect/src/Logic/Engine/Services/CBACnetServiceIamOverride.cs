/*
 * Handles an incoming BACnet I-Am announcement by recording the announcing device as a
 * SimpleBACnetDevice in the timed queue passed to the constructor. The record holds the device's
 * instance number, vendor ID, segmentation support and source address, along with the owning
 * connector.
 */
using System;
using System.Reflection;

using VALTABEX.Project.Extensions.Connectivity.DAE;

using com.scadaengine.bacnet;

namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine.Services
{
    class CBACnetServiceIamOverride : CBACnetServiceIam
    {
        readonly TimedQueue<SimpleBACnetDevice> _IamQueue;
        readonly BACnetConnector _HostingConnector;
        public CBACnetServiceIamOverride(TimedQueue<SimpleBACnetDevice> iAmQueue, BACnetConnector hostingConnector)
        {
            _IamQueue = iAmQueue;
            _HostingConnector = hostingConnector;
            SetServiceOverrideHandler(true);
        }
        /// <summary>
        /// Every announcement goes in through EnqueueWithLock. A failure while building or
        /// enqueuing is logged and drops that announcement, and false is returned in both cases.
        /// </summary>
        public override bool OnExecute(CBACnetAddress bacNetAddress)
        {
            try
            {
                var sbd = new SimpleBACnetDevice(
                    GetDeviceIdentifierInstance(),
                    GetVendorID(),
                    GetSegmentationSupported(),
                    bacNetAddress,
                    _HostingConnector
                    );
                _IamQueue.EnqueueWithLock(sbd);
            }
            catch (Exception ex)
            {
                string msg = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(msg + ex.Message, System.Diagnostics.EventLogEntryType.Error);
            }
            return false;
        }
    }
}
