/*
 * Builds and starts the BACnet connector: the constructor checks the UDP port, configures the
 * local device, its IP port and BBMD list, sets shared static formatting, starts the BACnet module
 * and then, only when it started, creates the I-Am queue, service overrides, cache and periodic
 * timers. The other methods act on the running module: they create or delete internal objects on
 * ServerDevice, add device address bindings and scan the new devices, set cancel flags, and stop
 * or restart the networks. Each operation returns a ValueWrapper whose slot 0 boolean starts false
 * and is set true only on success. Errors are logged through DebugEngine rather than thrown.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading;
using System.Timers;
using VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine.Services;
using VALTABEX.Project.Extensions.Connectivity;
using VALTABEX.Project.Extensions.Connectivity.DAE;
using static VALTABEX.Project.Extensions.Connectivity.DAE.Tools;
using VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier;
using com.scadaengine.bacnet;


namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine
{
	public partial class BACnetConnector
		: Identity, IOnCOVHost, IOnEventHost
	{
		#region Constants and properties for internal objects
		/// <summary>
		/// Per-object-type instance counter for createInternalObjects; the first object of a type
		/// gets instance 0 and each later one the next number, and nothing in this file resets it.
		/// </summary>
		private readonly Dictionary<BACnetObjectType, int> _InternalInstancesPerType = new Dictionary<BACnetObjectType, int>();
		#endregion



		#region Thread lock object for _DiscoveredDevices changes
		private object _DiscoveredDevicesLock = new object();
		#endregion

		/// <summary>
		/// value of AssemblyInformationalVersionAttribute as string<br/>
		/// </summary>
		private readonly string _ProductVersion = string.Empty;

		#region OnCOV subscriptions
		private object _SubscriptionStringLock = new object();
		#endregion
		#region OnEvent subscriptions
		/// <summary>
		/// Path of the startup file, kept next to the extension assembly in
		/// Extension.AssemblyFolder.
		/// </summary>
		readonly string _StartupFilePath = Path.Combine(Extension.AssemblyFolder, "VALTABEX.Project.Extensions.BACnetConnect.dll.startup");
		#endregion


		#region timeouts and deviation management
		/// <summary>
		/// Keyed with BACnetPropertyAddressComparer so that lookups match on the address the
		/// comparer defines rather than on object identity.
		/// </summary>
		private Dictionary<IBACnetPropertyAddress, SimpleBACnetProperty> _TimeoutProperties = new Dictionary<IBACnetPropertyAddress, SimpleBACnetProperty>(new BACnetPropertyAddressComparer());
		#endregion





		/// <summary>
		/// Never throws: every failure, including a busy UDP port, is caught, logged and stored in
		/// LastException, and Settings and StartupTime are then left unassigned.
		/// </summary>
		public BACnetConnector(ExtensionSettings settings)
		{
			DiscoveredDevices = new ConcurrentDictionary<int, SimpleBACnetDevice>();
			TagMappedObjects = new ConcurrentDictionary<string, SimpleBACnetObject>();
			TagMappedProperties = new ConcurrentDictionary<string, SimpleBACnetProperty>();
			AddressKeyedProperties = new Dictionary<IBACnetPropertyAddress, SimpleBACnetProperty>(new BACnetPropertyAddressComparer());
			Subscriptions = new ConcurrentDictionary<string, List<string>>();
			EdeDevices = new Dictionary<int, SimpleBACnetDevice>();
			TagMappedEdeObjects = new Dictionary<string, SimpleBACnetObject>();
			TagMappedEdeProperties = new Dictionary<string, SimpleBACnetProperty>();
			#region Determine Product version
			Assembly assembly = Assembly.GetExecutingAssembly();
			FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
			// ProductVersion is read from the file version resource of the executing assembly and
			// later written into the local device's application software version.
			_ProductVersion = versionInfo.ProductVersion;
			#endregion

			try
			{
				Console.WriteLine(DateTime.UtcNow.ToIso8601String() + ": Starting BACnet2B-CON");
				if (DebugEngine.State)
				{
					Console.WriteLine("DebugEngine active");
					DebugEngine.CreateLogEntry("DebugEngine test message");
				}
				else
				{
					Console.WriteLine("DebugEngine not active");
				}
				Console.WriteLine();

				// A port of 0 or less means the BACnet/IP default 47808; this same effective port
				// is then checked against active UDP listeners, so any listener on any local
				// address makes construction fail.
				int ownPort = settings.BACnetPort > 0 ? settings.BACnetPort : 47808;
				IPEndPoint[] udpConnectionsInUse = IPGlobalProperties.GetIPGlobalProperties().GetActiveUdpListeners();
				IEnumerable<IPEndPoint> udpIPEndpointsOnOwnPort = udpConnectionsInUse.Where(c => c.Port == ownPort);
				if (udpIPEndpointsOnOwnPort.Count() > 0)
				{
					// port must be free and available, throw exception
					string message = $"The required UDP port {ownPort} is not available, cannot create BACnetConnector instance.";
					throw new ApplicationException(message);
				}
				//init CBACnetDriver BACnet module
				doRegistrationHandling();
				// doRegistrationHandling runs first, before the local device is taken from
				// _BACnetModule and given its ID, name, vendor, model and version strings.
				_LocalDevice = _BACnetModule.GetLocalDevice();
				_LocalDevice.SetDeviceID(settings.BACnetDeviceId);
				_LocalDevice.GetObjectName().SetString(settings.BACnetDeviceName);
				_LocalDevice.GetVendorName().SetString("Example Automation Vendor");
				_LocalDevice.GetModelName().SetString("BACnet2B-CON");
				_LocalDevice.GetApplicationSoftwareVersion().SetString(_ProductVersion);
				CPortIP port = _BACnetModule.GetPorts().Add().GetIP();
				port.SetNetworkNumber(settings.BACnetNetworkNumber);
				// Waits up to 3 rounds for a matching NIC; only when one is found is its IPv4
				// address set on the port, otherwise the port keeps its own default address.
				if (validateBACnetLocalIp(settings.BACnetLocalIp, 3))
				{
					port.SetIPAddress(UsedBACnetLocalIp);
				}

				port.SetSubnetMask(settings.BACnetSubnetMask);
				// The UDP port is set only when configured explicitly, matching the 47808 fallback
				// used for the availability check.
				if (settings.BACnetPort > 0) port.SetUDPPort(settings.BACnetPort);

				// The quantity is the full count of configured entries, while index below advances
				// only for accepted entries, so accepted BBMDs fill slots 0, 1, 2 in order.
				port.SetBBMDQty(settings.BBMDLocations.Length);
				int index = 0;
				foreach (string BBMDLocation in settings.BBMDLocations)
				{
					// Entries must have exactly four dot-separated parts; for example
					// "a.b.c.d:47809" passes, the address is the text before the colon and the
					// port is 47809, while "a.b.c.d" alone gets port 47808.
					if (BBMDLocation.Split(new[] { '.' }).Length != 4) continue;//syntax error
					string[] split = BBMDLocation.Split(new[] { ':' });
					port.SetBBMDAddress(split[0], index);
					if (split.Length > 1) port.SetBBMDUDPPort(Convert.ToInt32(split[1]), index);
					else port.SetBBMDUDPPort(47808, index);
					index++;
				}
				port.SetBBMDMaxForeignDevices(settings.BBMDMaxForeignDevices);

				SimpleBACnetBase.TagAddressingScheme = settings.BACnetTagAddressingScheme;
				// An empty configured separator falls back to the current culture's decimal
				// separator.
				NumberFormat.NumberDecimalSeparator = string.IsNullOrEmpty(settings.NumberDecimalSeparator) ? CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator : settings.NumberDecimalSeparator;
				#region Set up static behaviour of SimpleBACnetProperty
				SimpleBACnetProperty.SetUpStaticBehaviour(settings);
				#endregion


				#region Set up logging folder
				DebugEngine.ProjectLogFolder = settings.LogFolder;
				#endregion




				#region Extendended BACnet services (for BACnet Revision 14)
				bool isTypeAdded = _BACnetModule.SetProprietaryDataType(222, BACnetObjectType.ObjectAnalogValue, BACnetPropertyIdentifier.PropertyTimestamps, BACnetApplicationTagNumber.ApplicationTagTimestamp);
				#endregion






				// The static tag addressing, number format and property behaviour above are set
				// before Start; Ready is true only when Start returns 0.
				Ready = _BACnetModule.Start(BACnetDeviceStatus.DeviceOperational) == 0;
				if (Ready)
				{
					Console.WriteLine($"CBACnetDriver started with device id {settings.BACnetDeviceId}");



					#region Start scanning for IAms with overrides in queues
					// The I-Am queue hands queued devices to scanIAmQueueDevices, and the I-Am
					// override feeds that queue, so the queue must exist before the override is
					// created.
					_IamQueue = new TimedQueue<SimpleBACnetDevice>(scanIAmQueueDevices);
					_IamOveride = new CBACnetServiceIamOverride(_IamQueue, this);
					_EventNotificationRequestOveride = new CBACnetServiceEventNotificationRequestOverride(this);
					#endregion
					#region init Cache
					_BACnetCache = new BACnetCache(this);
					#endregion

					#region start currency timers
					if (settings.NetworkAutoScanPeriod > 0)
					{
						// NetworkAutoScanPeriod is in minutes: a value of 15 gives 15 * 60 * 1000
						// = 900000 ms; 0 or less creates no timer.
						_NetworkAutoScanTimer = new System.Timers.Timer(settings.NetworkAutoScanPeriod * 60 * 1000);
						_NetworkAutoScanTimer.Elapsed += networkAutoScanTimer_Elapsed;
						_NetworkAutoScanTimer.Enabled = true;
					}
					if (settings.TimeSyncPeriod > 0)
					{
						// TimeSyncPeriod is in hours: a value of 2 gives 2 * 60 * 60 * 1000 =
						// 7200000 ms.
						_TimeSyncTimer = new System.Timers.Timer(settings.TimeSyncPeriod * 60 * 60 * 1000);
						_TimeSyncTimer.Elapsed += timeSyncTimer_Elapsed;
						_TimeSyncTimer.Enabled = true;
						// Runs one time sync right away instead of waiting a full period; the
						// event args passed are null.
						timeSyncTimer_Elapsed(this, null);
					}
					#endregion
				}
				else
				{
					Console.WriteLine("CBACnetDriver could not be started");
				}
				// Reached also when Start failed, so Settings and StartupTime are set whenever no
				// exception occurred, whatever Ready is.
				Settings = settings;
				StartupTime = DateTime.UtcNow;
			}
			catch (Exception cex)
			{
				// The log entry is prefixed with the current method name in brackets, the same
				// pattern used by every catch block in this file.
				string stackMessage = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
				DebugEngine.CreateLogEntry(stackMessage + cex.Message, EventLogEntryType.Error);
				LastException = cex;
			}

		}


		/// <summary>
		/// Resolves UsedBACnetLocalIp from NIC info, where each row holds a GUID string at [0], a
		/// name at [1] and an IPv4 address at [2]; the setting may be empty, a GUID or a NIC name.
		/// Each failed round sleeps 3 seconds, so 3 rounds can take about 9 seconds. Returns true
		/// only when an address was found; otherwise UsedBACnetLocalIp ends empty or null.
		/// </summary>
		bool validateBACnetLocalIp(string bacNetLocalIp, int waitForNicLoops)
		{
			bool ret = false;
			try
			{
				UsedBACnetLocalIp = string.Empty;
				int loops = 0;

				while (loops < waitForNicLoops)
				{
					// NIC info is re-read on every round so that an adapter that comes up during
					// the wait is picked up.
					string[][] nics = getNicInfo(false).StringValues;

					if (string.IsNullOrEmpty(bacNetLocalIp))
					{
						// With no setting, the first NIC's address is used.
						IEnumerable<string> IPv4Addresses = from oneNic in nics select oneNic[2];
						this.UsedBACnetLocalIp = IPv4Addresses.FirstOrDefault();
					}
					else
					{
						//Setting has a value: Adjust UsedBacNetLocalIp to be what the config demands
						IEnumerable<string> activeNicIPv4Addresses;
						Guid nicGuid;
						// The parsed GUID is compared in its default ToString form, so the setting
						// may use any format Guid.TryParse accepts; names are compared exactly.
						if (Guid.TryParse(bacNetLocalIp, out nicGuid))
						{
							//it's a guid
							activeNicIPv4Addresses =
								from oneNic in nics
								where oneNic[0] == nicGuid.ToString()
								select oneNic[2];
						}
						else
						{
							//it's a name
							activeNicIPv4Addresses =
								from oneNic in nics
								where oneNic[1] == bacNetLocalIp
								select oneNic[2];
						}
						this.UsedBACnetLocalIp = activeNicIPv4Addresses.FirstOrDefault();
					}

					// No match yet: wait and retry until the round limit is reached.
					if (String.IsNullOrEmpty(this.UsedBACnetLocalIp))
					{
						System.Threading.Thread.Sleep(3 * 1000);
						loops++;
						continue;
					}
					ret = !String.IsNullOrEmpty(this.UsedBACnetLocalIp);
					break;
				}
			}
			catch (Exception ex)
			{
				string stackMessage = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
				DebugEngine.CreateLogEntry(stackMessage + ex.Message, EventLogEntryType.Error);
				LastException = ex;
			}
			return ret;
		}


		#region Timers for currency handling
		/// <summary>
		/// Ignored while the controller is stopping, so a tick during shutdown starts no network
		/// scan.
		/// </summary>
		private void networkAutoScanTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			if (Controller.Stopping) return;
			scanNetwork();
		}


		#endregion

		#region Internal Objects
		/// <summary>
		/// Creates objects on ServerDevice from parallel arrays indexed like objectNames, so
		/// sourceIDs, objectTypes, descriptions and units must be at least as long. Names already
		/// present or repeated in the call are skipped. With adjustCollection, objects whose names
		/// are not in the list are deleted. Result: string slots 0, 1, 2 hold names, tags and
		/// source IDs of the newly created objects found in TagMappedObjects, int slot 0 their
		/// object types, and bool slot 0 true.
		/// </summary>
		internal ValueWrapper createInternalObjects(string clientLocation, string callerId, string[] sourceIDs, string[] objectNames, BACnetObjectType[] objectTypes, string[] descriptions, int[] units, bool adjustCollection)
		{
			ValueWrapper ret = new ValueWrapper { ClientLocation = clientLocation, CallerId = callerId };
			ret.SetBoolValue(0, false);
			try
			{
				if (ServerDevice == null) return ret;

				// "|" becomes "_" in each name, and all later matching and the returned names use
				// the tidied form; for example "A|B" is created as "A_B".
				string[] objNamesTidied = objectNames.Select(o => o.Replace("|", "_")).ToArray();
				List<string> originalObjectNames = ServerDevice.Objects.Select(o => o.Name).ToList();
				Dictionary<string, string> newCreatedObjects = new Dictionary<string, string>();
				CBACnetServiceCreateObject createService = new CBACnetServiceCreateObject();
				for (int i = 0; i < objNamesTidied.Length; i++)
				{
					string newObjectName = objNamesTidied[i];
					// A duplicate name is skipped before the instance counter moves, so only new
					// names use up instance numbers.
					if (originalObjectNames.Contains(newObjectName) || newCreatedObjects.ContainsKey(newObjectName)) continue;
					createService = new CBACnetServiceCreateObject();
					createService.GetListOfInitialValues().Add(BACnetPropertyIdentifier.PropertyObjectName).GetPropertyValue().SetString(newObjectName);
					BACnetObjectType newType = objectTypes[i];
					// The counter is advanced before Execute, so a failed create still uses up
					// that instance number.
					if (!_InternalInstancesPerType.ContainsKey(newType)) _InternalInstancesPerType[newType] = 0; else _InternalInstancesPerType[newType]++;
					// Analog values start with low and high limits of 0.
					if (newType == BACnetObjectType.ObjectAnalogValue)
					{
						createService.GetListOfInitialValues().Add(BACnetPropertyIdentifier.PropertyLowLimit).GetPropertyValue().SetReal(0F);
						createService.GetListOfInitialValues().Add(BACnetPropertyIdentifier.PropertyHighLimit).GetPropertyValue().SetReal(0F);
					}
					string newDescription = descriptions[i];
					createService.GetListOfInitialValues().Add(BACnetPropertyIdentifier.PropertyDescription).GetPropertyValue().SetString(newDescription);
					int newUnit = units[i];
					createService.GetListOfInitialValues().Add(BACnetPropertyIdentifier.PropertyUnits).GetPropertyValue().SetUnsignedInteger(newUnit);
					// Execute returns 0 on success; only then is the name mapped to its source ID,
					// which is written to the object further down.
					if (createService.Execute(ServerDevice.Instance, newType, _InternalInstancesPerType[newType]) == 0)
					{
						newCreatedObjects[newObjectName] = sourceIDs[i];
					}
				}

				bool objectsDeleted = false;
				if (adjustCollection)
				{
					// Orphans are compared against the tidied names, so an existing object is kept
					// only if its name equals a tidied input name.
					List<string> orphanedObjectNames = originalObjectNames.Except(objNamesTidied).ToList();
					var toBeDeleted = (from o in ServerDevice.Objects where orphanedObjectNames.Contains(o.Name) select new {o.Name, o.ObjectType, o.Instance}).ToList();
					CBACnetServiceDeleteObject serv = new CBACnetServiceDeleteObject();
					foreach (var deleteItem in toBeDeleted)
					{
						objectsDeleted |= serv.Execute(ServerDevice.Instance, deleteItem.ObjectType, deleteItem.Instance) == 0;
					}
				}

				if (newCreatedObjects.Count > 0 || objectsDeleted)
				{
					// The definition is persisted unless the caller ID matches the
					// loadInternalObjects identifier.
					if (callerId != "VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine.BACnetConnector.loadInternalObjects")
					{
						InternalObjects io = new InternalObjects(sourceIDs, objectNames, objectTypes, descriptions, units);
						this.storeInternalObjects(io);
					}
					// Marks the server device for refresh and fetches it directly, then waits a
					// second, so that TagMappedObjects can contain the new objects when they are
					// looked up below.
					ServerDevice.Kind = CacheItemKind.RefreshRequired;
					fetchDirect(ServerDevice);
					Thread.Sleep(1000);
				}

				// Only objects both created in this call and already present in TagMappedObjects
				// are populated and returned; a created object not found there is left out of the
				// result.
				var relevantObjects = (from o in TagMappedObjects.Values where newCreatedObjects.ContainsKey(o.Name) select o).ToArray();
				foreach (var relevant in relevantObjects)
				{
					relevant.populateProperties(false); // populate them caching is possible
					SimpleBACnetProperty prop = relevant.ValtabexSpecificProperties[ValtabexSpecificPropertyIdentifier.Property_valtabexSourceId];
					prop.SetValueValtabexSpecific(newCreatedObjects[relevant.Name]);
				}
				// The three string arrays and the int array share the order of relevantObjects, so
				// index i in each describes the same object.
				ret.SetStringValues(0, (from o in relevantObjects select o.Name).ToArray());
				ret.SetStringValues(1, (from o in relevantObjects select o.Tag).ToArray());
				ret.SetStringValues(2, (from o in relevantObjects select o.ValtabexSpecificProperties[ValtabexSpecificPropertyIdentifier.Property_valtabexSourceId].Value.ToString()).ToArray());
				ret.SetIntValues(0, (from o in relevantObjects select (int)o.ObjectType).ToArray());
				ret.SetBoolValue(0, true);

			}
			catch (Exception cex)
			{
				string stackMessage = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
				DebugEngine.CreateLogEntry(stackMessage + cex.Message, EventLogEntryType.Error);
				// we cannot log it anywhere
			}
			return ret;
		}

		/// <summary>
		/// Deletes every object on ServerDevice except the Device object itself. Bool slot 0 is
		/// true even when nothing was deleted; string slot 0 lists the names actually deleted.
		/// </summary>
		internal ValueWrapper clearInternalObjects(string clientLocation, string callerId)
		{
			ValueWrapper ret = new ValueWrapper { ClientLocation = clientLocation, CallerId = callerId };
			ret.SetBoolValue(0, false);
			try
			{
				if (ServerDevice == null) return ret;
				// The name, type and instance are copied into an array before deleting, so the
				// deletes don't run while ServerDevice.Objects is being enumerated.
				var allRelevantObjects = (from o in ServerDevice.Objects where o.ObjectType != BACnetObjectType.ObjectDevice select new { o.Name, o.ObjectType, o.Instance }).ToArray();
				List<string> deletedObjects = new List<string>();
				CBACnetServiceDeleteObject serv = new CBACnetServiceDeleteObject();
				foreach (var deleteItem in allRelevantObjects)
				{
					if (serv.Execute(ServerDevice.Instance, deleteItem.ObjectType, deleteItem.Instance) == 0)
					{
						deletedObjects.Add(deleteItem.Name);
					}
				}
				// The refresh and the store below run only when at least one delete succeeded.
				ret.SetBoolValue(0, true);
				ret.SetStringValues(0, deletedObjects.ToArray());
				if (deletedObjects.Count > 0)
				{
					// Storing null clears the persisted definition, except when the caller ID
					// matches the loadInternalObjects identifier.
					if (callerId != "VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine.BACnetConnector.loadInternalObjects")
					{
						this.storeInternalObjects(null);
					}
					ServerDevice.Kind = CacheItemKind.RefreshRequired;
					fetchDirect(ServerDevice);
				}

			}
			catch (Exception cex)
			{
				string stackMessage = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
				DebugEngine.CreateLogEntry(stackMessage + cex.Message, EventLogEntryType.Error);
				// we cannot log it anywhere
			}
			return ret;
		}

		#endregion
		#region AddAddressBindings
		/// <summary>
		/// Adds one device address binding per index of the parallel arrays ipAddresses, udpPorts,
		/// deviceIDs and networkNumbers, to the Device object of ServerDevice. For each index the
		/// result holds the device ID as int, the success flag as bool, and "Success" or the error
		/// code as string; an index whose parse or call throws is logged and its result values may
		/// stay unset.
		/// </summary>
		internal ValueWrapper addAddressBindings(string clientLocation, string callerId, string[] ipAddresses, int[] udpPorts, int[] deviceIDs, int[] networkNumbers)
		{
			ValueWrapper ret = new ValueWrapper { ClientLocation = clientLocation, CallerId = callerId };
			// Unlike the other operations, a missing ServerDevice returns a wrapper with no values
			// set, not even bool slot 0.
			if (ServerDevice == null) return ret;
			try
			{
				CBACnetServiceAddListElement add = new CBACnetServiceAddListElement();
				add.SetObjectIdentifierObjectType(BACnetObjectType.ObjectDevice);
				add.SetPropertyIdentifier(BACnetPropertyIdentifier.PropertyDeviceAddressBinding);
				CBACnetAddressBinding binding = add.GetListOfElements().Add().GetAddressBinding();
				CBACnetAddress adr = binding.GetAddress();
				// The service, its single list element, the binding and the address are created
				// once and overwritten on each index, so each Execute sends only the current
				// binding.
				byte[] ipAddress = new byte[6];

				List<SimpleBACnetDevice> devices = new List<SimpleBACnetDevice>();

				for (int i = 0; i < ipAddresses.Length; i++)
				{
					try
					{
						bool result;
						string[] split = ipAddresses[i].Split(new[] { '.' });
						// The 6-byte MAC is the four IPv4 octets followed by the UDP port in
						// big-endian order; for example port 47808 (0xBAC0) gives bytes 0xBA and
						// 0xC0. Fewer than four parts or an octet above 255 throws and skips this
						// index.
						ipAddress[0] = byte.Parse(split[0]);
						ipAddress[1] = byte.Parse(split[1]);
						ipAddress[2] = byte.Parse(split[2]);
						ipAddress[3] = byte.Parse(split[3]);
						ipAddress[4] = (byte)(udpPorts[i] >> 8);
						ipAddress[5] = (byte)(udpPorts[i] & 0xFF);
						add.SetDeviceID(ServerDevice.Instance);
						add.SetObjectIdentifierInstance(ServerDevice.Instance);
						binding.SetDeviceID(deviceIDs[i]);
						adr.SetNetworkNumber(networkNumbers[i]);
						adr.SetMACAddress(ipAddress, 6);
						// Execute returning 0 counts as success; only then is a SimpleBACnetDevice
						// created from the device ID, the address and no segmentation.
						result = add.Execute() == 0;
						ret.SetIntValue(i, deviceIDs[i]);
						if (result)
						{
							SimpleBACnetDevice newBacNetDevice = new SimpleBACnetDevice(
								deviceIDs[i],
								0,
								BACnetSegmentation.NoSegmentation,
								adr,
								this);
							devices.Add(newBacNetDevice);
							ret.SetBoolValue(i, true);
							ret.SetStringValue(i, "Success");
						}
						else
						{
							ret.SetBoolValue(i, false);
							ret.SetStringValue(i, add.GetError().GetErrorCode());
						}
					}
					catch (Exception ex)
					{
						string stackMessage = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
						DebugEngine.CreateLogEntry(stackMessage + ex.Message, EventLogEntryType.Error);
					}

				}
				// The devices created for successful bindings are scanned directly, without going
				// through the I-Am queue.
				if (devices.Count > 0)
				{
					// now query all devices
					scanIAmQueueDevices(devices.ToArray());

				}
			}
			catch (Exception ex)
			{
				string stackMessage = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
				DebugEngine.CreateLogEntry(stackMessage + ex.Message, EventLogEntryType.Error);
			}
			return ret;
		}
		#endregion
		#region CarrierFunctions
		/// <summary>
		/// Sets the cancel flag stored under "clientLocation::callerId"; it only changes an
		/// existing entry and never adds one, so bool slot 0 is true only when an operation with
		/// that key has a flag. Either argument empty returns false.
		/// </summary>
		internal ValueWrapper cancelOperation(string clientLocation, string callerId)
		{
			ValueWrapper ret = new ValueWrapper { CallerId = callerId };
			ret.SetBoolValue(0, false);
			try
			{
				if (!string.IsNullOrEmpty(clientLocation) && !string.IsNullOrEmpty(callerId))
				{
					lock (_CancelFlagsLock)
					{
						// For example clientLocation "c1" and callerId "op" give the key "c1::op".
						string key = $"{clientLocation}::{callerId}";
						if (_CancelFlags.ContainsKey(key))
						{
							_CancelFlags[key] = true;
							ret.SetBoolValue(0, true);
						}
					}
				}
			}
			catch (Exception ex)
			{
				string stackMessage = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
				DebugEngine.CreateLogEntry(stackMessage + ex.Message, EventLogEntryType.Error);
			}
			return ret;
		}

		/// <summary>
		/// requests that the complete underlying BACnet layer stops making progress at BACnet 
		/// level(observable via no io events in SCADAengine, no writes/reads at UDP level etc.).
		/// </summary>
		/// <returns></returns>
		internal ValueWrapper stopNetworks()
		{
			ValueWrapper ret = new ValueWrapper();
			ret.SetBoolValue(0, false);
			try
			{
				// Success means only that StopNetworks did not throw.
				_BACnetModule.StopNetworks();
				ret.SetBoolValue(0, true);
			}
			catch (Exception ex)
			{
				string stackMessage = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
				DebugEngine.CreateLogEntry(stackMessage + ex.Message, EventLogEntryType.Error);
			}
			return ret;
		}

		/// <summary>
		/// requests that the underlying BACnet layer starts making progress again.
		/// If the application behaves correctly, the networks are shut down for as little time as possible.
		/// </summary>
		/// <returns></returns>
		internal ValueWrapper startNetworks()
		{
			ValueWrapper ret = new ValueWrapper();
			ret.SetBoolValue(0, false);
			try
			{
				// Success means StartNetworks returned 0.
				ret.SetBoolValue(0, _BACnetModule.StartNetworks() == 0);
			}
			catch (Exception ex)
			{
				string stackMessage = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
				DebugEngine.CreateLogEntry(stackMessage + ex.Message, EventLogEntryType.Error);
			}
			return ret;
		}
		#endregion


		#region Async CancelFlags
		/// <summary>
		/// Cancel flags keyed by "clientLocation::callerId"; all access in this file is under
		/// _CancelFlagsLock.
		/// </summary>
		private readonly Dictionary<string, bool> _CancelFlags = new Dictionary<string, bool>();
		private readonly object _CancelFlagsLock = new object();
		#endregion
		#region chunked subscriptions
		private readonly object _UpdateSubscriptionChunkLock = new object();
		private readonly object _UpdateSubscriptionLock = new object();
		/// <summary>
		/// Chunk lists of subscription strings, each under a string key.
		/// </summary>
		private Dictionary<string, ChunkList<string>> updateSubscriptionChunks = new Dictionary<string, ChunkList<string>>();
		#endregion

		#region authentication from Web service
		/// <summary>
		/// Authentication tokens, each under a string key.
		/// </summary>
		private readonly Dictionary<string, AuthenticationToken> _AuthenticationTokens = new Dictionary<string, AuthenticationToken>();
		#endregion

		#region optimization stuff
		/// <summary>
		/// Properties looked up by string key.
		/// </summary>
		private Dictionary<string, SimpleBACnetProperty> _InternalWriteLookup = new Dictionary<string, SimpleBACnetProperty>();
		/// <summary>
		/// The default property set: object name, description, present value, COV increment, status
		/// flags, low and high limit, event state and priority array.
		/// </summary>
		private readonly BACnetPropertyIdentifier[] _DefaultPropertySet = new[] { BACnetPropertyIdentifier.PropertyObjectName, BACnetPropertyIdentifier.PropertyDescription, BACnetPropertyIdentifier.PropertyPresentValue, BACnetPropertyIdentifier.PropertyCovIncrement, BACnetPropertyIdentifier.PropertyStatusFlags, BACnetPropertyIdentifier.PropertyLowLimit, BACnetPropertyIdentifier.PropertyHighLimit, BACnetPropertyIdentifier.PropertyEventState, BACnetPropertyIdentifier.PropertyPriorityArray };
		#endregion

	}
}
