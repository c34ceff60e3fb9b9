/*
 * Handles an incoming BACnet change-of-value notification by turning each property value it
 * carries into a separate object-property-value record and passing it to the COV host given to the
 * constructor. Each record is keyed by the initiating device instance, the monitored object's type
 * and instance, and the property identifier, and the property's value is copied into it.
 */
using System;
using System.Reflection;

using VALTABEX.Project.Extensions.Connectivity.DAE;

using com.scadaengine.bacnet;

namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine.Services
{
    class CBACnetServiceCovNotificationRequestOverride : CBACnetServiceCOVNotificationRequest
    {
        IOnCOVHost _COVHost;
        public CBACnetServiceCovNotificationRequestOverride(IOnCOVHost covHost)
        {
            _COVHost = covHost;
            SetServiceOverrideHandler(true);
        }

        /// <summary>
        /// The try wraps the whole loop, so an exception ends it and items after the failing one
        /// are not delivered. The error is logged, and false is returned either way.
        /// </summary>
        public override bool OnExecute(CBACnetAddress sourceAddress)
        {
            try
            {
                for (int i = 0; (i < GetListOfValues().GetSize()); i++)
                {
                    CBACnetPropertyValue pv = GetListOfValues().GetItem(i);
                    // A fresh container for each item means the host receives a distinct record
                    // object for every property value.
                    CBACnetObjectPropertyValues bacnetObjectPropertyValues = new CBACnetObjectPropertyValues();
                    CBACnetObjectPropertyValue bacnetObjectPropertyValue = new CBACnetObjectPropertyValue();
                    bacnetObjectPropertyValue = bacnetObjectPropertyValues.GetObjectPropertyValues().Add(GetInitiatingDeviceObjectInstance(), GetMonitoredObjectIdentifierObjectType(), GetMonitoredObjectIdentifierObjectInstance(), pv.GetPropertyIdentifier());
                    bacnetObjectPropertyValue.GetValue().Copy(pv.GetPropertyValue());
                    _COVHost.OnCOV(bacnetObjectPropertyValue);
                }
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
