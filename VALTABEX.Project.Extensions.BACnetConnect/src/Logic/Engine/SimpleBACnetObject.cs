/*
 * Models one BACnet object on a hosting device, identified by its type and instance, and holds the
 * property wrappers read from that device. A static constructor builds two per-type tables: the
 * standard BACnet properties to read one by one when a ReadPropertyMultiple for all properties
 * fails, and the tool-specific properties added to each object. populateProperties lets only one
 * fetch run at a time and calls fetchPropertiesFromObject. That method reads the description and
 * the properties, matches them against the connector's tag-keyed lookup, adds the tool-specific
 * entries and removes any left unvalidated. readAllPropertyValuesFromDevice later refreshes values
 * of properties already held, throttled by LastReadAllProperties, and Release tears down the
 * properties and the device link.
 */
using VALTABEX.Project.Extensions.Connectivity;
using VALTABEX.Project.Extensions.Connectivity.DAE;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security;
using System.Threading;
using System.Xml.Serialization;
namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine {
    /// <summary>
    /// Serializable with a custom constructor and GetObjectData pair, so both must write and read
    /// the same keys. Instances are built either by the public constructor or by deserialization,
    /// and the property list stays empty until populateProperties runs.
    /// </summary>
    [Serializable]
    public class SimpleBACnetObject : SimpleBACnetBase
    {
        #region Dummy object props
        /// <summary>
        /// Static field initializers run before the static constructor body, so this object is
        /// built while the required-property tables are still empty; the instance constructor must
        /// therefore never read those tables. It also depends on SimpleBACnetDevice.DummyDevice
        /// being available at that moment.
        /// </summary>
        public static readonly SimpleBACnetObject DummyObject = new SimpleBACnetObject(SimpleBACnetDevice.DummyDevice, 
            com.scadaengine.bacnet.BACnetObjectType.BACnetOBJECTTYPEANALOGINPUT,                                                   
            0,
            "DummyObject");
        #endregion

        #region Static object props
        /// <summary>
        /// Per object type, the standard property identifiers read one at a time by the iterative
        /// fallback in fetchPropertiesFromObject and checked by IsPropertyRequired. Types without
        /// an entry resolve to an empty list through RequiredBACnetPropertyIdentifiers.
        /// </summary>
        static readonly Dictionary<com.scadaengine.bacnet.BACnetObjectType, List<com.scadaengine.bacnet.BACnetPropertyIdentifier>> _RequiredBACnetProperties;
        /// <summary>
        /// Per object type, the tool-specific identifiers that fetchPropertiesFromObject adds to
        /// every object whether or not the device read succeeded.
        /// </summary>
        static readonly Dictionary<com.scadaengine.bacnet.BACnetObjectType, List<ValtabexSpecificPropertyIdentifier>> _RequiredValtabexSpecificProperties;
        #endregion

        #region Instance object props
        /// <summary>
        /// Guard flag for populateProperties: 0 means idle and 1 means a fetch is running; it is
        /// only changed through Interlocked.Exchange so two threads cannot both see 0.
        /// </summary>
        int _FetchPropertiesIsRunning = 0;
        /// <summary>
        /// Backing list for Properties; null until first accessed or deserialized, and set back to
        /// null by Release.
        /// </summary>
        List<SimpleBACnetProperty> _Properties;
        /// <summary>
        /// Lazily built cache for ValtabexSpecificProperties; once filled it is not rebuilt when
        /// Properties changes afterwards.
        /// </summary>
        Dictionary<ValtabexSpecificPropertyIdentifier, SimpleBACnetProperty> _ValtabexSpecificProperties;
        #endregion

        #region Static Ctors
        /// <summary>
        /// Both dictionaries must exist before the two define methods run, because those methods
        /// only assign entries and never create the dictionaries themselves.
        /// </summary>
        static SimpleBACnetObject()
        {
            _RequiredBACnetProperties = new Dictionary<com.scadaengine.bacnet.BACnetObjectType, List<com.scadaengine.bacnet.BACnetPropertyIdentifier>>();
            _RequiredValtabexSpecificProperties = new Dictionary<com.scadaengine.bacnet.BACnetObjectType, List<ValtabexSpecificPropertyIdentifier>>();
            // The order of these two calls does not matter, since each fills a different
            // dictionary.
            defineRequiredBACnetProperties();
            defineRequiredValtabexSpecificProperties();
        }
        /// <summary>
        /// Fills the standard-property table. Each entry starts as a new copy of the three common
        /// identifiers, and the collection initializer then appends the type-specific ones after
        /// them, so no two types share a list instance.
        /// </summary>
        static void defineRequiredBACnetProperties()
        {
            // Object identifier, name and type come first in every list below; this local list is
            // only copied and never stored itself.
            List<com.scadaengine.bacnet.BACnetPropertyIdentifier> commonProperties = new List<com.scadaengine.bacnet.BACnetPropertyIdentifier> 
            { 
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_OBJECT_IDENTIFIER,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_OBJECT_NAME,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_OBJECT_TYPE
            };
            // Accumulator: 3 common identifiers plus 7 appended gives 10 identifiers, read in this
            // order by the iterative fallback.
            _RequiredBACnetProperties[com.scadaengine.bacnet.BACnetObjectType.BACnetOBJECTTYPEACCUMULATOR] = new List<com.scadaengine.bacnet.BACnetPropertyIdentifier>(commonProperties) 
            { 
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_PRESENT_VALUE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_STATUS_FLAGS,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_EVENT_STATE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_OUT_OF_SERVICE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_SCALE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_UNITS,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_MAX_PRES_VALUE,
            };
            // Analog input: 3 common plus 5 appended gives 8 identifiers, the same set as analog
            // value.
            _RequiredBACnetProperties[com.scadaengine.bacnet.BACnetObjectType.BACnetOBJECTTYPEANALOGINPUT] = new List<com.scadaengine.bacnet.BACnetPropertyIdentifier>(commonProperties)
            {
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_PRESENT_VALUE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_STATUS_FLAGS,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_EVENT_STATE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_OUT_OF_SERVICE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_UNITS,
            };
            // Output-type entries add the priority array and relinquish default on top of the
            // input set; analog output reaches 10 identifiers.
            _RequiredBACnetProperties[com.scadaengine.bacnet.BACnetObjectType.BACnetOBJECTTYPEANALOGOUTPUT] = new List<com.scadaengine.bacnet.BACnetPropertyIdentifier>(commonProperties) 
            {
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_PRESENT_VALUE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_STATUS_FLAGS,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_EVENT_STATE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_OUT_OF_SERVICE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_UNITS,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_PRIORITY_ARRAY,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_RELINQUISH_DEFAULT
            };
            _RequiredBACnetProperties[com.scadaengine.bacnet.BACnetObjectType.BACnetOBJECTTYPEANALOGVALUE] = new List<com.scadaengine.bacnet.BACnetPropertyIdentifier>(commonProperties) 
            {
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_PRESENT_VALUE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_STATUS_FLAGS,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_EVENT_STATE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_OUT_OF_SERVICE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_UNITS
            };
            // Averaging carries no present value in this table, so the iterative fallback never
            // creates a present-value property for it.
            _RequiredBACnetProperties[com.scadaengine.bacnet.BACnetObjectType.BACnetOBJECTTYPEAVERAGING] = new List<com.scadaengine.bacnet.BACnetPropertyIdentifier>(commonProperties) 
            {
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_MINIMUM_VALUE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_AVERAGE_VALUE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_MAXIMUM_VALUE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_ATTEMPTED_SAMPLES,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_VALID_SAMPLES,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_OBJECT_PROPERTY_REFERENCE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_WINDOW_INTERVAL,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_WINDOW_SAMPLES,
            };
            _RequiredBACnetProperties[com.scadaengine.bacnet.BACnetObjectType.BACnetOBJECTTYPEBINARYINPUT] = new List<com.scadaengine.bacnet.BACnetPropertyIdentifier>(commonProperties) 
            {
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_PRESENT_VALUE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_STATUS_FLAGS,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_EVENT_STATE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_OUT_OF_SERVICE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_POLARITY
            };
            _RequiredBACnetProperties[com.scadaengine.bacnet.BACnetObjectType.BACnetOBJECTTYPEBINARYOUTPUT] = new List<com.scadaengine.bacnet.BACnetPropertyIdentifier>(commonProperties)
            {
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_PRESENT_VALUE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_STATUS_FLAGS,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_EVENT_STATE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_OUT_OF_SERVICE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_POLARITY,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_PRIORITY_ARRAY,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_RELINQUISH_DEFAULT
            };
            _RequiredBACnetProperties[com.scadaengine.bacnet.BACnetObjectType.BACnetOBJECTTYPEBINARYVALUE] = new List<com.scadaengine.bacnet.BACnetPropertyIdentifier>(commonProperties)
            {
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_PRESENT_VALUE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_STATUS_FLAGS,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_EVENT_STATE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_OUT_OF_SERVICE
            };
            // Calendar includes PROP_DATE_LIST, which createTypedBACnetProperty turns into a
            // BACnetDateList rather than a generic property.
            _RequiredBACnetProperties[com.scadaengine.bacnet.BACnetObjectType.BACnetOBJECTTYPECALENDAR] = new List<com.scadaengine.bacnet.BACnetPropertyIdentifier>(commonProperties)
            {
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_PRESENT_VALUE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_DATE_LIST
            };
            _RequiredBACnetProperties[com.scadaengine.bacnet.BACnetObjectType.BACnetOBJECTTYPECOMMAND] = new List<com.scadaengine.bacnet.BACnetPropertyIdentifier>(commonProperties)
            {
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_PRESENT_VALUE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_IN_PROCESS,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_ALL_WRITES_SUCCESSFUL,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_ACTION
            };
            // Device: 3 common plus 17 appended gives 20 identifiers, the longest list in this
            // table.
            _RequiredBACnetProperties[com.scadaengine.bacnet.BACnetObjectType.BACnetOBJECTTYPEDEVICE] = new List<com.scadaengine.bacnet.BACnetPropertyIdentifier>(commonProperties) 
            {
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_SYSTEM_STATUS,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_VENDOR_NAME,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_VENDOR_IDENTIFIER,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_MODEL_NAME,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_FIRMWARE_REVISION,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_APPLICATION_SOFTWARE_VERSION,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_PROTOCOL_VERSION,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_PROTOCOL_REVISION,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_PROTOCOL_SERVICES_SUPPORTED,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_PROTOCOL_OBJECT_TYPES_SUPPORTED,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_OBJECT_LIST,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_MAX_APDU_LENGTH_ACCEPTED,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_SEGMENTATION_SUPPORTED,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_APDU_TIMEOUT,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_NUMBER_OF_APDU_RETRIES,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_DEVICE_ADDRESS_BINDING,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_DATABASE_REVISION,
            };
            _RequiredBACnetProperties[com.scadaengine.bacnet.BACnetObjectType.BACnetOBJECTTYPEEVENTENROLLMENT] = new List<com.scadaengine.bacnet.BACnetPropertyIdentifier>(commonProperties) 
            { 
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_EVENT_TYPE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_NOTIFY_TYPE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_EVENT_PARAMETERS,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_OBJECT_PROPERTY_REFERENCE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_EVENT_STATE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_EVENT_ENABLE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_ACKED_TRANSITIONS,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_NOTIFICATION_CLASS,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_EVENT_TIME_STAMPS,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_STATUS_FLAGS,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_RELIABILITY
            };
            _RequiredBACnetProperties[com.scadaengine.bacnet.BACnetObjectType.BACnetOBJECTTYPEFILE] = new List<com.scadaengine.bacnet.BACnetPropertyIdentifier>(commonProperties) 
            {
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_FILE_TYPE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_FILE_SIZE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_MODIFICATION_DATE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_ARCHIVE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_READ_ONLY,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_FILE_ACCESS_METHOD
            };
            _RequiredBACnetProperties[com.scadaengine.bacnet.BACnetObjectType.BACnetOBJECTTYPEGROUP] = new List<com.scadaengine.bacnet.BACnetPropertyIdentifier>(commonProperties) 
            {
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_LIST_OF_GROUP_MEMBERS,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_PRESENT_VALUE
            };
            _RequiredBACnetProperties[com.scadaengine.bacnet.BACnetObjectType.BACnetOBJECTTYPELIFESAFETYPOINT] = new List<com.scadaengine.bacnet.BACnetPropertyIdentifier>(commonProperties) 
            {
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_PRESENT_VALUE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_TRACKING_VALUE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_STATUS_FLAGS,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_EVENT_STATE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_RELIABILITY,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_OUT_OF_SERVICE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_MODE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_ACCEPTED_MODES,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_SILENCED,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_OPERATION_EXPECTED
            };
            _RequiredBACnetProperties[com.scadaengine.bacnet.BACnetObjectType.BACnetOBJECTTYPELIFESAFETYZONE] = new List<com.scadaengine.bacnet.BACnetPropertyIdentifier>(commonProperties) 
            {
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_PRESENT_VALUE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_TRACKING_VALUE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_STATUS_FLAGS,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_EVENT_STATE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_RELIABILITY,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_OUT_OF_SERVICE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_MODE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_ACCEPTED_MODES,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_SILENCED,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_OPERATION_EXPECTED,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_ZONE_MEMBERS,
            };
            _RequiredBACnetProperties[com.scadaengine.bacnet.BACnetObjectType.BACnetOBJECTTYPELOOP] = new List<com.scadaengine.bacnet.BACnetPropertyIdentifier>(commonProperties) 
            {
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_PRESENT_VALUE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_STATUS_FLAGS,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_EVENT_STATE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_OUT_OF_SERVICE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_OUTPUT_UNITS,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_MANIPULATED_VARIABLE_REFERENCE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_CONTROLLED_VARIABLE_REFERENCE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_CONTROLLED_VARIABLE_VALUE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_CONTROLLED_VARIABLE_UNITS,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_SETPOINT_REFERENCE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_SETPOINT,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_ACTION,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_PRIORITY_FOR_WRITING
            };
            _RequiredBACnetProperties[com.scadaengine.bacnet.BACnetObjectType.BACnetOBJECTTYPEMULTISTATEINPUT] = new List<com.scadaengine.bacnet.BACnetPropertyIdentifier>(commonProperties) 
            {
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_PRESENT_VALUE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_STATUS_FLAGS,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_EVENT_STATE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_OUT_OF_SERVICE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_NUMBER_OF_STATES
            };
            _RequiredBACnetProperties[com.scadaengine.bacnet.BACnetObjectType.BACnetOBJECTTYPEMULTISTATEOUTPUT] = new List<com.scadaengine.bacnet.BACnetPropertyIdentifier>(commonProperties)
            {
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_PRESENT_VALUE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_STATUS_FLAGS,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_EVENT_STATE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_OUT_OF_SERVICE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_NUMBER_OF_STATES,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_PRIORITY_ARRAY,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_RELINQUISH_DEFAULT
            };
            _RequiredBACnetProperties[com.scadaengine.bacnet.BACnetObjectType.BACnetOBJECTTYPEMULTISTATEVALUE] = new List<com.scadaengine.bacnet.BACnetPropertyIdentifier>(commonProperties)
            {
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_PRESENT_VALUE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_STATUS_FLAGS,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_EVENT_STATE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_OUT_OF_SERVICE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_NUMBER_OF_STATES
            };
            _RequiredBACnetProperties[com.scadaengine.bacnet.BACnetObjectType.BACnetOBJECTTYPENOTIFICATIONCLASS] = new List<com.scadaengine.bacnet.BACnetPropertyIdentifier>(commonProperties) 
            {
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_NOTIFICATION_CLASS,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_PRIORITY,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_ACK_REQUIRED,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_RECIPIENT_LIST
            };
            _RequiredBACnetProperties[com.scadaengine.bacnet.BACnetObjectType.BACnetOBJECTTYPEPROGRAM] = new List<com.scadaengine.bacnet.BACnetPropertyIdentifier>(commonProperties) 
            {
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_PROGRAM_STATE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_PROGRAM_CHANGE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_STATUS_FLAGS,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_OUT_OF_SERVICE
            };
            _RequiredBACnetProperties[com.scadaengine.bacnet.BACnetObjectType.BACnetOBJECTTYPEPULSECONVERTER] = new List<com.scadaengine.bacnet.BACnetPropertyIdentifier>(commonProperties) 
            {
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_PRESENT_VALUE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_STATUS_FLAGS,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_EVENT_STATE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_OUT_OF_SERVICE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_UNITS,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_SCALE_FACTOR,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_ADJUST_VALUE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_COUNT,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_UPDATE_TIME,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_COUNT_CHANGE_TIME,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_COUNT_BEFORE_CHANGE
            };
            // Schedule lists PROP_LIST_OF_OBJECT_PROPERTY_REFERENCES, which gets its own typed
            // wrapper; the weekly and exception schedules are not listed, so only a successful
            // multi-read can create those.
            _RequiredBACnetProperties[com.scadaengine.bacnet.BACnetObjectType.BACnetOBJECTTYPESCHEDULE] = new List<com.scadaengine.bacnet.BACnetPropertyIdentifier>(commonProperties) 
            { 
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_PRESENT_VALUE,   
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_EFFECTIVE_PERIOD,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_SCHEDULE_DEFAULT,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_LIST_OF_OBJECT_PROPERTY_REFERENCES,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_PRIORITY_FOR_WRITING,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_STATUS_FLAGS,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_RELIABILITY,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_OUT_OF_SERVICE
            };
            _RequiredBACnetProperties[com.scadaengine.bacnet.BACnetObjectType.BACnetOBJECTTYPETRENDLOG] = new List<com.scadaengine.bacnet.BACnetPropertyIdentifier>(commonProperties) 
            {
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_ENABLE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_STOP_WHEN_FULL,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_BUFFER_SIZE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_LOG_BUFFER,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_RECORD_COUNT,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_TOTAL_RECORD_COUNT,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_LOGGING_TYPE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_STATUS_FLAGS,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_EVENT_STATE
            };
            _RequiredBACnetProperties[com.scadaengine.bacnet.BACnetObjectType.BACnetOBJECTTYPEACCESSDOOR] = new List<com.scadaengine.bacnet.BACnetPropertyIdentifier>(commonProperties) 
            {
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_PRESENT_VALUE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_STATUS_FLAGS,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_EVENT_STATE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_RELIABILITY,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_OUT_OF_SERVICE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_PRIORITY_ARRAY,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_RELINQUISH_DEFAULT,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_DOOR_PULSE_TIME,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_DOOR_EXTENDED_PULSE_TIME,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_DOOR_OPEN_TOO_LONG_TIME
            };
            _RequiredBACnetProperties[com.scadaengine.bacnet.BACnetObjectType.BACnetOBJECTTYPEEVENTLOG] = new List<com.scadaengine.bacnet.BACnetPropertyIdentifier>(commonProperties) 
            {
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_STATUS_FLAGS,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_EVENT_STATE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_ENABLE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_STOP_WHEN_FULL,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_BUFFER_SIZE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_LOG_BUFFER,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_RECORD_COUNT,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_TOTAL_RECORD_COUNT
            };
            _RequiredBACnetProperties[com.scadaengine.bacnet.BACnetObjectType.BACnetOBJECTTYPELOADCONTROL] = new List<com.scadaengine.bacnet.BACnetPropertyIdentifier>(commonProperties) 
            {
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_PRESENT_VALUE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_STATUS_FLAGS,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_EVENT_STATE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_REQUESTED_SHED_LEVEL,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_START_TIME,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_SHED_DURATION,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_DUTY_WINDOW,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_ENABLE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_EXPECTED_SHED_LEVEL,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_ACTUAL_SHED_LEVEL,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_SHED_LEVELS,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_SHED_LEVEL_DESCRIPTIONS
            };
            // Structured view needs only node type and subordinate list besides the common three.
            _RequiredBACnetProperties[com.scadaengine.bacnet.BACnetObjectType.BACnetOBJECTTYPESTRUCTUREDVIEW] = new List<com.scadaengine.bacnet.BACnetPropertyIdentifier>(commonProperties) 
            {
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_NODE_TYPE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_SUBORDINATE_LIST
            };
            _RequiredBACnetProperties[com.scadaengine.bacnet.BACnetObjectType.BACnetOBJECTTYPETRENDLOGMULTIPLE] = new List<com.scadaengine.bacnet.BACnetPropertyIdentifier>(commonProperties) 
            {
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_STATUS_FLAGS,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_EVENT_STATE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_ENABLE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_LOG_DEVICE_OBJECT_PROPERTY,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_LOGGING_TYPE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_LOG_INTERVAL,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_STOP_WHEN_FULL,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_BUFFER_SIZE,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_LOG_BUFFER,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_RECORD_COUNT,
                com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_TOTAL_RECORD_COUNT
            };
        }
        /// <summary>
        /// Fills the tool-specific table: the device type gets two entries and every other value of
        /// the object-type enumeration gets one.
        /// </summary>
        static void defineRequiredValtabexSpecificProperties()
        {
            //For BACnetDevice, add additional required network/device-specific values
            _RequiredValtabexSpecificProperties[com.scadaengine.bacnet.BACnetObjectType.BACnetOBJECTTYPEDEVICE] = new List<ValtabexSpecificPropertyIdentifier>
            {
                ValtabexSpecificPropertyIdentifier.Property_valtabexDeviceOnline, //Virtual device online status
                ValtabexSpecificPropertyIdentifier.Property_valtabexDeviceEndpoint //IP endpoint for device
            };

            // Enum.GetValues covers each defined enumeration value, so every defined object type
            // ends up with an entry here; only a numeric value outside the enumeration would fall
            // back to an empty list.
            foreach (var item in Enum.GetValues(typeof(com.scadaengine.bacnet.BACnetObjectType)).Cast<com.scadaengine.bacnet.BACnetObjectType>().Where(v => v != com.scadaengine.bacnet.BACnetObjectType.BACnetOBJECTTYPEDEVICE))
            {
                //For all the other types, need (at least, for now) only this specific property
                _RequiredValtabexSpecificProperties[item] = new List<ValtabexSpecificPropertyIdentifier>
                {
                    ValtabexSpecificPropertyIdentifier.Property_valtabexSourceId
                };
            }
        }
        #endregion

        #region Instance Ctors
        /// <summary>
        /// Sets identity fields in order because each step reads the previous ones: Identifier
        /// needs ObjectType and Instance, Address and the tag need HostingDevice and Identifier.
        /// The tables filled by the static constructor are not touched here.
        /// </summary>
        public SimpleBACnetObject(SimpleBACnetDevice hostingDevice, 
            com.scadaengine.bacnet.BACnetObjectType objectType, 
            int instance,
            string name
            )
        {
            HostingDevice = hostingDevice;
            ObjectType = objectType;
            Instance = instance;
            // Takes the enumeration name, strips the substring "BACnetObjectType" where it matches
            // exactly (the comparison is case-sensitive), then appends the instance number with no
            // separator.
            Identifier = ObjectType.ToString().Replace("BACnetObjectType", string.Empty) + Instance.ToString();
            // The address joins the device address and the identifier with a pipe, so an object's
            // address always begins with its device's address.
            Address = string.Format("{0}|{1}", HostingDevice.Address, Identifier);
            // A null or empty name falls back to Identifier, so updateNameAndTag always receives a
            // non-empty value here and Name and Tag are always set.
            updateNameAndTag(string.IsNullOrEmpty(name) ? Identifier : name);
        }
        #endregion

        #region Inherited Serialization
        /// <summary>
        /// Restores the fields written by GetObjectData after the base class restores its own.
        /// HostingDevice is not read here, so it stays null until set from outside through its
        /// internal setter.
        /// </summary>
        internal SimpleBACnetObject(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Reads happen in a fixed order inside one try, so a failure on one key leaves that
            // field and every later one at its default; for example a missing "Properties" key
            // leaves the list to be created empty on first access.
            try
            {
                ObjectType = (com.scadaengine.bacnet.BACnetObjectType)info.GetValue("ObjectType", typeof(com.scadaengine.bacnet.BACnetObjectType));
                Instance = (int)info.GetValue("Instance", typeof(int));
                Identifier = (string)info.GetValue("Identifier", typeof(string));
                LastReadAllProperties = (DateTime)info.GetValue("LastReadAllProperties", typeof(DateTime));
                Properties = (List<SimpleBACnetProperty>)info.GetValue("Properties", typeof(List<SimpleBACnetProperty>));
            }
            catch (Exception exc)
            {
                // Any deserialization failure is only logged as a warning and the partly restored
                // object is still returned to the caller.
                DebugEngine.CreateLogEntry("Error while deserializing object of type " + GetType().FullName + ", .NET exception raised: " + exc.Message, EventLogEntryType.Warning);
            }
        }
        /// <summary>
        /// Writes the same five keys the deserialization constructor reads; renaming one here
        /// without the other makes restored objects lose that field.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base data is written first, matching the constructor that runs the base
            // deserialization before its own reads.
            base.GetObjectData(info, context);
            info.AddValue("ObjectType", ObjectType);
            info.AddValue("Instance", Instance);
            info.AddValue("Identifier", Identifier);
            info.AddValue("LastReadAllProperties", LastReadAllProperties);
            info.AddValue("Properties", Properties);
        }
        #endregion

        #region Instance methods
        /// <summary>
        /// Sets Name and rebuilds Tag from the device tag plus either the name or the identifier,
        /// depending on the shared addressing-scheme flags.
        /// </summary>
        void updateNameAndTag(string name)
        {
            // An empty name leaves both Name and Tag unchanged.
            if (!string.IsNullOrEmpty(name))
            {
                Name = name;
                // The tag is "deviceTag|part" where part is Name when the UseObjectName flag is
                // set and Identifier otherwise; two objects with the same name on one device would
                // then share a tag.
                Tag = string.Format("{0}|{1}", HostingDevice.Tag, SimpleBACnetBase.TagAddressingScheme.HasFlag(BACnetTagAddressingSchemes.UseObjectName) ? Name : Identifier);
            }
        }
        /// <summary>
        /// Factory choosing the wrapper class for an identifier; it also receives tool-specific
        /// identifiers cast to the BACnet enumeration, and those land in the default branch.
        /// </summary>
        SimpleBACnetProperty createTypedBACnetProperty(SimpleBACnetObject hostingObject, com.scadaengine.bacnet.BACnetPropertyIdentifier propertyIdentifier)
        {
            SimpleBACnetProperty propertyInstance = null;
            // Four identifiers carry structured values and get dedicated subclasses; each is still
            // returned as a SimpleBACnetProperty.
            switch (propertyIdentifier)
            {
                //SPECIAL CMML TYPES
                case com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_WEEKLY_SCHEDULE: //complext type #1
                    propertyInstance = new BACnetWeeklySchedule(hostingObject);
                    break;
                case com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_EXCEPTION_SCHEDULE: //complext type #2
                    propertyInstance = new BACnetExceptionSchedule(hostingObject);
                    break;
                case com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_DATE_LIST: //complext type #3
                    propertyInstance = new BACnetDateList(hostingObject);
                    break;
                case com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_LIST_OF_OBJECT_PROPERTY_REFERENCES: //complext type #4
                    propertyInstance = new BACnetListOfObjectPropertyReferences(hostingObject);
                    break;
                //GENERIC TYPES
                default:
                    // Any other identifier, including unknown or tool-specific values, becomes a
                    // generic property bound to the given hosting object.
                    propertyInstance = new SimpleBACnetProperty(hostingObject, propertyIdentifier);
                    break;
            }
            return propertyInstance;
        }
        /// <summary>
        /// Builds or refreshes Properties against the connector-wide lookup keyed by tag. Steps:
        /// read the description, mark every held property invalid, read all properties by
        /// multi-read or else the required ones one by one, add tool-specific entries, then remove
        /// and release whatever is still unvalidated. Callers go through populateProperties so two
        /// fetches do not run at once.
        /// </summary>
        void fetchPropertiesFromObject(ConcurrentDictionary<string, SimpleBACnetProperty> taggedPropertyLookup)
        {
            if (DebugEngine.WantMethodAudit("fetchPropertiesFromObject"))
                DebugEngine.CreateLogEntry("fetchPropertiesFromObject\tSTART\t" + Tag, EventLogEntryType.SuccessAudit);
            //______________________________________________
            //Retrieving object properties from device
            com.scadaengine.bacnet.CBACnetServiceReadPropertyMultiple rpmServiceMulti = new com.scadaengine.bacnet.CBACnetServiceReadPropertyMultiple();
            // The request holds a single read access specification for this object's type and
            // instance.
            com.scadaengine.bacnet.CReadAccessSpecification rpmSpec = rpmServiceMulti.GetListOfReadAccessSpecs().Add(ObjectType, Instance);
            // PROP_ALL asks the device for every property of the object in one
            // ReadPropertyMultiple round trip.
            com.scadaengine.bacnet.CPropertyReference rpmRef = rpmSpec.GetListOfPropertyReferences().Add(com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_ALL);
            //Get ACTUAL DESCRIPTION...
            com.scadaengine.bacnet.CBACnetServiceReadProperty descriptionReadService = new com.scadaengine.bacnet.CBACnetServiceReadProperty();
            // A return of 0 from Execute is taken as success here and for every service call
            // below; the description is read separately from the multi-read.
            if (descriptionReadService.Execute(HostingDevice.Instance, ObjectType, Instance, com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_DESCRIPTION) == 0)
            {
                if (!string.IsNullOrEmpty(descriptionReadService.GetPropertyValue().GetText()))
                {
                    // Object description becomes "deviceDescription.objectText"; for a device
                    // description D and text T this gives "D.T".
                    Description = string.Format("{0}.{1}", HostingDevice.Description, descriptionReadService.GetPropertyValue().GetText().FixForUtf8());
                }
            }
            // Runs when the description read failed or returned empty text and no description was
            // set earlier, so the object then shows "deviceDescription.Name".
            if (string.IsNullOrEmpty(Description))
            {
                //...otherwise fall back to the tagname...
                Description = string.Format("{0}.{1}", HostingDevice.Description, Name);
            }

            //Invalidate all current properties
            Properties.ForEach(o => o.IsValidated = false);
            //Attempt to read properties through a multi-read request...
            if (rpmServiceMulti.Execute(HostingDevice.Instance) == 0)
            {
                // Walks each read access result and then each property value inside it; only one
                // specification was sent, so normally there is one outer entry.
                for (int idx = 0; idx < rpmServiceMulti.GetListOfReadAccessResult().GetSize(); idx++)
                {
                    //Enumerate results
                    com.scadaengine.bacnet.CReadAccessResult rpmResult = rpmServiceMulti.GetListOfReadAccessResult().GetItem(idx);
                    for (int jdx = 0; jdx < rpmResult.GetListOfResults().GetSize(); jdx++)
                    {
                        //Now we have a specific read access value in the BACnet data stream
                        var readAccessPropertyValue = rpmResult.GetListOfResults().GetItem(jdx);
                        //Some devices return a huge list of unknown properties...
                        if (SimpleBACnetProperty.IsKnownProperty(readAccessPropertyValue.GetPropertyIdentifier()))
                        {
                            // A fresh wrapper is always built first so its Tag can be computed and
                            // looked up; if the tag is already known this new instance is dropped.
                            SimpleBACnetProperty currentProperty = createTypedBACnetProperty(this, readAccessPropertyValue.GetPropertyIdentifier());
                            //Add descriptive text
                            if (currentProperty.PropertyIdentifier == com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_PRESENT_VALUE)
                            {
                                // Present value carries the object's own description, while every
                                // other property gets "objectDescription.propertyName", for
                                // example "D.T.N" for a property named N.
                                currentProperty.Description = Description;
                            }
                            else
                            {
                                currentProperty.Description = string.Format("{0}.{1}", Description, currentProperty.Name);
                            }
                            // The lookup is shared by the whole connector, so a tag already
                            // present means this property was created by an earlier fetch and its
                            // existing instance must be reused.
                            if (taggedPropertyLookup.ContainsKey(currentProperty.Tag))
                            {
                                //Already known property, no need to add to the properties collection
                                currentProperty = taggedPropertyLookup[currentProperty.Tag];
                                // Marking it validated keeps it from the removal sweep at the end;
                                // the description set on the discarded fresh instance is not
                                // copied onto this existing one.
                                currentProperty.IsValidated = true;
                                currentProperty.Kind = CacheItemKind.Physical;
                            }
                            else
                            {
                                //New property, must be added...
                                taggedPropertyLookup[currentProperty.Tag] = currentProperty;
                                // New properties go both into the shared lookup and into this
                                // object's list, keeping the two in step for the later removal.
                                Properties.Add(currentProperty);
                            }
                            // Values are only set from data results; an error result for a
                            // property leaves the held value as it was, while the property itself
                            // is kept or added.
                            if (readAccessPropertyValue.GetReadResultType() == com.scadaengine.bacnet.BACnetReadAccessReadResultType.BACnetREADRESULTDATA)
                            {
                                currentProperty.SetValueBACnet(readAccessPropertyValue.GetPropertyValue());
                            }
                        }
                        else
                        {
                            // Identifiers that SimpleBACnetProperty does not recognise are logged
                            // and never become properties.
                            string debugSender = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                            string debugMessage = string.Format("Object {0}: skipping creation of unknown property with numeric value {1}", Name, readAccessPropertyValue.GetPropertyIdentifier());
                            DebugEngine.CreateLogEntry(debugSender + debugMessage, EventLogEntryType.Warning);
                        }
                    }
                }
                // The count logged here is the list size after merging, which includes properties
                // held from earlier fetches.
                string debugSender2 = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                string debugMessage2 = string.Format("Found {0} properties on object {1} (multi)", Properties.Count, Name);
                DebugEngine.CreateLogEntry(debugSender2 + debugMessage2, EventLogEntryType.Information);


            }
            //...otherwise let's proceed iteratively
            else
            {
                // Fallback when the multi-read fails: one ReadProperty per required identifier for
                // this object type, reusing the same service object for each call.
                com.scadaengine.bacnet.CBACnetServiceReadProperty rp = new com.scadaengine.bacnet.CBACnetServiceReadProperty();
                //Retrieve the "always needed" properties, not all device will support this call...
                foreach (com.scadaengine.bacnet.BACnetPropertyIdentifier pid in RequiredBACnetPropertyIdentifiers)
                {
                    // Identifiers the device rejects are skipped without logging, so the result
                    // may hold fewer properties than the required list.
                    if (rp.Execute(HostingDevice.Instance, ObjectType, Instance, pid) == 0)
                    {
                        SimpleBACnetProperty currentProperty = createTypedBACnetProperty(this, pid);
                        //Add descriptive text
                        if (currentProperty.PropertyIdentifier == com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_PRESENT_VALUE)
                        {
                            currentProperty.Description = Description;
                        }
                        else
                        {
                            currentProperty.Description = string.Format("{0}.{1}", Description, currentProperty.Name);
                        }
                        if (taggedPropertyLookup.ContainsKey(currentProperty.Tag))
                        {
                            //Already known property, no need to add to the properties collection
                            currentProperty = taggedPropertyLookup[currentProperty.Tag];
                            currentProperty.IsValidated = true;
                            currentProperty.Kind = CacheItemKind.Physical;
                        }
                        else
                        {
                            //New property, must be added...
                            taggedPropertyLookup[currentProperty.Tag] = currentProperty;
                            Properties.Add(currentProperty);
                        }
                        // Here every successful read sets the value, since a single ReadProperty
                        // success returns data.
                        currentProperty.SetValueBACnet(rp.GetPropertyValue());
                    }
                }
                string debugSender2 = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                string debugMessage2 = string.Format("Found {0} properties on object {1} (iterated)", Properties.Count, Name);
                DebugEngine.CreateLogEntry(debugSender2 + debugMessage2, EventLogEntryType.Information);
            }
            //Read failed or device does not support this property, will try on the next read
            if (Properties.Count == 0)
            {
                string debugSender = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                // Logged only when neither path produced any property; the error class and code
                // come from the multi-read service.
                string debugMessage = string.Format("BACnet error with object {0}: error class = {1}, error code = {2}", Tag, rpmServiceMulti.GetError().GetErrorClass(), rpmServiceMulti.GetError().GetErrorCode());
                DebugEngine.CreateLogEntry(debugSender + debugMessage, EventLogEntryType.Warning);
            }
            //Add auto-populating Valtabex properties (ie. properties that do not live at device/subsystem level)...
            foreach (ValtabexSpecificPropertyIdentifier bid in RequiredValtabexSpecificPropertyIdentifiers)
            {
                // Tool-specific identifiers share the property wrapper by casting them to the
                // BACnet enumeration, so their numeric values must not collide with standard
                // identifiers that need a typed subclass.
                SimpleBACnetProperty currentProperty = createTypedBACnetProperty(this, (com.scadaengine.bacnet.BACnetPropertyIdentifier)bid);
                // Kind and description are set on the fresh instance before the lookup check so a
                // newly added property already has both.
                currentProperty.Kind = CacheItemKind.ValtabexSpecific;
                currentProperty.Description = string.Format("{0}.{1}", Description, currentProperty.Name);
                // Existing tool-specific properties keep their current value; only their flags are
                // refreshed.
                if (taggedPropertyLookup.ContainsKey(currentProperty.Tag))
                {
                    //Already known property, only set background flags
                    taggedPropertyLookup[currentProperty.Tag].IsValidated = true;
                    taggedPropertyLookup[currentProperty.Tag].Kind = CacheItemKind.ValtabexSpecific;
                }
                else
                {
                    //New property with default values...
                    taggedPropertyLookup[currentProperty.Tag] = currentProperty;
                    Properties.Add(currentProperty);
                    // Default values are assigned only when the property is first created, not on
                    // later fetches.
                    switch (bid)
                    {
                        case ValtabexSpecificPropertyIdentifier.Property_valtabexDeviceEndpoint:
                            // The endpoint property starts with the hosting device's BACnet
                            // address string.
                            currentProperty.SetValueValtabexSpecific(HostingDevice.BACnetAddressString);
                            break;
                        default:
                            // Online status, source id and any other tool-specific property start
                            // as an empty string.
                            currentProperty.SetValueValtabexSpecific(string.Empty);
                            break;
                    }
                }
            }
            //Remove any unvalidated CACHE/MSGTAG property or cache item...
            SimpleBACnetProperty[] unvalidatedProperties = Properties
                .Where(o => !o.IsValidated)
                .ToArray();

            // The array snapshot is taken first because Properties is modified inside this loop.
            foreach (var item in unvalidatedProperties)
            {
                SimpleBACnetProperty dummyVar;
                // TryRemove does not fail when the tag is already gone from the shared lookup.
                taggedPropertyLookup.TryRemove(item.Tag, out dummyVar);
                // Each removed property is released before being dropped from the list so it
                // leaves no live resources behind.
                item.Release();
                Properties.Remove(item);
            }
            if (DebugEngine.WantMethodAudit("fetchPropertiesFromObject"))
                DebugEngine.CreateLogEntry("fetchPropertiesFromObject\tEND\t" + Tag, EventLogEntryType.SuccessAudit);
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Fetches only when nothing is held yet or when forced. If another thread is already
        /// fetching, this call returns at once without waiting, so the caller may see a partial or
        /// empty list.
        /// </summary>
        internal void populateProperties(bool forceFetch = false)
        {
            // With forceFetch false, an object that already holds any property is never fetched
            // again by this method.
            if (this.Properties.Count == 0 || forceFetch)
            {
                //Avoid multiple fetching operations... The flag goes back to 0 once the fetch
                // returns or throws.
                if (0 == Interlocked.Exchange(ref _FetchPropertiesIsRunning, 1))
                {
                    // The finally block resets the flag even when the fetch throws, otherwise no
                    // later fetch could ever start.
                    try
                    {
                        // Passes the connector-wide tag lookup, so this call needs HostingDevice
                        // and its connector to be set.
                        fetchPropertiesFromObject(HostingDevice.HostingConnector.TagMappedProperties);
                    }
                    finally
                    {
                        // Reset to 0 so the next populateProperties call can start a new fetch.
                        Interlocked.Exchange(ref _FetchPropertiesIsRunning, 0);
                    }
                }
            }
        }
        /// <summary>
        /// Returns whether every device-backed property got a value. When the kind check or the
        /// ReadDurability throttle skips the read, the transaction count is set to the full list
        /// size so the result is true. Example: 5 properties with 1 tool-specific needs at least 4
        /// values matched; a failed multi-read returns false whenever a device-backed property
        /// exists.
        /// </summary>
        internal bool readAllPropertyValuesFromDevice(bool ignoreKind)
        {
            //This not only skips ValtabexSpecific properties, but also objects that have not been populated...
            int transactions = 0;
            // LastReadAllProperties starts at DateTime.MinValue, so the first call passes the
            // throttle; after a successful read, further calls within ReadDurability take the skip
            // branch.
            if ((ignoreKind || this.Kind == CacheItemKind.Physical) && LastReadAllProperties + SimpleBACnetProperty.ReadDurability < DateTime.UtcNow)
            {
                // An offline device returns false before any request is sent and leaves the
                // timestamp unchanged.
                if (HostingDevice.State != DeviceState.Online)
                {
                    return false;
                }
                //Attempt to retrieve all properties...
                com.scadaengine.bacnet.CBACnetServiceReadPropertyMultiple rpmServiceMulti = new com.scadaengine.bacnet.CBACnetServiceReadPropertyMultiple();
                com.scadaengine.bacnet.CReadAccessSpecification rpmSpec = rpmServiceMulti.GetListOfReadAccessSpecs().Add(ObjectType, Instance);
                com.scadaengine.bacnet.CPropertyReference rpmRef = rpmSpec.GetListOfPropertyReferences().Add(com.scadaengine.bacnet.BACnetPropertyIdentifier.PROP_ALL);
                // The same PROP_ALL multi-read as the fetch, but results only update properties
                // already in the list; nothing is added or removed.
                if (rpmServiceMulti.Execute(HostingDevice.Instance) == 0)
                {
                    // The timestamp is set as soon as the request succeeds, even if few values
                    // match, so the throttle applies from now.
                    LastReadAllProperties = DateTime.UtcNow;
                    for (int idx = 0; idx < rpmServiceMulti.GetListOfReadAccessResult().GetSize(); idx++)
                    {
                        //Enumerate results
                        com.scadaengine.bacnet.CReadAccessResult rpmResult = rpmServiceMulti.GetListOfReadAccessResult().GetItem(idx);
                        for (int jdx = 0; jdx < rpmResult.GetListOfResults().GetSize(); jdx++)
                        {
                            //Now we have a specific read access value in the BACnet data stream
                            var readAccessPropertyValue = rpmResult.GetListOfResults().GetItem(jdx);
                            //Find corresponding property...
                            var matchingProperties = Properties.Where(property => property.PropertyIdentifier == readAccessPropertyValue.GetPropertyIdentifier()).Distinct();
                            // Only data results for an identifier already held count as a
                            // transaction; unknown identifiers and error results add nothing.
                            if (matchingProperties.Count() > 0 && readAccessPropertyValue.GetReadResultType() == com.scadaengine.bacnet.BACnetReadAccessReadResultType.BACnetREADRESULTDATA)
                            {
                                // When several held properties share an identifier, only the first
                                // one is updated from each result.
                                matchingProperties.First().SetValueBACnet(readAccessPropertyValue.GetPropertyValue());
                                transactions++;
                            }
                        }

                    }
                }
            }
            else
            {
                //Fake a successful bulk read to avoid interation in MessageTagCollection.Update method
                transactions = this.Properties.Count;
            }
            // This requires a value for every property that lives on the device; tool-specific
            // properties are never returned by the device and are not counted.
            return transactions >= Properties.Count(p => p.Kind != CacheItemKind.ValtabexSpecific);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Excluded from JSON output; it is set by the constructor and cleared by Release.
        /// </summary>
        [JsonIgnore]
        public SimpleBACnetDevice HostingDevice { get; internal set; }
        /// <summary>
        /// Set by the constructor or deserialization and read-only from outside; it also selects
        /// the entries in both required-property tables.
        /// </summary>
        public com.scadaengine.bacnet.BACnetObjectType ObjectType { get; private set; }
        public int Instance { get; private set; }
        public string Identifier { get; private set; }
        /// <summary>
        /// Stored in UTC and serialized, so a recently restored timestamp defers the next bulk read
        /// until ReadDurability has passed.
        /// </summary>
        public DateTime LastReadAllProperties { get; private set; }
        /// <summary>
        /// Excluded from JSON output because it is computed from other members on each access.
        /// </summary>
        [JsonIgnore]
        public string ObjectIdentifierLiteral
        {
            get
            {
                // Formats the numeric type value and the instance as "type,instance"; a type whose
                // numeric value is 2 with instance 7 gives "2,7".
                return string.Format("{0},{1}", (int)ObjectType, Instance);
            }
        }
        /// <summary>
        /// Never returns null: the getter creates an empty list on demand, including after Release
        /// or after deserialization stored null.
        /// </summary>
        public List<SimpleBACnetProperty> Properties
        {
            get
            {
                if (_Properties == null)
                {
                    _Properties = new List<SimpleBACnetProperty>();
                }
                return _Properties;
            }
            // Private setter used only by the deserialization constructor.
            private set
            {
                _Properties = value;
            }
        }
        public List<com.scadaengine.bacnet.BACnetPropertyIdentifier> RequiredBACnetPropertyIdentifiers
        {
            get
            {
                // Returns the shared static list itself when the type has an entry, so adding to
                // it changes the set for every object of that type; otherwise a new empty list
                // each call.
                return _RequiredBACnetProperties.ContainsKey(ObjectType) ? _RequiredBACnetProperties[ObjectType] : new List<com.scadaengine.bacnet.BACnetPropertyIdentifier>();
            }
        }
        /// <summary>
        /// True only for identifiers in this object type's standard table; tool-specific
        /// identifiers are not checked here.
        /// </summary>
        public bool IsPropertyRequired(com.scadaengine.bacnet.BACnetPropertyIdentifier propertyIdentifier)
        {
            return RequiredBACnetPropertyIdentifiers.Contains(propertyIdentifier);
        }
        public List<ValtabexSpecificPropertyIdentifier> RequiredValtabexSpecificPropertyIdentifiers
        {
            get
            {
                // Same pattern as the standard table: the shared list when present, otherwise a
                // new empty list.
                return _RequiredValtabexSpecificProperties.ContainsKey(ObjectType) ? _RequiredValtabexSpecificProperties[ObjectType] : new List<ValtabexSpecificPropertyIdentifier>();
            }
        }
        /// <summary>
        /// Maps tool-specific identifiers to their held properties by filtering Properties on Kind.
        /// </summary>
        public Dictionary<ValtabexSpecificPropertyIdentifier, SimpleBACnetProperty> ValtabexSpecificProperties
        {
            get
            {
                // Built once on first access; properties added or removed by a later fetch are not
                // reflected in the cached map.
                if (_ValtabexSpecificProperties == null)
                {
                    _ValtabexSpecificProperties = new Dictionary<ValtabexSpecificPropertyIdentifier, SimpleBACnetProperty>();
                    foreach (var property in Properties.Where(p => p.Kind == CacheItemKind.ValtabexSpecific))
                    {
                        // Casts the BACnet identifier back to the tool-specific enumeration, the
                        // reverse of the cast used when these properties are created.
                        _ValtabexSpecificProperties[(ValtabexSpecificPropertyIdentifier)property.PropertyIdentifier] = property;
                    }
                }
                return _ValtabexSpecificProperties;
            }
        }
        /// <summary>
        /// Releases every property, then drops the list and the device link; afterwards any member
        /// that reads HostingDevice, such as populateProperties, throws a NullReferenceException.
        /// </summary>
        public void Release()
        {
            // Reads the backing field rather than Properties so that Release does not create an
            // empty list just to discard it.
            if (_Properties != null)
            {
                foreach (SimpleBACnetProperty property in _Properties)
                {
                    property.Release();
                }
                // Clearing before dropping the reference also empties the list for any caller
                // still holding it.
                _Properties.Clear();
                _Properties = null;
            }
            // Cleared after the properties are released, so property Release calls can still reach
            // the device through their hosting object.
            HostingDevice = null;
        }
        #endregion
    }
}
