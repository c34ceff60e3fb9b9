/*
 * Hosts one web site of a project configuration: its settings are serialized and edited through
 * properties that record each change, and Start binds an HTTP listener prefix built from Port and
 * VirtualPath and runs the web server on a background thread. Requests arrive in
 * _WebServer_OnRequestReceived, which serves paths containing a dot from a disk folder or embedded
 * resources. Other requests have their query and body merged into one parameter map and get an
 * HTML page or a JSON answer, built from resource templates by replacing comment markers. Those
 * requests pass a login and a session check by operator ID and client address, then an action that
 * lists, edits or visualizes data points, returns live applet data, or reads and changes timer
 * programs. Start must run before requests arrive, and Stop unhooks the handler, joins the thread
 * and clears the data point caches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.IO;
using System.Web;
using System.Threading;
using System.Diagnostics;
using System.Collections.Concurrent;
using System.Net;
using VALTABEX.Interface;
using VALTABEX.Interface.Internal.Communication;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Configuration;
using VALTABEX.Interface.Project.Configuration.Access;
using VALTABEX.Interface.Project.Configuration.Data;
using VALTABEX.Interface.Project.Configuration.Timer;
using VALTABEX.Interface.Project.Configuration.Web;
using VALTABEX.Interface.Project.Data.Live;
using VALTABEX.Interface.Project.Events.Log;
using VALTABEX.Interface.Static;
using static VALTABEX.Project.Extensions.Connectivity.DAE.Tools;
using VALTABEX.Project.Configuration.Timer;



namespace VALTABEX.Project.Configuration.Web
{
	/// <summary>
	/// Persisted through GetObjectData and the FieldData constructor; runtime members such as the
	/// server, its thread, the resource catalog and the data point caches are not written and start
	/// fresh after deserialization.
	/// </summary>
	[Serializable]
	public class WebSite : ConfigurationBase, IWebSite, ISerializable
	{
		#region Fields

		/// <summary>
		/// Project the site serves; Start, Stop and the login path log system events through it,
		/// and a null project makes dynamic requests answer with the no-project error box.
		/// </summary>
		private IBCONProject _HostingProject;
		/// <summary>
		/// Port of the HttpListener prefix built in Start; unlike LANPort and WANPort its setter
		/// has no range check.
		/// </summary>
		private int _Port;
		/// <summary>
		/// Stored and serialized here, while sessions use their own fixed ten-minute expiry in the
		/// request handler.
		/// </summary>
		private int _Timeout;
		/// <summary>
		/// Thread that runs _WebServer.Start; Stop waits on it with Join.
		/// </summary>
		private Thread WebSiteThread;
		private IDictionary<String, RequestHandler> _RequestHandlers = new Dictionary<String, RequestHandler>();
		private IDictionary<String, ResponseHandler> _ResponseHandlers = new Dictionary<String, ResponseHandler>();
		/// <summary>
		/// One server instance per site, created with the object; its request event is hooked in
		/// Start and unhooked in Stop.
		/// </summary>
		private readonly IWebServer _WebServer = ObjectFactory.CreateInstance<IWebServer>();
		/// <summary>
		/// Static file bytes keyed by the request path with the virtual path removed, e.g.
		/// "img/a.png"; disk files overwrite their entry on each request, while embedded resources
		/// are loaded once and then served from here.
		/// </summary>
		private readonly Dictionary<String, byte[]> _ResourceKatalog = new Dictionary<String, byte[]>();
		private string _ClientAccess = string.Empty;
		private string _LANLocation = string.Empty;
		/// <summary>
		/// Default port 80; the LANPort setter keeps it above zero.
		/// </summary>
		private int _LANPort = 80;
		/// <summary>
		/// Defaults to one client; the setter accepts zero and up.
		/// </summary>
		private int _MaximumClientCount = 1;
		private SiteStateType _SiteState = default(SiteStateType);
		/// <summary>
		/// Default virtual path, already in the "/name/" shape that the VirtualPath setter
		/// produces.
		/// </summary>
		private string _VirtualPath = "/ds/";
		private string _DefaultLanguage = "de";
		private string _VIs = string.Empty;
		private string _WANLocation = string.Empty;
		private int _WANPort = 80;
		/// <summary>
		/// Deserialized JSON control definitions keyed by their full JSON text, so an unchanged
		/// definition is parsed only once.
		/// </summary>
		private IDictionary<String, AppletControlDefinition> _ControlCache = new Dictionary<String, AppletControlDefinition>();
		/// <summary>
		/// Live data points found by ID while building ds-data-live answers; entries stay until
		/// Stop clears the cache.
		/// </summary>
		private IDictionary<String, ILiveDataPoint> _LiveDPCache = new Dictionary<String, ILiveDataPoint>();
		/// <summary>
		/// IDs for which GetDataPoint returned null; they are not looked up again, and their values
		/// stay empty, until Stop clears the list.
		/// </summary>
		private IList<String> _LiveDPBlackList = new List<String>();

		#endregion



		#region Constructors

		public WebSite()
			: base()
		{
		}

		/// <summary>
		/// Creates a site with a given ID; every other field keeps its initializer default.
		/// </summary>
		internal WebSite(string ID)
			: base()
		{
			this._ID = ID;
		}

		/// <summary>
		/// Deserialization constructor called by the formatter; the keys read here must match those
		/// written in GetObjectData.
		/// </summary>
		internal WebSite(SerializationInfo FieldData, StreamingContext Context)
			: base(FieldData, Context)
		{
            // Fields are read one by one in this order, so if a key is missing GetValue throws and
            // the remaining fields keep their initializer defaults, which run before this body;
            // the failure is only logged as a warning. _SiteState, the caches and the server are
            // not restored.
            try
            {
                this._ClientAccess = (string)FieldData.GetValue("_ClientAccess", typeof(string));
                this._Port = (int)FieldData.GetValue("_Port", typeof(int));
                this._Timeout = (int)FieldData.GetValue("_Timeout", typeof(int));
                this._VIs = (string)FieldData.GetValue("_VIs", typeof(string));
                this._HostingProject = (IBCONProject)FieldData.GetValue("_HostingProject", typeof(IBCONProject));
                this._LANLocation = (string)FieldData.GetValue("_LANLocation", typeof(string));
                this._LANPort = (int)FieldData.GetValue("_LANPort", typeof(int));
                this._WANLocation = (string)FieldData.GetValue("_WANLocation", typeof(string));
                this._WANPort = (int)FieldData.GetValue("_WANPort", typeof(int));
                // Read straight into the field, so the setter's slash normalization is not applied
                // to stored values.
                this._VirtualPath = (string)FieldData.GetValue("_VirtualPath", typeof(string));
                this._MaximumClientCount = (int)FieldData.GetValue("_MaximumClientCount", typeof(int));
				this._DefaultLanguage = (string)FieldData.GetValue("_DefaultLanguage", typeof(string));
			}
			catch(Exception exp)
			{
                DebugEngine.CreateLogEntry("Error while deserializing object of type " + this.GetType().FullName 
					+ ", .NET exception raised: " + exp.Message, EventLogEntryType.Warning);
			}
		}

		#endregion



		#region ISerializable Members

		/// <summary>
		/// Implementation of the ISerializable interface.
		/// See also .NET framework documentation.
		/// This method should not be called manually.
		/// </summary>
        public void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
		{
			// Daten aller Vorgängerklassen serialisieren lassen
			base.GetObjectData(FieldData, Context);

			// Alle (!!) lokalen Felder serialisieren
            FieldData.AddValue("_ClientAccess", this._ClientAccess);
            FieldData.AddValue("_Port", this._Port);
            FieldData.AddValue("_Timeout", this._Timeout);
            FieldData.AddValue("_VIs", this._VIs);
            // The hosting project is written as part of the site's data, so the object assigned
            // must itself be serializable by the formatter in use.
            FieldData.AddValue("_HostingProject", this._HostingProject);
            FieldData.AddValue("_LANLocation", this._LANLocation);
            FieldData.AddValue("_LANPort", this._LANPort);
            FieldData.AddValue("_WANLocation", this._WANLocation);
            FieldData.AddValue("_WANPort", this._WANPort);
            FieldData.AddValue("_VirtualPath", this._VirtualPath);
            FieldData.AddValue("_MaximumClientCount", this._MaximumClientCount);
			// Keep this list in step with the deserialization constructor: a name written here but
			// not read there is lost, and one read there but not written here stops the reading of
			// every field after it.
			FieldData.AddValue("_DefaultLanguage", this._DefaultLanguage);
		}

		#endregion



		#region IWebSite Properties

        /// <summary>
        /// Each setter below stores the value and calls _RecordItemChange so the base class records
        /// the edit; only the LAN and WAN port, client count and virtual path setters check or
        /// reshape their input.
        /// </summary>
        public string ClientAccess
        {
            get
            {
                return this._ClientAccess;
            }
            set
            {
                this._ClientAccess = value;
                this._RecordItemChange();
            }
        }
        
        /// <summary>
        /// Read only by Start when the listener prefix is built, so a change takes effect on the
        /// next Start.
        /// </summary>
        public int Port
        {
            get
            {
                return this._Port;
            }
            set
            {
                this._Port = value;
                this._RecordItemChange();
            }
        }
        
        public int Timeout
        {
            get
            {
                return this._Timeout;
            }
            set
            {
                this._Timeout = value;
                this._RecordItemChange();
            }
        }
        
        public string VIs
        {
            get
            {
                return this._VIs;
            }
            set
            {
                this._VIs = value;
                this._RecordItemChange();
            }
        }
        
        /// <summary>
        /// Assigning the project records a change; Start, Stop and request handling all read this
        /// field.
        /// </summary>
        public IBCONProject HostingProject
        {
            get
            {
                return this._HostingProject;
            }
            set
            {
                this._HostingProject = value;
                this._RecordItemChange();
            }
        }

        public string LANLocation
        {
            get
            {
                return this._LANLocation;
            }
            set
            {
                this._LANLocation = value;
                this._RecordItemChange();
            }
        }

        public int LANPort
        {
            get
            {
                return this._LANPort;
            }
            set
            {
                // Zero or negative values are ignored without recording a change, so the old port
                // stays.
                if (value > 0)
                {
                    this._LANPort = value;
                    this._RecordItemChange();
                }
            }
        }

        public string WANLocation
        {
            get
            {
                return this._WANLocation;
            }
            set
            {
                this._WANLocation = value;
                this._RecordItemChange();
            }
        }

        public int WANPort
        {
            get
            {
                return this._WANPort;
            }
            set
            {
                // Same rule as LANPort: values of zero or below are dropped silently.
                if (value > 0)
                {
                    this._WANPort = value;
                    this._RecordItemChange();
                }
            }
        }

        public string VirtualPath
        {
            get
            {
                return _VirtualPath;
            }
            set
            {
                // Normalizes to a leading and a trailing slash: "" becomes "/", "ds" becomes
                // "/ds/", "/ds" becomes "/ds/", and "ds/" becomes "/ds/".
                if (value == "")
                    value = "/";
                else
                {
                    if (value.IndexOf('/') != 0)
                        value = "/" + value;

                    // Compares the position of the last '/' with the final index, so "/a/b" gets a
                    // slash appended and "/a/b/" is left alone.
                    if (value.LastIndexOf('/') != (value.Length - 1))
                        value += "/";
                }
                _VirtualPath = value;
                _RecordItemChange();
            }
        }

        public int MaximumClientCount
        {
            get
            {
                return this._MaximumClientCount;
            }
            set
            {
                // Negative counts are ignored; zero is accepted and recorded.
                if (value >= 0)
                {
                    this._MaximumClientCount = value;
                    this._RecordItemChange();
                }
            }
        }

        /// <summary>
        /// Start and Stop write _SiteState directly, so their runtime state changes skip
        /// _RecordItemChange; only this setter records one.
        /// </summary>
        public SiteStateType SiteState
        {
            get
            {
                return _SiteState;
            }
            set
            {
                _SiteState = value;
                _RecordItemChange();
            }
        }
        
        public String DefaultLanguage
        {
            get
            {
                return _DefaultLanguage;
            }
            set
            {
                _DefaultLanguage = value;
                _RecordItemChange();
            }
        }

		#endregion



		#region Request parameters

		/// <summary>
		/// Merges the URL query and, if present, the request body into one name/value map: the text
		/// after the first '?' comes first, then the body, joined by '&amp;'. Names stay encoded,
		/// values are URL-decoded as UTF-8, a later duplicate name overwrites an earlier one so the
		/// body wins over the query, and pieces without '=' are dropped. Example:
		/// "/ds/?a=1&amp;b=x%20y" with body "c=2" gives a="1", b="x y", c="2".
		/// </summary>
		private IDictionary<String, String> ExtractRequestParameters(HttpListenerRequest Request)
		{
			IDictionary<String, String> Parameters = new Dictionary<String, String>();
			String QueryData = Request.RawUrl.Contains("?") ? Request.RawUrl.Split('?')[1] : String.Empty;

			if (Request.HasEntityBody)
			{
				// Adds a separator so the last query pair and the first body pair stay apart, e.g.
				// "a=1" and "c=2" become "a=1&c=2".
				if (QueryData != String.Empty && !QueryData.EndsWith("&"))
					QueryData += "&";

				// Reads the whole body with the request's declared encoding; the input stream is
				// consumed here, which is why later code takes body fields from the returned map.
				using (Stream body = Request.InputStream)
				{
					using (StreamReader bodyReader = new StreamReader(body, Request.ContentEncoding))
					{
						QueryData += bodyReader.ReadToEnd();
					}
					body.Close();
				}
			}

			if (!String.IsNullOrEmpty(QueryData))
			{
				foreach (String KeyValue in QueryData.Split('&'))
				{
					// Only the text between the first and second '=' becomes the value, so "k=a=b"
					// yields "a".
					String[] Pair = KeyValue.Split('=');
					if (Pair.Length > 1)
						Parameters[Pair[0]] = HttpUtility.UrlDecode(Pair[1], Encoding.UTF8);
				}
			}

			return Parameters;
		}

		#endregion


		#region Internal systen methods

		/// <summary>
		/// Serves the site under its port and virtual path, on a thread of its own.
		/// </summary>
		internal bool Start()
		{
			// True only when every step up to starting the thread succeeded; the state becomes
			// Active or Erroneous to match.
			bool Result = false;

			try
			{
				String Prefix = String.Format("http://+:{0}{1}", this._Port, this._VirtualPath);
				// The web server keeps a failed start on its thread to itself, so the prefix is tried here first
				using (HttpListener Probe = new HttpListener()) { Probe.Prefixes.Add(Prefix); Probe.Start(); }
				// The handler is hooked before the thread starts, so the server has a subscriber
				// by the time it begins listening; each Start adds one subscription, which Stop
				// removes.
				this._WebServer.OnRequestReceived += new WebServerEvent(this._WebServer_OnRequestReceived);
				this._WebServer.AddPrefix(Prefix);
				// Background thread, so it does not keep the process alive; its name carries the
				// site name.
				WebSiteThread = new Thread(this._WebServer.Start) { IsBackground = true, Name = "DS " + this._Name };
				WebSiteThread.Start();
				Result = true;
				this._SiteState = SiteStateType.Active;
			}
			catch(Exception exp)
			{
				// Any failure in the probe, prefix or thread steps leaves Result false and the
				// site Erroneous; WebSiteThread is assigned only after the earlier steps passed.
				Debug.WriteLine("### " + DateTime.Now.ToString() + ": Start(): " + exp.Message);
				this._SiteState = SiteStateType.Erroneous;
			}

			// Written outside the try for success and failure alike, so _HostingProject must be
			// set before Start is called.
			ISystemEvent SysEntry = ObjectFactory.CreateInstance<ISystemEvent>();
			SysEntry.Reference = "DS";
			SysEntry.SourceID = this._ID;
			SysEntry.SourceDetail = Result ? "DS Serverstart erfolgreich." : "DS Serverstart fehl geschlagen.";
			this._HostingProject.Events.SystemEvents.AddEvent(SysEntry);

			return Result;
		}

		/// <summary>
		/// Unhooks the request handler, stops the server, waits for its thread and marks the site
		/// Published; an exception on the way leaves it Erroneous and Result false.
		/// </summary>
		internal bool Stop()
		{
			bool Result = false;

			try
			{
				// A new delegate for the same target and method compares equal, so -= removes the
				// subscription added in Start.
				this._WebServer.OnRequestReceived -= new WebServerEvent(this._WebServer_OnRequestReceived);
				this._WebServer.Stop();
                // Blocks until _WebServer.Start returns on the site thread.
                WebSiteThread.Join();
				Result = true;
                this._SiteState = SiteStateType.Published;
			}
			catch(Exception exp)
			{
				Debug.WriteLine("### " + DateTime.Now.ToString() + ": Stop(): " + exp.Message);
                this._SiteState = SiteStateType.Erroneous;
            }

            ISystemEvent SysEntry = ObjectFactory.CreateInstance<ISystemEvent>();
			SysEntry.Reference = "DS";
			SysEntry.SourceID = this._ID;
			SysEntry.SourceDetail = Result ? "DS Serverstop erfolgreich." : "DS Serverstop fehl geschlagen.";
			this._HostingProject.Events.SystemEvents.AddEvent(SysEntry);

            // Clearing both lists lets the next Start resolve data points again and retry IDs that
            // were not found before.
            this._LiveDPCache.Clear();
            this._LiveDPBlackList.Clear();

			return Result;
		}

        #endregion



        #region Event Processing

		/// <summary>
		/// Answers each request from the web server: static files are handled in the first block,
		/// everything else falls through to parameter parsing, the session check and an action
		/// dispatch that writes e.ResponseString. Only the static file block is inside try/catch.
		/// </summary>
		protected virtual void _WebServer_OnRequestReceived(object sender, WebServerEventArgs e)
		{
			string ResourcePath;
			FileInfo fInfo;
			BinaryReader reader;
            String FileType;

			try
			{
				// Ressource in embedded resources nachsehen
                if (e.Request.Url.LocalPath.IndexOf(".") > 0)
                {
                    // Removes every occurrence of the virtual path, leaving "img/a.png" for the
                    // example; the backslash form is used for the disk lookup.
                    ResourcePath = e.Request.Url.LocalPath.Replace(_VirtualPath, "");
                    String LocResourcePath = ResourcePath.Replace("/", "\\");
                    // A non-empty "WWWFolder" entry in the Clipboard makes files under its "ds"
                    // subfolder take precedence over embedded resources.
                    if (Clipboard.ContainsKey("WWWFolder") && Clipboard["WWWFolder"] != String.Empty)
                    {
                        // GetFullPath resolves ".." segments, so the StartsWith test keeps disk
                        // reads inside the base folder; a path that resolves outside it is not
                        // read from disk.
                        String WWWBaseFolder = Path.GetFullPath(Clipboard["WWWFolder"] + "\\ds\\");
                        String WWWFolderFilePath = Path.GetFullPath(Clipboard["WWWFolder"] + "\\ds\\" + LocResourcePath);
                        if (WWWFolderFilePath.StartsWith(WWWBaseFolder, StringComparison.OrdinalIgnoreCase))
                        {
                            fInfo = new FileInfo(WWWFolderFilePath);
                            if (fInfo.Exists)
                            {
                                // Disk files are read on each request and replace the cached
                                // entry, so edits to them show without a restart.
                                using (reader = new BinaryReader(File.OpenRead(WWWFolderFilePath), Encoding.Default))
                                {
                                    if (_ResourceKatalog.ContainsKey(ResourcePath))
                                        _ResourceKatalog.Remove(ResourcePath);
                                    _ResourceKatalog.Add(ResourcePath, reader.ReadBytes((int)fInfo.Length));
                                    reader.Close();
                                }
                            }
                        }
                    }

                    // Embedded fallback: "img/a.png" maps to the manifest name
                    // "VALTABEX.Project.Configuration.Resources.ds.img.a.png". A missing resource
                    // yields a null stream, the BinaryReader constructor throws, and the catch
                    // below answers with the error page.
                    if (!_ResourceKatalog.ContainsKey(ResourcePath))
                    {
                        String ResName = ResourcePath.Replace("/", ".");
                        using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("VALTABEX.Project.Configuration.Resources.ds." + ResName))
                        {
                            using (reader = new BinaryReader(stream))
                            {
                                _ResourceKatalog.Add(ResourcePath, reader.ReadBytes((int)stream.Length));
                                reader.Close();
                            }
                        }
                    }

                    // The bytes come from the catalog, whichever source filled it.
                    e.ResponseBytes = _ResourceKatalog[ResourcePath];

                    // The type is chosen by the first listed extension found anywhere in the path,
                    // in this order, and goes into ResponseString beside the bytes; an unlisted
                    // extension returns with the bytes set and no type string.
                    if (ResourcePath.IndexOf(".png") > 0)
                        FileType = "image/png";
                    else if (ResourcePath.IndexOf(".gif") > 0)
                        FileType = "image/gif";
                    else if (ResourcePath.IndexOf(".jpg") > 0)
                        FileType = "image/jpeg";
                    else if (ResourcePath.IndexOf(".js") > 0)
                        FileType = "text/javascript";
                    else if (ResourcePath.IndexOf(".css") > 0)
                        FileType = "text/css";
                    else if (ResourcePath.IndexOf(".wav") > 0)
                        FileType = "audio/x-wav";
                    else if (ResourcePath.IndexOf(".zip") > 0)
                        FileType = "application/zip";
                    else if (ResourcePath.IndexOf(".apk") > 0)
                        FileType = "application/vnd.android.package-archive";
                    else
                        return;

                    e.ResponseString = FileType;

                    return;
                }
			}
			catch (Exception exp)
			{
				// Only failures inside the static file block arrive here; the answer is the
				// inactive-function page with its language marker set to the default language.
				Debug.WriteLine("### " + DateTime.Now.ToString() + ": _WebServer_OnRequestReceived(): " + exp.Message);
                e.ResponseString = VALTABEX.Project.Configuration.Properties.Resources.ErrorPageInactiveFunction.Replace("<!--DS.DefaultLanguage-->", _DefaultLanguage);
				return;
			}

			// From here on the request is dynamic, and the merged query and body parameters drive
			// every later decision.
			IDictionary<String, String> RequestParameters = this.ExtractRequestParameters(e.Request);
			Boolean ReturnAsAjaxResponse = true;
			Boolean ContentAvailable = true;
			// context=tray selects the operator's mini applet control list instead of the maxi
			// applet list, both here and in ds-data-live, and lets the request pass the function
			// module check.
			Boolean IsMiniApplet = RequestParameters.ContainsKey("context") && RequestParameters["context"] == "tray";
			// Starts from the maxi applet page; later branches replace markers in it or swap in
			// another template entirely.
			StringBuilder ResponseContent = new StringBuilder(Properties.Resources.DPMaxiApplet);

			StringBuilder UserList;
			// Lists each active operator whose applet list of the requested kind is non-empty as a
			// "login|login|" pair; e.g. active "op1" with a maxi applet and inactive "op2" give
			// "op1|op1|", and an empty result becomes a placeholder pair.
			if (this._HostingProject != null)
			{
				UserList = new StringBuilder();
				foreach (IOperator Operator in this._HostingProject.Configuration.AccessManager.ItemArray)
				{
					if (Operator.Active)
                    {
                        if (IsMiniApplet)
                        {
                            if(Operator.MiniApplet != null && Operator.MiniApplet.Length > 0)
                                UserList.AppendFormat("{0}|{1}|", Operator.Login, Operator.Login);
                        }
                        else
                        {
						    if (Operator.MaxiApplet != null && Operator.MaxiApplet.Length > 0)
							    UserList.AppendFormat("{0}|{1}|", Operator.Login, Operator.Login);
                        }
                    }
				}
				if (String.IsNullOrEmpty(UserList.ToString()))
					UserList.Append("[No user found]|[No user found]|");

				// The default language marker is replaced only when a project is present.
				ResponseContent.Replace("<!--DS.DefaultLanguage-->", _DefaultLanguage);
				ResponseContent.Replace("<!--DS.Info.UserList-->", UserList.ToString());
			}
			else
				ResponseContent.Replace("<!--DS.Info.UserList-->", "[No user found]|[No user found]|");

			ResponseContent.Replace("<!--DS.Info.ProjectName-->", this._HostingProject != null ? this._HostingProject.Name : String.Empty);
			ResponseContent.Replace("<!--Page.Style-->", Properties.Resources.CssGeneric);

			// The theme value is HTML-encoded before it replaces the bare DS.Session.Theme text.
			if (RequestParameters.ContainsKey("theme"))
			{
				ResponseContent.Replace("DS.Session.Theme", HttpUtility.HtmlEncode(RequestParameters["theme"]));
			}

			// Without a project, or with the control-system function module off, non-tray requests
			// get the inactive-function page; ContentAvailable then only stops the login JSON from
			// being built, and later replacements run on the error page.
			if ((this._HostingProject == null || (this._HostingProject.Configuration.EnabledFunctionModules & FunctionModuleType.WFControlSystem) != FunctionModuleType.WFControlSystem)
                && !IsMiniApplet)
			{
				ResponseContent = new StringBuilder(Properties.Resources.ErrorPageInactiveFunction);
				ResponseContent.Replace("<!--DS.DefaultLanguage-->", _DefaultLanguage);
				ContentAvailable = false;
			}

			String VirtPath = _VirtualPath;
            // Neuen Request abfangen
            if (this._HostingProject != null)
            {
                // No user parameter marks a fresh visitor, who gets the login box with a form
                // posting to action=login; body fields are merged after the query, so a form field
                // named user replaces the "[ID]" value in that URL.
                if (!RequestParameters.ContainsKey("user"))
                {
                    ResponseContent.Replace("<!--Page.Info-->", "Benutzeranmeldung<br>" + this._HostingProject.Name);
                    ResponseContent.Replace("<!--Page.Content-->", Properties.Resources.DPBoxLogin);
                    // uncache carries the current tick count so each generated link is a distinct
                    // URL.
                    ResponseContent.Replace("<!--Box.Action.Form-->", String.Format(
                        "{0}?uncache={1}&action=login&user=[ID]", VirtPath, DateTime.Now.Ticks));
                    ResponseContent.Replace("<!--Page.Action-->", "&raquo; <a href='JavaScript:document.forms[0].submit();'>Anmelden</a>");
                }
                else if (RequestParameters.ContainsKey("action"))
                {
                    String Action = RequestParameters["action"];
                    String UserID = String.Empty;
                    Boolean ValidLogin = false;
                    Boolean TypeEdit = false;
                    Boolean TypeVisu = false;

                    // The client address ties a session to the machines that logged in to it; both
                    // logoff and session continuation check it.
                    String ClientAddr = e.Request.RemoteEndPoint.Address.ToString();

                    // anmelden
                    if (Action == "login")
                    {
                        String login = RequestParameters.ContainsKey("user") ? RequestParameters["user"] : String.Empty;
                        String passwd = RequestParameters.ContainsKey("pass") ? RequestParameters["pass"] : String.Empty;
                        // Login and password come from the merged parameters; a missing one is
                        // passed as an empty string.
                        IOperator UserObject = this._HostingProject.Configuration.AccessManager.ValidateLogin(login, passwd, false);
                        ISystemEvent SysEntry = ObjectFactory.CreateInstance<ISystemEvent>();
                        SysEntry.Reference = "DS";
                        SysEntry.SourceID = this._ID;
                        // Sessions are keyed by operator ID and expire ten minutes after the last
                        // login or accepted request; a relogin refreshes expiry and operation
                        // level and adds the client address if it is new.
                        if (UserObject != null && UserObject.Active)
                        {
                            // Im Fall eines Relogin die Ablaufzeit aktualisieren
                            if (SessionCatalog.Sessions.ContainsKey(UserObject.ID))
                            {
                                SessionCatalog.Sessions[UserObject.ID].Timeout = DateTime.Now.AddMinutes(10);
                                SessionCatalog.Sessions[UserObject.ID].OperationLevel = UserObject.OperationLevel;
                                if (!SessionCatalog.Sessions[UserObject.ID].Locations.Contains(ClientAddr))
                                    SessionCatalog.Sessions[UserObject.ID].Locations.Add(ClientAddr);
                            }
                            else // sonst neuen Eintrag erzeugen
                            {
                                ISessionContainer NewSession = ObjectFactory.CreateInstance<ISessionContainer>();
                                NewSession.Login = login;
                                NewSession.Timeout = DateTime.Now.AddMinutes(10);
                                NewSession.OperationLevel = UserObject.OperationLevel;
                                NewSession.Locations.Add(ClientAddr);
                                SessionCatalog.Sessions.Add(UserObject.ID, NewSession);
                            }
                            UserID = UserObject.ID;
                            ValidLogin = true;

                            // ReturnAsAjaxResponse is true, so Action becomes "ajax" and, with
                            // ValidLogin set, the ajax branch below fills the markers of the login
                            // JSON.
                            if (ReturnAsAjaxResponse == true)
                            {
                                Action = "ajax";
                            }
                            else
                            {
                                TypeEdit = true;
                            }

                            SysEntry.SourceDetail = "Benutzeranmeldung erfolgreich.";
                            SysEntry.OperatorID = UserID;
                            // On a relogin the logged name comes from the existing session, that
                            // is the login it was created with.
                            SysEntry.OperatorDetail = SessionCatalog.Sessions[UserID].Login;
                        }
                        else
                        {
                            SysEntry.SourceDetail = "Benutzeranmeldung fehl geschlagen.";
                            SysEntry.OperatorDetail = login;
                        }
                        // Success and failure are both recorded; a failed attempt carries the
                        // entered login and no operator ID.
                        this._HostingProject.Events.SystemEvents.AddEvent(SysEntry);

                        //Insert login data to ajax template
                        if (ContentAvailable)
                        {
                            // The data list holds the login, user ID and project name markers,
                            // which the ajax branch replaces because Action was switched; a failed
                            // login leaves ValidLogin false and goes to the invalid-operator
                            // branch instead.
                            ResponseContent = new StringBuilder(Properties.Resources.AjaxJsonTemplate);
                            ResponseContent.Replace("<!--Ajax.Header.Info-->", "NORRETOR DS GUI login");
                            ResponseContent.Replace("<!--Ajax.Header.Error-->", "");
                            ResponseContent.Replace("<!--Ajax.Header.ResponseType-->", "DS.GUI.Login");
                            ResponseContent.Replace("<!--Ajax.Header.DataInfo-->", ValidLogin.ToString().ToLower());
                            ResponseContent.Replace("<!--Ajax.Data.Type-->", "Values");
                            ResponseContent.Replace("<!--Ajax.Data.List-->", "\"<!--DS.Info.Login-->\", \"<!--DS.Session.UserID-->\", \"<!--DS.Info.ProjectName-->\"");
                        }
                    }
                    else if (Action == "logoff")
                    {
                        // The user parameter is present, as the outer check requires. Only this
                        // client's address is removed, and the session ends when no address is
                        // left, so another machine logged in as the same operator stays signed in.
                        UserID = RequestParameters["user"];
                        if (SessionCatalog.Sessions.ContainsKey(UserID))
                        {
                            if (SessionCatalog.Sessions[UserID].Locations.Contains(ClientAddr))
                            {
                                SessionCatalog.Sessions[UserID].Locations.Remove(ClientAddr);
                            }

                            if (SessionCatalog.Sessions[UserID].Locations.Count == 0)
                            {
                                SessionCatalog.Sessions.Remove(UserID);
                            }
                        }
                        // Logoff counts as valid so "[ID]" is filled, but no action branch matches
                        // "logoff", and the page goes out with only the replacements made so far.
                        ValidLogin = true;
                    }
                    // Wenn nicht, dann Sessionfortsetzung pruefen
                    else
                    {
                        UserID = RequestParameters["user"];
                        // A session continues only from an address that logged in to it
                        if (SessionCatalog.Sessions.ContainsKey(UserID) && SessionCatalog.Sessions[UserID].Locations.Contains(ClientAddr))
                        {
                            // An expired session is rejected but not removed; each accepted
                            // request moves expiry to ten minutes after itself, e.g. a request
                            // five minutes after login pushes it to fifteen minutes after login.
                            if (SessionCatalog.Sessions[UserID].Timeout > DateTime.Now)
                            {
                                SessionCatalog.Sessions[UserID].Timeout = DateTime.Now.AddMinutes(10);
                                ValidLogin = true;
                            }
                        }
                    }

                    if (ValidLogin)
                    {
                        // Fills every "[ID]" marker in the current template with the operator ID,
                        // including those in the login box form action.
                        ResponseContent.Replace("[ID]", UserID);

                        // IndexOf == 0 means the action starts with that name; write access to the
                        // data point configuration is checked for this operator before any value
                        // is set.
                        if ((Action.IndexOf("editapply") == 0 || Action.IndexOf("visuapply") == 0)
                            && this._HostingProject.Configuration.AccessManager.ValidateAccess(this._HostingProject.Configuration.DataPoints, UserID, AccessPermissionType.Write))
                        {
                            TypeEdit = Action.IndexOf("editapply") == 0;
                            TypeVisu = Action.IndexOf("visuapply") == 0;
                            // The body was read with the request parameters already.
                            String NewValue = RequestParameters.ContainsKey("newvalue") ? RequestParameters["newvalue"] : String.Empty;

                            // The data point ID comes from the URL query, while the new value may
                            // come from query or body; the point is given these state flags before
                            // UpdateDataPoint takes it.
                            ILiveDataPoint DataPointToAssign = this._HostingProject.Data.DataPoints.GetDataPoint(e.Request.QueryString["dpid"]);
                            DataPointToAssign.ValueString = NewValue;
                            DataPointToAssign.ValueState = DataPointValueState.DataInvalid | DataPointValueState.LiveLinkBroken | DataPointValueState.LinkBrokenSpecific;
                            this._HostingProject.Data.DataPoints.UpdateDataPoint(DataPointToAssign);
                        }

                        // After editapply the list is shown again; plain "list" shows it without a
                        // write.
                        if (Action == "list" || TypeEdit)
                        {
                            ResponseContent.Replace("<!--Page.Info-->", "Datenpunkte (<!--Page.Info-->) <!--Page.Filter-->");

                            // A missing or unparsable page number becomes 0, since TryParse sets 0
                            // on failure; negative numbers are raised to 0.
                            String pPage = String.IsNullOrEmpty(e.Request.QueryString["page"]) ? "0" : e.Request.QueryString["page"];
                            Int32 nPage;
                            if (Int32.TryParse(pPage, out nPage))
                            {
                                nPage = Math.Max(nPage, 0);
                            }

                            // Orders live points by LegacyIndex; a clash moves the later point to
                            // the next free key, so indexes 3, 3, 4 become keys 3, 4, 5 in
                            // enumeration order.
                            SortedDictionary<Int64, ILiveDataPoint> ReOrderedDPList = new SortedDictionary<Int64, ILiveDataPoint>();
                            foreach (ILiveDataPoint OneDP in this._HostingProject.Data.DataPoints.Items.Values)
                            {
                                Int64 NewIndex = OneDP.LegacyIndex;
                                while (ReOrderedDPList.ContainsKey(NewIndex)) NewIndex++;
                                ReOrderedDPList.Add(NewIndex, OneDP);
                            }

                            // Caps the page at Count / 5 with five points per page; for 12 points
                            // pages 0 to 2 exist and a request for page 7 shows page 2.
                            nPage = Math.Min(ReOrderedDPList.Count / 5, nPage);
                            ResponseContent.Replace("<!--Page.Info-->", ReOrderedDPList.Count.ToString());

                            Int32 DPIdx = 0;
                            foreach (ILiveDataPoint OneDP in ReOrderedDPList.Values)
                            {
                                // DPIdx is compared before it is incremented, so items 0 to 4
                                // belong to page 0, while the title shows the incremented,
                                // one-based number, e.g. "[1]" for the first item.
                                if (DPIdx++ / 5 == nPage)
                                {
                                    // The configuration point paired with a live point is the
                                    // first one with the same LegacyIndex.
                                    String ConfigDPID = this._HostingProject.Configuration.DataPoints.Items.Values.Where(dp => dp.LegacyIndex == OneDP.LegacyIndex).Select(dp => dp.ID).FirstOrDefault();
                                    IConfigurationDataPoint ConfigDP = this._HostingProject.Configuration.DataPoints.GetDataPoint(ConfigDPID);
                                    String BoxInfo = Properties.Resources.DPBoxList.Replace("<!--DP.Title-->", String.Format("[{0}] {1}", DPIdx, ConfigDP.Description));
                                    BoxInfo = BoxInfo.Replace("<!--DP.Class-->", "box-title");
                                    BoxInfo = BoxInfo.Replace("<!--DP.OPCTag-->", "OPC Tag: " + OneDP.OPCTag);
                                    BoxInfo = BoxInfo.Replace("<!--DP.Value-->", "Wert: " + OneDP.ValueString);
                                    BoxInfo = BoxInfo.Replace("<!--Box.Action.Edit-->", String.Format(
                                        "{0}?uncache={1}&user={2}&action=edit&dpid={3}", VirtPath, DateTime.Now.Ticks, UserID, OneDP.ID));
                                    // Each box is inserted in front of a fresh marker, so boxes
                                    // stack in list order.
                                    ResponseContent.Replace("<!--Page.Content-->", BoxInfo + "\r\n<!--Page.Content-->");
                                }
                            }

                            // Back link only after the first page, refresh link always, next link
                            // only while points remain: for 12 points page 1 shows next (12 > 10)
                            // and page 2 does not (12 > 15 fails). Each link except next re-adds
                            // the marker for the one after it.
                            if (nPage > 0)
                            {
                                ResponseContent.Replace("<!--Page.Action-->", String.Format(
                                    "&raquo; <a href='{0}?uncache={1}&user={2}&action=list&page={3}'>Zurück</a> <!--Page.Action-->",
                                    VirtPath, DateTime.Now.Ticks, UserID, nPage - 1));
                            }
                            ResponseContent.Replace("<!--Page.Action-->", String.Format(
                                "&raquo; <a href='{0}?uncache={1}&user={2}&action=list&page={3}'>Aktualisieren</a> <!--Page.Action-->",
                                VirtPath, DateTime.Now.Ticks, UserID, nPage));

                            if (ReOrderedDPList.Count > (nPage + 1) * 5)
                            {
                                ResponseContent.Replace("<!--Page.Action-->", String.Format(
                                    "&raquo; <a href='{0}?uncache={1}&user={2}&action=list&page={3}'>Weiter</a>",
                                    VirtPath, DateTime.Now.Ticks, UserID, nPage + 1));
                            }

                            ResponseContent.Replace("<!--Page.Functions-->", Properties.Resources.DPPageFunctions);

                            // Turns the list URL pattern into a visu URL before formatting,
                            // keeping the same page number.
                            ResponseContent.Replace("<!--Page.Nav.Visu-->", String.Format(
                                "{0}?uncache={1}&user={2}&action=list&page={3}".Replace("action=list", "action=visu"),
                                VirtPath, DateTime.Now.Ticks, UserID, nPage));
                        }
                        else if (Action == "edit")
                        {
                            ResponseContent.Replace("<!--Page.Info-->", "Datenpunkt setzen");

                            // Without a dpid in the URL an error box with a link back to the list
                            // is shown.
                            if (String.IsNullOrEmpty(e.Request.QueryString["dpid"]))
                            {
                                ResponseContent.Replace("<!--Page.Content-->", Properties.Resources.DPBoxError);
                                ResponseContent.Replace("<!--Error.Detail-->", "Es wurde kein zu editierender Datenpunkt gefunden!");
                                ResponseContent.Replace("<!--Page.Action-->", String.Format(
                                    "&raquo; <a href='{0}?uncache={1}&user={2}&action=list'>Weiter</a>",
                                    VirtPath, DateTime.Now.Ticks, UserID));
                            }
                            else
                            {
                                // The edit form posts to editapply for the same point, which
                                // writes the value and then shows the list.
                                ILiveDataPoint OriDP = this._HostingProject.Data.DataPoints.GetDataPoint(e.Request.QueryString["dpid"]);
                                String OneDID = this._HostingProject.Configuration.DataPoints.Items.Values.Where(dp => dp.LegacyIndex == OriDP.LegacyIndex).Select(dp => dp.ID).FirstOrDefault();
                                IConfigurationDataPoint OneDP = this._HostingProject.Configuration.DataPoints.GetDataPoint(OneDID);
                                String BoxInfo = Properties.Resources.DPBoxEdit.Replace("<!--DP.Title-->", OneDP.Description);
                                BoxInfo = BoxInfo.Replace("<!--DP.Class-->", "box-title");
                                BoxInfo = BoxInfo.Replace("<!--DP.OPCTag-->", "OPC Tag: " + OriDP.OPCTag);
                                BoxInfo = BoxInfo.Replace("<!--DP.Value-->", "Aktueller Wert: " + OriDP.ValueString);
                                BoxInfo = BoxInfo.Replace("<!--Box.Action.Form-->", String.Format(
                                    "{0}?uncache={1}&user={2}&action=editapply&dpid={3}", VirtPath, DateTime.Now.Ticks, UserID, OriDP.ID));
                                BoxInfo = BoxInfo.Replace("<!--Box.Action.Function-->", "&raquo; <a href='JavaScript:document.forms[0].submit();'>Übernehmen</a>");
                                ResponseContent.Replace("<!--Page.Content-->", BoxInfo + "\r\n<!--Page.Content-->");
                                ResponseContent.Replace("<!--Page.Action-->", String.Format(
                                    "&raquo; <a href='{0}?uncache={1}&user={2}&action=list'>Zurück zur Liste</a>",
                                    VirtPath, DateTime.Now.Ticks, UserID));
                            }
                        }
                        else if (Action == "visu" || TypeVisu)
                        {
                            // Visu pages use their own template, so replacements made on the main
                            // page are dropped; the style sheet follows the user agent text.
                            ResponseContent = new StringBuilder(Properties.Resources.DPPageVisu);
                            if (e.Request.UserAgent.IndexOf("iPhone") != -1)
                            {
                                ResponseContent.Replace("<!--Page.Style-->", Properties.Resources.CssIphone);
                            }
                            else if (e.Request.UserAgent.IndexOf("BlackBerry83") != -1)
                            {
                                ResponseContent.Replace("<!--Page.Style-->", Properties.Resources.CssBb83);
                            }
                            else
                            {
                                ResponseContent.Replace("<!--Page.Style-->", Properties.Resources.CssGeneric);
                            }

                            // Four fixed data points are placed by LegacyIndex at fixed
                            // coordinates: 2 and 12 as value boxes, 3 and 4 as on/off switches.
                            // Each is shown only when both collections hold more items than the
                            // index; that is a count check, and the point itself is found by
                            // LegacyIndex.
                            Int32 DPIndex = 2;

                            // Schraegverstellung
                            if (this._HostingProject.Data.DataPoints.Items.Count > DPIndex && this._HostingProject.Configuration.DataPoints.Items.Count > DPIndex)
                            {
                                String OneDPTag = this._HostingProject.Data.DataPoints.Items.Values.Where(dp => dp.LegacyIndex == DPIndex).Select(dp => dp.ID).FirstOrDefault();
                                ILiveDataPoint OriDP = this._HostingProject.Data.DataPoints.GetDataPoint(OneDPTag);
                                String OneDID = this._HostingProject.Configuration.DataPoints.Items.Values.Where(dp => dp.LegacyIndex == DPIndex).Select(dp => dp.ID).FirstOrDefault();
                                IConfigurationDataPoint OneDP = this._HostingProject.Configuration.DataPoints.GetDataPoint(OneDID);
                                String DragNDrop = Properties.Resources.DPVisuEdit.Replace("<!--DP.Title-->", OneDP.Description);
                                DragNDrop = DragNDrop.Replace("<!--DP.Class-->", "box-title");
                                DragNDrop = DragNDrop.Replace("<!--DP.Value-->", "Aktueller Wert: " + OriDP.ValueString);
                                DragNDrop = DragNDrop.Replace("<!--Box.X-->", "60");
                                DragNDrop = DragNDrop.Replace("<!--Box.Y-->", "460");
                                DragNDrop = DragNDrop.Replace("<!--Box.Action.Form-->", String.Format(
                                    "{0}?uncache={1}&user={2}&action=visuapply&dpid={3}", VirtPath, DateTime.Now.Ticks, UserID, OriDP.ID));
                                DragNDrop = DragNDrop.Replace("<!--Box.Action.Function-->", "&raquo; <a href='JavaScript:document.forms[0].submit();'>Wert setzen</a>");
                                
                                ResponseContent.Replace("<!--Page.Content-->", DragNDrop + "\r\n<!--Page.Content-->");
                            }

                            DPIndex = 12;

                            // Kaeltemittelknoten
                            if (this._HostingProject.Data.DataPoints.Items.Count > DPIndex && this._HostingProject.Configuration.DataPoints.Items.Count > DPIndex)
                            {
                                String OneDPTag = this._HostingProject.Data.DataPoints.Items.Values.Where(dp => dp.LegacyIndex == DPIndex).Select(dp => dp.ID).FirstOrDefault();
                                ILiveDataPoint OriDP = this._HostingProject.Data.DataPoints.GetDataPoint(OneDPTag);
                                String OneDID = this._HostingProject.Configuration.DataPoints.Items.Values.Where(dp => dp.LegacyIndex == DPIndex).Select(dp => dp.ID).FirstOrDefault();
                                IConfigurationDataPoint OneDP = this._HostingProject.Configuration.DataPoints.GetDataPoint(OneDID);
                                String DragNDrop = Properties.Resources.DPVisuEdit.Replace("<!--DP.Title-->", OneDP.Description);
                                DragNDrop = DragNDrop.Replace("<!--DP.Class-->", "box-title");
                                DragNDrop = DragNDrop.Replace("<!--DP.Value-->", "Aktueller Wert: " + OriDP.ValueString);
                                DragNDrop = DragNDrop.Replace("<!--Box.X-->", "580");
                                DragNDrop = DragNDrop.Replace("<!--Box.Y-->", "340");
                                DragNDrop = DragNDrop.Replace("<!--Box.Action.Form-->", String.Format(
                                    "{0}?uncache={1}&user={2}&action=visuapply&dpid={3}", VirtPath, DateTime.Now.Ticks, UserID, OriDP.ID));
                                // This box is the second form on the page, since the box for index
                                // 2 is inserted first, so its submit link targets forms[1].
                                DragNDrop = DragNDrop.Replace("<!--Box.Action.Function-->", "&raquo; <a href='JavaScript:document.forms[1].submit();'>Wert setzen</a>");
                                ResponseContent.Replace("<!--Page.Content-->", DragNDrop + "\r\n<!--Page.Content-->");
                            }

                            DPIndex = 3;

                            // Halm/Primär
                            if (this._HostingProject.Data.DataPoints.Items.Count > DPIndex && this._HostingProject.Configuration.DataPoints.Items.Count > DPIndex)
                            {
                                String OneDPTag = this._HostingProject.Data.DataPoints.Items.Values.Where(dp => dp.LegacyIndex == DPIndex).Select(dp => dp.ID).FirstOrDefault();
                                ILiveDataPoint OriDP = this._HostingProject.Data.DataPoints.GetDataPoint(OneDPTag);
                                String OneDID = this._HostingProject.Configuration.DataPoints.Items.Values.Where(dp => dp.LegacyIndex == DPIndex).Select(dp => dp.ID).FirstOrDefault();
                                IConfigurationDataPoint OneDP = this._HostingProject.Configuration.DataPoints.GetDataPoint(OneDID);
                                String DragNDrop = Properties.Resources.DPVisuLedSwitch;

                                // A value of exactly "1" shows the on LED with a link setting 0;
                                // any other value shows the off LED with a link setting 1.
                                // newvalue rides in the query, which ExtractRequestParameters
                                // merges, so visuapply reads it.
                                if (OriDP.ValueString == "1")
                                {
                                    DragNDrop = DragNDrop.Replace("<!--Switch.LED-->", "b-con-ds-led-on.gif");
                                    DragNDrop = DragNDrop.Replace("<!--Switch.Text-->", OneDP.Description + ": Ausschalten");
                                    DragNDrop = DragNDrop.Replace("<!--Switch.Action-->", String.Format(
                                        "{0}?uncache={1}&user={2}&action=visuapply&newvalue=0&dpid={3}", VirtPath, DateTime.Now.Ticks, UserID, OriDP.ID));
                                }
                                else
                                {
                                    DragNDrop = DragNDrop.Replace("<!--Switch.LED-->", "b-con-ds-led-off.gif");
                                    DragNDrop = DragNDrop.Replace("<!--Switch.Text-->", OneDP.Description + ": Einschalten");
                                    DragNDrop = DragNDrop.Replace("<!--Switch.Action-->", String.Format(
                                        "{0}?uncache={1}&user={2}&action=visuapply&newvalue=1&dpid={3}", VirtPath, DateTime.Now.Ticks, UserID, OriDP.ID));
                                }

                                DragNDrop = DragNDrop.Replace("<!--Switch.X-->", "160");
                                DragNDrop = DragNDrop.Replace("<!--Switch.Y-->", "140");
                                ResponseContent.Replace("<!--Page.Content-->", DragNDrop + "\r\n<!--Page.Content-->");
                            }

                            DPIndex = 4;

                            // Nachlauf/Sekundär
                            if (this._HostingProject.Data.DataPoints.Items.Count > DPIndex && this._HostingProject.Configuration.DataPoints.Items.Count > DPIndex)
                            {
                                String OneDPTag = this._HostingProject.Data.DataPoints.Items.Values.Where(dp => dp.LegacyIndex == DPIndex).Select(dp => dp.ID).FirstOrDefault();
                                ILiveDataPoint OriDP = this._HostingProject.Data.DataPoints.GetDataPoint(OneDPTag);
                                String OneDID = this._HostingProject.Configuration.DataPoints.Items.Values.Where(dp => dp.LegacyIndex == DPIndex).Select(dp => dp.ID).FirstOrDefault();
                                IConfigurationDataPoint OneDP = this._HostingProject.Configuration.DataPoints.GetDataPoint(OneDID);
                                String DragNDrop = Properties.Resources.DPVisuLedSwitch;

                                if (OriDP.ValueString == "1")
                                {
                                    DragNDrop = DragNDrop.Replace("<!--Switch.LED-->", "b-con-ds-led-on.gif");
                                    DragNDrop = DragNDrop.Replace("<!--Switch.Text-->", OneDP.Description + ": Ausschalten");
                                    DragNDrop = DragNDrop.Replace("<!--Switch.Action-->", String.Format(
                                        "{0}?uncache={1}&user={2}&action=visuapply&newvalue=0&dpid={3}", VirtPath, DateTime.Now.Ticks, UserID, OriDP.ID));
                                }
                                else
                                {
                                    DragNDrop = DragNDrop.Replace("<!--Switch.LED-->", "b-con-ds-led-off.gif");
                                    DragNDrop = DragNDrop.Replace("<!--Switch.Text-->", OneDP.Description + ": Einschalten");
                                    DragNDrop = DragNDrop.Replace("<!--Switch.Action-->", String.Format(
                                        "{0}?uncache={1}&user={2}&action=visuapply&newvalue=1&dpid={3}", VirtPath, DateTime.Now.Ticks, UserID, OriDP.ID));
                                }

                                DragNDrop = DragNDrop.Replace("<!--Switch.X-->", "210");
                                DragNDrop = DragNDrop.Replace("<!--Switch.Y-->", "140");
                                ResponseContent.Replace("<!--Page.Content-->", DragNDrop + "\r\n<!--Page.Content-->");
                            }

                            // The refresh link keeps the marker for the list link that follows it.
                            ResponseContent.Replace("<!--Page.Action-->", String.Format(
                                "&raquo; <a href='{0}?uncache={1}&user={2}&action=visu'>Seite aktualisieren</a><br>\r\n<!--Page.Action-->",
                                VirtPath, DateTime.Now.Ticks, UserID));

                            ResponseContent.Replace("<!--Page.Action-->", String.Format(
                                "&raquo; <a href='{0}?uncache={1}&user={2}&action=list'>Datenpunktliste</a>",
                                VirtPath, DateTime.Now.Ticks, UserID));
                        }
                        else if (Action == "ajax")
                        {
                            // Reached after a successful login or by a direct ajax request; the
                            // theme text is HTML-encoded before insertion.
                            if (RequestParameters.ContainsKey("theme"))
                            {
                                ResponseContent.Replace("DS.Session.Theme", HttpUtility.HtmlEncode(RequestParameters["theme"]));
                            }

                            ResponseContent.Replace("<!--DS.Session.UserID-->", UserID);
                            ResponseContent.Replace("<!--DS.Info.ProjectName-->", this._HostingProject.Name);
                            ResponseContent.Replace("<!--DS.Info.Login-->", SessionCatalog.Sessions[UserID].Login);

                            // Removes the text between two debug markers:
                            // "A//<!--BTT.Debug-->B//<!--BTT.Debug-->C" becomes "AC". Empty parts
                            // are dropped before counting, and fewer than three parts leave the
                            // content as it is.
                            String[] Result = ResponseContent.ToString().Split(new String[] { "//<!--BTT.Debug-->" }, StringSplitOptions.RemoveEmptyEntries);
                            if (Result.Length > 2)
                            {
                                ResponseContent = new StringBuilder(Result[0] + Result[2]);
                            }
                        }
                        else if (Action == "ds-data-live")
                        {
                            // Live data answer: a JSON layout list and a values list built from
                            // the operator's applet controls, after an optional setvalue.
                            ResponseContent = new StringBuilder(Properties.Resources.AjaxJsonTemplate);
                            ResponseContent.Replace("<!--Ajax.Header.Info-->", "NORRETOR DS live data");
                            ResponseContent.Replace("<!--Ajax.Header.Error-->", "");
                            ResponseContent.Replace("<!--Ajax.Header.ResponseType-->", "DS.DATA.Live");
                            ResponseContent.Replace("<!--Ajax.Header.DataInfo-->", String.Empty);

                            IOperator Operator4DS = this._HostingProject.Configuration.AccessManager.GetOperator(UserID);
                            if (RequestParameters.ContainsKey("actiondetail")) // Aktion am Server ausfuehren
                            {
                                String OPCTag = RequestParameters.ContainsKey("datapointid") ? RequestParameters["datapointid"] : String.Empty;
                                // Only a data point among the operator's controls is set, and only with write access to the data points
                                if (RequestParameters["actiondetail"] == "setvalue" && Operator4DS != null
                                    && (IsMiniApplet ? Operator4DS.MiniApplet : Operator4DS.MaxiApplet).Any(Control => Control.Split('\t').Length > 9 && Control.Split('\t')[1] == OPCTag)
                                    && this._HostingProject.Configuration.AccessManager.ValidateAccess(this._HostingProject.Configuration.DataPoints, UserID, AccessPermissionType.Write)) // DP-Wert aendern
                                {
                                    // The new value goes into a fresh point identified by its OPC
                                    // tag; AdoptIDfromOPCTag gives it an ID and
                                    // UpdateDataPointRequest hands it on, with the same state
                                    // flags as editapply.
                                    String NewVal = RequestParameters.ContainsKey("newvalue") ? RequestParameters["newvalue"] : String.Empty;
                                    ILiveDataPoint SetValueDP = ObjectFactory.CreateInstance<ILiveDataPoint>();
                                    SetValueDP.OPCTag = OPCTag;
                                    SetValueDP.ValueString = NewVal;
                                    SetValueDP.ValueState = DataPointValueState.DataInvalid | DataPointValueState.LiveLinkBroken | DataPointValueState.LinkBrokenSpecific;
                                    SetValueDP.AdoptIDfromOPCTag();
                                    this._HostingProject.Data.DataPoints.UpdateDataPointRequest(SetValueDP);
                                }
                            }
                            ResponseContent.Replace("<!--Ajax.Data.Type-->", "Layout");
                            // The bracketed data list becomes a layout array and a "Values" array,
                            // each with a marker where items are appended.
                            ResponseContent.Replace("[<!--Ajax.Data.List-->]", "[<!--Ajax.Layout.List-->],\n\"Values\": [<!--Ajax.Values.List-->]");

                            if (Operator4DS != null)
                            {
                                String[] Controls = IsMiniApplet ? Operator4DS.MiniApplet : Operator4DS.MaxiApplet;

                                foreach (String Control in Controls)
                                {
                                    // A control is a tab-separated line of at least ten fields: 0
                                    // shown flag, 1 data point key, 2 name, 3 type, 4 unit, 5 to 7
                                    // minimum, step and maximum, 8 operated, 9 value to send, and
                                    // optionally 10 switch address, 11 icon (default "0") and 12
                                    // attention (default "false").
                                    String[] ControlDefinition = Control.Split('\t');
                                    // Convert.ToBoolean reads field 0 as "True" or "False" in any
                                    // letter case.
                                    Boolean ValidControlLayout = ControlDefinition.Length > 9 && Convert.ToBoolean(ControlDefinition[0]);

                                    if (ValidControlLayout)
                                    {
                                        StringBuilder Layout = new StringBuilder(Properties.Resources.AjaxLayoutItem + ",\n<!--Ajax.Layout.List-->");
                                        // Backslashes are doubled for JSON string content; decimal
                                        // commas become dots so "0,5" reads as 0.5.
                                        Layout.Replace("<!--Ajax.Layout.ID-->", ControlDefinition[1].Replace("\\", "\\\\"));
                                        Layout.Replace("<!--Ajax.Layout.Name-->", ControlDefinition[2].Replace("\\", "\\\\"));
                                        Layout.Replace("<!--Ajax.Layout.Type-->", ControlDefinition[3]);
                                        Layout.Replace("<!--Ajax.Layout.Unit-->", ControlDefinition[4]);
                                        Layout.Replace("<!--Ajax.Layout.ValueMin-->", ControlDefinition[5].Replace(',', '.'));
                                        Layout.Replace("<!--Ajax.Layout.StepWidth-->", ControlDefinition[6].Replace(',', '.'));
                                        Layout.Replace("<!--Ajax.Layout.ValueMax-->", ControlDefinition[7].Replace(',', '.'));
                                        Layout.Replace("<!--Ajax.Layout.Operated-->", ControlDefinition[8]);
                                        // Types 7 and 8 are HTML-escaped and have line breaks
                                        // turned into <br> before quoting, e.g. a<b becomes
                                        // "a&lt;b"; 98 and 99 are quoted unchanged; any other type
                                        // is inserted bare, as a JSON number or literal.
                                        if (ControlDefinition[3] == "7" || ControlDefinition[3] == "8" ||
                                            ControlDefinition[3] == "98" || ControlDefinition[3] == "99") // String escaping for message boxes and websites
                                        {
                                            if (ControlDefinition[3] == "7" || ControlDefinition[3] == "8")
                                            {
                                                ControlDefinition[9] = ControlDefinition[9].Replace("<", "&lt;");
                                                ControlDefinition[9] = ControlDefinition[9].Replace(">", "&gt;");
                                                ControlDefinition[9] = ControlDefinition[9].Replace("\"", "&quot;");
                                                ControlDefinition[9] = ControlDefinition[9].Replace("\r\n", "<br>");
                                                ControlDefinition[9] = ControlDefinition[9].Replace("\n", "<br>");
                                            }
                                            Layout.Replace("<!--Ajax.Layout.ValueSend-->", "\"" + ControlDefinition[9] + "\"");
                                        }
                                        else
                                        {
                                            Layout.Replace("<!--Ajax.Layout.ValueSend-->", ControlDefinition[9]);
                                        }
                                        Layout.Replace("<!--Ajax.Layout.SwitchAddress-->", ControlDefinition.Length > 10 ? ControlDefinition[10].Replace("\\", "\\\\") : String.Empty);
                                        Layout.Replace("<!--Ajax.Layout.Icon-->", ControlDefinition.Length > 11 ? ControlDefinition[11] : "0");
                                        Layout.Replace("<!--Ajax.Layout.Attention-->", ControlDefinition.Length > 12 ? ControlDefinition[12] : "false");
                                        // Each item is inserted followed by ",\n" and a new
                                        // marker; the clean-up at the end removes the trailing
                                        // separator.
                                        ResponseContent.Replace("<!--Ajax.Layout.List-->", Layout.ToString());

                                        StringBuilder Values = new StringBuilder(Properties.Resources.AjaxDataItem + ",\n<!--Ajax.Values.List-->");
                                        Values.Replace("<!--Ajax.Data.ID-->", ControlDefinition[1].Replace("\\", "\\\\"));
                                        ILiveDataPoint FoundDP = null;
                                        // Blacklisted IDs skip the lookup and report an empty
                                        // value.
                                        if (!_LiveDPBlackList.Contains(ControlDefinition[1]))
                                        {
                                            if (_LiveDPCache.ContainsKey(ControlDefinition[1]))
                                            {
                                                FoundDP = _LiveDPCache[ControlDefinition[1]];
                                            }
                                            else
                                            {
                                                FoundDP = this._HostingProject.Data.DataPoints.GetDataPoint(ControlDefinition[1]);
                                                if (FoundDP != null)
                                                {
                                                    _LiveDPCache.Add(ControlDefinition[1], FoundDP);
                                                }
                                                else
                                                {
                                                    _LiveDPBlackList.Add(ControlDefinition[1]);
                                                }
                                            }
                                        }
                                        Values.Replace("<!--Ajax.Data.Value-->", FoundDP != null ? FoundDP.ValueString : String.Empty);
                                        ResponseContent.Replace("<!--Ajax.Values.List-->", Values.ToString());
                                    }

                                    // A single-field control holding JSON with "Active":true is a
                                    // custom control definition; it is parsed with Newtonsoft.Json
                                    // once and then taken from the cache by its text.
                                    Boolean ValidControlJSONObject = ControlDefinition.Length == 1 && ControlDefinition[0].IndexOf("\"Active\":true") != -1;
                                    if (ValidControlJSONObject)
                                    {
                                        AppletControlDefinition CustomControl;

                                        if (_ControlCache.ContainsKey(ControlDefinition[0]))
                                        {
                                            CustomControl = _ControlCache[ControlDefinition[0]];
                                        }
                                        else
                                        {
                                            CustomControl = Newtonsoft.Json.JsonConvert.DeserializeObject<AppletControlDefinition>(ControlDefinition[0]);
                                            _ControlCache.Add(ControlDefinition[0], CustomControl);
                                        }
                                    }
                                }
                            }

                            // Removes the trailing separator and marker:
                            // "i1,\ni2,\n<!--Ajax.Layout.List-->" becomes "i1,\ni2", and with no
                            // controls the bare marker goes, leaving an empty array.
                            ResponseContent.Replace(",\n<!--Ajax.Layout.List-->", String.Empty);
                            ResponseContent.Replace("<!--Ajax.Layout.List-->", String.Empty);
                            ResponseContent.Replace(",\n<!--Ajax.Values.List-->", String.Empty);
                            ResponseContent.Replace("<!--Ajax.Values.List-->", String.Empty);
                        }
                        else if (Action == "ds-data-configuration")
                        {
                            // Timer program answer: settimer changes one program, and gettimers
                            // returns one row per requested program.
                            ResponseContent = new StringBuilder(Properties.Resources.AjaxJsonTemplate);
                            ResponseContent.Replace("<!--Ajax.Header.Info-->", "NORRETOR DS configuration data");
                            ResponseContent.Replace("<!--Ajax.Header.Error-->", "");
                            ResponseContent.Replace("<!--Ajax.Header.ResponseType-->", "DS.DATA.Configuration");
                            ResponseContent.Replace("<!--Ajax.Header.DataInfo-->", String.Empty);

                            if (RequestParameters.ContainsKey("actiondetail")) // Aktion am Server ausfuehren
                            {
                                switch (RequestParameters["actiondetail"])
                                {
                                    case "settimer": // Zeitprogramm aendern
                                        String Parameter = RequestParameters["id"];
                                        ITimerProgram OneProgram = this._HostingProject.Configuration.TimerPrograms.GetProgram(Parameter);
                                        // Only programs used as timer-operated lines can be
                                        // changed or read here; other IDs are skipped without an
                                        // error.
                                        if (OneProgram != null && OneProgram.Usage == TimerProgramUsage.TimerOperatedLine)
                                        {
                                            // The request is applied to a copy, which replaces the program under its lock once all of it is read
                                            OneProgram = OneProgram.CreateShadowCopy<ITimerProgram>();
                                            OneProgram.IsShadowCopy = false;
                                            // The name is URL-decoded with the default encoding;
                                            // active is true only for the exact text "true", and
                                            // weekdays is an integer cast to the weekday flags.
                                            OneProgram.Name = HttpUtility.UrlDecode(RequestParameters["name"], Encoding.Default);
                                            OneProgram.Active = RequestParameters["active"] == "true";
                                            OneProgram.ActiveDays = (TimerWeekDays)Convert.ToInt32(RequestParameters["weekdays"]);

                                            // Eight channels: a channel changes only if its value
                                            // field is present, the channel is active and the
                                            // value is not "#TCNA#", the marker gettimers sends
                                            // for inactive channels; its time is parsed only when
                                            // its value was taken.
                                            for (Int32 TimeIndex = 0; TimeIndex < 8; TimeIndex++)
                                            {
                                                String ValueFormField = "value" + TimeIndex.ToString();

                                                if (RequestParameters.ContainsKey(ValueFormField))
                                                {
                                                    if (!OneProgram.Channels[TimeIndex].Active || RequestParameters[ValueFormField] == "#TCNA#")
                                                    {
                                                        continue;
                                                    }
                                                    OneProgram.Channels[TimeIndex].ValueString = RequestParameters[ValueFormField];
                                                }
                                                else
                                                {
                                                    continue;
                                                }

                                                String ValueFormFieldTime = "time" + TimeIndex.ToString();

                                                if (RequestParameters.ContainsKey(ValueFormFieldTime))
                                                {
                                                    OneProgram.Channels[TimeIndex].Time = DateTime.Parse(RequestParameters[ValueFormFieldTime]);
                                                }
                                            }

                                            // Only when EditProgram returns a program is the copy
                                            // stored and the program released; otherwise the copy
                                            // is dropped.
                                            if (this._HostingProject.Configuration.TimerPrograms.EditProgram(Parameter) != null)
                                            {
                                                this._HostingProject.Configuration.TimerPrograms.UpdateProgram(OneProgram);
                                                this._HostingProject.Configuration.TimerPrograms.ReleaseProgram(Parameter);
                                            }

                                            // Update webelements on webpage
                                            RequestParameters["gettimers"] = Parameter;
                                        }
                                        break;
                                }
                            }

                            // IDs are separated by '|' with empty entries skipped; rows are joined
                            // with ",\r\n".
                            if (RequestParameters.ContainsKey("gettimers")) // Parameter auslesen
                            {
                                String[] RequestedTimers = RequestParameters["gettimers"].Split(new Char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                                String Result = String.Empty;

                                foreach (String OneTimerID in RequestedTimers)
                                {
                                    ITimerProgram OneProgram = this._HostingProject.Configuration.TimerPrograms.GetProgram(OneTimerID);
                                    
                                    if (OneProgram != null && OneProgram.Usage == TimerProgramUsage.TimerOperatedLine)
                                    {
                                        if (Result != String.Empty)
                                        {
                                            Result += ",\r\n";
                                        }

                                        // Row layout: ID, name, active, weekday flags as a number,
                                        // operator list, then eight time/value pairs as "HH:mm"
                                        // and value, closed by a 0 so the last pair's trailing
                                        // comma stays valid, e.g. ["t1", "Line", true, 31, "",
                                        // "06:00", "1", ..., 0].
                                        Result += String.Format("[\"{0}\", \"{1}\", {2}, {3}, ",
                                            OneProgram.ID, OneProgram.Name, OneProgram.Active.ToString().ToLower(), (Int32)OneProgram.ActiveDays);

                                        String DefinedOperators = String.Empty;
                                        // Operators come from the program storage when
                                        // multi-select is on: each row of the two-column array
                                        // adds "col0|col1|", and an array with fewer than two
                                        // columns adds nothing.
                                        if ((Boolean)OneProgram.Storage.Get("MaxiApplet.MultiSelect.Active", false))
                                        {
                                            String[,] TargetOperators = (String[,])OneProgram.Storage.Get("MaxiApplet.MultiSelect.Definition", new String[0, 0]);
                                            for (Int32 dimEntry1 = 0; dimEntry1 < TargetOperators.GetLength(0); dimEntry1++)
                                            {
                                                if (TargetOperators.GetLength(1) > 1)
                                                {
                                                    DefinedOperators += TargetOperators[dimEntry1, 0] + "|" + TargetOperators[dimEntry1, 1] + "|";
                                                }
                                            }
                                        }
                                        Result += String.Format("\"{0}\", ", DefinedOperators);

                                        for (Int32 TimeIndex = 0; TimeIndex < 8; TimeIndex++)
                                        {
                                            // A missing channel is replaced by a new TimerChannel
                                            // in the program object itself before it is read.
                                            if (OneProgram.Channels[TimeIndex] == null)
                                                OneProgram.Channels[TimeIndex] = new TimerChannel();

                                            // Inactive channels send "#TCNA#" instead of their
                                            // value, which settimer recognizes and skips.
                                            String Value = OneProgram.Channels[TimeIndex].Active ? OneProgram.Channels[TimeIndex].ValueString : "#TCNA#";
                                            Result += String.Format("\"{0}\", \"{1}\", ", OneProgram.Channels[TimeIndex].Time.ToString("HH:mm"), Value);
                                        }

                                        Result += "0]";
                                    }
                                }

                                // Without a gettimers parameter the list marker is cleared just
                                // below instead, giving an empty list.
                                ResponseContent.Replace("<!--Ajax.Data.List-->", Result);
                            }

                            ResponseContent.Replace("<!--Ajax.Data.Type-->", "Values");
                            ResponseContent.Replace("<!--Ajax.Data.List-->", String.Empty);
                        }
                    }
                    else
                    {
                        // The session check failed (bad login, unknown user, another address or
                        // expiry): an error box with a link back to the start page.
                        ResponseContent.Replace("<!--Page.Info-->", "FEHLER");
                        ResponseContent.Replace("<!--Page.Content-->", Properties.Resources.DPBoxError);
                        ResponseContent.Replace("<!--Error.Detail-->", "Die Bedienerdaten sind ungültig, bitte melden Sie sich erneut an!");
                        ResponseContent.Replace("<!--Page.Action-->", String.Format(
                            "&raquo; <a href='{0}?uncache={1}'>Weiter</a>", VirtPath, DateTime.Now.Ticks));
                    }
                }
                else
                {
                    // A user parameter without an action is rejected with the same kind of error
                    // box.
                    ResponseContent.Replace("<!--Page.Info-->", "FEHLER");
                    ResponseContent.Replace("<!--Page.Content-->", Properties.Resources.DPBoxError);
                    ResponseContent.Replace("<!--Error.Detail-->", "Die Anfrage an der Server war ungültig, bitte melden Sie sich erneut an!");
                    ResponseContent.Replace("<!--Page.Action-->", String.Format(
                        "&raquo; <a href='{0}?uncache={1}'>Weiter</a>", VirtPath, DateTime.Now.Ticks));
                }
            }
            else
            {
                // With no hosting project every dynamic request gets this error box, whatever its
                // parameters.
                ResponseContent.Replace("<!--Page.Info-->", "FEHLER");
                ResponseContent.Replace("<!--Page.Content-->", Properties.Resources.DPBoxError);
                ResponseContent.Replace("<!--Error.Detail-->", "Es wird kein B-CON Projekt ausgeführt!");
                ResponseContent.Replace("<!--Page.Action-->", String.Format(
                    "&raquo; <a href='{0}?uncache={1}'>Weiter</a>", VirtPath, DateTime.Now.Ticks));
            }

            // Every dynamic path ends here; static file answers returned earlier with
            // ResponseBytes.
            e.ResponseString = ResponseContent.ToString();
		}

		#endregion


		#region delegates

		/// <summary>
		/// Signatures for the two handler dictionaries among the fields: a request handler takes
		/// the parsed parameters, a response handler returns text.
		/// </summary>
		private delegate void RequestHandler(IDictionary<String, String> RequestParameters);
		private delegate String ResponseHandler();

		#endregion
	}
}
