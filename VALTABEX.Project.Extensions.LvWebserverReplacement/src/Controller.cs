namespace VALTABEX.Project.Extensions.LvWebserverReplacement
{
    #region Using

    using System;
    using System.IO;
    using System.Net;
    using System.Threading;
    using System.Web;

    #endregion Using

    /// <summary>
    /// Owns one SimpleWebServer and turns its requests into file reads or snapshot callbacks. Start
    /// and Stop report failure through their return value instead of throwing.
    /// </summary>
    internal class Controller : ILvWebServerReplacement
    {
        #region Private Fields

        private PictureRequest _OnPictureRequest;
        private SimpleWebServer _WebServer;
        private bool _IsStarted;

        #endregion Private Fields

        #region Events

        /// <summary>
        /// raised for every snapshot request, the subscriber delivers the picture data
        /// </summary>
        public event PictureRequest OnPictureRequest
        {
            // Lock-free add: retry until no other thread swapped the delegate between the read and
            // the CompareExchange, so concurrent subscriptions are never lost.
            add
            {
                PictureRequest pictureRequest = _OnPictureRequest;
                PictureRequest previousRequest;
                do
                {
                    previousRequest = pictureRequest;
                    PictureRequest combinedRequest =
                        (PictureRequest) Delegate.Combine(previousRequest, value);
                    pictureRequest =
                        Interlocked.CompareExchange(ref _OnPictureRequest, combinedRequest,
                            previousRequest);
                } while (pictureRequest != previousRequest);
            }

            // Same compare-and-retry loop as add. Removing a handler that was never added leaves
            // the delegate unchanged and ends after one pass.
            remove
            {
                PictureRequest pictureRequest = _OnPictureRequest;
                PictureRequest previousRequest;
                do
                {
                    previousRequest = pictureRequest;
                    PictureRequest remainingRequest = (PictureRequest) Delegate.Remove(previousRequest, value);
                    pictureRequest =
                        Interlocked.CompareExchange(ref _OnPictureRequest, remainingRequest,
                            previousRequest);
                } while (pictureRequest != previousRequest);
            }
        }

        #endregion Events

        #region Public Properties

        /// <summary>
        /// listing port the lv web server is serving on
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// vpath which the lv web server serves on every request under that path
        /// physically the request is resolved linked to localResourcePath
        /// </summary>
        public string VirtualPath { get; set; }

        /// <summary>
        /// physical path to resources
        /// </summary>
        public string LocalResourcePath { get; set; }

        /// <summary>
        /// the web servers default file
        /// </summary>
        public string DefaultFile { get; set; }

        #endregion Public Properties

        #region Construction

        public Controller()
        {
            Port = 80;
            VirtualPath = string.Empty;
            LocalResourcePath = string.Empty;
            DefaultFile = string.Empty;
        }

        #endregion Construction

        #region Methods

        /// <summary>
        /// The server is built only on the first call, so port and virtual path passed to later
        /// calls update the properties but not the listener prefix.
        /// </summary>
        public bool Start(string resourcePath, string defaultFile, int port, string virtualPath)
        {
            LocalResourcePath = resourcePath;
            DefaultFile = defaultFile;
            Port = port;
            VirtualPath = virtualPath;

            var returnValue = true;
            try
            {
                if (_WebServer == null)
                {
                    _WebServer = new SimpleWebServer(Port, VirtualPath, OnHandleResourceRequest);
                }
                _WebServer.Start();
            }
            catch
            {
                returnValue = false;
            }

            _IsStarted = returnValue;

            return returnValue;
        }

        /// <summary>
        /// Throws inside the try when Start was never called, because _WebServer is null, and then
        /// returns false. IsStarted is cleared either way.
        /// </summary>
        public bool Stop()
        {
            var returnValue = true;
            try
            {
                _WebServer.Stop();
            }
            catch (Exception)
            {
                returnValue = false;
            }
            _IsStarted = false;
            return returnValue;
        }

        /// <summary>
        /// Takes the first query parameter as the picture name, e.g. "/x/.snap?vi.png&amp;a=1"
        /// gives "vi.png". With no '?' it answers 404 and an empty body.
        /// </summary>
        private byte[] HandleSnapPluginRequest(HttpListenerContext context)
        {
            var param = HttpUtility.UrlDecode(context.Request.RawUrl, System.Text.Encoding.UTF8).Split('?');

            if (param.Length <= 1)
            {
                context.Response.StatusCode = (int) HttpStatusCode.NotFound;
                return new byte[0];
            }

            var queryString = param[1];
            var paramPart = queryString.Split('&');

            // With no subscriber the status stays 200 and the body is a plain error text.
            if (_OnPictureRequest != null)
            {
                var mimeType = "";
                var pictureData = _OnPictureRequest(paramPart[0], out mimeType);
                context.Response.ContentType = mimeType;

                // Antwort basteln
                return pictureData;
            }

            var responseString = "unknown error";
            return System.Text.Encoding.UTF8.GetBytes(responseString);
        }

        /// <summary>
        /// A decoded URL shorter than VirtualPath is replaced by VirtualPath so the Substring below
        /// cannot run past the end. That yields an empty name, which redirects.
        /// </summary>
        private byte[] OnHandleResourceRequest(HttpListenerContext context)
        {
            var resourceName = HttpUtility.UrlDecode(context.Request.RawUrl, System.Text.Encoding.UTF8);
            resourceName = (resourceName.Length < VirtualPath.Length ? VirtualPath : resourceName).Substring(VirtualPath.Length);

            // hack labview uses snap plugin!
            if (HttpUtility.UrlDecode(context.Request.RawUrl, System.Text.Encoding.UTF8).Contains("/.snap?"))
            {
                return HandleSnapPluginRequest(context);
            }

            // An empty remainder means the bare virtual path, e.g. "/lv" redirects to "/lv/" +
            // DefaultFile.
            if (string.IsNullOrEmpty(resourceName))
            {
                context.Response.StatusCode = (int) HttpStatusCode.MovedPermanently;
                context.Response.Headers[HttpResponseHeader.Location] = VirtualPath.TrimEnd('/') + "/" + DefaultFile;
                return new byte[] {};
            }

            if (resourceName == "/" && !string.IsNullOrEmpty(DefaultFile))
            {
                resourceName = "/" + DefaultFile;
            }
            else if (resourceName.Contains("?"))
            {
                resourceName = resourceName.Split('?')[0];
            }

            var responseData =
                System.Text.Encoding.UTF8.GetBytes(
                    "<html><head><title>File not Found</title></head><body><h3>File not found</h3></body></html>");
            context.Response.ContentType = "text/html";

            try
            {
                // Both paths are normalised by GetFullPath so the StartsWith test rejects names
                // that climb out of the folder with "..". A missing or rejected file keeps the
                // not-found page with status 404.
                var rootPath = Path.GetFullPath(LocalResourcePath + "\\");
                var filePath = Path.GetFullPath(LocalResourcePath + "\\" + resourceName.Replace("/", "\\"));
                var fileInfo = new FileInfo(filePath);
                if (fileInfo.Exists && filePath.StartsWith(rootPath, StringComparison.OrdinalIgnoreCase))
                {
                    var fileReader = new BinaryReader(File.OpenRead(filePath), System.Text.Encoding.Default);
                    try
                    {
                        // The cast to int limits reads to files under 2 GB.
                        responseData = fileReader.ReadBytes((int) fileInfo.Length);
                        context.Response.ContentType = SimpleWebServer.GetMimeTypeFromResourceName(resourceName);
                        fileReader.Close();
                    }
                    finally
                    {
                        if (fileReader != null)
                        {
                            fileReader.Dispose();
                        }
                    }
                }
                else
                {
                    context.Response.StatusCode = (int) HttpStatusCode.NotFound;
                }
            }
            catch (Exception)
            {
                context.Response.StatusCode = (int) HttpStatusCode.NotFound;
            }

            return responseData;
        }

        #endregion Methods

        #region Public Properties

        /// <summary>
        /// if started true else false
        /// </summary>
        public bool IsStarted
        {
            get { return _IsStarted; }
        }

        #endregion Public Properties
    }
}
