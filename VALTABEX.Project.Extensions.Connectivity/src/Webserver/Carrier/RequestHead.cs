/*
 * Serializable request header holding a session ID and a numeric state, both settable after
 * parameterless construction.
 */
using System;

namespace VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier
{
    [Serializable]
    public class RequestHead
    {
        public string SessionID { get; set; }
        public int State { get; set; }

        public RequestHead()
        { }
    }
}
