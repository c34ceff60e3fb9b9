using System;
using System.Linq;
using System.Runtime.Serialization;
using VALTABEX.Project.Extensions.Connectivity;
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
        /// The records of the log buffer read from the device, oldest first: their time stamps
        /// (ISO 8601) in string row 0, their status flags (1 in alarm, 2 fault, 4 overridden, 8 out
        /// of service) in int row 0 and their values in double row 0 (NaN for a record that logs
        /// no number, e.g. a log status). The rows stay empty when the buffer cannot be read.
        /// </summary>
        public ValueWrapper ReadLogBuffer()
        {
            var result = new ValueWrapper(1, 1, 1, 0);
            var logBuffer = Properties.GetByIdentifier(BACnetPropertyIdentifier.PROP_LOG_BUFFER);
            var helper = new CBACnetAny();
            if (logBuffer != null && logBuffer.ReadValueFromDevice(true, true) && logBuffer.Value != null
                && helper.GetASN1Parser().SetString(logBuffer.Value.ToString(), BACnetApplicationTagNumber.BACNET_APPLICATION_TAG_UNNAMED_SEQUENCE) == CBACnetErrorCode.BACNET_STATUS_OK)
            {
                CSequenceOfBACnetLogRecord buffer = helper.GetSequenceOfLogRecord();
                CBACnetLogRecord[] records = Enumerable.Range(0, buffer.GetSize()).Select(buffer.GetItem).ToArray();
                result.SetStringValues(0, records.Select(r => toDateTime(r.GetTimeStamp()).ToIso8601String()).ToArray());
                result.SetIntValues(0, records.Select(r => Enumerable.Range(0, 4).Sum(bit => r.GetStatusFlags().GetBit(bit) ? 1 << bit : 0)).ToArray());
                result.SetDoubleValues(0, records.Select(r => toDouble(r.GetLogDatum())).ToArray());
            }
            return result;
        }

        private static DateTime toDateTime(CBACnetDateTime dateTime)
        {
            return new DateTime(dateTime.GetDate().GetYear(), dateTime.GetDate().GetMonth(), dateTime.GetDate().GetDay(),
                dateTime.GetTime().GetHour(), dateTime.GetTime().GetMinute(), dateTime.GetTime().GetSecond(), dateTime.GetTime().GetMilliSecond());
        }

        private static double toDouble(CBACnetAny value)
        {
            switch (value.GetChoice())
            {
                case BACnetApplicationTagNumber.BACNET_APPLICATION_TAG_REAL:
                    return value.GetReal();
                case BACnetApplicationTagNumber.BACNET_APPLICATION_TAG_UNSIGNED_INT:
                case BACnetApplicationTagNumber.BACNET_APPLICATION_TAG_ENUMERATED:
                    return unchecked((uint)value.GetUnsignedInteger());
                case BACnetApplicationTagNumber.BACNET_APPLICATION_TAG_SIGNED_INT:
                    return value.GetSignedInteger();
                case BACnetApplicationTagNumber.BACNET_APPLICATION_TAG_BOOLEAN:
                    return value.GetBoolean() ? 1 : 0;
                default:
                    return double.NaN;
            }
        }
    }
}
