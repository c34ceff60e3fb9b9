using System;
using System.Runtime.Serialization;
using VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier;
using com.scadaengine.bacnet;

namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine
{
    /// <summary>
    /// A trend log object and its log buffer.
    /// </summary>
    [Serializable]
    public class BACnetTrendLog : SimpleBACnetObject
    {
        public BACnetTrendLog(SimpleBACnetDevice hostingDevice, Int32 instance, string name) : base(hostingDevice, BACnetObjectType.BACNET_OBJECT_TYPE_TREND_LOG, instance, name)
        {
        }

        internal BACnetTrendLog(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// The log buffer read from the device, in string row 0; the int and double rows stay
        /// empty.
        /// </summary>
        public ValueWrapper ReadLogBuffer()
        {
            var result = new ValueWrapper(1, 1, 1, 0);
            var logBuffer = Properties.GetByIdentifier(BACnetPropertyIdentifier.PROP_LOG_BUFFER);
            if (logBuffer != null && logBuffer.ReadValueFromDevice() && logBuffer.Value != null)
            {
                result.SetStringValues(0, logBuffer.Value.ToString());
            }
            return result;
        }
    }
}
