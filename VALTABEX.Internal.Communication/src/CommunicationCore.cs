using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.Serialization;
using VALTABEX.Interface.Internal.Communication;

namespace VALTABEX.Internal.Communication
{
    /// <summary>
    /// Base of the communication classes: their identity, its serialization and the choice of
    /// the local address they advertise.
    /// </summary>
    [Serializable()]
    public abstract class CommunicationCore : ICommunicationCore, ISerializable
    {
        protected string _ID = Guid.NewGuid().ToString();

        protected CommunicationCore()
        {
        }

        protected CommunicationCore(SerializationInfo FieldData, StreamingContext Context)
        {
            _ID = FieldData.GetString("_ID");
        }

        public string ID
        {
            get { return _ID; }
        }

        public void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
        {
            FieldData.AddValue("_ID", _ID);
        }

        /// <summary>
        /// Returns the first local IPv4 address that starts with PreferredLocalIP (e.g. "192.168"
        /// or "127.0.0.1"); without a match, the first one that is not a loopback address, and the
        /// loopback address when there is no other.
        /// </summary>
        protected static string GetLocalIP(string PreferredLocalIP)
        {
            string[] Addresses = NetworkInterface.GetAllNetworkInterfaces()
                .Where(Interface => Interface.OperationalStatus == OperationalStatus.Up || Interface.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                .SelectMany(Interface => Interface.GetIPProperties().UnicastAddresses)
                .Select(Unicast => Unicast.Address)
                .Where(Address => Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(Address => Address.ToString()).ToArray();
            return Addresses.FirstOrDefault(Address => !string.IsNullOrEmpty(PreferredLocalIP) && Address.StartsWith(PreferredLocalIP))
                ?? Addresses.FirstOrDefault(Address => !IPAddress.IsLoopback(IPAddress.Parse(Address)))
                ?? IPAddress.Loopback.ToString();
        }
    }
}
