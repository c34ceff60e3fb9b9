/*
 * Serves an Ext.Direct-style endpoint. HandleApiAccess reads a POST body or, for other verbs, the
 * URL after the endpoint path, and turns it into a CompositeRequest through the matching
 * serializer. It resolves the caller's Session2 and dispatches each contained request to a method
 * registered with ExportMethodAttribute. Each request becomes a Response with the method's result
 * or an error text, and the collected CompositeResponse is written back, gzip-compressed when
 * allowed. The constructor registers two exported methods of its own: GetApi, which describes
 * every registered method, and GetEvents, a 30-second long poll for session events. Both
 * serializers are created lazily and reused across requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ExtDirectStack.Attributes;
using System.Diagnostics;
using System.IO;
using System.Net;
using ExtDirectStack.Serializer;
using ExtDirectStack.Invoker;
using ExtDirectStack.Interfaces;
using System.Threading;
using Newtonsoft.Json;
using System.Dynamic;
using ExtDirectStack.ClassExtensions;
using System.IO.Compression;
using ExtDirectStack.Api;
using VALTABEX.Repository;

namespace ExtDirectStack
{
    public class ApiHandler
    {
        /// <summary>
        /// Only written through the ApiEndpoint setter, so it always holds the normalized form.
        /// </summary>
        private string _ApiEndpoint;
        private ExtDirectPostSerializer _PostSerializer;
        private GetSerializer _GetSerializer;
        /// <summary>
        /// Created on first use and then shared by every later request this handler serves; the GET
        /// serializer below works the same way.
        /// </summary>
        protected ExtDirectPostSerializer PostSerializer { 
            get
            {
                if (this._PostSerializer == null)
                    this._PostSerializer = new ExtDirectPostSerializer();
                return this._PostSerializer;
            }
        }

        protected GetSerializer GetSerializer
        {
            get
            {
                if (this._GetSerializer == null)
                    this._GetSerializer = new GetSerializer();
                return this._GetSerializer;
            }
        }

        public string ApiEndpoint {
            get { return this._ApiEndpoint; }
            // Rebuilds the path with one slash around each segment and drops empty segments:
            // "api//ext" becomes "/api/ext/", and an empty string becomes "/".
            private set
            {
                var newValue = "/";
                foreach (var v in value.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                    newValue += v + "/";
                this._ApiEndpoint = newValue;
            }
        }

        public ApiHandler( string apiEndpoint )
        {
            this.ApiEndpoint = apiEndpoint;
            // Registers GetApi and GetEvents in the static registry under the action
            // "Application", so incoming requests can be dispatched to them.
            ExportMethodAttribute.ScanForMethods( this ); 
        }
             
        /// <summary>
        /// GetApi takes MetaInformation as its last parameter, so HandleApiAccess finds it only on
        /// the retry that appends one, which also sets Context. NeedsAuthentication=false means the
        /// session check is skipped for this call.
        /// </summary>
        [ExportMethod("Application", NeedsAuthentication=false)]
        public object GetApi( MetaInformation metaInfo )
        {
            object result = null;
    
            string ext4ApiExternalUrl = "api/";
            string ext4ApiType ="valtabex";
            
            // Holds one ApiDefinition per distinct Namespace of the exported methods.
            Dictionary<string,ApiDefinition> targets = new Dictionary<string, ApiDefinition>();

            foreach ( var item in ExportMethodAttribute.GetExportedMethods().Values )
            {
                if ( !targets.ContainsKey( item.Namespace ) ) 
                    targets[ item.Namespace ] = new ApiDefinition( ext4ApiExternalUrl, ext4ApiType, item.Namespace );
                // The advertised len leaves out a trailing MetaInformation parameter because the
                // handler supplies it: Save(string, int, MetaInformation) is reported with len 2.
                int parameterCount = item.ParameterTypes.Length;
                if ( parameterCount > 0 )
                    if ( typeof( MetaInformation ).Equals( item.ParameterTypes.Last() ) )
                        parameterCount--;
                
                targets[ item.Namespace ].Add( item.ExportedMethod.Name, parameterCount, item.Action );
            }
                            
            // A request with a body came in as a normal Ext.Direct call, so the description is
            // returned as an ExtDirectResult inside the composite response. Otherwise the JSON
            // bytes are built here and written out raw.
            if ( metaInfo.Context.Request.HasEntityBody )
            {                
                result = new ExtDirectResult( targets.Values );
            }
            else
            {
                JsonSerializerSettings customSettings = null;
                
                // The handler fills Session only for methods that need authentication, which this
                // one does not, so Session may be null here and the default settings are then
                // used.
                if (metaInfo.Session!=null) 
                    customSettings = metaInfo.Session.GetCustomJsonSerializerSettings();
                
                if (customSettings==null)
                    customSettings = ExtDirectPostSerializer.SerializerSettings;
                
                // The raw JSON carries success true, a total equal to the number of namespaces,
                // and the list of definitions as result.
                result = new RawResponse() { Data = Encoding.UTF8.GetBytes( JsonConvert.SerializeObject( new ExtDirectResult( true, targets.Count, targets.Values.ToList() ), customSettings ) ), MimeType = "application/json" };
            }
            
            return result;
        }

        /// <summary>
        /// Long poll: blocks the calling thread until the session raises OnNewEventsAvailable or 30
        /// seconds pass, then returns the events, or an empty JSON array on timeout. The method
        /// needs authentication, so Session is the checked caller session. Because it returns a
        /// RawResponse, it only works as the sole request of its batch.
        /// </summary>
        [ExportMethod("Application")]
        public object GetEvents( MetaInformation metaInformation )
        {
            var result = new RawResponse();            
            var eventList = new ExtDirectEvent[]{};
            var waitHandle =new AutoResetEvent(false);
            // Runs on whichever thread raises the event; the wait handle hands the events back to
            // the waiting thread.
            Session2.NewEventsAvailable ev = (sender, events) =>
            {
                eventList = events;
                waitHandle.Set();
            };

            metaInformation.Session.OnNewEventsAvailable += ev;          
            
            waitHandle.WaitOne ( 30000 );         
            
            // Unsubscribing stops the session from keeping this finished call's closure; a later
            // poll subscribes again.
            metaInformation.Session.OnNewEventsAvailable -= ev;
            
            JsonSerializerSettings customSettings = metaInformation.Session.GetCustomJsonSerializerSettings();
            
            if (customSettings==null)
                customSettings = ExtDirectPostSerializer.SerializerSettings;
            
            result.MimeType = "application/json";
            result.Data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(eventList, customSettings ));

            return result;
        }
        
        /// <summary>
        /// Handles Ext.direct-requests and calls the associated calls via reflection
        /// will only answer JSON-requests ant not fully implement Ext.direct, but a subset.
        /// </summary>
        /// <param name="context"></param>
        /// <returns>true, if request could be handled</returns>
        public bool HandleApiAccess( HttpListenerContext context, Stream outputStream )
        {            
            Session2 sessionForUser = null;
            byte[] input = null;
            // select proper de-serializer
            ISerializer se = null;
            
            // DateTime.MinValue lies in the past, so SetExpiration also adds the no-cache headers
            // to every reply.
            context.Response.SetExpiration( DateTime.MinValue );
            
            // Read parameters
            if ( context.Request.HttpMethod == "POST" && context.Request.HasEntityBody )
            {
                // The whole body is buffered into a byte array, which is the form
                // DeserializeRequest takes.
                using (var body = context.Request.InputStream )
                using (var buffer = new MemoryStream() )
                {
                    body.CopyTo( buffer );
                    input = buffer.ToArray();
                }
                se = this.PostSerializer;
            }         
            else if ( context.Request.HttpMethod == "OPTIONS" )
            {
                // OPTIONS is answered with the allowed verbs and no body; Close ends the response,
                // so nothing else is written.
                context.Response.AddHeader("ALLOW","GET, POST, OPTIONS");
                context.Response.Close();
                return true;
            }
            else
            {
                // Any other verb, including a POST without a body, goes through the GET
                // serializer.
                se = this.GetSerializer;
                // With endpoint "/api/" and raw URL "/api/Application/GetApi", the serializer
                // receives "Application/GetApi".
                input = Encoding.UTF8.GetBytes( context.Request.RawUrl.Replace( ApiEndpoint, "" ) );
            }
            
            // deserialize input
            CompositeRequest request = se.DeserializeRequest( input );
            
            // reading session variable
            try
            {
                // A missing id leaves the session null, and a lookup that throws is treated the
                // same way, so such callers can still reach methods that need no authentication.
                if (!string.IsNullOrEmpty( request.sessionId ) ) 
                    sessionForUser = Session2.GetSession( request.sessionId );
            }
            catch( Exception )
            {
                sessionForUser = null;
            }
            
            if (sessionForUser!=null) {
                // The IP address stored in the session's remoteEndPoint must equal this request's
                // address; the port is not compared. On a mismatch the session is dropped for this
                // request, so only methods that need authentication are then refused.
                var addr = 
                    sessionForUser.Data["remoteEndPoint"].AsType<IPEndPoint>(); 
                if ( !addr.Address.Equals(context.Request.RemoteEndPoint.Address ))
                {
                    sessionForUser = null;
                    DebugHandler.Cle("WARNING: Session from wrong Endpoint detected", EventLogEntryType.Warning);
                }
            }	
            
            var  response = new CompositeResponse();
            
            // iterate all composite requests ints the CompositeRequest instance
            foreach ( var req in request.data )
            {
                // JSON arguments arrive as Int64, Double, String, Boolean, JObject or JArray, so the
                // lookup is by action, method name and the declared parameter types of the method
                // with as many parameters; the arguments are converted to those types on the call.
                var key =  new ExportedMethodInfoKey( req.action, req.method, ExportMethodAttribute.GetParameterTypes( req.action, req.method, req.data ) );
                // Null when no method was registered under exactly these parameter types.
                var mi = ExportMethodAttribute.GetExportedMethodByKey( key );
                MetaInformation mia = null;

                // Retries for methods whose last parameter is MetaInformation. GetParameterTypes
                // already trimmed that parameter, so for Save(string, MetaInformation) the first
                // key is (string) and misses, while this key (string, MetaInformation) hits.
                if (mi == null)
                {
                    List<Type> parameters = new List<Type>( key.ParameterTypes );
                    parameters.Add( typeof(MetaInformation) );
                    
                    key = new ExportedMethodInfoKey( req.action, req.method,  parameters.ToArray() );
                    mi = ExportMethodAttribute.GetExportedMethodByKey( key );                            
                    // try to get export method with additional meta parameters
                    if ( mi != null )
                    {
                        // Appending the MetaInformation makes req.data as long as
                        // mi.ParameterTypes, which ConvertArguments relies on. Only Context is set
                        // here; Session is added later, and only for methods that need
                        // authentication.
                        var parametersList = new List<object>(req.data); 
                        mia = new MetaInformation() ;
                        parametersList.Add( mia );
                        mia.Context = context;
                        req.data = parametersList.ToArray();                          
                    }                                
                }
        
                var resp = new Response( req );
                                            
                if ( mi != null )
                {
                    bool callAuthorized = true;
                    
                    // Methods with NeedsAuthentication=false run without any session; the rest
                    // need a session that passed the address check and reports IsValid.
                    if ( mi.NeedsAuthentication )
                    {
                        // Only methods that need authentication receive the session through
                        // MetaInformation.
                        if (mia!=null)
                            mia.Session = sessionForUser;
                        
                        if (sessionForUser == null)
                            callAuthorized = false;
                        else
                        {
                            if (!sessionForUser.IsValid) 
                                callAuthorized = false;
                            else
                                callAuthorized = true;
                        }
                    }
                    
                    object result = null;

                    if(callAuthorized)
                    {
                        try
                        {
                            DebugHandler.Cle(string.Format("Try calling method {0}...",key.ToString()), 
                                             EventLogEntryType.Information);
                            try
                            {
                                // Arguments are first converted from their JSON forms to the
                                // declared types; a null return is replaced by an error result.
                                result = mi.ExportedMethod.Invoke( mi.ObjectInstance, ExportMethodAttribute.ConvertArguments( req.data, mi.ParameterTypes ) );
                                if ( result == null)
                                    {
                                        DebugHandler.Cle(string.Format("Method {0} has returned an null value", key.MethodName),  EventLogEntryType.Error);    
                                        result = new ExtDirectResult(false,0, null) { error = true };
                                    }
                            }
                            catch( Exception e )
                            {
                                // MethodInfo.Invoke wraps an exception thrown by the method in a
                                // TargetInvocationException, so the inner exception carries the
                                // method's own message.
                                DebugHandler.Cle(string.Format("Exception thrown in method {0}(): ", key.ToString() ),  EventLogEntryType.Error);
                                DebugHandler.Cle(string.Format("{0}", (e.InnerException!=null) ? e.InnerException.Message : e.Message), EventLogEntryType.Error );
                                Exception innerException = e.InnerException;
                                string  tabs = "\t";
                                // Logs at most 20 nested inner exceptions, indenting one tab per
                                // level; the client gets the error result of a null return.
                                for(int i = 0; innerException != null && i < 20; innerException = innerException.InnerException, i++ )
                                {
                                    DebugHandler.Cle(string.Format("{0}{1}",tabs, innerException.Message), EventLogEntryType.Error );
                                    tabs += "\t";
                                }
                                result = new ExtDirectResult(false,0, null) { error = true };
                            }
                            DebugHandler.Cle(string.Format("Method {0} called successfully!)", key.ToString()),  EventLogEntryType.Information);
                        }
                        catch
                        {                            
                            DebugHandler.Cle(string.Format("Exception thrown in Method {0}", key.ToString()),  EventLogEntryType.Error);
                            
                        }
                    }
                    else
                    {
                        // An authorization failure leaves result null and reports one fixed text,
                        // the same for a missing, foreign-address or invalid session.
                        resp.error   = "Authentication error";
                        DebugHandler.Cle(string.Format("Invalid Session-ID (IP: {0})", context.Request.RemoteEndPoint.Address.ToString() ), EventLogEntryType.Warning);
                    }

                    // A RawResponse, such as the ones GetApi and GetEvents return, bypasses the
                    // composite reply: its bytes become the whole HTTP body.
                    var raw = result as RawResponse;
                    
                    if ( raw != null )
                    {
                        // request.data.Count is the size of the batch, so a raw result is refused
                        // whenever the batch holds more than one call, whatever its position.
                        if ( request.data.Count > 1 )
                        {                         
                            result = null;
                            resp.error = "RAW-responses in composite-requests/responses are not allowed";
                        }
                        else
                        {
                            context.Response.ContentType = raw.MimeType;
                            
                            // Disposing the BinaryWriter also closes outputStream. The early
                            // return skips gzip and the serializer, so raw bytes go out
                            // uncompressed.
                            using ( var writer = new BinaryWriter( outputStream ) )
                                writer.Write( raw.Data == null ? new byte[]{} : raw.Data );
                                
                            return true;
                        }
                    }
                    resp.result = result;
                    
                    
                }
                else
                {
                    resp.error   = "method not found";
                    DebugHandler.Cle(string.Format("Unknown method called {0}(IP: {1})", key.ToString(),context.Request.RemoteEndPoint.Address.ToString()), EventLogEntryType.Warning);
                }
                // Apart from a written raw reply, each request adds exactly one Response, in
                // request order.
                response.data.Add( resp );
            }

            using (outputStream)
            {
                // Compression depends on the ContentType already being set on the response; the
                // serializer then writes through the gzip stream and closes it.
                Stream responseStream = outputStream;
                if ( context.Request.Headers["Accept-Encoding"] != null && context.Request.Headers["Accept-Encoding"].Contains("gzip") && context.Response.CompressionRecommended() )
                {
                    responseStream = new GZipStream(outputStream, CompressionMode.Compress);
                    // The Content-Encoding header is set before any body byte is written, because
                    // headers cannot change once output has started.
                    context.Response.Headers[ HttpResponseHeader.ContentEncoding  ] = "gzip";
                }
                se.Serialize( response, responseStream );                    
            }
            // Every path that completes returns true.
            return true;
        }
    }
}
