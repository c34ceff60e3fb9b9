// Stand-in for the BACnet stack BACnAPI: the driver with its local device, its IP port and its
// registration. The registration is the vendor's licence; this stand-in has no licence data and
// answers "not registered" in every case.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace com.scadaengine.bacnet
{
	public class CBACnetDriver
	{
		private readonly CBACnetLocalDevice _LocalDevice = new CBACnetLocalDevice();
		private readonly CPorts _Ports = new CPorts();
		private readonly CBACnetRegistration _Registration = new CBACnetRegistration();
		private string _LastError = string.Empty;

		public CBACnetLocalDevice GetLocalDevice() { return _LocalDevice; }
		public CPorts GetPorts() { return _Ports; }
		public CBACnetRegistration GetRegistration() { return _Registration; }
		public string GetLastError() { return _LastError; }

		/// <summary>
		/// Gives a property of an object type a data type of the vendor's own.
		/// </summary>
		public bool SetProprietaryDataType(int VendorId, BACnetObjectType ObjectType, BACnetPropertyIdentifier PropertyIdentifier, BACnetApplicationTagNumber DataType)
		{
			ASN1.SetProprietaryDataType(ObjectType, PropertyIdentifier, DataType);
			return true;
		}

		/// <summary>
		/// Attaches the local device to the network on the first IP port; 0 on success.
		/// </summary>
		public int Start(BACnetDeviceStatus Status)
		{
			CPortIP Port = _Ports.First;
			if (Port == null)
			{
				_LastError = "No port configured";
				return (int)BACnetErrorCode.ERR_FAILED;
			}
			return Network.Start(this, _LocalDevice, Port, Status, out _LastError);
		}

		public void Stop()
		{
			Network.Stop(this);
		}

		public void StopNetworks()
		{
			Network.SetRunning(this, false);
		}

		public int StartNetworks()
		{
			return Network.SetRunning(this, true);
		}
	}

	public class CBACnetObjectContainer
	{
		protected int _Instance;

		public int GetInstance() { return _Instance; }
	}

	/// <summary>
	/// The device of this stack: its instance and the texts of its device object.
	/// </summary>
	public class CBACnetLocalDevice : CBACnetObjectContainer
	{
		internal readonly Dictionary<BACnetPropertyIdentifier, CBACnetCharacterString> Strings = new Dictionary<BACnetPropertyIdentifier, CBACnetCharacterString>
		{
			{ BACnetPropertyIdentifier.Property_objectName, new CBACnetCharacterString() },
			{ BACnetPropertyIdentifier.Property_vendorName, new CBACnetCharacterString() },
			{ BACnetPropertyIdentifier.Property_modelName, new CBACnetCharacterString() },
			{ BACnetPropertyIdentifier.Property_applicationSoftwareVersion, new CBACnetCharacterString() }
		};

		public void SetDeviceID(int Instance) { _Instance = Instance; }
		public CBACnetCharacterString GetObjectName() { return Strings[BACnetPropertyIdentifier.Property_objectName]; }
		public CBACnetCharacterString GetVendorName() { return Strings[BACnetPropertyIdentifier.Property_vendorName]; }
		public CBACnetCharacterString GetModelName() { return Strings[BACnetPropertyIdentifier.Property_modelName]; }
		public CBACnetCharacterString GetApplicationSoftwareVersion() { return Strings[BACnetPropertyIdentifier.Property_applicationSoftwareVersion]; }
	}

	public class CPorts
	{
		private readonly List<CPort> _Ports = new List<CPort>();

		internal CPortIP First { get { return _Ports.Select(Port => Port.GetIP()).FirstOrDefault(); } }

		public CPort Add()
		{
			CPort Port = new CPort();
			_Ports.Add(Port);
			return Port;
		}
	}

	public class CPort
	{
		private readonly CPortIP _IP = new CPortIP();

		public CPortIP GetIP() { return _IP; }
	}

	/// <summary>
	/// A BACnet/IP port: address, mask, UDP port and the BBMDs it registers with.
	/// </summary>
	public class CPortIP
	{
		private string _IPAddress = "127.0.0.1";
		private string _SubnetMask = "255.255.255.0";
		private int _UDPPort = 47808;
		private int _NetworkNumber;
		private string[] _BBMDAddresses = new string[0];
		private int[] _BBMDUDPPorts = new int[0];
		private int _BBMDMaxForeignDevices;

		internal string EndPoint { get { return _IPAddress + ":" + _UDPPort.ToString(CultureInfo.InvariantCulture); } }
		internal int NetworkNumber { get { return _NetworkNumber; } }

		public void SetNetworkNumber(int Value) { _NetworkNumber = Value; }
		public void SetIPAddress(string Value) { _IPAddress = Value; }
		public void SetSubnetMask(string Value) { _SubnetMask = Value; }
		public void SetUDPPort(int Value) { _UDPPort = Value; }
		public void SetBBMDQty(int Value)
		{
			Array.Resize(ref _BBMDAddresses, Value);
			Array.Resize(ref _BBMDUDPPorts, Value);
		}
		public void SetBBMDAddress(string Value, int Index) { _BBMDAddresses[Index] = Value; }
		public void SetBBMDUDPPort(int Value, int Index) { _BBMDUDPPorts[Index] = Value; }
		public void SetBBMDMaxForeignDevices(int Value) { _BBMDMaxForeignDevices = Value; }
	}

	/// <summary>
	/// The registration of the stack. No code is accepted: the stack stays unregistered and is
	/// no evaluation either.
	/// </summary>
	public class CBACnetRegistration
	{
		private string _SecurityFileName = string.Empty;

		public void SetSecurityFileName(string FileName) { _SecurityFileName = FileName; }
		public int Register(string Code) { return (int)BACnetErrorCode.ERR_FAILED; }
		public bool IsRegistered() { return false; }
		public bool IsEvaluation() { return false; }
		public int GetDaysLeft() { return 0; }
		public string GetSerialNumber() { return string.Empty; }
		public string GetEvaluationSerialNumber() { return string.Empty; }
	}

	/// <summary>
	/// Request codes that identify this machine to the vendor, for an evaluation or a full
	/// registration.
	/// </summary>
	public class CRegistrationCodeGenerator
	{
		private static string Code(string Kind)
		{
			using (SHA256 Hash = SHA256.Create())
			{
				byte[] Bytes = Hash.ComputeHash(Encoding.UTF8.GetBytes(Kind + "|" + Environment.MachineName));
				return string.Join("-", Enumerable.Range(0, 4).Select(Group => BitConverter.ToString(Bytes, Group * 4, 4).Replace("-", string.Empty)));
			}
		}

		public string GetEvaluationSerialCode() { return Code("evaluation"); }
		public string GetSerialCode() { return Code("full"); }
	}
}
