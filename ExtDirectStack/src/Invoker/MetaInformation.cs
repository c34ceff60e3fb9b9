/*
 * Carries the session object and HTTP listener context of a call together.
 */
using System.Net;

namespace ExtDirectStack.Invoker
{
    public class MetaInformation
    {
        public Session2 Session { get; set; }
        public HttpListenerContext Context { get; set; }
    }
}
