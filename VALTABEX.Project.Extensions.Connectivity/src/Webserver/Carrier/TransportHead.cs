/*
 * Serializable transport header whose parameterless constructor fills in defaults that the
 * settable properties can override.
 */
using System;

namespace VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier
{
    [Serializable]
    public class TransportHead
    {
        public TransportHead()
        {
            // Each new instance gets a fresh random GUID string as its session ID, with status 200
            // and empty information.
            SessionID = Guid.NewGuid().ToString();
            Status = 200;
            Information = String.Empty;
        }
        public string SessionID { get; set; }
        public int Status { get; set; }
        public string Information { get; set; }
    }
}
