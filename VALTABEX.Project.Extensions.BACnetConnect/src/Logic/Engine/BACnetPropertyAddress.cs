using com.scadaengine.bacnet;

namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine
{
    public class BACnetPropertyAddress : IBACnetPropertyAddress
    {
        private static readonly string Point = ".";
        private string _AddressKey;
        private int deviceInstance;
        private BACnetObjectType objectType;
        private int objectInstance;
        private BACnetPropertyIdentifier propertyIdentifier;

        public BACnetPropertyAddress(int deviceInstance, BACnetObjectType objectType, int objectInstance, BACnetPropertyIdentifier propertyIdentifier)
        {
            DeviceInstance = deviceInstance;
            ObjectType = objectType;
            ObjectInstance = objectInstance;
            PropertyIdentifier = propertyIdentifier;

            // Enum values are written as their integer codes, not their names. The key is never
            // rebuilt, which holds because the setters are private and run only above.
            _AddressKey = DeviceInstance.ToString() + Point + ((int)ObjectType).ToString() + Point + ObjectInstance.ToString() + Point + ((int)PropertyIdentifier).ToString();
        }

        public BACnetPropertyAddress(SimpleBACnetProperty property) : this(property.HostingObject.HostingDevice.Instance, property.HostingObject.ObjectType, property.HostingObject.Instance, property.PropertyIdentifier) { }

        public int DeviceInstance { get => deviceInstance; private set => deviceInstance = value; }
        public BACnetObjectType ObjectType { get => objectType; private set => objectType = value; }
        public int ObjectInstance { get => objectInstance; private set => objectInstance = value; }
        public BACnetPropertyIdentifier PropertyIdentifier { get => propertyIdentifier; private set => propertyIdentifier = value; }

        public override string ToString()
        {
            return _AddressKey;
        }
    }
}
