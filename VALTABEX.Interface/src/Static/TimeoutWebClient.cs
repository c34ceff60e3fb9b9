/*
 * A WebClient that applies the TimeOut value in milliseconds, 10000 by default, to each request it
 * creates.
 */
namespace VALTABEX.Interface.Static
{
    using System;
    using System.Net;

    public class TimeoutWebClient : WebClient
    {
        private Int32 _timeOut = 10000;

        public Int32 TimeOut
        {
            get { return this._timeOut; }
            set { this._timeOut = value; }
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var result = base.GetWebRequest(address);
            result.Timeout = this._timeOut;
            return result;
        }
    }
}
