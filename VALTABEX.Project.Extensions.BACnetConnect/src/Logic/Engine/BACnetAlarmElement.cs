/*
 * Holds the fields of one BACnet event notification: the event object's type, instance, tag,
 * description, name and value, its event state, notify and event types, and its notification class
 * priority and tag. The constructor sets the four string fields to empty so they are not null
 * before they are assigned. GetObjectIdentifierAddress builds a pipe-separated address string from
 * a device instance and the event object's type and instance.
 */
using com.scadaengine.bacnet;

using System;
using VALTABEX.Project.Extensions.Connectivity;

namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine
{
  [Serializable]
  public class BACnetEventElement : Identity
  {
    public BACnetEventElement()
    {
      EventObjectIdentifierTag = string.Empty;
      EventObjectIdentifierDescription = string.Empty;
      EventObjectIdentifierObjectName = string.Empty;
      NotificationClassObjectTag = string.Empty;
    }

    public BACnetObjectType EventObjectIdentifierObjectType { get => _EventObjectIdentifierObjectType; set => _EventObjectIdentifierObjectType = value; }

    public int EventObjectIdentifierObjectInstance { get => _EventObjectIdentifierObjectInstance; set => _EventObjectIdentifierObjectInstance = value; }

    public BACnetEventState EventState { get => _EventState; set => _EventState = value; }

    public BACnetNotifyType NotifyType { get => _NotifyType; set => _NotifyType = value; }

    public BACnetEventType EventType { get => _EventType; set => _EventType = value; }

    public string EventObjectIdentifierTag { get => _EventObjectIdentifierTag; set => _EventObjectIdentifierTag = value; }

    public string EventObjectIdentifierDescription { get => _EventObjectIdentifierDescription; set => _EventObjectIdentifierDescription = value; }

    public string EventObjectIdentifierObjectName { get => _EventObjectIdentifierObjectName; set => _EventObjectIdentifierObjectName = value; }

    public object EventObjectValue { get => _EventObjectValue; set => _EventObjectValue = value; }

    public int NotificationClassPriority { get => _NotificationClassPriority; set => _NotificationClassPriority = value; }

    public string NotificationClassObjectTag { get => _NotificationClassObjectTag; set => _NotificationClassObjectTag = value; }

    public string GetObjectIdentifierAddress(int DeviceInstance)
    {
      const string pattern = "B-CON|BACnet|{0}|{1}{2}";
      // Replace removes every "BACnetObjectType" in the enum name, wherever it appears; an
      // undefined enum value prints as its number. For device 12, instance 7 and a type name that
      // is "T" after removal, the result is "B-CON|BACnet|12|T7".
      return string.Format(pattern, DeviceInstance, EventObjectIdentifierObjectType.ToString().Replace("BACnetObjectType", string.Empty), EventObjectIdentifierObjectInstance);
    }

    private BACnetObjectType _EventObjectIdentifierObjectType;

    private int _EventObjectIdentifierObjectInstance;

    private BACnetEventState _EventState;

    private BACnetNotifyType _NotifyType;

    private BACnetEventType _EventType;

    private string _EventObjectIdentifierTag;

    private string _EventObjectIdentifierDescription;

    private string _EventObjectIdentifierObjectName;

    private object _EventObjectValue;

    private int _NotificationClassPriority;

    private string _NotificationClassObjectTag;
  }
}
