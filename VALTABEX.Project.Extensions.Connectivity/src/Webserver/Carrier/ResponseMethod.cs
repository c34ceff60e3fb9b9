/*
 * Serializable reply to a method call, echoing its name and parameters and carrying the returned
 * value in Result.
 */
using System;

namespace VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier
{
    [Serializable]
    public class ResponseMethod
    {
        public string Name { get; set; }
        public object[] Parameters { get; set; }
        public object Result { get; set; }

        public ResponseMethod()
        { }
    }
}
