// https://stackoverflow.com/questions/437750/changing-the-http-request-timeout-on-a-webclient-object
using System;
using System.Net;


namespace VALTABEX.Project.Extensions.Connectivity.DAE
{
    public class TimeoutWebClient : WebClient
    {
        /// <summary>
        /// Timeout in milliseconds, applied to every request this client creates; the default is
        /// 10000, which is 10 seconds.
        /// </summary>
        public int TimeOut
        {
            get
            {
                return _timeOut;
            }
            set
            {
                _timeOut = value;
            }
        }

        int _timeOut = 10000; //10 seconds timeout by default

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            // Set on each request as WebClient creates it, so changing TimeOut affects only later
            // requests.
            request.Timeout = this._timeOut;
            return request;
        }
    }
}
