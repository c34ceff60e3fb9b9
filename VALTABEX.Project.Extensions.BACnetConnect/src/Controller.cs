/*
 * Hosts the extension's HTTP front end and wires it to the BACnet connector. Start picks or reuses
 * the HTTP port, then runs three SimpleWebServer instances on that port under the virtual path.
 * The root serves resource files, "post/" takes JSON method calls and "get/" takes calls encoded
 * in the URL; both call paths invoke methods of one LogicPost by name. Start also creates a
 * B2ValtabexAdapter sharing that LogicPost, makes it the connector's value, event and information
 * distributor, and starts the connector. Stop shuts down the connector, adapter, servers and
 * shared memory in that order.
 */
namespace VALTABEX.Project.Extensions.BACnetConnect
{
	using VALTABEX.Project.Extensions.Connectivity;
	using VALTABEX.Project.Extensions.Connectivity.B2Valtabex;
	using VALTABEX.Project.Extensions.Connectivity.DAE;
	using VALTABEX.Project.Extensions.Connectivity.Interfaces;
	using VALTABEX.Project.Extensions.Connectivity.Static;
	using VALTABEX.Project.Extensions.Connectivity.Webserver;
	using VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier;
	using VALTABEX.Project.Extensions.BACnetConnect.Logic;
	using VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine;
	using VALTABEX.Repository;
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.IO.MemoryMappedFiles;
	using System.Linq;
	using System.Net;
	using System.Reflection;
	using System.Text;
	using System.Threading;
	using System.Web;

	public class Controller : IController
	{

		private readonly ResourceCache
			_ResourceCache = new ResourceCache(32 * 1024 * 1024);

		private SimpleWebServer _WebServerStatic = null;
		private SimpleWebServer _WebServerPost = null;
		private SimpleWebServer _WebServerGet = null;

		private MethodCaller _MethodCaller = new MethodCaller();

		private string _VirtualPath = string.Empty;

		private LogicPost _Logic = null;
		private Type _LogicType = null;

		private B2ValtabexAdapter _B2Valtabex = null;

		private FormConfig _ConfigWindow;

		private static bool _Stopping = false;

		/// <summary>
		/// A named 32-byte shared memory block, created with the Controller and disposed by Stop.
		/// When Start picks a port, it writes the port at offset 0 as an int so other processes
		/// opening this name can read it.
		/// </summary>
		private MemoryMappedFile
			_MemoryFile = MemoryMappedFile.CreateNew(@"Global\VALTABEX.BACnetConnect.HttpPort", 32, MemoryMappedFileAccess.ReadWrite);

		public Controller(ExtensionSettings settings)
		{
			if (settings != null)
			{
				_ResourceCache.FileSystemCaching = false;
				string path = settings.LocalResourcePath;
				// A path beginning with ".\" is taken relative to the assembly's folder, e.g.
				// ".\web" with the assembly in C:\ext becomes C:\ext\web. Unescaping turns
				// code-base escapes such as %20 back into characters.
				if (path.StartsWith(@".\"))
				{
					Uri assembly = new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase);
					string local = Uri.UnescapeDataString(Path.GetDirectoryName(assembly.AbsolutePath));
					path = Path.Combine(local, path.Remove(0, 2));
				}
				this.VirtualPath = settings.VirtualPath;
				this.LocalResourcePath = path;
				this.Settings = settings;
				this.DataConnector = new BACnetConnector(settings);
			}
			else
			{
				// Without settings, Settings and DataConnector stay null, so a later Start fails
				// on its first Settings access and returns false.
				this.LocalResourcePath = Path.GetDirectoryName(
					Assembly.GetExecutingAssembly().Location);
			}
			Globals.Controller = this;
			if (settings != null)
			{
				// Registers the settings object's runtime type under this type name in
				// BasicJsonSerializer.TypeMap.
				BasicJsonSerializer.TypeMap[
					"VALTABEX.Project.Extensions.BACnetConnect.ExtensionSettings, VALTABEX.Project.Extensions.BACnetConnect"] =
					settings.GetType();
			}
		}

		/// <summary>
		/// Static, so it is shared by all instances; only Stop assigns it, and only to true.
		/// </summary>
		public static bool Stopping
		{
			get
			{
				return _Stopping;
			}
			private set
			{
				_Stopping = value;
			}
		}

		public bool IsStopping
		{
			get
			{
				return Stopping;
			}
		}

		public string VirtualPath
		{
			get
			{
				return this._VirtualPath;
			}

			set
			{
				// Normalizes to one leading and one trailing slash with empty segments dropped,
				// e.g. "api//v1" becomes "/api/v1/" and "" becomes "/". The handlers rely on the
				// trailing slash when they cut the prefix and append "post/" or "get/".
				var vp = @"/";
				foreach (var e in value.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
				{
					vp += e + @"/";
				}
				this._VirtualPath = vp;
			}
		}

		public string LocalResourcePath
		{
			get
			{
				return this._ResourceCache.LocalResourcePath;
			}

			set
			{
				this._ResourceCache.LocalResourcePath = value;
			}
		}

		public bool IsRunning
		{
			get
			{
				var result = false;
				result |= this._WebServerStatic != null ? this._WebServerStatic.IsListening : false;
				result |= this._WebServerPost != null ? this._WebServerPost.IsListening : false;
				result |= this._WebServerGet != null ? this._WebServerGet.IsListening : false;
				return result;
			}
		}

		public ExtensionSettings Settings
		{
			get;
			private set;
		}

		public BACnetConnector DataConnector
		{
			get;
			private set;
		}

		///  <summary>
		///  Starts the embedded web servers, the B2B adapter and the BACnet data connector.
		///  </summary>
		public bool Start()
		{
			// The connector's Start result replaces this value later, and a thrown exception makes
			// the method return false.
			var result = this.DataConnector != null;
			try
			{
				this._Logic = new LogicPost(this.DataConnector, this.Settings);
				this._LogicType = this._Logic.GetType();
				if (this.Settings.HttpPort == 0)
				{
					// Port 0 in the settings means probe upward from 80. If ports 80 through 200
					// are all unavailable, the exception below is caught further down and Start
					// returns false.
					int portCand = 80;

					while (!SimpleWebServer.HttpListenerPortAvailable(portCand))
					{
						if (++portCand > 200)
						{
							throw new ApplicationException(
								"No free HTTP port found, Controller instance cannot be started. "
									+ "Maybe the host application does not have sufficient security privileges "
									+ "for starting HTTP services?");
						}
					}
					// The chosen port is saved to the settings file and shared through the
					// memory-mapped block, so a later Start of this instance skips probing.
					this.Settings.HttpPort = portCand;
					this.Settings.SaveToFile();

					using (var accessor = _MemoryFile.CreateViewAccessor())
					{
						accessor.Write(0, portCand);
						accessor.Flush();
					}
				}

				// The three servers share one port and differ only by prefix. Each starts on a
				// pool thread so Start does not block, and an existing server is kept rather than
				// replaced.
				if (this._WebServerStatic == null)
				{
					this._WebServerStatic = new SimpleWebServer(
						this.Settings.HttpPort, this.VirtualPath, respondWith(OnHandleEmbeddedContentDelivery));
					ThreadPool.QueueUserWorkItem(
						this._WebServerStatic.Start);
				}
				if (this._WebServerPost == null)
				{
					this._WebServerPost = new SimpleWebServer(
						this.Settings.HttpPort, this.VirtualPath + "post/", respondWith(OnHandlePostRequest));
					ThreadPool.QueueUserWorkItem(
						this._WebServerPost.Start);
				}
				if (this._WebServerGet == null)
				{
					this._WebServerGet = new SimpleWebServer(
						this.Settings.HttpPort, this.VirtualPath + "get/", respondWith(OnHandleGetRequest));
					ThreadPool.QueueUserWorkItem(
						this._WebServerGet.Start);
				}
				if (this._B2Valtabex == null)
				{
					// If the interface GUID is given in the settings, we try to resolve the real IP.
					// If it's not a GUID, anyway it could denote the IP address. 
					System.Func<string[], bool> cond = null;
					Guid nicGuid;
					var localIp = string.Empty;
					// A GUID setting is looked up in the connector's NIC table: rows whose first
					// column equals the GUID in upper-case braced form match. The third column of
					// the first match is used as the address, or null when none matches; any other
					// setting is used verbatim.
					if (Guid.TryParse(this.Settings.B2ValtabexLocalIp, out nicGuid))
					{
						var nicTable = this.DataConnector.getNicInfo(true).StringValues;
						cond = oneNic => oneNic[0] == nicGuid.ToString("B").ToUpper();
						var ipAddressesOnNic = from oneNic in nicTable where cond(oneNic) select oneNic[2];
						localIp = ipAddressesOnNic.FirstOrDefault<string>();
					}
					else
					{
						localIp = this.Settings.B2ValtabexLocalIp;
					}

					this._B2Valtabex = new B2ValtabexAdapter(localIp,
						this.Settings.B2ValtabexLocalPort, 500, this.Settings.UseJsonCompression);
					this._B2Valtabex.Logic = this._Logic;

					this.DataConnector.DefaultValueDistributor = this._B2Valtabex;
					this.DataConnector.DefaultEventDistributor = this._B2Valtabex;
					this.DataConnector.DefaultInformationDistributor = this._B2Valtabex;

					ThreadPool.QueueUserWorkItem(this._B2Valtabex.Start);
				}
				if (this.DataConnector != null)
				{
					result = this.DataConnector.Start(10000);
				}
			}
			catch (Exception e)
			{
				var prefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
				DebugEngine.CreateLogEntry(prefix + e.Message, EventLogEntryType.Error);
				result = false;
			}
			return result;
		}

		public bool Stop()
		{
			// Set first, so IsStopping already reports true while the teardown below runs.
			Stopping = true;
			var result = true;
			try
			{
				// Each reference is nulled after its Stop. An exception ends the sequence at that
				// step and is written only to debug output, and the method still returns true.
				if (this.DataConnector != null)
				{
					this.DataConnector.CleanUp();
					this.DataConnector = null;
				}
				if (this._B2Valtabex != null)
				{
					this._B2Valtabex.Stop();
					this._B2Valtabex = null;
				}
				if (this._WebServerStatic != null)
				{
					this._WebServerStatic.Stop();
					this._WebServerStatic = null;
				}
				if (this._WebServerPost != null)
				{
					this._WebServerPost.Stop();
					this._WebServerPost = null;
				}
				if (this._WebServerGet != null)
				{
					this._WebServerGet.Stop();
					this._WebServerGet = null;
				}
				if (this._MemoryFile != null)
				{
					this._MemoryFile.Dispose();
					this._MemoryFile = null;
				}
			}
			catch (Exception e)
			{
				System.Diagnostics.Debug.WriteLine(e.Message);
			}
			return result;
		}

		private void showConfigWorker(object state)
		{
			var controller = state as Controller;
			if (state != null)
			{
				// The form is created once and reused; ShowDialog blocks this pool thread until
				// the form is closed.
				if (this._ConfigWindow == null)
				{
					this._ConfigWindow = new FormConfig(controller);
				}
				this._ConfigWindow.ShowDialog();
			}
		}

		public bool ShowConfigAsync()
		{
			// Returns whether the work item was queued, not whether the dialog was shown.
			return ThreadPool.QueueUserWorkItem(showConfigWorker, this);
		}

		/// <summary>
		/// Answers a request with the bytes the handler returns.
		/// </summary>
		private static ContextHandlerMethod respondWith(Func<HttpListenerContext, byte[]> handler)
		{
			// Sets the content length from the handler's bytes, writes them and closes the
			// response. The handler must set status and headers itself and must return a non-null
			// array.
			return (context, outputStream) =>
			{
				var data = handler(context);
				context.Response.ContentLength64 = data.Length;
				outputStream.Write(data, 0, data.Length);
				context.Response.Close();
				return true;
			};
		}

		/// <summary>
		/// Returns file entities (content, CSS, Javascript, etc.) from
		/// HTTP requests, which are typically embedded
		/// ressources residing in the assembly file.
		/// </summary>
		/// <param name="context">The request context</param>
		private byte[] OnHandleEmbeddedContentDelivery(HttpListenerContext context)
		{
			byte[] result = null;
			// A URL shorter than the virtual path, e.g. "/app" for "/app/", is treated as the
			// virtual path itself, giving an empty request path.
			var rawUrl = context.Request.RawUrl.Length < this.VirtualPath.Length
				? this.VirtualPath
				: context.Request.RawUrl;
			var requestPath = HttpUtility.UrlDecode(rawUrl, Encoding.UTF8)
				.Substring(this.VirtualPath.Length);
			if (string.IsNullOrEmpty(requestPath))
			{
				// An empty path redirects permanently to the default file, e.g. "/app/" plus
				// "index.html" gives Location "/app/index.html".
				context.Response.StatusCode = 301;
				context.Response.Headers[HttpResponseHeader.Location] =
					this.VirtualPath + this.Settings.DefaultFile;
				return new byte[0];
			}
			if (requestPath.Contains("?"))
			{
				requestPath = requestPath.Split('?')[0];
			}
			try
			{
				result = _ResourceCache.TryGetResource(requestPath).ReadAllBytes(true);
				context.Response.StatusCode = 200;
				context.Response.ContentType = SimpleWebServer.GetMimeTypeFromResourceName(requestPath);
				context.Response.SetExpiration(DateTime.UtcNow.AddMinutes(60));
			}
			catch (Exception e)
			{
				var prefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
				DebugEngine.CreateLogEntry(prefix + e.Message, EventLogEntryType.Error);
				// A failed lookup or read answers 500 with an empty body.
				result = new byte[0];
				context.Response.StatusCode = 500;
			}
			return result;
		}

		/// <summary>
		/// Accepts requests for method invokation. This is a service entry point for POST requests
		/// on mthod invokation.
		/// </summary>
		/// <param name="context">The HTTP request context</param>
		private byte[] OnHandlePostRequest(HttpListenerContext context)
		{
			var resultString = string.Empty;
			try
			{
				var rawUrl = context.Request.RawUrl.Length < this.VirtualPath.Length
					? this.VirtualPath
					: context.Request.RawUrl;
				// Only the virtual path is cut, so requestPath still starts with "post/"; it is
				// used only to pick the content type.
				var requestPath = HttpUtility.UrlDecode(rawUrl, Encoding.UTF8)
					.Substring(this.VirtualPath.Length);

				string requestBody = string.Empty;

				if (context.Request.HasEntityBody)
				{
					using (Stream r = context.Request.InputStream)
					{
						using (StreamReader sr = new StreamReader(r, context.Request.ContentEncoding))
						{
							requestBody = sr.ReadToEnd();
							sr.Close();
						}
						r.Close();
					}
				}
				// The body holds a serialized RequestCarrier. The response echoes its method name
				// and parameters and adds the result of calling that method on the shared
				// LogicPost.
				if (!string.IsNullOrEmpty(requestBody))
				{
					IBasicSerializer serializer = new BasicJsonSerializer();
					RequestCarrier request = serializer.DeserializeObject(requestBody);
					ResponseCarrier response = new ResponseCarrier();
					response.Method.Name = request.Method.Name;
					response.Method.Parameters = request.Method.Parameters;

					response.Method.Result = _MethodCaller.Invoke<object>(this._Logic, request.Method.Name, request.Method.Parameters);

					resultString = serializer.SerializeObject(response);
					context.Response.StatusCode = 200;
					context.Response.ContentType =
						SimpleWebServer.GetMimeTypeFromResourceName(requestPath.Split('?')[0])
						.MimeTypeJsonCharsetUtf8();
				}
				else
				{
					// No body means 404, and any exception, including a failed deserialization or
					// invocation, gives 500; both send an empty body.
					context.Response.StatusCode = 404;
				}
			}
			catch (Exception e)
			{
				var prefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
				DebugEngine.CreateLogEntry(prefix + e.Message, EventLogEntryType.Error);
				context.Response.StatusCode = 500;
			}
			return Encoding.UTF8.GetBytes(resultString);
		}

		private byte[] OnHandleGetRequest(HttpListenerContext context)
		{
			var resultString = string.Empty;
			try
			{
				var rawUrl = context.Request.RawUrl.Length < this.VirtualPath.Length
					? this.VirtualPath
					: context.Request.RawUrl;
				// Cuts the virtual path plus "get/", e.g. "/app/get/ReadValue.json?param0=5"
				// yields "ReadValue.json?param0=5".
				var callPath = rawUrl
					.Substring(this.VirtualPath.Length + 4); // "get/".Length

				// The name ends at the first '.', so a call needs an extension such as ".json" for
				// the query to be cut off. Without one, the query stays in the name and no method
				// matches.
				var methodName = HttpUtility.UrlDecode(callPath, Encoding.UTF8).Split('.')[0]; // Dismiss file name extension

				// GetMethod(string) finds only public methods; an overloaded name throws an
				// ambiguity exception and ends in 500.
				var method = this._LogicType.GetMethod(methodName);
				if (method != null)
				{
					SortedDictionary<string, string> parameters = new SortedDictionary<string, string>();
					// Only pairs whose key starts with "param" are used, ordered by key: "param0"
					// comes before "param1", but "param10" sorts before "param2". Pairs without
					// '=' are dropped, a repeated key keeps its last value, and text after a
					// second '=' is lost.
					if (callPath.Contains("?"))
					{
						var parametersPart = callPath.Split('?')[1];
						foreach (var e in parametersPart.Split('&'))
						{
							if (!e.StartsWith("param"))
							{
								continue;
							}
							var keyValue = e.Split('=');
							if (keyValue.Length > 1)
							{
								parameters[keyValue[0]] = HttpUtility.UrlDecode(keyValue[1], Encoding.UTF8);
							}
						}
					}
					string[] paramStrings = new string[parameters.Count];
					parameters.Values.CopyTo(paramStrings, 0);

					// InvokeTarget matches the ordered strings to the method's parameters before
					// the call.
					InvokeTarget it = new InvokeTarget(method);
					var paramValues = it.AssembleInvokeParameters(paramStrings);

					ResponseCarrier response = new ResponseCarrier();
					response.Method.Name = methodName;
					response.Method.Parameters = paramValues;

					response.Method.Result = _MethodCaller.Invoke<object>(this._Logic, methodName, paramValues);

					IBasicSerializer serializer = new BasicJsonSerializer();
					resultString = serializer.SerializeObject(response);

					context.Response.StatusCode = 200;
					context.Response.ContentType =
						SimpleWebServer.GetMimeTypeFromResourceName(callPath.Split('?')[0])
						.MimeTypeJsonCharsetUtf8();
				}
				else
				{
					// Unknown method names answer 404 with an empty body.
					context.Response.StatusCode = 404;
				}
			}
			catch (Exception e)
			{
				var prefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
				DebugEngine.CreateLogEntry(prefix + e.Message, EventLogEntryType.Error);
				context.Response.StatusCode = 500;
			}
			return Encoding.UTF8.GetBytes(resultString);
		}
	}
}
