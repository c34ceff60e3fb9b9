using System.Net;

namespace VALTABEX.Internal.Communication
{
    /// <summary>
    /// Implements the Context handler method that processes incoming
    /// messages. Created in the application
    /// </summary>
    /// <param name="context"></param>
    /// <returns></returns>
    public delegate byte[] ContextHandlerMethod(HttpListenerContext context); 
}
