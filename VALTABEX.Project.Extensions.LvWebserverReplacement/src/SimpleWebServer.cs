/*
 * Serves HTTP requests through an HttpListener bound to one prefix built from the port and the
 * virtual path. Start opens the listener and puts the accept loop on a thread-pool thread. Each
 * accepted request goes to its own pool work item, which sets no-cache headers, asks the supplied
 * handler for the body and writes it out. Stop ends the listener, which makes the blocked accept
 * throw and the loop exit.
 */
namespace VALTABEX.Project.Extensions.LvWebserverReplacement
{
    #region Using

    using System.Net;
    using System;
    using System.Threading;

    #endregion Using

    internal class SimpleWebServer
    {
        #region Private Fields

        private readonly Func<HttpListenerContext, byte[]> _ContextHandler;

        private readonly HttpListener _Listener = new HttpListener();

        #endregion Private Fields

        #region Construction

        public SimpleWebServer(int port, string virtualPath, Func<HttpListenerContext, byte[]> contextHandler)
        {
            // These limits apply to the whole process and are set on every construction. Setting
            // the maximum first lets the minimum of 50 worker threads equal it, so up to 50
            // requests start without waiting for the pool to add threads.
            ThreadPool.SetMaxThreads(50, 1000);
            ThreadPool.SetMinThreads(50, 50);

            var listenerPrefix = string.Empty;
            // The listener prefix must have no leading slash after the port, so one is stripped.
            // HttpListener requires a trailing slash, so one is added where the path lacks it.
            if (string.IsNullOrEmpty(virtualPath) || "/".Equals(virtualPath))
            {
                listenerPrefix = string.Format("http://+:{0}/", port, virtualPath);
            }
            else if (virtualPath.StartsWith("/"))
            {
                virtualPath = virtualPath.Remove(0, 1);
                listenerPrefix = string.Format("http://+:{0}/{1}", port, virtualPath);
            }
            else
            {
                listenerPrefix = string.Format("http://+:{0}/{1}", port, virtualPath);
            }
            if (!listenerPrefix.EndsWith("/"))
            {
                listenerPrefix += "/";
            }

            // HttpListener does the matching, so requests outside this prefix never reach the
            // handler.
            _Listener.Prefixes.Add(listenerPrefix);
            _ContextHandler = contextHandler;
        }

        #endregion Construction

        #region Methods

        private void OnProcessRequest(object listenerContext)
        {
            try
            {
                var context = (HttpListenerContext) listenerContext;

                // Status 200 is set before the handler runs, so the handler can still replace it
                // with 404 or 301.
                context.Response.StatusCode = 200;
                // A past expiry date together with the no-cache headers keeps browsers from
                // reusing an old snapshot.
                context.Response.Headers[HttpResponseHeader.Expires] = "Sat, 1 Jan 2005 00:00:00 GMT";
                context.Response.Headers[HttpResponseHeader.CacheControl] = "no-cache, must-revalidate";
                context.Response.Headers[HttpResponseHeader.Pragma] = "no-cache";

                var responseData = _ContextHandler(context);
                // The content length has to be set before the first write to the output stream.
                context.Response.ContentLength64 = responseData.Length;
                using (var outputStream = context.Response.OutputStream)
                {
                    outputStream.Write(responseData, 0, responseData.Length);
                    // Closing the stream sends the response. Any exception, including one from the
                    // handler, is caught and ignored, so the client may see a dropped connection.
                    outputStream.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Starts the listener, so a failure throws to the caller, then serves on a pool thread.
        /// </summary>
        public void Start()
        {
            _Listener.Start();
            // The accept loop holds one pool worker thread for the whole lifetime of the listener.
            ThreadPool.QueueUserWorkItem(Listen);
        }

        private void Listen(Object state)
        {
            while (true)
            {
                try
                {
                    // GetContext blocks until a request arrives. Handing the request to another
                    // work item lets the loop accept the next one at once.
                    var context = _Listener.GetContext();
                    ThreadPool.QueueUserWorkItem(OnProcessRequest, context);
                }
                catch (HttpListenerException)
                {
                    // this will occur when listener gets stopped
                    break;
                }
                catch (InvalidOperationException)
                {
                    // this will occur when listener gets stopped
                    break;
                }
                catch (ThreadAbortException)
                {
                    // Cancelling the abort lets the thread leave the loop normally and go back to
                    // the pool.
                    Thread.ResetAbort();
                    break;
                }
            }
        }

        public void Stop()
        {
            try
            {
                // Stopping makes the blocked GetContext throw, which ends Listen. Errors are
                // ignored, so this method does not throw.
                _Listener.Stop();
            }
            catch (Exception)
            {
            }
        }

        public static string GetMimeTypeFromResourceName(string resourceName)
        {
            // The extension keeps its leading dot and the match is case-sensitive, so ".PNG" or a
            // name with no extension gives "application/unknown".
            switch (System.IO.Path.GetExtension(resourceName))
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

                default:
                    return "application/unknown";
            }
        }

        #endregion Methods
    }
}
