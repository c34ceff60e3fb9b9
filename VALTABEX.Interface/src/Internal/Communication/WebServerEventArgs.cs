/*
 * Event data wrapping an HttpListenerRequest with a URL parameter dictionary and writable response
 * fields for handlers to fill. Request stays null with the parameterless constructor.
 */
namespace VALTABEX.Interface.Internal.Communication
{
    using System;
    using System.Collections.Generic;
    using System.Net;

    public class WebServerEventArgs : EventArgs
    {
        public readonly HttpListenerRequest Request;
        public readonly Dictionary<String, String> URLparameters = new Dictionary<String, String>();
        public String ResponseString = String.Empty;
        /// <summary>
        /// Starts as an empty array, not null.
        /// </summary>
        public Byte[] ResponseBytes = new Byte[] { };
        public readonly DateTime EventTime = DateTime.UtcNow;

        public WebServerEventArgs()
        {
        }

        public WebServerEventArgs(HttpListenerRequest Request)
        {
            this.Request = Request;
        }
    }
}
