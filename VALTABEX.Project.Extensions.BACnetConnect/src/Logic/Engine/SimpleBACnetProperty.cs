/*
 * Caches one property of a BACnet object on a device: its latest value as text, plus timestamp,
 * quality and data type, and it pushes updates to registered value distributors. A static
 * constructor builds the two name tables once, and SetUpStaticBehaviour copies extension settings
 * into static fields that every instance shares, so it should run before properties are created or
 * read. Values arrive through ReadValueFromDevice (which feeds SetValueBACnet),
 * SetValueValtabexSpecific, SetValueEde or the test timer. All of them end in the private Value
 * setter, which decides under LockHandle whether distributeValue runs. WriteValueToDevice encodes
 * text for the write service and can queue a read-back.
 */
namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Timers;
    using Connectivity;
    using Connectivity.DAE;
    using Connectivity.Enums;
    using Connectivity.Interfaces;
    using Newtonsoft.Json;
    using com.scadaengine.bacnet;
    using Project.Extensions.BACnetConnect.Logic.Engine;

    [Serializable]
    public class SimpleBACnetProperty : SimpleBACnetBase, IBACnetPropertyAddress
    {
        #region **************** declarations, constructors, destructors ****************

        /// <summary>
        /// Maps each known identifier to its name with the first nine characters removed; it is
        /// used for Address and, unless the hyphenated scheme is chosen, for Name and Tag.
        /// </summary>
        private static readonly Dictionary<BACnetPropertyIdentifier, string> _ShortStackNames
          = new Dictionary<BACnetPropertyIdentifier, string>();

        /// <summary>
        /// Maps each identifier to the hyphenated form of its name, built from the short name after
        /// shapePropertyName, e.g. "valtabex-device-online".
        /// </summary>
        private static readonly Dictionary<BACnetPropertyIdentifier, string> _HyphenatedNames
          = new Dictionary<BACnetPropertyIdentifier, string>();

        /// <summary>
        /// Not readonly because SetUpStaticBehaviour replaces the whole dictionary; identifiers
        /// missing from it poll at Normal speed.
        /// </summary>
        private static Dictionary<BACnetPropertyIdentifier, PollingSpeed> _PollingSpeeds
          = new Dictionary<BACnetPropertyIdentifier, PollingSpeed>();

        /// <summary>
        /// Returned by the Value getter instead of the stored value while Quality is Bad; an empty
        /// string turns the replacement off.
        /// </summary>
        internal static string BadValueReplacementString = String.Empty;
        internal static ValueDistributionKind ValueDistribution = ValueDistributionKind.ChangesAndPresentValueUpdates;
        /// <summary>
        /// Minimum age in milliseconds of LastRead before ReadValueFromDevice asks the device
        /// again; the default is 500 ms.
        /// </summary>
        internal static TimeSpan ReadDurability = new TimeSpan(0, 0, 0, 0, 500);
        /// <summary>
        /// These three values are copied from the extension settings by SetUpStaticBehaviour and
        /// are not used elsewhere in this class.
        /// </summary>
        internal static int SlowPollingTime = 300;
        internal static int FastPollingTime = 15;
        internal static int ResubscriptionInterval = 600;

        [JsonIgnore]
        private CBACnetAny _TestData = null;
        private System.Timers.Timer _TestDataTimer = null;
        private int _TestCounter = 0;

        /// <summary>
        /// Built on the first read and reused, because device, object and property never change for
        /// one instance.
        /// </summary>
        private CBACnetServiceReadProperty _ReadService = null;
        private CBACnetServiceWriteProperty _WriteService = null;

        private List<string> _SubscriberLocations = null;
        private Dictionary<string, IValueDistributor> _ValueDistributors = null;

        /// <summary>
        /// Backing value, read and written only under LockHandle by the Value property; it holds
        /// text for every path that sets it.
        /// </summary>
        private object _Value = null;
        /// <summary>
        /// Reference value and expiry set by setDistributionSignificance and consumed by
        /// IsSignificantChange.
        /// </summary>
        private string _DistributionSignificanceValue = null;
        private DateTime _DistributionSignificanceTimestamp = DateTime.UtcNow;

        /// <summary>
        /// Rewrites a few names with all-caps abbreviations so the hyphenating regex treats them as
        /// one word: "maxAPDUlengthAccepted" would become "max-aP-dUlength-accepted", while
        /// "maxApduLengthAccepted" becomes "max-apdu-length-accepted".
        /// </summary>
        private static string shapePropertyName(string propertyName)
        {
            switch (propertyName)
            {
                case "maxAPDUlengthAccepted":
                    return "maxApduLengthAccepted";

                case "numberOfAPDUretries":
                    return "numberOfApduRetries";

                case "activeCOVSubscriptions":
                    return "activeCovSubscriptions";

                case "localDeviceID":
                    return "localDeviceId";

                default:
                    return propertyName;
            }
        }


        static SimpleBACnetProperty()
        {
            #region fill properties' name mapping dictionaries

            // Enum.GetValues may return an identifier more than once, so the indexer is used; Add
            // would throw on a duplicate.
            foreach (BACnetPropertyIdentifier bacnetPropertyIdentifier in Enum.GetValues(typeof(BACnetPropertyIdentifier)))
            {
                // Substring(9) throws for any enum name shorter than nine characters, and that
                // aborts the type initializer.
                _ShortStackNames[bacnetPropertyIdentifier] = bacnetPropertyIdentifier.ToString().Substring(9);
                string shapedName = shapePropertyName(_ShortStackNames[bacnetPropertyIdentifier]);
                // ".[A-Z]" matches one character followed by an uppercase letter and inserts a
                // hyphen while lowering that letter. Matches do not overlap, which is why runs of
                // capitals need shapePropertyName first.
                _HyphenatedNames[bacnetPropertyIdentifier] = Regex.Replace(
                                                                         shapedName, ".[A-Z]",
                                                                         match => match.ToString()[0] + "-" + Char.ToLower(match.ToString()[1])
                                                                     );
            }

            // The extension identifiers are cast into the BACnet enum and written with the
            // indexer, so one that shares a number with a standard identifier replaces that
            // identifier's names.
            foreach (ValtabexSpecificPropertyIdentifier valtabexSpecificPropertyIdentifier in Enum.GetValues(typeof(ValtabexSpecificPropertyIdentifier)))
            {
                _ShortStackNames[(BACnetPropertyIdentifier)valtabexSpecificPropertyIdentifier]
                    = valtabexSpecificPropertyIdentifier.ToString().Substring(9);

                string shapedName = shapePropertyName
                (
                    _ShortStackNames[(BACnetPropertyIdentifier)valtabexSpecificPropertyIdentifier]
                );

                _HyphenatedNames[(BACnetPropertyIdentifier)valtabexSpecificPropertyIdentifier]
                    = Regex.Replace(shapedName, ".[A-Z]",
                                        match => match.ToString()[0] + "-" + Char.ToLower(match.ToString()[1])
                                   );
            }

            #endregion
        }

        /// <summary>
        /// check wether a BACNetPropertyIdentifier is known to this implementation or not
        /// </summary>
        public static bool IsKnownProperty(BACnetPropertyIdentifier propertyIdentifier)
        {
            // True for any identifier from either enum that the static constructor saw. The
            // constructor depends on this, because it throws KeyNotFoundException for anything
            // else.
            return _ShortStackNames.ContainsKey(propertyIdentifier);
        }

        /// <summary>
        /// needed to get static behaviour of parameter stuff
        /// </summary>
        public static void SetUpStaticBehaviour(ExtensionSettings settings)
        {
            try
            {
                #region set static fields

                // On an exception, fields assigned before it keep their new values and later ones
                // keep their old ones, because the catch only logs.
                BadValueReplacementString = settings.BadValueReplacementString;
                ValueDistribution = settings.ValueDistribution;
                // BACnetReadDurability is in milliseconds.
                ReadDurability = new TimeSpan(0, 0, 0, 0, settings.BACnetReadDurability);
                SlowPollingTime = settings.SlowPollingTime;
                FastPollingTime = settings.FastPollingTime;
                ResubscriptionInterval = settings.ResubscriptionInterval;

                #endregion

                #region set polling settings

                // A fresh dictionary drops the previous settings, so polling speeds never pile up
                // across calls.
                _PollingSpeeds = new Dictionary<BACnetPropertyIdentifier, PollingSpeed>();

                BACnetPropertyIdentifier bacnetPropertyIdentifier;
                // Names that don't parse as a BACnetPropertyIdentifier are skipped without notice.
                foreach (string tag in settings.FastPollingProperties)
                    if (Enum.TryParse<BACnetPropertyIdentifier>(tag, out bacnetPropertyIdentifier))
                        _PollingSpeeds[bacnetPropertyIdentifier] = PollingSpeed.Fast;

                // Slow runs after Fast, so an identifier listed in both lists ends up Slow.
                foreach (string tag in settings.SlowPollingProperties)
                    if (Enum.TryParse<BACnetPropertyIdentifier>(tag, out bacnetPropertyIdentifier))
                        _PollingSpeeds[bacnetPropertyIdentifier] = PollingSpeed.Slow;

                #endregion
            }
            catch (Exception exception)
            {
                string message = "[" + MethodBase.GetCurrentMethod().Name + "] ";
                DebugEngine.CreateLogEntry(message + exception.Message, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// do not instanciate this, it is internally done when a device is created
        /// </summary>
        public SimpleBACnetProperty(SimpleBACnetObject hostingObject, BACnetPropertyIdentifier propertyIdentifier)
          : base()
        {
            HostingObject = hostingObject;
            PropertyIdentifier = propertyIdentifier;
            // Name, and therefore Tag, follows the hyphenated-name flag, while Address always uses
            // the short name. Both lookups throw for an identifier that IsKnownProperty rejects.
            Name = TagAddressingScheme.HasFlag(BACnetTagAddressingSchemes.UseHyphenatedPropertyName)
                       ? _HyphenatedNames[PropertyIdentifier]
                       : _ShortStackNames[PropertyIdentifier];
            // Address and Tag add "|name" to the hosting object's own address and tag, so
            // HostingObject must already have both set.
            Address = String.Format("{0}|{1}", HostingObject.Address, _ShortStackNames[PropertyIdentifier]);
            Tag = String.Format("{0}|{1}", HostingObject.Tag, Name);
            TimeStamp = DateTime.UtcNow;
            // Distribution stays off until a caller turns it on, so values set before that reach
            // no distributor.
            DistributeValueChanges = false;
        }

        internal SimpleBACnetProperty(SerializationInfo info, StreamingContext context)
          : base(info, context)
        {
            try
            {
                // The keys must match those written by GetObjectData. If one lookup fails, the
                // fields after it keep their defaults and the failure is only logged.
                PropertyIdentifier = (BACnetPropertyIdentifier) info.GetValue("PropertyIdentifier", typeof(BACnetPropertyIdentifier));
                TimeStamp = (DateTime) info.GetValue("TimeStamp", typeof(DateTime));
                DistributeValueChanges = (bool) info.GetValue("DistributeValueChanges", typeof(bool));
                LastRead = (DateTime) info.GetValue("LastRead", typeof(DateTime));
                // This runs through the private Value setter, which replaces TimeStamp with the
                // current time and forces Quality to Good. Quality is read afterwards, so the
                // stored quality wins. No distributor is registered yet, so nothing is dispatched.
                Value = info.GetValue("Value", typeof(object));
                DataType = (BACnetApplicationTagNumber) info.GetValue("DataType", typeof(BACnetApplicationTagNumber));
                Quality = (ValueQuality) info.GetValue("Quality", typeof(ValueQuality));
            }
            catch (Exception exception)
            {
                DebugEngine.CreateLogEntry(
                    "Error while deserializing object of type " + GetType().FullName + ", .NET exception raised: " + exception.Message,
                    EventLogEntryType.Warning
                );
            }
        }

        /// <summary>
        /// Writes the same keys the deserialization constructor reads; a key added here needs a
        /// matching read there.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("PropertyIdentifier", PropertyIdentifier);
            info.AddValue("TimeStamp", TimeStamp);
            info.AddValue("DistributeValueChanges", DistributeValueChanges);
            info.AddValue("LastRead", LastRead);
            info.AddValue("Value", Value);
            info.AddValue("DataType", DataType);
            info.AddValue("Quality", Quality);
        }

        /// <summary>
        /// Test data is only supported for presentValue; for any other property nothing happens and
        /// false is returned. The timer is created once and reused on later calls.
        /// </summary>
        internal bool enableTestData(bool active, int rate)
        {
            bool flag = false;
            try
            {
                if (PropertyIdentifier == BACnetPropertyIdentifier.presentValue)
                {
                    if (_TestData == null)
                    {
                        _TestData = new CBACnetAny();
                        _TestDataTimer = new System.Timers.Timer();
                        _TestDataTimer.Elapsed += testDataTimer_Elapsed;
                    }
                    // rate means ticks per minute: a rate of 120 gives a 500 ms interval, and 0 or
                    // a negative rate is clamped to 1, i.e. one tick every 60000 ms.
                    _TestDataTimer.Interval = 60000.0 / Math.Max(rate, 1);
                    _TestDataTimer.Enabled = active;
                    flag = true;
                }
            }
            catch (Exception ex)
            {
                string str = "[" + MethodBase.GetCurrentMethod().Name + "] ";
                DebugEngine.CreateLogEntry(str + ex.Message, EventLogEntryType.Error);
            }
            return flag;
        }

        /// <summary>
        /// Runs on a System.Timers thread. It feeds a counter through the same path as real device
        /// data, so distribution and device-state updates behave as for a read.
        /// </summary>
        private void testDataTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            string str;
            try
            {
                int testCounter;
                // Post-increment: the first tick publishes 0, the second 1, and so on.
                _TestCounter = (testCounter = _TestCounter) + 1;
                _TestData.SetUnsignedInteger(testCounter);
                SetValueBACnet(_TestData);
            }
            catch (Exception ex)
            {
                str = "[" + MethodBase.GetCurrentMethod().Name + "] ";
                DebugEngine.CreateLogEntry(str + ex.Message, EventLogEntryType.Error);
            }
        }

        #endregion

        #region **************** properties ****************

        [JsonIgnore]
        public SimpleBACnetObject HostingObject { get; internal set; }

        public BACnetPropertyIdentifier PropertyIdentifier { get; private set; }

        /// <summary>
        /// Created on first access, so callers never see null, even after Release.
        /// </summary>
        public List<string> SubscriberLocations
        {
            get
            {
                if (_SubscriberLocations == null)
                    _SubscriberLocations = new List<string>();

                return _SubscriberLocations;
            }
        }

        public DateTime TimeStamp { get; private set; }

        public bool DistributeValueChanges { get; set; }

        /// <summary>
        /// Keyed by string and created on first access; every entry receives each distributed
        /// value.
        /// </summary>
        public Dictionary<string, IValueDistributor> ValueDistributors
        {
            get
            {
                if (_ValueDistributors == null)
                    _ValueDistributors = new Dictionary<string, IValueDistributor>();

                return _ValueDistributors;
            }
        }

        /// <summary>
        /// Set only after a successful device read; ReadValueFromDevice compares it with
        /// ReadDurability to skip reads that are too frequent.
        /// </summary>
        public DateTime LastRead { get; private set; }

        public object Value
        {
            get
            {
                lock (LockHandle)
                {
                    // Callers see the replacement text only while Quality is Bad; _Value itself
                    // stays unchanged underneath.
                    if (Quality == ValueQuality.Bad && !String.IsNullOrEmpty(BadValueReplacementString))
                        return BadValueReplacementString;
                    return _Value;
                }
            }
            // Every assignment marks the value Good and stamps it with the current UTC time,
            // whether or not the value changed.
            private set
            {
                lock (LockHandle)
                {
                    if (DebugEngine.WantTagAudit(Tag)) DebugEngine.CreateLogEntry(String.Format("[Tag] SimpleBACnetProperty.Value[setter]\t{0}\t{1}", Tag, value), EventLogEntryType.SuccessAudit);
                    // Treats null to null as unchanged and null to something as changed. For two
                    // strings Equals compares text, so "21.5" followed by "21.5" counts as no
                    // change.
                    bool valueChanged = !_Value ?. Equals(value) ?? value != null;
                    _Value = value;
                    TimeStamp = DateTime.UtcNow;
                    // The device-online property is always distributed when it returns from a
                    // non-Good quality, even in ChangesOnly mode. This needs the old Quality, so
                    // it is read before the next line resets it.
                    bool distribute =
                        PropertyIdentifier == (BACnetPropertyIdentifier)ValtabexSpecificPropertyIdentifier.Property_valtabexDeviceOnline
                        && Quality != ValueQuality.Good;
                    Quality = ValueQuality.Good;
                    if (!distribute)
                        switch (ValueDistribution)
                        {
                            case ValueDistributionKind.ChangesAndPresentValueUpdates:
                                // presentValue is republished on every update, even when
                                // unchanged; other properties are republished only when they
                                // change.
                                distribute = valueChanged
                                                    || PropertyIdentifier == BACnetPropertyIdentifier.presentValue;
                                break;

                            case ValueDistributionKind.ChangesOnly:
                                distribute = valueChanged;
                                break;

                            default: // case ValueDistributionKind.EveryUpdate:
                                distribute = true;
                                break;
                        }
                    if (distribute)
                        distributeValue();
                }
            }
        }

        /// <summary>
        /// Builds a delimited record of sender IP, tag, value, timestamp as seconds since 1904,
        /// numeric quality and the constant 2. If Value is null, ToString throws, the error is
        /// logged and an empty string is returned.
        /// </summary>
        public string AssembleValueString(string senderIp)
        {
            string returnValue = String.Empty;
            try
            {
                returnValue = String.Format(
                                  "0|~°{0}|~°{1}|#°{2}|#°{3}|#°{4}|#°{5}",
                                  senderIp,
                                  Tag,
                                  Value.ToString(),
                                  Tools.TimeToSecSince1904(TimeStamp),
                                  (int)Quality,
                                  2
                              );
            }
            catch (Exception exception)
            {
                string message = "[" + MethodBase.GetCurrentMethod().Name + "] ";
                DebugEngine.CreateLogEntry(message + exception.Message, EventLogEntryType.Error);
            }
            return returnValue;
        }

        public BACnetApplicationTagNumber DataType { get; private set; }

        /// <summary>
        /// Settings made by SetUpStaticBehaviour apply to all instances at once; an identifier that
        /// is not listed gets Normal.
        /// </summary>
        public PollingSpeed PollingSpeed { get { return _PollingSpeeds.ContainsKey(PropertyIdentifier) ? _PollingSpeeds[PropertyIdentifier] : PollingSpeed.Normal; } }

        /// <summary>
        /// Set to Good by every Value assignment; any other quality has to be set from outside.
        /// </summary>
        public ValueQuality Quality { get; set; }

        #endregion

        #region **************** public methods ****************

        /// <summary>
        /// Converts a BACnet value to text and stores it through the Value setter. It returns true
        /// only when the value was stored, and false for ValtabexSpecific items or a null text on a
        /// property other than presentValue.
        /// </summary>
        internal bool SetValueBACnet(CBACnetAny anyValue)
        {
            if (DebugEngine.WantMethodAudit("SetValue")) DebugEngine.CreateLogEntry("SetValue\tSTART\t" + Tag, EventLogEntryType.SuccessAudit);
            bool returnValue = false;
            // Values of ValtabexSpecific items come only from SetValueValtabexSpecific.
            if (Kind == CacheItemKind.ValtabexSpecific)
                return returnValue;
            // DataType is updated even when the value is later rejected, and WriteValueToDevice
            // and IsSignificantChange decide their conversions by it.
            DataType = anyValue.GetChoice();
            string valueText;
            switch (DataType)
            {
                case BACnetApplicationTagNumber.APPLICATION_TAG_UNSIGNED_INT:
                    // Takes the first four bytes of the returned integer and reads them as UInt32,
                    // so the bit pattern of -1 prints as 4294967295.
                    valueText = BitConverter.ToUInt32(BitConverter.GetBytes(anyValue.GetUnsignedInteger()), 0).ToString(Tools.NumberFormat);
                    break;
                case BACnetApplicationTagNumber.APPLICATION_TAG_SIGNED_INT:
                    valueText = anyValue.GetSignedInteger().ToString(Tools.NumberFormat);
                    break;
                case BACnetApplicationTagNumber.APPLICATION_TAG_REAL:
                    valueText = anyValue.GetReal().ToString(Tools.NumberFormat);
                    break;
                case BACnetApplicationTagNumber.APPLICATION_TAG_CHARACTER_STRING:
                case BACnetApplicationTagNumber.APPLICATION_TAG_BIT_STRING:
                    valueText = anyValue.GetASN1Parser().GetString().FixForUtf8();
                    break;
                default:
                    // Other types use the parser's text form unchanged; it can be null, which is
                    // stored only for presentValue.
                    valueText = anyValue.GetASN1Parser().GetString();
                    break;
            }
            if (valueText != null || PropertyIdentifier == BACnetPropertyIdentifier.presentValue)
            {
                // Same change test as in the Value setter. A real change marks the hosting device
                // Online before the value is published.
                bool valueChanged = _Value == null ? valueText != null : !_Value.Equals(valueText);
                if (valueChanged)
                {
                    HostingObject.HostingDevice.updateState(DeviceState.Online);
                }
                Value = valueText;
                returnValue = true;
            }
            if (DebugEngine.WantMethodAudit("SetValue")) DebugEngine.CreateLogEntry("SetValue\tEND", EventLogEntryType.SuccessAudit);
            return returnValue;
        }

        /// <summary>
        /// Only ValtabexSpecific items accept values here, and null is rejected; the value is
        /// stored as its ToString text.
        /// </summary>
        internal bool SetValueValtabexSpecific(object value)
        {
            bool returnValue = false;
            if (Kind == CacheItemKind.ValtabexSpecific && value != null)
            {
                Value = value.ToString();
                returnValue = true;
            }
            return returnValue;
        }

        /// <summary>
        /// Counterpart of SetValueValtabexSpecific for items of kind FromEde, with the same null
        /// rule and string conversion.
        /// </summary>
        internal bool SetValueEde(object value)
        {
            bool returnValue = false;
            if (Kind == CacheItemKind.FromEde && value != null)
            {
                Value = value.ToString();
                returnValue = true;
            }
            return returnValue;
        }

        /// <summary>
        /// Returns true without contacting the device when the item is not Normal or was read less
        /// than ReadDurability ago, so callers get the cached value. It returns false when the
        /// device is not Online or the read fails.
        /// </summary>
        internal bool ReadValueFromDevice()
        {
            bool returnValue = true;
            if (Kind == CacheItemKind.Normal && LastRead + ReadDurability < DateTime.UtcNow)
            {
                if (HostingObject.HostingDevice.State != DeviceState.Online)
                {
                    return false;
                }
                if (_ReadService == null)
                {
                    _ReadService = new CBACnetServiceReadProperty();
                    _ReadService.SetDeviceID(HostingObject.HostingDevice.Instance);
                    _ReadService.SetObjectIdentifierObjectType(HostingObject.ObjectType);
                    _ReadService.SetObjectIdentifierInstance(HostingObject.Instance);
                    _ReadService.SetPropertyIdentifier(PropertyIdentifier);
                    // Passes -1 as the array index for both read and write, instead of selecting
                    // one element.
                    _ReadService.SetPropertyArrayIndex(-1);
                }
                // Execute returns 0 on success; any other result is handled as an error and
                // details come from GetError.
                if (_ReadService.Execute() == 0)
                {
                    // LastRead advances only on success, so a failed read is retried at once on
                    // the next call, not after ReadDurability.
                    LastRead = DateTime.UtcNow;
                    returnValue = SetValueBACnet(_ReadService.GetPropertyValue());
                }
                else
                {
                    string           methodName = "[" + MethodBase.GetCurrentMethod().Name + "] ";
                    CBACnetError bacnetError = _ReadService.GetError();
                    string message = String.Format(
                                         "{0}BACnet error with property {1}: error class = {2}, error code = {3}",
                                         methodName,
                                         Tag,
                                         bacnetError.GetErrorClass(),
                                         bacnetError.GetErrorCode()
                                     );
                    DebugEngine.CreateLogEntry(message, EventLogEntryType.Warning);
                    returnValue = false;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Tries a read of all properties of the hosting object first and falls back to a single
        /// read when that was not requested or reports failure.
        /// </summary>
        internal bool ReadValueFromDevice(bool readAllSiblings, bool ignoreKind)
        {
            bool returnValue = false;
            if (readAllSiblings)
            {
                returnValue = HostingObject.readAllPropertyValuesFromDevice(ignoreKind);
            }
            if (!returnValue)
            {
                returnValue = ReadValueFromDevice();
            }
            return returnValue;
        }

        internal bool ReadValueFromDevice(bool readAllSiblings)
        {
            return ReadValueFromDevice(readAllSiblings, false);
        }

        /// <summary>
        /// ThreadPool callback. QueueUserWorkItem without a state object passes null, so the
        /// default is a single-property read.
        /// </summary>
        private void readValueFromDeviceWorker(Object state)
        {
            bool? readAllSiblings;
            ReadValueFromDevice(
                (readAllSiblings = state as bool?)
                .HasValue
                    ? readAllSiblings
                      .GetValueOrDefault()
                    : false
            );
        }

        /// <summary>
        /// Sends value at the given BACnet priority and returns true only when the device accepted
        /// it. A failure to encode or to execute is logged, not thrown.
        /// </summary>
        internal bool WriteValueToDevice(string value, int bacNetWritePriority, bool readAfterWrite)
        {
            bool returnValue = false;
            // A new write service is built on every call, unlike the cached read service, so
            // priority and value from a previous write cannot carry over.
            _WriteService = new CBACnetServiceWriteProperty();
            _WriteService.SetDeviceID(HostingObject.HostingDevice.Instance);
            _WriteService.SetObjectIdentifierObjectType(HostingObject.ObjectType);
            _WriteService.SetObjectIdentifierInstance(HostingObject.Instance);
            _WriteService.SetPropertyIdentifier(PropertyIdentifier);
            _WriteService.SetPropertyArrayIndex(-1);
            _WriteService.SetPriority(bacNetWritePriority);
            bool encoded = true;
            // The literal text "null" is sent as a BACnet Null instead of being parsed, which in
            // BACnet relinquishes a commanded value at that priority.
            if (value == "null")
            {
                _WriteService.GetPropertyValue().SetNull();
            }
            else
            {
                // The ASN.1 parser expects a dot as decimal separator. With a comma locale, "21,5"
                // on a numeric property is parsed and rewritten as "21.5". double.Parse throws for
                // text that is not a number, and that exception leaves this method.
                if (Tools.NumberFormat.NumberDecimalSeparator != Tools.DecimalDotNumber.NumberDecimalSeparator)
                {
                    // DataType comes from the last value read, so a property never read skips this
                    // conversion.
                    switch (DataType)
                    {
                        case BACnetApplicationTagNumber.APPLICATION_TAG_UNSIGNED_INT:
                        case BACnetApplicationTagNumber.APPLICATION_TAG_SIGNED_INT:
                        case BACnetApplicationTagNumber.APPLICATION_TAG_REAL:
                            double number = double.Parse(value, Tools.NumberFormat);
                            value = number.ToString(Tools.DecimalDotNumber);
                            break;
                    }
                }
                CASN1Parser                        asn1Parser = _WriteService.GetPropertyValue().GetASN1Parser();
                encoded = asn1Parser.SetString(value, HostingObject.ObjectType, PropertyIdentifier, -1) == 0;
            }
            if (encoded)
            {
                if (_WriteService.Execute() == 0)
                {
                    returnValue = true;
                    // For presentValue no read-back is queued. For other properties the read runs
                    // later on the thread pool, so the new value may not be cached yet when this
                    // method returns.
                    if (readAfterWrite && PropertyIdentifier != BACnetPropertyIdentifier.presentValue)
                        ThreadPool.QueueUserWorkItem(readValueFromDeviceWorker);
                }
                else
                {
                    CBACnetError bacnetError = _WriteService.GetError();
                    string           methodName = "[" + MethodBase.GetCurrentMethod().Name + "] ";
                    string message = String.Format("{0}Write service failed: error class = {1}, error code = {2}", 
                        methodName,
                        bacnetError.GetErrorClass(),
                        bacnetError.GetErrorCode());
                    DebugEngine.CreateLogEntry(message, EventLogEntryType.Warning);
                }
            }
            else
            {
                string           methodName = "[" + MethodBase.GetCurrentMethod().Name + "] ";
                string message = String.Format("{0}Writing value {1} to {2} denied, ASN1Parser cannot set string", methodName, value, Tag);
                DebugEngine.CreateLogEntry(message, EventLogEntryType.Information);
            }
            return returnValue;
        }

        /// <summary>
        /// Records a reference value that stays valid for validSeconds, measured in local time.
        /// </summary>
        internal void setDistributionSignificance(string value, int validSeconds)
        {
            _DistributionSignificanceValue   = value;
            _DistributionSignificanceTimestamp = DateTime.Now.AddSeconds(validSeconds);
        }

        /// <summary>
        /// Reading this property has a side effect: after a comparison the reference is cleared, so
        /// the next read returns true.
        /// </summary>
        private bool IsSignificantChange
        {
            get
            {
                bool isSignificant = false;
                // When the window has expired or no reference was set, every change counts as
                // significant.
                if (_DistributionSignificanceTimestamp < DateTime.Now)
                {
                    isSignificant = true;
                }
                else if (String.IsNullOrEmpty(_DistributionSignificanceValue))
                {
                    isSignificant = true;
                }
                else
                {
                    switch (DataType)
                    {
                        // those are invalid e.g. for BACnetCharacterString, BACnetOctetString, BACnetBitString, BACnetObjectIdentifier, Enumerated, Booleans!
                        case BACnetApplicationTagNumber.APPLICATION_TAG_UNSIGNED_INT:
                        case BACnetApplicationTagNumber.APPLICATION_TAG_SIGNED_INT:
                        case BACnetApplicationTagNumber.APPLICATION_TAG_REAL:
                            double val1  = Double.Parse(_DistributionSignificanceValue, Tools.NumberFormat);
                            double val2  = Double.Parse((string)Value,                   Tools.NumberFormat);
                            // Numbers count as different only when they differ by more than 0.001,
                            // e.g. 20.0 against 20.0005 is not significant. Both texts must parse
                            // in Tools.NumberFormat or Double.Parse throws.
                            isSignificant = Math.Abs(val1 - val2) > 1.0e-3;
                            break;

                        case BACnetApplicationTagNumber.APPLICATION_TAG_BOOLEAN:
                            // Booleans compare by text. Types matching no case here stay not
                            // significant while the window is open.
                            isSignificant = _DistributionSignificanceValue != (string)Value;
                            break;
                    }
                    _DistributionSignificanceValue = null;
                }
                return isSignificant;
            }
        }

        /// <summary>
        /// Pushes the current Value, TimeStamp and Quality to every subscriber location through
        /// each distributor. It is called from the Value setter while LockHandle is held.
        /// </summary>
        private void distributeValue()
        {
            if (DebugEngine.WantTagAudit(Tag)) DebugEngine.CreateLogEntry(string.Format("[Tag] SimpleBACnetProperty.DistributeValue\t{0}\t{1}", Tag, Value), EventLogEntryType.SuccessAudit);
            if (DistributeValueChanges)
                foreach (IValueDistributor iValueDistributor in ValueDistributors.Values)
                    iValueDistributor.DispatchValueAsync(SubscriberLocations, Tag, Value, TimeStamp, Quality);
        }

        /// <summary>
        /// Sends the current value to one client, even when DistributeValueChanges is off.
        /// </summary>
        internal void sendValueToClient(string clientLocation)
        {
            foreach (IValueDistributor iValueDistributor in ValueDistributors.Values)
                iValueDistributor.DispatchValueAsync(new[] { clientLocation }, Tag, Value, TimeStamp, Quality);
        }

        #endregion

        #region **************** IBACnetPropertyAddress ****************

        /// <summary>
        /// These read through HostingObject, so they throw once Release has cleared it.
        /// </summary>
        public int DeviceInstance { get { return HostingObject.HostingDevice.Instance; } }
        public BACnetObjectType ObjectType { get { return HostingObject.ObjectType; } }
        public int ObjectInstance { get { return HostingObject.Instance; } }

        /// <summary>
        /// Drops the BACnet services, collections and the back reference to the hosting object.
        /// Afterwards the collection getters return new empty instances, while members that use
        /// HostingObject no longer work.
        /// </summary>
        public void Release()
        {
            _ReadService  = null;
            _WriteService = null;
            if (_SubscriberLocations != null)
            {
                _SubscriberLocations.Clear();
                _SubscriberLocations = null;
            }
            if (_ValueDistributors != null)
            {
                _ValueDistributors.Clear();
                _ValueDistributors = null;
            }
            HostingObject = null;
        }

        #endregion
    }
}
