using System;
using System.Collections.Generic;
using System.Linq;
using VALTABEX.Interface.Internal.Communication;

namespace VALTABEX.Internal.Communication
{
    /// <summary>
    /// The clients registered at a ServiceStub, keyed by "location:client ID".
    /// </summary>
    public class MSMQClientCollection : Dictionary<string, IMSMQClient>, IMSMQClientCollection
    {
        private double _MessageTimeout = 600.0;

        public double MessageTimeout
        {
            get { return _MessageTimeout; }
            set
            {
                _MessageTimeout = value;
                foreach (IMSMQClient Client in Values.ToArray())
                    Client.MessageTimeout = value;
            }
        }

        /// <summary>
        /// One entry per client: "location|client ID|last beacon|beacon count".
        /// </summary>
        public string[] ClientsInfo
        {
            get
            {
                return this.ToArray().Select(Client =>
                {
                    int Separator = Client.Key.IndexOf(':');
                    return Client.Key.Substring(0, Separator) + "|" + Client.Key.Substring(Separator + 1) + "|"
                        + Client.Value.LastBeacon.ToString() + "|" + Client.Value.BeaconCount.ToString();
                }).ToArray();
            }
        }

        /// <summary>
        /// Sends the command to every client; false when a send failed.
        /// </summary>
        public bool Broadcast(IServiceCommand Command)
        {
            Command.IsBroadcasted = true;
            bool Result = true;
            foreach (IMSMQClient Client in Values.ToArray())
                Result &= !string.IsNullOrEmpty(Client.SendMessage(Command));
            return Result;
        }

        /// <summary>
        /// Sends the command to the client with the given key; false when there is none.
        /// </summary>
        public bool RespondSingle(string ClientKey, IServiceCommand Command)
        {
            IMSMQClient Client;
            return TryGetValue(ClientKey, out Client) && !string.IsNullOrEmpty(Client.SendMessage(Command));
        }
    }
}
