/*
 * Serializable description of a requested call: a method name plus its untyped parameter array.
 */
using System;

namespace VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier
{
    [Serializable]
    public class RequestMethod
    {
        public string Name { get; set; }
        public object[] Parameters { get; set; }

        public RequestMethod()
        { }
    }
}
