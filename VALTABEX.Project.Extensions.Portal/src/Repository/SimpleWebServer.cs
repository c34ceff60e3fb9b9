/*
 * Runs an HttpListener-based HTTP server whose Start method blocks in a loop, accepting requests
 * and queuing each context to the thread pool. There, OnProcessRequest passes the context to the
 * handler delegate given to the constructor. Start, Stop and IsListening share the one listener
 * field, and Stop ends the accept loop because the pending GetContext then throws. Static helpers
 * test whether a port can be bound and map file extensions to MIME types.
 */
using System;
using System.Linq;
using System.Net;
using System.IO;
using System.Threading;
using VALTABEX.Interface.Static;
using System.Diagnostics;
using System.Reflection;

namespace VALTABEX.Repository
{
    public class SimpleWebServer
    {
        public bool IsListening
        {
            get
            {
                if (_Listener == null)
                    return false;
                else
                    return _Listener.IsListening;
            }
        }

        HttpListener _Listener = new HttpListener();
        private ContextHandlerMethod _ContextHandler;

        /// <param name="port">Port and protocol to use.</param>
        /// <param name="virtualPath">Virtual path to serve content from</param>
        public SimpleWebServer(int port, string virtualPath,
                    ContextHandlerMethod contextHandler)
        {
            // Set reasonable limits
            ThreadPool.SetMaxThreads(50, 1000);
            // ThreadPool settings are process-wide, so these limits apply to every pool user in
            // the process, not just this server.
            ThreadPool.SetMinThreads(50, 50);

            _Listener.Prefixes.Add(string.Format("http{0}://+:{1}{2}",
                         port == 443 ? "s" : "",
                         port,
                         virtualPath));
            
            _ContextHandler = contextHandler;
            this.UseCompression = true;
        }

        public bool UseCompression
        {
            get; set;
        }

        void OnProcessRequest(object listenerContext)
        {
            try
            {

                HttpListenerContext context = listenerContext as HttpListenerContext;
                // The handler writes the response body to the output stream and reports success; a
                // false result becomes a 500 status.
                bool result = _ContextHandler(context, context.Response.OutputStream);

                if (!result)
                {
                    context.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
                }
            }
            catch (System.Exception e)
            {
                // GetCurrentMethod yields OnProcessRequest here, so the log entry names this
                // method followed by the exception message.
                string msg = System.Reflection.MethodBase.GetCurrentMethod().Name +
                           ":\r\n" + e.Message;                                  
                DebugEngine.CreateLogEntry(msg, EventLogEntryType.Error);
                // Setting the status or closing can itself throw when the response is already
                // closed or sent, so such errors are swallowed.
                try
                {
                    // End the response with an error status, so the client is not left waiting
                    ((HttpListenerContext)listenerContext).Response.StatusCode = (int)HttpStatusCode.InternalServerError;
                    ((HttpListenerContext)listenerContext).Response.Close();
                }
                catch (System.Exception) { }
            }
        }

        /// <summary>
        /// Blocks the calling thread until the listener stops; the unused state parameter lets it
        /// be passed as a ThreadPool or ParameterizedThreadStart callback.
        /// </summary>
        public void Start(object state)
        {
            try
            {
                _Listener.Start();
            }
            catch (System.Exception ex)
            {
                // A failed start is only logged; GetContext on an unstarted listener then throws
                // InvalidOperationException, so the loop exits at once.
                string msg = System.Reflection.MethodBase.GetCurrentMethod().Name +
                         ":\r\n" + ex.Message;
                DebugEngine.CreateLogEntry(msg, EventLogEntryType.Error);
            }

            while (true)
            {
                try
                {
                    HttpListenerContext listenerContext = _Listener.GetContext();
                    // Queuing keeps the accept loop free, so a slow handler doesn't hold up later
                    // requests.
                    ThreadPool.QueueUserWorkItem(OnProcessRequest, listenerContext);
                }
                catch (HttpListenerException)
                {
                    // this means this listener was stopped so we just ignore it and quit
                    break;
                }
                catch (System.InvalidOperationException)
                {
                    // this means this listener was stopped so we just ignore it and quit
                    break;
                }
                catch (System.Threading.ThreadAbortException)
                {
                    // ResetAbort cancels the abort, so the method returns normally instead of the
                    // exception being rethrown at the end of the catch.
                    System.Threading.Thread.ResetAbort();
                    break;
                }
            }
        }


        public void Stop()
        {
            try
            {
                _Listener.Stop();
            }
            catch (System.Exception ex)
            {
                string msg = System.Reflection.MethodBase.GetCurrentMethod().Name +
                               ":\r\n" + ex.Message;

                DebugEngine.CreateLogEntry(msg, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Tells whether a listener can be started on the port, by starting one there and
        /// stopping it again.
        /// </summary>
        public static bool HttpListenerPortAvailable(int port)
        {
            HttpListener listener = new HttpListener();
            try
            {
                // Uses the same scheme rule as the constructor but with the root path; Start
                // throws if the port is taken or binding is not permitted, which yields false.
                listener.Prefixes.Add(string.Format("http{0}://+:{1}/", port == 443 ? "s" : "", port));
                listener.Start();
                listener.Stop();
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
            finally
            {
                // Runs after either return, releasing the probe listener so the port is free
                // again.
                listener.Close();
            }
        }

        /// <summary>
        /// Returns a mime type string based on resource extension.
        /// </summary>
        public static string GetMimeTypeFromResourceName(string resourceName)
        {
            try
            {
                string extension = Path.GetExtension(resourceName);
                // The match is case-sensitive: "Index.HTML" yields ".HTML", which matches no case
                // and falls through to application/unknown, as do a null name and a name without
                // an extension.
                switch (extension)
                {
                    case ".html":
                    case ".htm":
                        return "text/html";
                    case ".js":
                        return "text/javascript";
                    case ".css":
                        return "text/css";
                    case ".png":
                        return "image/png";
                    case ".gif":
                        return "image/gif";
                    case ".wav":
                        return "audio/x-wav";
                    case ".json":
                        return "application/json";
                    case ".exe":
                        return "application/octet-stream";
                    case ".pdf":
                        return "application/pdf";
                    case ".mf":
                    case ".appcache":
                        return "text/cache-manifest"; // Cache manifests for HTML 5 Offline storage
                    case ".rar":
                        return "application/octet-stream";
                    case ".zip":
                        return "application/octet-stream";
                }
            }
            catch (System.Exception ex)
            {
                // Any exception from the extension lookup is logged, and the fallback type below
                // is returned.
                string msg = System.Reflection.MethodBase.GetCurrentMethod().Name + ":\r\n" + ex.Message;
                DebugEngine.CreateLogEntry(msg, EventLogEntryType.Error);
            }
            return "application/unknown";
        }
    }
}
