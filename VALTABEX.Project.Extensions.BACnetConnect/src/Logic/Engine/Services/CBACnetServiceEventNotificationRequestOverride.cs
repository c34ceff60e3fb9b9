/*
 * Handles an incoming BACnet event notification by turning it into a BACnetNotificationEvent and
 * passing that to the event host given to the constructor. It derives a local timestamp and
 * extracts an event value whose kind depends on the event type. It also serializes the original
 * timestamp and copies the remaining notification fields across. Any exception is logged, and the
 * event is not passed on.
 */
using System;
using System.Reflection;

using VALTABEX.Project.Extensions.Connectivity;
using VALTABEX.Project.Extensions.Connectivity.DAE;
using VALTABEX.Project.Extensions.Connectivity.Enums;
using VALTABEX.Project.Extensions.Connectivity.Interfaces;

using com.scadaengine.bacnet;

namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine.Services
{
    class CBACnetServiceEventNotificationRequestOverride : CBACnetServiceEventNotificationRequest
    {
        IOnEventHost _EventHost;
        public CBACnetServiceEventNotificationRequestOverride(IOnEventHost eventHost)
        {
            _EventHost = eventHost;
            SetServiceOverrideHandler(true);
        }
        public override bool OnExecute(CBACnetAddress sourceAddress)
        {
            try
            {
                // The time of receipt is the fallback; it is replaced only when the notification's
                // timestamp is a date-time, so other timestamp kinds keep it.
                DateTime ts = DateTime.Now;
                if (GetTimeStamp().GetChoice() == BACnetTimeStampTypes.PROP_EVENT_TIME_STAMP_TYPE_DATETIME)
                {
                    CBACnetDateTime dt = GetTimeStamp().GetDateTime();
                    // The DateTime constructor throws for fields out of range, such as month 0 or
                    // hour 24. The catch turns that into a logged error, and no event is
                    // delivered.
                    ts = new DateTime(dt.GetDate().GetYear(), dt.GetDate().GetMonth(), dt.GetDate().GetDay(), dt.GetTime().GetHour(), dt.GetTime().GetMinute(), dt.GetTime().GetSecond(), dt.GetTime().GetMilliSecond());
                }
                object eventObjectValue = null;
                CBACnetNotificationParameters eventValues = GetEventValues();
                BACnetEventType evt = GetEventType();
                // Event types that are not listed, and listed ones that only break, leave the
                // event value null.
                switch (evt)
                {
                    case BACnetEventType.BACNET_EVENT_UNKNOWN:
                        break;
                    case BACnetEventType.BACNET_EVENT_CHANGE_OF_BIT_STRING:
                        {
                            // The bit string is copied into a CBACnetAny so that its GetText can
                            // render it as a string.
                            CBACnetAny bitStringValue = new CBACnetAny();
                            bitStringValue.GetBACnetBitString().Copy(eventValues.GetChangeOfBitString().GetReferencedBitstring());
                            eventObjectValue = bitStringValue.GetText();
                            break;
                        }
                    case BACnetEventType.BACNET_EVENT_CHANGE_OF_COMMUNICATION_FAILURE:
                        break;
                    case BACnetEventType.BACNET_EVENT_CHANGE_OF_STATE:
                        eventObjectValue = eventValues.GetChangeOfState().GetNewState().GetUnsigned();
                        break;
                    case BACnetEventType.BACNET_EVENT_CHANGE_OF_VALUE:
                        eventObjectValue = eventValues.GetChangeOfValue().GetChangedValue();
                        break;
                    case BACnetEventType.BACNET_EVENT_COMMAND_FAILURE:
                        eventObjectValue = eventValues.GetCommandFailure().GetFeedbackValue().GetText();
                        break;
                    case BACnetEventType.BACNET_EVENT_FLOATING_LIMIT:
                        eventObjectValue = eventValues.GetFloatingLimit().GetReferenceValue();
                        break;
                    case BACnetEventType.BACNET_EVENT_OUT_OF_RANGE:
                        eventObjectValue = eventValues.GetOutOfRange().GetExceedingValue();
                        break;
                    case BACnetEventType.BACNET_EVENT__PROPRIETARY_MIN:
                        break;
                    case BACnetEventType.BACNET_EVENT_BUFFER_READY:
                        break;
                    case BACnetEventType.BACNET_EVENT__PROPRIETARY_MAX:
                        break;
                }
                CBACnetAny timeStampAny = new CBACnetAny();
                string timeStampSerialized = string.Empty;
                // A Copy result of 0 counts as success; any other result leaves
                // TimeStampSerialized empty rather than failing the event.
                if (timeStampAny.GetTimeStamp().Copy(GetTimeStamp()) == 0)
                {
                    timeStampSerialized = timeStampAny.GetASN1Parser().GetString();
                }
                // The event type is read again here rather than taken from evt. MessageText
                // becomes an empty string when FixForUtf8 yields null.
                BACnetNotificationEvent bne = new BACnetNotificationEvent
                {
                    InitiatingDeviceIdentifierObjectInstance = GetInitiatingDeviceIdentifierObjectInstance(),
                    NotificationClassObjectInstance = GetNotificationClass(),
                    NotifyType = GetNotifyType(),
                    FromState = GetFromState(),
                    ToState = GetToState(),
                    MessageText = GetMessageText().GetString().FixForUtf8() ?? string.Empty,
                    Priority = GetPriority(),
                    EventObjectIdentifierObjectType = GetEventObjectIdentifierObjectType(),
                    EventObjectIdentifierObjectInstance = GetEventObjectIdentifierObjectInstance(),
                    TimeStamp = ts,
                    BACnetEventType = GetEventType(),
                    EventObjectValue = eventObjectValue,
                    TimeStampSerialized = timeStampSerialized,
                    ProcessIdentifier = GetProcessIdentifer(),
                    AckRequired = GetAckRequired()
                };
                _EventHost.OnEvent(bne);
            }
            catch (Exception ex)
            {
                string msg = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(msg + ex.Message, System.Diagnostics.EventLogEntryType.Error);
            }
            // False is returned on success and on failure alike.
            return false;
        }
    }
}
