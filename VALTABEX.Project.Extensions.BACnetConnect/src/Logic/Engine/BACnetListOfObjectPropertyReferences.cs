/*
 * Holds a BACnet list-of-object-property-references value as an array of
 * BACnetDeviceObjectPropertyReference wrappers. Populate parses the inherited Value string through
 * the com.scadaengine.bacnet ASN.1 parser, then wraps and type-resolves each item against the
 * discovered devices. GetString returns the parser's own text once Populate has parsed; otherwise
 * it builds the text from the array. Only the array survives custom serialization, because both
 * parser helpers are NonSerialized and are null after deserialization.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using VALTABEX.Project.Extensions.Connectivity.DAE;

namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine
{
    [Serializable()]
    public class BACnetListOfObjectPropertyReferences : SimpleBACnetProperty
    {
        /// <summary>
        /// Parser state reused by Populate and read again by GetString; it is not serialized.
        /// </summary>
        [NonSerialized]
        [JsonIgnore]
        private com.scadaengine.bacnet.CBACnetAny _BackingHelper = new com.scadaengine.bacnet.CBACnetAny();
        /// <summary>
        /// Non-null only after a successful parse, and GetString uses it to choose its output path.
        /// </summary>
        [NonSerialized]
        [JsonIgnore]
        private com.scadaengine.bacnet.CSequenceOfBACnetDeviceObjectPropertyReference _BackingSequenceOfDeviceObjectPropertyReference;

        private BACnetDeviceObjectPropertyReference[] _DeviceObjectPropertyReferences;

        /// <summary>
        /// Starts on the placeholder DummyObject with an empty, non-null array.
        /// </summary>
        public BACnetListOfObjectPropertyReferences()
            : base(VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine.SimpleBACnetObject.DummyObject, com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_WEEKLY_SCHEDULE)
        {
            this.DeviceObjectPropertyReferences = new BACnetDeviceObjectPropertyReference[0];
        }

        /// <summary>
        /// Leaves the array null until Populate or the setter assigns it.
        /// </summary>
        public BACnetListOfObjectPropertyReferences(SimpleBACnetObject hostingObject)
            : base(hostingObject, com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_LIST_OF_OBJECT_PROPERTY_REFERENCES)
        {
        }

        internal BACnetListOfObjectPropertyReferences(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // If the entry is missing or of the wrong type, a warning is logged and the array
            // stays null.
            try
            {
                this.DeviceObjectPropertyReferences = (BACnetDeviceObjectPropertyReference[])info.GetValue("DeviceObjectPropertyReferences", typeof(BACnetDeviceObjectPropertyReference[]));
            }
            catch (Exception e)
            {
                DebugEngine.CreateLogEntry(String.Concat("Error while deserializing object of type ", GetType().FullName, ", .NET exception raised: ", e.Message), EventLogEntryType.Warning);
            }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("DeviceObjectPropertyReferences", this.DeviceObjectPropertyReferences);
        }

        /// <summary>
        /// A collection of the device object property references that make up this property
        /// </summary>
        public BACnetDeviceObjectPropertyReference[] DeviceObjectPropertyReferences
        {
            get { return this._DeviceObjectPropertyReferences; }
            set { this._DeviceObjectPropertyReferences = value; }
        }


        /// <summary>
        /// Returns true only when the parse succeeds and every item is wrapped. If the parse does
        /// not return ERR_OK, the array becomes empty. If an exception occurs, the items built so
        /// far are kept: with three items where the second throws, the array holds one and the
        /// result is false.
        /// </summary>
        public bool Populate(ConcurrentDictionary<int, SimpleBACnetDevice> discoveredDevices)
        {
            bool result = false;

            List<BACnetDeviceObjectPropertyReference> objectPropertyReferences = new List<BACnetDeviceObjectPropertyReference>();
            try
            {
                if (this._BackingHelper.GetASN1Parser().SetString(this.Value.ToString(), com.scadaengine.bacnet.BACnetApplicationTagNumber.BAT_SEQUENCE) == (int)com.scadaengine.bacnet.BACnetErrorCode.ERR_OK)
                {
                    this._BackingSequenceOfDeviceObjectPropertyReference = this._BackingHelper.GetSequenceOfDeviceObjectPropertyReference();
                    for (int i = 0; i < this._BackingSequenceOfDeviceObjectPropertyReference.GetSize(); i++)
                    {
                        com.scadaengine.bacnet.CBACnetDeviceObjectPropertyReference deviceObjectPropertyReference = this._BackingSequenceOfDeviceObjectPropertyReference.GetItem(i);
                        BACnetDeviceObjectPropertyReference ePropertyReference = new BACnetDeviceObjectPropertyReference(deviceObjectPropertyReference);
                        // The hosting device's instance is assigned before the reference's data
                        // type is resolved against discoveredDevices.
                        ePropertyReference.HostingDeviceInstance = this.HostingObject.HostingDevice.Instance;
                        ePropertyReference.ResolvePropertyDataType(discoveredDevices);
                        objectPropertyReferences.Add(ePropertyReference);
                    }
                    result = true;
                }
            }
            catch (Exception ex)
            {
                string errPrefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                VALTABEX.Project.Extensions.Connectivity.DAE.DebugEngine.CreateLogEntry(errPrefix + ex.Message, EventLogEntryType.Error);
            }
            this.DeviceObjectPropertyReferences = objectPropertyReferences.ToArray();
            return result;
        }

        public string GetString()
        {
            string result = string.Empty;

            try
            {
                // A successful parse in Populate makes the helper's parser the source of the text.
                if (this._BackingSequenceOfDeviceObjectPropertyReference != null)
                {
                    result = this._BackingHelper.GetASN1Parser().GetString();
                }
                else
                {
                    // This path is used after deserialization or direct assignment: references "A"
                    // and "B" give "(A/B)", and an empty array gives "()".
                    string[] opRefStrings = this.DeviceObjectPropertyReferences.Select(opr => opr.GetString()).ToArray();
                    result = string.Format("({0})", string.Join("/", opRefStrings));
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a null array, is logged and an empty string is returned.
                string errPrefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                VALTABEX.Project.Extensions.Connectivity.DAE.DebugEngine.CreateLogEntry(errPrefix + ex.Message, EventLogEntryType.Error);
            }

            return result;
        }
    }
}
