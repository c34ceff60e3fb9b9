/*
 * Handler signature taking an HttpListenerContext and output stream, returning bool.
 */
namespace VALTABEX.Repository
    {

    public delegate bool ContextHandlerMethod(System.Net.HttpListenerContext context, System.IO.Stream outputStream);
    }
