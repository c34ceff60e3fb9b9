using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Runtime.Serialization;
using System.Threading;
using VALTABEX.Interface.Internal.Communication;
using VALTABEX.Interface.Static;


namespace VALTABEX.Internal.Communication
{
	#region "WebServer"


    /// <summary>
    /// <para> This parent can be used internally whenever inbound http requests should be supported. </para>
    /// <para> The WebServer provides a universal HTTP based communication mechanism used in several parts of B-CON's hive communication. </para>
    /// </summary>
    [Serializable]
	public class WebServer : CommunicationCore, IWebServer
	{

        #region "Events"

        public event WebServerEvent OnRequestReceived;
        #endregion "Events"


		#region "Method calls"

        public void RaiseOnRequestReceived(WebServerEventArgs e)
        {
            try
            {
                // Publish "OnRequestReceived" event, if anyone is listening
                if (OnRequestReceived != null) OnRequestReceived(this, e);
            }
            catch (Exception ex)
            {
                Debug.WriteLine("### " + DateTime.Now + ": RaiseOnRequestReceived: " + ex.Message);
            }
        }

        #endregion "Method calls"

        #region "Owned Http machinery"

        /// <summary>
        /// Static, so the value is shared by all WebServer instances.
        /// </summary>
        public static int OwnedHttpSysApplications { get; set; }

        #endregion "Owned Http machinery"

        #region "Http server machinery"

        private HttpListener _Listener = new HttpListener();

        private List<string> _URIprefixes = new List<string>();

        #endregion "Http server machinery"

		#region "Wrap-up/clean-up"
        public WebServer()
            : base()
        {
            // We have control over the thread pool
            ThreadPool.SetMaxThreads(50, 1000);
            // These limits apply to the whole process's thread pool, not just this server; every
            // WebServer instance sets them again. With 50 minimum workers, bursts of requests get
            // threads without the pool's slow ramp-up.
            ThreadPool.SetMinThreads(50, 50);
        }
 

		//! <summary>
		//! Constructor to be called during deserialization.
		//! </summary>
        internal WebServer(SerializationInfo FieldData, StreamingContext Context)
			: base(FieldData, Context)
		{
            try
            {
                // We have control over the thread pool
                ThreadPool.SetMaxThreads(50, 1000);
                ThreadPool.SetMinThreads(50, 50);
            }
			catch(Exception e)
			{
				DebugEngine.CreateLogEntry( "Error while deserializing object of type " + this.GetType().FullName + ", .NET exception raised: " + e.Message, System.Diagnostics.EventLogEntryType.Warning );
			}
		}
			
		//! <summary>
		//! <para> Serializes the entire object. </para>
		//! <para> This method is used by specialized serializers. </para>
		//! </summary>
        public new void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
		{
            base.GetObjectData(FieldData, Context);
		}

        #endregion "Wrap-up/clean-up"

        #region "Handle client requests"

        /// <summary>
        ///   Process a client request.
        ///   Writes the string or the raw data supplied by the
        ///   request handlers as the response.
        /// </summary>
        private void ProcessRequest(Object ListenerContext)
        {
            try
            {
                HttpListenerContext RawContext = (HttpListenerContext)ListenerContext;

                // Create default response 
                byte[] Buffer = new Byte[0];
                // The reply stays 400 with an empty body when there is no subscriber or when the
                // handlers leave both ResponseBytes and ResponseString empty.
                RawContext.Response.StatusCode = 400; // Bad request response as the default response
                RawContext.Response.ContentType = "text/html";
                if(this.OnRequestReceived != null)
                {
                    WebServerEventArgs Parameters = new WebServerEventArgs(RawContext.Request);
                    // Invoked directly rather than through RaiseOnRequestReceived, so an exception
                    // from a handler skips writing the response and is answered by the outer
                    // catch.
                    this.OnRequestReceived(this, Parameters);
                    // Bytes take precedence over the string; when both are set, ResponseString is
                    // used as the content type, not as the body.
                    if(Parameters.ResponseBytes.Length > 0)
                    {
                        RawContext.Response.StatusCode = 200;
                        Buffer = Parameters.ResponseBytes;
                        if(Parameters.ResponseString != String.Empty) { RawContext.Response.ContentType = Parameters.ResponseString; }
                    }
                    else if(Parameters.ResponseString != String.Empty)
                    {
                        // A string containing "<html" keeps the text/html default; any other
                        // string is sent as text/plain.
                        if(!Parameters.ResponseString.Contains("<html"))
                        {
                            RawContext.Response.ContentType = "text/plain";
                            // A reply starting with "{" is treated as JSON, and the three headers
                            // stop browsers and proxies from caching it.
                            if(Parameters.ResponseString.StartsWith("{"))
                            {
                                // No caching for device JSON
                                RawContext.Response.Headers.Add("Expires", "Sat, 1 Jan 2005 00:00:00 GMT");
                                RawContext.Response.Headers.Add("Cache-Control", "no-cache, must-revalidate");
                                RawContext.Response.Headers.Add("Pragma", "no-cache");
                            }
                        }
                        RawContext.Response.StatusCode = 200;
                        // For example, the string "é" becomes 2 UTF-8 bytes, so ContentLength64
                        // counts bytes, not characters.
                        Buffer = Encoding.UTF8.GetBytes(Parameters.ResponseString);
                    }
                }  
                

                // Write response     
                RawContext.Response.ContentLength64 = Buffer.Length;
                // Disposing the output stream completes the response; without it the client would
                // wait for the rest of the body.
                using (Stream Out = RawContext.Response.OutputStream)
                {
                    Out.Write(Buffer, 0, Buffer.Length);
                }
                
                
            }
            catch(Exception e)
            {
                Debug.WriteLine("### " + DateTime.Now + ": ProcessRequest: " + e.Message);
                try
                {
                    // End the response with an error status, so the client is not left waiting
                    ((HttpListenerContext)ListenerContext).Response.StatusCode = 500;
                    ((HttpListenerContext)ListenerContext).Response.Close();
                }
                catch(Exception) { }
            }
        }
        #endregion "Handle client requests"

        #region "API..."
        public void AddPrefix(string URIprefix)
        {
            try
            {
                // Duplicates are ignored, so adding the same prefix twice has no effect.
                if(this._URIprefixes.Contains(URIprefix) == false)
                {
                    this._URIprefixes.Add(URIprefix);
                    // If the listener is up and running we need to add the prefix on the fly
                    // Otherwise a restart is required for the prefix to take effect
                    if( this._Listener.IsListening == true )
                    {
                        // Prefixes added while the listener is stopped are registered only in
                        // Start, which copies the whole list.
                        this._Listener.Prefixes.Add(URIprefix);
                    }
                }
            }
            catch(Exception e)
            {
                Debug.WriteLine("### " + DateTime.Now + ": AddPrefix in WebServer: " + e.Message);
            }  
        }

        public void RemovePrefix(string URIprefix)
        {
            try
            {
                if(this._URIprefixes.Contains(URIprefix) == true)
                {
                    this._URIprefixes.Remove(URIprefix);
                    // If the listener is up and running we need to remove the prefix on the fly
                    // Otherwise a restart is required
                    if( this._Listener.IsListening == true )
                    {
                        // If the listener is stopped, the prefix is only dropped from the list,
                        // and Start will not register it.
                        this._Listener.Prefixes.Remove(URIprefix);
                    }
                }
            }
            catch(Exception e)
            {
                Debug.WriteLine("### " + DateTime.Now + ": RemovePrefix in WebServer: " + e.Message);
            }
        }

        public void ClearPrefixes()
        {
            // If http.sys is used remove the prefixes from the listener collection
            if( this._Listener.IsListening == true )
            {
                // The listener is left running, so once all prefixes are removed it matches no
                // request until new ones are added.
                foreach(string URIPrefix in _URIprefixes)
                {
                    this._Listener.Prefixes.Remove(URIPrefix);
                }
            }    

            this._URIprefixes.Clear();    
        }

        /// <summary>
        /// Blocks the calling thread until the listener is stopped, so Start should run on a thread
        /// of its own.
        /// </summary>
        public void Start()
        {
            try
            {
                foreach(string URIPrefix in this._URIprefixes)
                {
                    this._Listener.Prefixes.Add(URIPrefix);
                }
                
                // When start-up fails, the method returns without throwing; callers see only a
                // debug message.
                this._Listener.Start();
            }
            catch(Exception e)
            {
                // Some error has occured - BANG server was not able to start
                Debug.WriteLine(string.Format( "The B-CON web server could not be started: {0}", e.Message ));
                // Return from method doing nothing but writing a debug message
                return;
            }

            // We end up here if the B-CON communication server started as expected

            // Keep this thread alive and process requests
            // Using HttpListener.GetContext for this
            while(true)
            {
                try
                {
                    // Blocks until a request arrives; Stop on another thread makes this throw, and
                    // that ends the loop.
                    HttpListenerContext Context = this._Listener.GetContext(); 

                    // Process and handle client request in a separate thread to
                    // keep this thread ready to serve requests 
                    ThreadPool.QueueUserWorkItem(this.ProcessRequest, Context);
                }
                catch(HttpListenerException e) // Listener stopped
                {
                    System.Diagnostics.Debug.WriteLine("### " + DateTime.Now + ": HttpListenerException in Start() in WebServer: " + e.Message);
                    break;
                }
                catch(InvalidOperationException e) // Listener stopped
                {
                    System.Diagnostics.Debug.WriteLine("### " + DateTime.Now + ": InvalidOperationException in Start() in WebServer: " + e.Message);
                    break;
                }
                catch(ThreadAbortException e)
                {
                    System.Diagnostics.Debug.WriteLine("### " + DateTime.Now + ": ThreadAbortException in Start() in WebServer: " + e.Message);
                    // The following statement avoids that the ThreadAbortException propagates beyond the current thread and
                    // terminates the process as a whole.
                    Thread.ResetAbort(); 
                    break;
                }
            }
        }

        /// <summary>
        /// This call closes the BANG communication
        /// </summary>
        public void Stop()
        {
            try
            {
                // Close the listener in an orderly way
                this._Listener.Stop();

                // Clear prefixes from listener
                foreach(string URIPrefix in _URIprefixes)
                {
                    // _URIprefixes is kept, so a later Start registers the same prefixes again.
                    this._Listener.Prefixes.Remove(URIPrefix);
                }

            } 
            catch(Exception e)
            {
                System.Diagnostics.Debug.WriteLine("### " + DateTime.Now + ": Stop() in WebServer: " + e.Message);
            }
        }
        #endregion "API..."


        #region "Helper methods"
        public static bool HttpListenerPortAvailable(int Port)
        {
            bool RetVal = false;
            try
            {
                // The random GUID path keeps this probe from colliding with an existing prefix on
                // the port, so the test checks whether the port can be bound.
                string RandomURIPrefix = string.Format("http://+:{0}/{1}/", Port.ToString(), Guid.NewGuid().ToString());
                using(HttpListener Listener = new HttpListener())
                {
                    // Try to listen on this port for a random verb/perma link
                    // If it can be done this port should be available
                    Listener.Prefixes.Add(RandomURIPrefix);
                    // Start throws if the prefix cannot be registered, for example when the port
                    // is in use or rights are lacking; any exception gives false.
                    Listener.Start();
                    Listener.Stop();
                    Listener.Prefixes.Remove(RandomURIPrefix);
                }

                // If we arrive here the port must be available
                RetVal = true;
            }
            catch(Exception e)
            {
                System.Diagnostics.Debug.WriteLine("### " + DateTime.Now + ": HttpListenerPortAvailable in WebServer: " + e.Message);
            }
            return RetVal;
        }
        #endregion "Helper methods"
    } // Class WebServer
    #endregion "WebServer"
}
