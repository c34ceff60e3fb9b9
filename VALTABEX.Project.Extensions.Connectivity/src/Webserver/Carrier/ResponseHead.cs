/*
 * Serializable response header mirroring the request header, with a session ID and a numeric
 * state.
 */
using System;

namespace VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier
{
    [Serializable]
    public class ResponseHead
    {
        public string SessionID { get; set; }
        public int State { get; set; }

        public ResponseHead()
        { }
    }
}
