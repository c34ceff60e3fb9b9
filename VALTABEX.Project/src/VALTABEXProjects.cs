/*
 * Keeps the projects of a process that can run as the service, a backup or a client, and sends
 * each project operation either to local work or to a remote server. Each public operation checks
 * its arguments first. With no service proxy, it changes the _Items cache, the configuration
 * folder and the edit locks itself, then broadcasts the result; otherwise it forwards the call
 * through the proxy and returns null. The Raise methods pass results to subscribers, and on a
 * client that keeps a cache they also apply those results to _Items. InitializeProject chooses the
 * local role, creates the stub or proxy, and loads or fetches the project. It also wires
 * configuration changes to a timer that saves every cached project five seconds after the last
 * change.
 */
using System;
using System.Collections.Generic;
using VALTABEX.Interface;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Configuration;
using VALTABEX.Interface.Project.Configuration.Data;
using VALTABEX.Interface.Project.Data;
using VALTABEX.Interface.Project.Data.Live;
using VALTABEX.Interface.Static;
using System.Threading;
using VALTABEX.Interface.Internal;
using VALTABEX.Interface.Internal.Communication;
using VALTABEX.Interface.Internal.DataHandling;
using VALTABEX.Interface.Project.Extensions;
using Tools = VALTABEX.Project.Extensions.Connectivity.DAE.Tools;
using VALTABEX.Project.DataHandling;
using System.IO;
using System.Timers;
using System.Runtime.Serialization;

namespace VALTABEX.Project
{
    /// <summary>
    /// Serialization is custom: GetObjectData writes the base collection's data plus the local
    /// role, and the internal constructor reads them back. Other fields, such as the peer list, the
    /// save timer and the wait handles, are not written and start from their initializer values
    /// after deserialization.
    /// </summary>
    [Serializable()]
    public class VALTABEXProjects : ProjectCollection<IBCONProject>, IBCONProjects, ISerializable
    {
        #region Variable Declaration

        /// <summary>
        /// Delay timer for saving configuration. Each change restarts its 5000 ms countdown and
        /// SaveTimer_Elapsed switches it off again, so a burst of changes leads to one save about
        /// five seconds after the last of them.
        /// </summary>
        private System.Timers.Timer _SaveTimer = new System.Timers.Timer(5000);
        /// <summary>
        /// Kept so the Elapsed handler is attached only once, on the first configuration change,
        /// however many changes follow.
        /// </summary>
        private ElapsedEventHandler _SaveTimerElapsedHandler;
        // client attributes
        private VALTABEXProjectType _LocalApplicationRole = default(VALTABEXProjectType);
        /// <summary>
        /// Peers asked to reconnect after a backup has promoted itself to server; it is empty until
        /// a caller sets PeerList.
        /// </summary>
        private string[] _PeerList = new string[0];
        /// <summary>
        /// Set from the configuration data point callback and waited on in
        /// RaiseOnInitializeProject. As an AutoResetEvent, each Set releases at most one wait and
        /// then resets itself, so each wake of the loop is followed by a fresh count check.
        /// </summary>
        private AutoResetEvent _ConfigurationDataPointsWaitHandle = new AutoResetEvent(false);
        /// <summary>
        /// Serves the same purpose as the configuration handle above, for live data points.
        /// </summary>
        private AutoResetEvent _LiveDataPointsWaitHandle = new AutoResetEvent(false);
        // fallback system attributes
        private Boolean FallbackEnabled = false;
        /// <summary>
        /// Holds the last arguments of InitializeProject so ReInitializeProjectAsync can repeat the
        /// call. It starts empty, which ReInitializeProjectAsync treats as nothing to repeat.
        /// </summary>
        [NonSerialized()]
        private Object[] _ParameterCache = new Object[0];

        /// <summary>
        /// Set by both public constructors, so it refers to the most recently built collection; the
        /// deserialization constructor leaves it as it was.
        /// </summary>
        private static IBCONProjects _Instance;
        #endregion

        #region Constructor / Destructor region

        public VALTABEXProjects()
        {
            // Sets the base class's multicast endpoint to a fixed default.
            _MulticastAddress = "225.5.5.1:80";
            // The configuration folder is given its file name base and extension only when the
            // base class provides a folder object.
            if (ConfigurationFolder != null)
            {
                _ConfigurationFolder.FileNameBase = "VALTABEX";
                _ConfigurationFolder.FileExtension = "project";
            }
            _Instance = this;
        }
        /// <summary>
        /// Chains to the default constructor first, so the folder already has its name settings
        /// when its location is set here.
        /// </summary>
        public VALTABEXProjects(String ConfigurationFolderLocation)
            : this()
        {
            if (_ConfigurationFolder != null)
                _ConfigurationFolder.FolderLocation = ConfigurationFolderLocation;
        }

        /// <summary>
        /// Deserialization constructor: the base restores the collection, then the local role is
        /// read. If the role entry is missing or unreadable, a warning is logged and the role keeps
        /// its default value instead of failing the whole deserialization.
        /// </summary>
        internal VALTABEXProjects(SerializationInfo FieldData, StreamingContext Context)
            : base(FieldData, Context)
        {
            try
            {
                _LocalApplicationRole = (VALTABEXProjectType)FieldData.GetValue("_LocalApplicationRole", typeof(VALTABEXProjectType));
            }
            catch (Exception ex)
            {
                DebugEngine.CreateLogEntry("Error while deserializing object of type " + GetType().FullName + ", .NET exception raised: " + ex.Message, System.Diagnostics.EventLogEntryType.Warning);
            }
        }

        /// <summary>
        /// Writes the base collection's data first and then the role, under the same key that the
        /// deserialization constructor reads; the two names must stay in step.
        /// </summary>
        public void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
        {
            base.GetObjectData(FieldData, Context);
            FieldData.AddValue("_LocalApplicationRole", _LocalApplicationRole);
        }
        #endregion

        #region Service object configuration handling

        /// <summary>
        /// Subscribed to every configuration collection of a project loaded as server. Turning
        /// Enabled off and on restarts the countdown, so a change that arrives within five seconds
        /// of the previous one postpones the save again. Example: changes at 0 s, 2 s and 4 s give
        /// a single save at about 9 s.
        /// </summary>
        private void Configuration_OnCollectionChange(object sender, ConfigurationEventArgs e)
        {
            _SaveTimer.Enabled = false;
            if (_SaveTimerElapsedHandler == null)
            {
                _SaveTimerElapsedHandler = new ElapsedEventHandler(SaveTimer_Elapsed);
                _SaveTimer.Elapsed += _SaveTimerElapsedHandler;
            }
            _SaveTimer.Enabled = true;
        }

        /// <summary>
        /// Runs on a thread pool thread when the countdown expires. The timer is switched off first
        /// because it would otherwise fire again every five seconds. Every cached project is saved,
        /// not only the changed one. A failure on one project goes to the debug output and the loop
        /// moves on to the next project.
        /// </summary>
        private void SaveTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _SaveTimer.Enabled = false;
            foreach (IBCONProject Project in _Items.Values)
            {
                try
                {
                    _ConfigurationFolder.Save(Project);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(ex.Message);
                    continue;
                }
            }
        }

        #endregion

        #region Global properties

        /// <summary>
        /// Returns the collection set by the last public constructor, or null if none has been
        /// built yet.
        /// </summary>
        public static IBCONProjects Instance
        {
            get
            {
                return _Instance;
            }
        }

        /// <summary>
        /// Represents the server instance in the role of the client's local
        /// application.
        /// </summary>
        public VALTABEXProjectType LocalApplicationRole
        {
            get
            {
                return _LocalApplicationRole;
            }
        }
        /// <summary>
        /// The setter replaces the whole array. It is read only when a promotion to server asks
        /// clients to reconnect.
        /// </summary>
        public string[] PeerList
        {
            get { return _PeerList; }
            set { _PeerList = value; }
        }

        #endregion

        #region Client information events

        /// <summary>
        /// Backing delegate for OnAddProject. Every event below uses the same pattern of a private
        /// field plus custom add and remove accessors.
        /// </summary>
        private VALTABEXProjectsEvent OnAddProjectHandler;
        public event VALTABEXProjectsEvent OnAddProject
        {
            // Lock-free subscribe. It takes a snapshot, builds the combined delegate, and
            // CompareExchange stores it only if the field still equals the snapshot. If another
            // thread changed the field in between, CompareExchange returns that newer value. The
            // loop condition then sees it differs from the snapshot and retries, so no concurrent
            // subscription is lost.
            add
            {
                VALTABEXProjectsEvent Handler = OnAddProjectHandler;
                VALTABEXProjectsEvent Update;
                do
                {
                    Update = Handler;
                    VALTABEXProjectsEvent Insert = (VALTABEXProjectsEvent)Delegate.Combine(Update, value);
                    Handler = Interlocked.CompareExchange(ref OnAddProjectHandler, Insert, Update);
                }
                while (Handler != Update);
            }
            // Unsubscribe with the same retry loop, using Delegate.Remove. Removing a handler that
            // was never added stores an unchanged delegate, and the loop ends after one pass.
            remove
            {
                VALTABEXProjectsEvent Handler = OnAddProjectHandler;
                VALTABEXProjectsEvent Update;
                do
                {
                    Update = Handler;
                    VALTABEXProjectsEvent Remove = (VALTABEXProjectsEvent)Delegate.Remove(Update, value);
                    Handler = Interlocked.CompareExchange(ref OnAddProjectHandler, Remove, Update);
                }
                while (Handler != Update);
            }
        }
        /// <summary>
        /// Only a client that keeps a cache stores the project in _Items and points its
        /// HostingCollection here. Any exception from that is kept in _LastException, and the
        /// handlers still run.
        /// </summary>
        public void RaiseOnAddProject(IBCONProject AddedProject)
        {
            if (_MaintainClientCache && AddedProject != null)
            {
                try
                {
                    _Items.Add(AddedProject.ID, AddedProject);
                    AddedProject.HostingCollection = this;
                }
                catch (Exception ex)
                {
                    _LastException = ex;
                }
            }
            // The field is copied to a local first, so a concurrent unsubscribe between the null
            // check and the call cannot leave a null delegate to invoke.
            VALTABEXProjectsEvent Handler = OnAddProjectHandler;
            if (Handler != null)
                Handler(this, new VALTABEXProjectsEventArgs(AddedProject));
        }

        private VALTABEXProjectsEvent OnDeleteProjectHandler;
        /// <summary>
        /// Delete results; the accessors use the same compare-and-swap loop as OnAddProject.
        /// </summary>
        public event VALTABEXProjectsEvent OnDeleteProject
        {
            add
            {
                VALTABEXProjectsEvent Handler = OnDeleteProjectHandler;
                VALTABEXProjectsEvent Update;
                do
                {
                    Update = Handler;
                    VALTABEXProjectsEvent Insert = (VALTABEXProjectsEvent)Delegate.Combine(Update, value);
                    Handler = Interlocked.CompareExchange(ref OnDeleteProjectHandler, Insert, Update);
                }
                while (Handler != Update);
            }
            remove
            {
                VALTABEXProjectsEvent Handler = OnDeleteProjectHandler;
                VALTABEXProjectsEvent Update;
                do
                {
                    Update = Handler;
                    VALTABEXProjectsEvent Remove = (VALTABEXProjectsEvent)Delegate.Remove(Update, value);
                    Handler = Interlocked.CompareExchange(ref OnDeleteProjectHandler, Remove, Update);
                }
                while (Handler != Update);
            }
        }
        /// <summary>
        /// On a caching client the entry is detached and removed only when it is present. A result
        /// for an unknown ID, or for one already removed before raising, changes nothing. Null,
        /// raised when a delete was refused, skips the cache and still reaches subscribers.
        /// </summary>
        public void RaiseOnDeleteProject(IBCONProject DeletedProject)
        {
            if (_MaintainClientCache && DeletedProject != null)
            {
                try
                {
                    if (_Items.ContainsKey(DeletedProject.ID))
                    {
                        DeletedProject.HostingCollection = null;
                        _Items.Remove(DeletedProject.ID);
                    }
                }
                catch (Exception ex)
                {
                    _LastException = ex;
                }
            }
            VALTABEXProjectsEvent Handler = OnDeleteProjectHandler;
            if (Handler != null)
                Handler(this, new VALTABEXProjectsEventArgs(DeletedProject));
        }

        private VALTABEXProjectsEvent OnEditProjectHandler;
        /// <summary>
        /// Edit-lock results; same accessor pattern as OnAddProject.
        /// </summary>
        public event VALTABEXProjectsEvent OnEditProject
        {
            add
            {
                VALTABEXProjectsEvent Handler = OnEditProjectHandler;
                VALTABEXProjectsEvent Update;
                do
                {
                    Update = Handler;
                    VALTABEXProjectsEvent Insert = (VALTABEXProjectsEvent)Delegate.Combine(Update, value);
                    Handler = Interlocked.CompareExchange(ref OnEditProjectHandler, Insert, Update);
                }
                while (Handler != Update);
            }
            remove
            {
                VALTABEXProjectsEvent Handler = OnEditProjectHandler;
                VALTABEXProjectsEvent Update;
                do
                {
                    Update = Handler;
                    VALTABEXProjectsEvent Remove = (VALTABEXProjectsEvent)Delegate.Remove(Update, value);
                    Handler = Interlocked.CompareExchange(ref OnEditProjectHandler, Remove, Update);
                }
                while (Handler != Update);
            }
        }
        /// <summary>
        /// Copies only the edit state into the cached instance and leaves its other data as it was.
        /// A null project, raised when an edit was refused, skips the cache.
        /// </summary>
        public void RaiseOnEditProject(IBCONProject EditedProject)
        {
            if (_MaintainClientCache && EditedProject != null)
            {
                try
                {
                    _Items[EditedProject.ID].EditState = EditedProject.EditState;
                }
                catch (Exception ex)
                {
                    _LastException = ex;
                }
            }
            VALTABEXProjectsEvent Handler = OnEditProjectHandler;
            if (Handler != null)
                Handler(this, new VALTABEXProjectsEventArgs(EditedProject));
        }

        private VALTABEXProjectsEvent OnGetProjectHandler;
        public event VALTABEXProjectsEvent OnGetProject
        {
            add
            {
                VALTABEXProjectsEvent Handler = OnGetProjectHandler;
                VALTABEXProjectsEvent Update;
                do
                {
                    Update = Handler;
                    VALTABEXProjectsEvent Insert = (VALTABEXProjectsEvent)Delegate.Combine(Update, value);
                    Handler = Interlocked.CompareExchange(ref OnGetProjectHandler, Insert, Update);
                }
                while (Handler != Update);
            }
            remove
            {
                VALTABEXProjectsEvent Handler = OnGetProjectHandler;
                VALTABEXProjectsEvent Update;
                do
                {
                    Update = Handler;
                    VALTABEXProjectsEvent Remove = (VALTABEXProjectsEvent)Delegate.Remove(Update, value);
                    Handler = Interlocked.CompareExchange(ref OnGetProjectHandler, Remove, Update);
                }
                while (Handler != Update);
            }
        }
        /// <summary>
        /// Replaces the cached instance with the received one, or adds it; HostingCollection is set
        /// only for newly added entries. There is no try/catch here, so an exception from the cache
        /// update goes to the caller; GetProject's own catch records it in _LastException.
        /// </summary>
        public void RaiseOnGetProject(IBCONProject GotProject)
        {
            if (_MaintainClientCache && GotProject != null)
            {
                if (_Items.ContainsKey(GotProject.ID))
                {
                    _Items[GotProject.ID] = GotProject;
                }
                else
                {
                    _Items.Add(GotProject.ID, GotProject);
                    GotProject.HostingCollection = this;
                }
            }
            VALTABEXProjectsEvent Handler = OnGetProjectHandler;
            if (Handler != null)
                Handler(this, new VALTABEXProjectsEventArgs(GotProject));
        }

        private VALTABEXProjectsEvent OnGetProjectsHandler;
        public event VALTABEXProjectsEvent OnGetProjects
        {
            add
            {
                VALTABEXProjectsEvent Handler = OnGetProjectsHandler;
                VALTABEXProjectsEvent Update;
                do
                {
                    Update = Handler;
                    VALTABEXProjectsEvent Insert = (VALTABEXProjectsEvent)Delegate.Combine(Update, value);
                    Handler = Interlocked.CompareExchange(ref OnGetProjectsHandler, Insert, Update);
                }
                while (Handler != Update);
            }
            remove
            {
                VALTABEXProjectsEvent Handler = OnGetProjectsHandler;
                VALTABEXProjectsEvent Update;
                do
                {
                    Update = Handler;
                    VALTABEXProjectsEvent Remove = (VALTABEXProjectsEvent)Delegate.Remove(Update, value);
                    Handler = Interlocked.CompareExchange(ref OnGetProjectsHandler, Remove, Update);
                }
                while (Handler != Update);
            }
        }
        /// <summary>
        /// Applies each received project as RaiseOnGetProject does, but inside a try per item, so
        /// one failing project is recorded in _LastException and the rest are still cached. A null
        /// or empty array skips the cache but still reaches subscribers.
        /// </summary>
        public void RaiseOnGetProjects(IBCONProject[] GotProjects)
        {
            if (_MaintainClientCache && GotProjects != null && GotProjects.Length > 0)
            {
                foreach (IBCONProject Project in GotProjects)
                {
                    try
                    {
                        if (_Items.ContainsKey(Project.ID))
                        {
                            _Items[Project.ID] = Project;
                        }
                        else
                        {
                            _Items.Add(Project.ID, Project);
                            Project.HostingCollection = this;
                        }
                    }
                    catch (Exception ex)
                    {
                        _LastException = ex;
                    }
                }
            }
            VALTABEXProjectsEvent Handler = OnGetProjectsHandler;
            if (Handler != null)
                Handler(this, new VALTABEXProjectsEventArgs(GotProjects));
        }

        private VALTABEXProjectsEvent OnReleaseProjectHandler;
        public event VALTABEXProjectsEvent OnReleaseProject
        {
            add
            {
                VALTABEXProjectsEvent Handler = OnReleaseProjectHandler;
                VALTABEXProjectsEvent Update;
                do
                {
                    Update = Handler;
                    VALTABEXProjectsEvent Insert = (VALTABEXProjectsEvent)Delegate.Combine(Update, value);
                    Handler = Interlocked.CompareExchange(ref OnReleaseProjectHandler, Insert, Update);
                }
                while (Handler != Update);
            }
            remove
            {
                VALTABEXProjectsEvent Handler = OnReleaseProjectHandler;
                VALTABEXProjectsEvent Update;
                do
                {
                    Update = Handler;
                    VALTABEXProjectsEvent Remove = (VALTABEXProjectsEvent)Delegate.Remove(Update, value);
                    Handler = Interlocked.CompareExchange(ref OnReleaseProjectHandler, Remove, Update);
                }
                while (Handler != Update);
            }
        }
        /// <summary>
        /// As in RaiseOnEditProject, only the edit state, now released, is copied into the cached
        /// instance.
        /// </summary>
        public void RaiseOnReleaseProject(IBCONProject ReleasedProject)
        {
            if (_MaintainClientCache && ReleasedProject != null)
            {
                try
                {
                    _Items[ReleasedProject.ID].EditState = ReleasedProject.EditState;
                }
                catch (Exception ex)
                {
                    _LastException = ex;
                }
            }
            VALTABEXProjectsEvent Handler = OnReleaseProjectHandler;
            if (Handler != null)
                Handler(this, new VALTABEXProjectsEventArgs(ReleasedProject));
        }

        private VALTABEXProjectsEvent OnClearProjectsHandler;
        public event VALTABEXProjectsEvent OnClearProjects
        {
            add
            {
                VALTABEXProjectsEvent Handler = OnClearProjectsHandler;
                VALTABEXProjectsEvent Update;
                do
                {
                    Update = Handler;
                    VALTABEXProjectsEvent Insert = (VALTABEXProjectsEvent)Delegate.Combine(Update, value);
                    Handler = Interlocked.CompareExchange(ref OnClearProjectsHandler, Insert, Update);
                }
                while (Handler != Update);
            }
            remove
            {
                VALTABEXProjectsEvent Handler = OnClearProjectsHandler;
                VALTABEXProjectsEvent Update;
                do
                {
                    Update = Handler;
                    VALTABEXProjectsEvent Remove = (VALTABEXProjectsEvent)Delegate.Remove(Update, value);
                    Handler = Interlocked.CompareExchange(ref OnClearProjectsHandler, Remove, Update);
                }
                while (Handler != Update);
            }
        }
        /// <summary>
        /// Unlike RaiseOnGetProjects, a single try surrounds the loop, so an exception stops
        /// removal of the remaining projects. An empty array, as produced by a refused atomic
        /// clear, leaves the cache untouched.
        /// </summary>
        public void RaiseOnClearProjects(IBCONProject[] ClearedProjects)
        {
            if (_MaintainClientCache && ClearedProjects != null && ClearedProjects.Length > 0)
            {
                try
                {
                    foreach (IBCONProject Project in ClearedProjects)
                    {
                        if (_Items.ContainsKey(Project.ID))
                        {
                            Project.HostingCollection = null;
                            _Items.Remove(Project.ID);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _LastException = ex;
                }
            }
            VALTABEXProjectsEvent Handler = OnClearProjectsHandler;
            if (Handler != null)
                Handler(this, new VALTABEXProjectsEventArgs(ClearedProjects));
        }

        #endregion

        #region Server information events
        /// <summary>
        /// Called for configuration data point results while RaiseOnInitializeProject waits. It
        /// only wakes the wait loop, which then checks the item count.
        /// </summary>
        private void ConfigurationDataPoints_OnGetDataPoints(object sender, ConfigurationDataPointsEventArgs e)
        {
            _ConfigurationDataPointsWaitHandle.Set();
        }
        /// <summary>
        /// Same for live data point results.
        /// </summary>
        private void LiveDataPoints_OnGetDataPoints(object sender, LiveDataPointsEventArgs e)
        {
            _LiveDataPointsWaitHandle.Set();
        }
        private VALTABEXProjectsEvent OnInitializeProjectHandler;
        public event VALTABEXProjectsEvent OnInitializeProject
        {
            add
            {
                VALTABEXProjectsEvent Handler = OnInitializeProjectHandler;
                VALTABEXProjectsEvent Update;
                do
                {
                    Update = Handler;
                    VALTABEXProjectsEvent Insert = (VALTABEXProjectsEvent)Delegate.Combine(Update, value);
                    Handler = Interlocked.CompareExchange(ref OnInitializeProjectHandler, Insert, Update);
                }
                while (Handler != Update);
            }
            remove
            {
                VALTABEXProjectsEvent Handler = OnInitializeProjectHandler;
                VALTABEXProjectsEvent Update;
                do
                {
                    Update = Handler;
                    VALTABEXProjectsEvent Remove = (VALTABEXProjectsEvent)Delegate.Remove(Update, value);
                    Handler = Interlocked.CompareExchange(ref OnInitializeProjectHandler, Remove, Update);
                }
                while (Handler != Update);
            }
        }
        /// <summary>
        /// Finishes initialization on the receiving side before subscribers hear of it. A role
        /// without the Server bit first builds client child collections, bound to the project's
        /// server and to this process's local IP and ID. Then, steered by flags the server wrote
        /// into the project's Storage, it fetches data points page by page. It blocks until they
        /// are complete or a wait times out. Finally the project enters the cache, unless a backup
        /// already holds it.
        /// </summary>
        public void RaiseOnInitializeProject(IBCONProject InitializedProject, IMethodMetadata Metadata)
        {
            if (_MaintainClientCache && InitializedProject != null)
            {
                try
                {
                    // Bit-flag check: any role without the Server bit, a backup included, gets
                    // client-side child collections; a server keeps the ones InitializeProject
                    // built.
                    if ((_LocalApplicationRole & VALTABEXProjectType.Server) != VALTABEXProjectType.Server)
                    {
                        InitializedProject.Configuration.SetupChildCollections(_LocalApplicationRole, InitializedProject.ServerLocation, _ServiceProxy.LocalIP, _ID);
                        InitializedProject.Data.SetupChildCollections(_LocalApplicationRole, InitializedProject.ServerLocation, _ServiceProxy.LocalIP, _ID);
                        InitializedProject.Events.SetupChildCollections(_LocalApplicationRole, InitializedProject.ServerLocation, _ServiceProxy.LocalIP, _ID);
                    }
                    // InitializeProject writes false for this flag before returning a project, so
                    // for projects it produced this block is skipped and only live data points are
                    // fetched.
                    if (InitializedProject.Storage.GetTyped<bool>("VALTABEX.Project.Configuration.DataPoints.GetDataPoints", false))
                    {
                        // The expected total and the page size come from Storage, falling back to
                        // 0 and the configured default page size when absent.
                        int totalDataPoints = InitializedProject.Storage.GetTyped<int>("VALTABEX.Project.Configuration.DataPoints.GetDataPoints.Count", 0);
                        int pageSize = InitializedProject.Storage.GetTyped<int>("VALTABEX.Project.Configuration.DataPoints.GetDataPoints.PageSize", Config.LargeArrayPageSize);
                        // Subscribes before sending the request, so no page callback can be missed
                        // between the request and the wait.
                        InitializedProject.Configuration.DataPoints.OnGetDataPoints += new ConfigurationDataPointsEvent(ConfigurationDataPoints_OnGetDataPoints);
                        InitializedProject.Configuration.DataPoints.GetDataPoints(pageSize);
                        // Each callback wakes the loop, which stops once the local count reaches
                        // the expected total, or when no callback arrives within the timeout,
                        // leaving a partial list. Example: total 2500; if wakes come at counts
                        // 1000, 2000 and 2500, the first two keep waiting and the third breaks
                        // out. With a total of 0 while items arrive, only the timeout ends the
                        // loop.
                        while (_ConfigurationDataPointsWaitHandle.WaitOne(Config.ProjectInitializationWaitTimeout))
                        {
                            if (InitializedProject.Configuration.DataPoints.Items.Count == totalDataPoints)
                            {
                                break;
                            }
                        }
                        // A new delegate made from the same method on the same object compares
                        // equal, so this removes the handler added above.
                        InitializedProject.Configuration.DataPoints.OnGetDataPoints -= new ConfigurationDataPointsEvent(ConfigurationDataPoints_OnGetDataPoints);
                    }
                    if (InitializedProject.Storage.GetTyped<bool>("VALTABEX.Project.Data.DataPoints.GetDataPoints", false))
                    {
                        // Live data points: the server writes this flag together with its own
                        // count, so a client waits until its list matches the server's size.
                        // Example: 1200 points on the server give Count 1200, and the loop ends
                        // when the client list holds 1200.
                        int totalDataPoints = InitializedProject.Storage.GetTyped<int>("VALTABEX.Project.Data.DataPoints.GetDataPoints.Count", 0);
                        int pageSize = InitializedProject.Storage.GetTyped<int>("VALTABEX.Project.Data.DataPoints.GetDataPoints.PageSize", Config.LargeArrayPageSize);
                        InitializedProject.Data.DataPoints.OnGetDataPoints += new LiveDataPointsEvent(LiveDataPoints_OnGetDataPoints);
                        InitializedProject.Data.DataPoints.GetDataPoints(pageSize);
                        while (_LiveDataPointsWaitHandle.WaitOne(Config.ProjectInitializationWaitTimeout))
                        {
                            if (InitializedProject.Data.DataPoints.Items.Count == totalDataPoints)
                            {
                                break;
                            }
                        }
                        InitializedProject.Data.DataPoints.OnGetDataPoints -= new LiveDataPointsEvent(LiveDataPoints_OnGetDataPoints);
                    }
                    if (_Items.ContainsKey(InitializedProject.ID))
                    {
                        // A backup keeps the instance it already holds and ignores the new one;
                        // other roles replace the cached project with the initialized one.
                        if ((_LocalApplicationRole & VALTABEXProjectType.Backup) != VALTABEXProjectType.Backup)
                        {
                            _Items[InitializedProject.ID] = InitializedProject;
                        }
                    }
                    else
                    {
                        // A project not yet cached is added and attached to this collection.
                        _Items.Add(InitializedProject.ID, InitializedProject);
                        InitializedProject.HostingCollection = this;
                    }
                }
                catch (Exception ex)
                {
                    _LastException = ex;
                }
            }

            // Handlers also receive the method metadata, so they can see errors or information the
            // server reported.
            VALTABEXProjectsEvent Handler = OnInitializeProjectHandler;
            if (Handler != null)
            {
                Handler(this, new VALTABEXProjectsEventArgs(InitializedProject, Metadata));
            }
        }

        private VALTABEXProjectsEvent OnTerminateProjectHandler;
        public event VALTABEXProjectsEvent OnTerminateProject
        {
            add
            {
                VALTABEXProjectsEvent Handler = OnTerminateProjectHandler;
                VALTABEXProjectsEvent Update;
                do
                {
                    Update = Handler;
                    VALTABEXProjectsEvent Insert = (VALTABEXProjectsEvent)Delegate.Combine(Update, value);
                    Handler = Interlocked.CompareExchange(ref OnTerminateProjectHandler, Insert, Update);
                }
                while (Handler != Update);
            }
            remove
            {
                VALTABEXProjectsEvent Handler = OnTerminateProjectHandler;
                VALTABEXProjectsEvent Update;
                do
                {
                    Update = Handler;
                    VALTABEXProjectsEvent Remove = (VALTABEXProjectsEvent)Delegate.Remove(Update, value);
                    Handler = Interlocked.CompareExchange(ref OnTerminateProjectHandler, Remove, Update);
                }
                while (Handler != Update);
            }
        }
        public void RaiseOnTerminateProject(IBCONProject TerminatedProject)
        {
            if (_MaintainClientCache && TerminatedProject != null)
            {
                try
                {
                    if (_Items.ContainsKey(TerminatedProject.ID))
                    {
                        TerminatedProject.HostingCollection = null;
                        _Items.Remove(TerminatedProject.ID);
                    }
                }
                catch (Exception ex)
                {
                    _LastException = ex;
                }
            }
            VALTABEXProjectsEvent Handler = OnTerminateProjectHandler;
            if (Handler != null)
                Handler(this, new VALTABEXProjectsEventArgs(TerminatedProject));
        }

        private VALTABEXProjectsEvent OnSetProjectStateHandler;
        public event VALTABEXProjectsEvent OnSetProjectState
        {
            add
            {
                VALTABEXProjectsEvent Handler = OnSetProjectStateHandler;
                VALTABEXProjectsEvent Update;
                do
                {
                    Update = Handler;
                    VALTABEXProjectsEvent Insert = (VALTABEXProjectsEvent)Delegate.Combine(Update, value);
                    Handler = Interlocked.CompareExchange(ref OnSetProjectStateHandler, Insert, Update);
                }
                while (Handler != Update);
            }
            remove
            {
                VALTABEXProjectsEvent Handler = OnSetProjectStateHandler;
                VALTABEXProjectsEvent Update;
                do
                {
                    Update = Handler;
                    VALTABEXProjectsEvent Remove = (VALTABEXProjectsEvent)Delegate.Remove(Update, value);
                    Handler = Interlocked.CompareExchange(ref OnSetProjectStateHandler, Remove, Update);
                }
                while (Handler != Update);
            }
        }
        public void RaiseOnSetProjectState(IBCONProject StateChangedProject)
        {
            if (_MaintainClientCache && StateChangedProject != null)
            {
                try
                {
                    if (_Items.ContainsKey(StateChangedProject.ID))
                    {
                        IBCONProject UpdatedProject = Items[StateChangedProject.ID];
                        UpdatedProject.ProjectState = StateChangedProject.ProjectState;
                    }
                }
                catch (Exception ex)
                {
                    _LastException = ex;
                }
            }
            VALTABEXProjectsEvent Handler = OnSetProjectStateHandler;
            if (Handler != null)
                Handler(this, new VALTABEXProjectsEventArgs(StateChangedProject));
        }

        private VALTABEXProjectsEvent OnUpdateProjectPropertiesHandler;
        public event VALTABEXProjectsEvent OnUpdateProjectProperties
        {
            add
            {
                VALTABEXProjectsEvent Handler = OnUpdateProjectPropertiesHandler;
                VALTABEXProjectsEvent Update;
                do
                {
                    Update = Handler;
                    VALTABEXProjectsEvent Insert = (VALTABEXProjectsEvent)Delegate.Combine(Update, value);
                    Handler = Interlocked.CompareExchange(ref OnUpdateProjectPropertiesHandler, Insert, Update);
                }
                while (Handler != Update);
            }
            remove
            {
                VALTABEXProjectsEvent Handler = OnUpdateProjectPropertiesHandler;
                VALTABEXProjectsEvent Update;
                do
                {
                    Update = Handler;
                    VALTABEXProjectsEvent Remove = (VALTABEXProjectsEvent)Delegate.Remove(Update, value);
                    Handler = Interlocked.CompareExchange(ref OnUpdateProjectPropertiesHandler, Remove, Update);
                }
                while (Handler != Update);
            }
        }
        public void RaiseOnUpdateProjectProperties(IBCONProject UpdateCarrier)
        {
            if (_MaintainClientCache && UpdateCarrier != null)
            {
                try
                {
                    if (_Items.ContainsKey(UpdateCarrier.ID))
                    {
                        ((VALTABEXProject)_Items[UpdateCarrier.ID]).UpdateFromTemplate(UpdateCarrier);
                    }
                }
                catch (Exception ex)
                {
                    _LastException = ex;
                }
            }
            VALTABEXProjectsEvent Handler = OnUpdateProjectPropertiesHandler;
            if (Handler != null)
                Handler(this, new VALTABEXProjectsEventArgs(UpdateCarrier));
        }

        #endregion

        #region Service functions
        /// <summary>
        /// Only the empty string is rejected as ClientID; null passes the check. Errors are
        /// reported through _LastException and a null result, not by throwing.
        /// </summary>
        public IBCONProject AddProject(IBCONProject NewProject, string ClientID)
        {
            if (NewProject == null)
            {
                _LastException = new Exception("The AddProject method call contained invalid parameters: NewProject null reference.");
                return null;
            }
            if (ClientID == "")
            {
                _LastException = new Exception("The AddProject method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }
            try
            {
                // With no proxy this instance is the service: it caches, saves and announces the
                // project itself. A client forwards the call and returns null, so null from a
                // client does not mean the add failed.
                if (_ServiceProxy == null)
                {
                    //we are executing the service!!
                    _Items.Add(NewProject.ID, NewProject);
                    NewProject.HostingCollection = this;
                    if (_ConfigurationFolder != null)
                        _ConfigurationFolder.Save(NewProject);
                    RaiseOnAddProject(NewProject);
                    // Only a call made by this instance itself is broadcast to clients from here.
                    if (ClientID == _ID && _ServiceStub != null)
                        _ServiceStub.BroadcastFunctionResult("AddProject", NewProject);
                    return NewProject;
                }
                _ServiceProxy.ForwardFunctionCall("AddProject", new Object[] { NewProject, ClientID });
                return null;
            }
            catch (Exception ex)
            {
                // do not raise the event here - the exception must have happened before data access.
                _LastException = ex;
                return null;
            }
        }

        /// <summary>
        /// Passes this instance's own ID, so the call counts as self-requested.
        /// </summary>
        public IBCONProject AddProject(IBCONProject NewProject)
        {
            return AddProject(NewProject, _ID);
        }

        /// <summary>
        /// A missing ID yields null, which is also passed to subscribers.
        /// </summary>
        public IBCONProject GetProject(String ID, string ClientID)
        {
            if (ID == "")
            {
                _LastException = new Exception("The GetProject method call contained invalid parameters: ID must not be empty.");
                return null;
            }
            if (ClientID == "")
            {
                _LastException = new Exception("The GetProject method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }
            try
            {
                // A client that keeps a cache answers from it without contacting the server; only
                // a client without a cache forwards the request.
                if (_ServiceProxy == null || _MaintainClientCache)
                {
                    // execute the local method
                    IBCONProject Project = _Items.ContainsKey(ID) ? _Items[ID] : null;
                    // Requests from other clients raise the event only when _RaiseClientInfoEvents
                    // is set.
                    if (ClientID == _ID || _RaiseClientInfoEvents)
                        RaiseOnGetProject(Project);
                    return Project;
                }
                _ServiceProxy.ForwardFunctionCall("GetProject", new Object[] { ID, ClientID }, true);
                return null;
            }
            catch (Exception ex)
            {
                _LastException = ex;
                return null;
            }
        }

        public IBCONProject GetProject(String ID)
        {
            return GetProject(ID, _ID);
        }

        /// <summary>
        /// Returns all projects allocated to this service.
        /// </summary>
        /// <param name="ClientID"></param>
        /// <returns></returns>
        public IBCONProject[] GetProjects(string ClientID)
        {
            if (ClientID == "")
            {
                _LastException = new Exception("The GetProjects method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }
            try
            {
                // Returns ItemArray, the projects cached at the time of the call; a client with a
                // cache also answers locally.
                if (_ServiceProxy == null || _MaintainClientCache)
                {
                    // execute the local method
                    IBCONProject[] Projects = ItemArray;
                    if (ClientID == _ID || _RaiseClientInfoEvents)
                        RaiseOnGetProjects(Projects);
                    return Projects;
                }
                _ServiceProxy.ForwardFunctionCall("GetProjects", new Object[] { ClientID }, true);
                return null;
            }
            catch (Exception ex)
            {
                _LastException = ex;
                return null;
            }
        }

        public IBCONProject[] GetProjects()
        {
            return GetProjects(_ID);
        }

        /// <summary>
        /// Takes the exclusive edit lock for ClientID. The lock is requested as an UpdateOperation
        /// whatever IntendedOperation holds; IntendedOperation is recorded on the edit state only
        /// after the lock is granted.
        /// </summary>
        public IBCONProject EditProject(string ID, EditOperationType IntendedOperation, String ClientID)
        {
            if (ID == "")
            {
                _LastException = new Exception("The EditProject method call contained invalid parameters: ID must not be empty.");
                return null;
            }
            if (ClientID == "")
            {
                _LastException = new Exception("The EditProject method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }
            try
            {
                if (_ServiceProxy == null)
                {
                    //we are executing the service!!
                    if (_Items.ContainsKey(ID))
                    {
                        IBCONProject Project = _Items[ID];
                        if (Project.EditState.ApplyStateChange(ClientID, EditOperationType.UpdateOperation))
                        {
                            Project.EditState.IntendedOperation = IntendedOperation;
                            if (ClientID == _ID || _RaiseClientInfoEvents)
                                RaiseOnEditProject(Project);
                            return Project;
                        }
                    }
                    // A missing ID and a refused lock both end here, with a null result and a null
                    // event argument.
                    if (ClientID == _ID || _RaiseClientInfoEvents)
                        RaiseOnEditProject(null);
                    return null;
                }
                _ServiceProxy.ForwardFunctionCall("EditProject", new Object[] { ID, IntendedOperation, ClientID }, true);
                return null;
            }
            catch (Exception ex)
            {
                _LastException = ex;
                return null;
            }
        }

        public IBCONProject EditProject(string ID, EditOperationType IntendedOperation)
        {
            return EditProject(ID, IntendedOperation, _ID);
        }

        public IBCONProject EditProject(string ID, string ClientID)
        {
            // The intended operation defaults to the enum's default value.
            return EditProject(ID, default(EditOperationType), ClientID);
        }

        public IBCONProject EditProject(string ID)
        {
            return EditProject(ID, default(EditOperationType), _ID);
        }

        /// <summary>
        /// Removes a project only if ClientID can take a delete lock on it, and then deletes its
        /// saved file too.
        /// </summary>
        public IBCONProject DeleteProject(String ID, string ClientID)
        {
            if (ID == "")
            {
                _LastException = new Exception("The DeleteProject method call contained invalid parameters: ID must not be empty.");
                return null;
            }
            if (ClientID == "")
            {
                _LastException = new Exception("The DeleteProject method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }
            try
            {
                if (_ServiceProxy == null)
                {
                    //we are executing the service!!
                    if (_Items.ContainsKey(ID))
                    {
                        IBCONProject Project = _Items[ID];
                        if (Project.EditState.ApplyStateChange(ClientID, EditOperationType.DeleteOperation))
                        {
                            // Detached and removed before the event, so on a caching service
                            // RaiseOnDeleteProject finds the ID gone and does not remove it a
                            // second time.
                            Project.HostingCollection = null;
                            _Items.Remove(ID);
                            if (_ConfigurationFolder != null)
                                _ConfigurationFolder.Delete(ID);
                            RaiseOnDeleteProject(Project);
                            if (ClientID == _ID && _ServiceStub != null)
                                _ServiceStub.BroadcastFunctionResult("DeleteProject", Project);
                            return Project;
                        }
                    }
                    // Unlike the edit and release paths, this null event is raised for every
                    // refused or unknown delete, whoever asked.
                    RaiseOnDeleteProject(null);
                    return null;
                }
                _ServiceProxy.ForwardFunctionCall("DeleteProject", new Object[] { ID, ClientID });
                return null;
            }
            catch (Exception ex)
            {
                _LastException = ex;
                return null;
            }
        }
        public IBCONProject DeleteProject(string ID)
        {
            return DeleteProject(ID, _ID);
        }

        /// <summary>
        /// Releases the exclusive edit mode for an allocated project item.
        /// Make sure that ClientID matches the identification of the client
        /// that has been using EditProject to obtain the exclusive edit state for this project.
        /// </summary>
        /// <param name="ID"> The unique access key of the collection item to release the edit mode for.</param>
        /// <param name="ClientID">
        /// The unique identification of the client that requests the release operation.
        /// </param>
        /// <returns>
        /// Returns the released project item if the client has the rights to release the edit mode. Returns null otherwise.
        /// </returns>
        public IBCONProject ReleaseProject(string ID, string ClientID)
        {
            if (ID == "")
            {
                _LastException = new Exception("The GetProgram method call contained invalid parameters: ID must not be empty.");
                return null;
            }
            if (ClientID == "")
            {
                _LastException = new Exception("The GetProgram method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }
            try
            {
                if (_ServiceProxy == null)
                {
                    //we are executing the service!!
                    if (_Items.ContainsKey(ID))
                    {
                        IBCONProject Project = _Items[ID];
                        // Asking for ReadOnly is how the lock is given back; ApplyStateChange
                        // decides whether ClientID may do so.
                        if (Project.EditState.ApplyStateChange(ClientID, EditOperationType.ReadOnly))
                        {
                            if (ClientID == _ID || _RaiseClientInfoEvents)
                                RaiseOnReleaseProject(Project);
                            return Project;
                        }
                    }
                    if (ClientID == _ID || _RaiseClientInfoEvents)
                        RaiseOnReleaseProject(null);
                    return null;
                }
                _ServiceProxy.ForwardFunctionCall("ReleaseProject", new Object[] { ID, ClientID }, true);
                return null;
            }
            catch (Exception ex)
            {
                _LastException = ex;
                return null;
            }
        }
        public IBCONProject ReleaseProject(string ID)
        {
            return ReleaseProject(ID, _ID);
        }

        /// <summary>
        /// Removes every project that ClientID can lock. Atomic mode is all or nothing; otherwise
        /// locked projects are skipped. Example with A, B and C where another client edits B:
        /// atomic locks A, fails on B, releases A and removes nothing; non-atomic removes A and C
        /// and keeps B.
        /// </summary>
        public IBCONProject[] ClearProjects(ClearanceBehaviourType ClearanceBehaviour, string ClientID)
        {
            if (ClientID == "")
            {
                _LastException = new Exception("The ClearProjects method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }
            try
            {
                if (_ServiceProxy == null)
                {
                    //we are executing the service!!
                    List<IBCONProject> ItemsToRemove = new List<IBCONProject>();
                    // The first pass only takes locks and collects projects; removal waits for the
                    // second loop so _Items is not changed while its values are being enumerated.
                    foreach (IBCONProject Project in _Items.Values)
                    {
                        if (Project.EditState.ApplyStateChange(ClientID, EditOperationType.UpdateOperation))
                        {
                            ItemsToRemove.Add(Project);
                        }
                        else
                        {
                            if (ClearanceBehaviour == ClearanceBehaviourType.Atomic)
                            {
                                // Rollback: locks taken so far in this call are released by
                                // switching them to ReadOnly before giving up.
                                foreach (IBCONProject LockedProject in ItemsToRemove)
                                    LockedProject.EditState.ApplyStateChange(ClientID, EditOperationType.ReadOnly);
                                ItemsToRemove.Clear();
                                break;
                            }
                        }
                    }
                    // Each collected project is detached, dropped from the cache and its saved
                    // file deleted.
                    foreach (IBCONProject Project in ItemsToRemove)
                    {
                        Project.HostingCollection = null;
                        _Items.Remove(Project.ID);
                        if (_ConfigurationFolder != null)
                            _ConfigurationFolder.Delete(Project.ID);
                    }
                    // An atomic failure still raises the event, with an empty array.
                    RaiseOnClearProjects(ItemsToRemove.ToArray());
                    if (ClientID == _ID && _ServiceStub != null)
                        _ServiceStub.BroadcastFunctionResult("ClearProjects", ItemsToRemove.ToArray());
                    // Each ToArray call builds a separate array of the same projects, one each for
                    // the event, the broadcast and the return value.
                    return ItemsToRemove.ToArray();
                }
                _ServiceProxy.ForwardFunctionCall("ClearProjects", new Object[] { ClearanceBehaviour, ClientID });
                return null;
            }
            catch (Exception ex)
            {
                _LastException = ex;
                return null;
            }
        }
        public IBCONProject[] ClearProjects(ClearanceBehaviourType ClearanceBehaviour)
        {
            return ClearProjects(ClearanceBehaviour, _ID);
        }
        /// <summary>
        /// Clearing defaults to the atomic, all-or-nothing behaviour.
        /// </summary>
        public IBCONProject[] ClearProjects(string ClientID)
        {
            return ClearProjects(ClearanceBehaviourType.Atomic, ClientID);
        }
        public IBCONProject[] ClearProjects()
        {
            return ClearProjects(ClearanceBehaviourType.Atomic, _ID);
        }

        /// <summary>
        /// Brings a project up in the requested role and returns it, or null. For a call made by
        /// this instance, with ClientID equal to _ID, it first switches the local role and replaces
        /// the proxy or stub. Then a service loads or looks up the project and fills Metadata,
        /// while a client forwards the request. Argument and load errors go into Metadata;
        /// exceptions in the second part go into _LastException.
        /// </summary>
        public IBCONProject InitializeProject(String ID, String ServerLocation, string ConfigurationStore, VALTABEXProjectType ApplicationRole, int MaximumClientCount, String PreferredLocalIP, string ClientID, ref IMethodMetadata Metadata)
        {
            // An empty ID is reported in Metadata; unlike the other methods, nothing is stored in
            // _LastException.
            if (ID == "")
            {
                Metadata.AddMethodError("ID must not be empty.", this.GetType().FullName, MethodErrorType.InvalidParameterUsage, null);
                return null;
            }
            // Cached before the role work, so a later ReInitializeProjectAsync repeats this call
            // with only the server location changed.
            _ParameterCache = new Object[] { ID, ServerLocation, ConfigurationStore, ApplicationRole, MaximumClientCount, PreferredLocalIP, ClientID, Metadata };
            if (!String.IsNullOrEmpty(ConfigurationStore))
            {
                DirectoryInfo StoreDirectory = new DirectoryInfo(ConfigurationStore);
                if (StoreDirectory.Exists)
                {
                    Tools.Clipboard["ConfigurationStore"] = ConfigurationStore;
                    Tools.Clipboard["DataFolder"] = StoreDirectory.Parent.FullName + "\\Data";
                    Tools.Clipboard["WWWFolder"] = StoreDirectory.Parent.FullName + "\\www";
                }
            }
            bool LoadConfiguration = false;
            bool BackupToServerPromotion = false;
            bool ServerToBackupDemotion = false;
            bool ClientToClientPromotion = false;
            // Role transitions happen only for self-requested calls; a request forwarded from
            // another client goes straight to the service part below.
            if (ClientID == _ID)
            {
                // YES, this has been requested by ourselves
                BackupToServerPromotion = (_LocalApplicationRole & VALTABEXProjectType.Backup) == VALTABEXProjectType.Backup && (ApplicationRole & VALTABEXProjectType.Server) == VALTABEXProjectType.Server;
                ServerToBackupDemotion = (_LocalApplicationRole & VALTABEXProjectType.Server) == VALTABEXProjectType.Server && (ApplicationRole & VALTABEXProjectType.Backup) == VALTABEXProjectType.Backup;
                ClientToClientPromotion = (_LocalApplicationRole & VALTABEXProjectType.Client) == VALTABEXProjectType.Client && (ApplicationRole & VALTABEXProjectType.Client) == VALTABEXProjectType.Client;
                _LocalApplicationRole = ApplicationRole;
                // The Server bit takes this branch even when Client bits are also set.
                if ((_LocalApplicationRole & VALTABEXProjectType.Server) == VALTABEXProjectType.Server)
                {
                    FallbackEnabled = (_LocalApplicationRole & VALTABEXProjectType.Backup) == VALTABEXProjectType.Backup;
                    LoadConfiguration = true;
                    // A backup becoming server leaves its former server and resets the cached
                    // project's child collections, which the load step below rebuilds as server
                    // collections.
                    if (BackupToServerPromotion && _Items.ContainsKey(ID))
                    {
                        if (_ServiceProxy != null)
                            _ServiceProxy.DetachFromServer();
                        IBCONProject Project = _Items[ID];
                        Project.Configuration.ResetChildCollections();
                        Project.Data.ResetChildCollections();
                        Project.Events.ResetChildCollections();
                    }
                    // With the proxy gone, the try block below takes the local service path.
                    ServiceProxy = null;
                    // The preferred IP and the client limit are set on the new stub before client
                    // handling is enabled.
                    ServiceStub = ObjectFactory.CreateInstance<IServiceStub>();
                    if (!String.IsNullOrEmpty(PreferredLocalIP))
                        _ServiceStub.PreferredLocalIP = PreferredLocalIP;
                    _ServiceStub.MaximumClientCount = MaximumClientCount;
                    _ServiceStub.EnableClientHandling(true);
                }
                else if ((_LocalApplicationRole & VALTABEXProjectType.Client) == VALTABEXProjectType.Client)
                {
                    // This demotion check is reached only when the new role holds the Backup and
                    // Client bits but not Server. Client handling stops and the project's
                    // collections are reset before the proxy is created.
                    if (ServerToBackupDemotion && _Items.ContainsKey(ID))
                    {
                        if (_ServiceStub != null)
                            _ServiceStub.DisableClientHandling();
                        IBCONProject Project = _Items[ID];
                        Project.Configuration.ResetChildCollections();
                        Project.Data.ResetChildCollections();
                        Project.Events.ResetChildCollections();
                    }
                    ServiceStub = null;
                    // The proxy is configured before AttachToServer, so the preferred IP is
                    // already set when it attaches.
                    ServiceProxy = ObjectFactory.CreateInstance<IServiceProxy>();
                    if (!String.IsNullOrEmpty(PreferredLocalIP))
                        _ServiceProxy.PreferredLocalIP = PreferredLocalIP;
                    // From now on Get calls are answered locally and the Raise methods keep _Items
                    // in step with the server.
                    _MaintainClientCache = true;
                    _ServiceProxy.AttachToServer(ServerLocation, false);
                    // A client that stays a client and already holds the project only rebuilds its
                    // child collections against the new server location. It returns at once, with
                    // no forwarded call, no event and Metadata untouched. ReInitializeProjectAsync
                    // on a cached client project ends here.
                    if (ClientToClientPromotion)
                    {
                        if (_Items.ContainsKey(ID))
                        {
                            IBCONProject Project = _Items[ID];
                            Project.Configuration.SetupChildCollections(_LocalApplicationRole, ServerLocation, PreferredLocalIP, _ID);
                            Project.Data.SetupChildCollections(_LocalApplicationRole, ServerLocation, PreferredLocalIP, _ID);
                            Project.Events.SetupChildCollections(_LocalApplicationRole, ServerLocation, PreferredLocalIP, _ID);
                            return Project;
                        }
                    }
                }
            }
            try
            {
                if (_ServiceProxy == null)
                {

                    // we are executing the service!!
                    IBCONProject Project = null;
                    // Set only by the server branch above, so only a self-requested server start
                    // loads from disk; requests from other clients use the cache.
                    if (LoadConfiguration)
                    {
                        if (_ConfigurationFolder != null)
                        {
                            _ConfigurationFolder.FolderLocation = ConfigurationStore;
                            // A promoted backup reuses the instance it kept in step as a backup;
                            // otherwise the project is read from the store.
                            Project = BackupToServerPromotion ? _Items[ID] : (IBCONProject)_ConfigurationFolder.Load(ID);
                            if (Project == null)
                            {
                                // A failed load leaves Project null, so nothing is cached, no
                                // Storage flags are written and the event carries null.
                                Metadata.AddMethodError("Project with ID " + ID + " could not be loaded from " + _ConfigurationFolder.FolderLocation, this.GetType().FullName, MethodErrorType.InvalidIDParam, new object[] { ID });
                            }
                            else
                            {
                                // Success is recorded before the setup steps; an exception in them
                                // still ends in the catch with a null result.
                                Metadata.MethodResult = (int)ServiceMethodResult.SuccessfulResult;
                                Project.ServerLocation = ServerLocation;
                                Project.ApplicationRole = ApplicationRole;
                                // A fresh load starts in Suspending; a promoted backup keeps the
                                // state it had.
                                if (!BackupToServerPromotion)
                                {
                                    Project.ProjectState = ProjectStateType.Suspending;
                                }
                                Project.Configuration.DataPoints.MaintainMaxLegacyIndex();
                                // create child collections and attach event handlers
                                Project.Configuration.SetupChildCollections(_LocalApplicationRole, ServerLocation, PreferredLocalIP, _ID);
                                // All fourteen configuration collections feed the save delay
                                // timer. TerminateProject unsubscribes the same list, so both
                                // places must change together.
                                Project.Configuration.AccessProfiles.OnCollectionChange += new ConfigurationEvent(Configuration_OnCollectionChange);
                                Project.Configuration.AccessManager.OnCollectionChange += new ConfigurationEvent(Configuration_OnCollectionChange);
                                Project.Configuration.AlarmDevices.OnCollectionChange += new ConfigurationEvent(Configuration_OnCollectionChange);
                                Project.Configuration.AlarmHandler.OnCollectionChange += new ConfigurationEvent(Configuration_OnCollectionChange);
                                Project.Configuration.AlarmServer.OnCollectionChange += new ConfigurationEvent(Configuration_OnCollectionChange);
                                Project.Configuration.DataPoints.OnCollectionChange += new ConfigurationEvent(Configuration_OnCollectionChange);
                                Project.Configuration.MessageProfiles.OnCollectionChange += new ConfigurationEvent(Configuration_OnCollectionChange);
                                Project.Configuration.MessagePrograms.OnCollectionChange += new ConfigurationEvent(Configuration_OnCollectionChange);
                                Project.Configuration.TimerProfiles.OnCollectionChange += new ConfigurationEvent(Configuration_OnCollectionChange);
                                Project.Configuration.TimerPrograms.OnCollectionChange += new ConfigurationEvent(Configuration_OnCollectionChange);
                                Project.Configuration.ExceptionDatePrograms.OnCollectionChange += new ConfigurationEvent(Configuration_OnCollectionChange);
                                Project.Configuration.UserRecords.OnCollectionChange += new ConfigurationEvent(Configuration_OnCollectionChange);
                                Project.Configuration.WebServer.OnCollectionChange += new ConfigurationEvent(Configuration_OnCollectionChange);
                                Project.Configuration.Instructions.OnCollectionChange += new ConfigurationEvent(Configuration_OnCollectionChange);
                                Project.Data.SetupChildCollections(_LocalApplicationRole, ServerLocation, PreferredLocalIP, _ID);
                                Project.Events.SetupChildCollections(_LocalApplicationRole, ServerLocation, PreferredLocalIP, _ID);
                                // Data alarms and system events share one database file per
                                // project in the store folder. For example, ID 7 in C:\Cfg gives
                                // C:\Cfg\VALTABEX_7.mdb.
                                Project.Events.DataAlarms.History.DataStore = ConfigurationStore + @"\VALTABEX_" + ID + ".mdb";
                                Project.Events.SystemEvents.History.DataStore = ConfigurationStore + @"\VALTABEX_" + ID + ".mdb";
                                // The live data points' history reads the SQL server that the
                                // project's SysString names.
                                Project.Data.DataPoints.History.UseMSSQLDataStore(Project);
                                // The extensions keep their files in the configuration folder.
                                Project.Extensions.ConfigurationFolder = ObjectFactory.CreateInstance<IDataFolder<IExtensionBase>>();
                                // Extensions get their own data folder object, pointing at the
                                // same store as the projects.
                                Project.Extensions.ConfigurationFolder.FolderLocation = ConfigurationStore;
                                // A promoted project is already cached, so it is not added again.
                                if (!BackupToServerPromotion)
                                {
                                    _Items.Add(Project.ID, Project);
                                    Project.HostingCollection = this;
                                }
                            }
                        }
                    }
                    else if (_Items.ContainsKey(ID))
                    {
                        // Not loading: the project must already be cached here, and success is
                        // recorded before the role checks.
                        Metadata.MethodResult = (int)ServiceMethodResult.SuccessfulResult;
                        // The exact ClientApplication role gets a new project carrying only the
                        // ID, server location and state; any other role gets the live instance.
                        if (ApplicationRole == VALTABEXProjectType.ClientApplication)
                        {
                            Project = new VALTABEXProject();
                            ((VALTABEXProject)Project).AdoptID(ID);
                            Project.ServerLocation = _Items[ID].ServerLocation;
                            Project.ProjectState = _Items[ID].ProjectState;
                        }
                        else
                        {
                            Project = this._Items[ID];
                        }
                        // These checks only add information to Metadata; the project is still
                        // returned and the result stays successful.
                        if ((ApplicationRole & VALTABEXProjectType.Backup) == VALTABEXProjectType.Backup)
                        {
                            if (!FallbackEnabled)
                            {
                                Metadata.AddMethodInformation("Server project does not allow connection of fallback/redundancy systems.", this.GetType().FullName, MethodInformationType.ServerFallbackDenied);
                            }
                        }
                        else if (_ServiceStub != null && _ServiceStub.ServiceClients.Count > _ServiceStub.MaximumClientCount)
                        {
                            // Example: with a maximum of 5 and 6 connected clients, the message
                            // reads 6 of 5.
                            Metadata.AddMethodInformation("Number of maximum clients exceeded: " + _ServiceStub.ServiceClients.Count.ToString() + " of " + _ServiceStub.MaximumClientCount.ToString() + " allowed.", this.GetType().FullName, MethodInformationType.MaximumClientCountExceeded, _ServiceStub.MaximumClientCount, _ServiceStub.ServiceClients.Count);
                        }
                        else if (ApplicationRole == VALTABEXProjectType.ClientApplication)
                        {
                            Metadata.AddMethodInformation("Dataless placeholder project for client probing a server.", this.GetType().FullName, MethodInformationType.OK, _ServiceStub.MaximumClientCount, _ServiceStub.ServiceClients.Count);

                        }
                    }
                    else
                    {
                        // Neither loaded nor cached: reported as an invalid ID with the ID as
                        // argument, and a null project is passed on.
                        Metadata.AddMethodError("Server does not execute project with ID " + ID + ".", this.GetType().FullName, MethodErrorType.InvalidIDParam, new Object[] { ID });
                    }
                    // These Storage entries steer RaiseOnInitializeProject on the receiving side:
                    // skip configuration points, fetch live points, and wait for this many of them
                    // at this page size.
                    if (Project != null)
                    {
                        Project.Storage.Set("VALTABEX.Project.Configuration.DataPoints.GetDataPoints", false);
                        Project.Storage.Set("VALTABEX.Project.Data.DataPoints.GetDataPoints", true);
                        Project.Storage.Set("VALTABEX.Project.Data.DataPoints.GetDataPoints.Count", Project.Data.DataPoints.Items.Count);
                        Project.Storage.Set("VALTABEX.Project.Data.DataPoints.GetDataPoints.PageSize", Config.LargeArrayPageSize);
                    }
                    if (ClientID == _ID || _RaiseClientInfoEvents)
                        RaiseOnInitializeProject(Project, Metadata);
                    // After a promotion, the new server asks the listed peers to reconnect to it.
                    if (BackupToServerPromotion && _ServiceStub != null)
                        _ServiceStub.RequestClientReconnect(_PeerList);
                    return Project;
                }
                // A client forwards every argument, Metadata included, and returns null.
                _ServiceProxy.ForwardFunctionCall("InitializeProject", new Object[] { ID, ServerLocation, ConfigurationStore, ApplicationRole, MaximumClientCount, PreferredLocalIP, ClientID, Metadata }, true);
                return null;
            }
            catch (Exception ex)
            {
                _LastException = ex;
                return null;
            }
        }
        /// <summary>
        /// Self-requested, with fresh metadata that is not handed back; errors show only as a null
        /// result or through the initialize event.
        /// </summary>
        public IBCONProject InitializeProject(String ID, String ServerLocation, string ConfigurationStore, VALTABEXProjectType ApplicationRole, int MaximumClientCount, String PreferredLocalIP)
        {
            IMethodMetadata Metadata = new MethodMetadata();
            return InitializeProject(ID, ServerLocation, ConfigurationStore, ApplicationRole, MaximumClientCount, PreferredLocalIP, this.ID, ref Metadata);
        }
        public IBCONProject InitializeProject(String ID, String ServerLocation, string ConfigurationStore, VALTABEXProjectType ApplicationRole, int MaximumClientCount)
        {
            IMethodMetadata Metadata = new MethodMetadata();
            return InitializeProject(ID, ServerLocation, ConfigurationStore, ApplicationRole, MaximumClientCount, String.Empty, this.ID, ref Metadata);
        }
        /// <summary>
        /// Thread pool entry point. Only the first six cached values are used; ClientID is this
        /// instance's ID and Metadata is new, so the call is always self-requested.
        /// </summary>
        private void initializeProjectWorker(object State)
        {
            IMethodMetadata Metadata = new MethodMetadata();
            Object[] Parameters = State as Object[];
            InitializeProject((String)Parameters[0], (String)Parameters[1], (String)Parameters[2], (VALTABEXProjectType)Parameters[3], (int)Parameters[4], (String)Parameters[5], ID, ref Metadata);
        }
        /// <summary>
        /// Returns at once; the result can only be observed through OnInitializeProject or
        /// _LastException.
        /// </summary>
        public void InitializeProjectAsync(String ID, String ServerLocation, string ConfigurationStore, VALTABEXProjectType ApplicationRole, int MaximumClientCount, String PreferredLocalIP)
        {
            Object[] Parameters = new Object[] { ID, ServerLocation, ConfigurationStore, ApplicationRole, MaximumClientCount, PreferredLocalIP };
            ThreadPool.QueueUserWorkItem(new WaitCallback(initializeProjectWorker), Parameters);
        }
        public void InitializeProjectAsync(String ID, String ServerLocation, string ConfigurationStore, VALTABEXProjectType ApplicationRole, int MaximumClientCount)
        {
            InitializeProjectAsync(ID, ServerLocation, ConfigurationStore, ApplicationRole, MaximumClientCount, String.Empty);
        }
        /// <summary>
        /// Does nothing until InitializeProject has cached its arguments. Otherwise it replaces the
        /// server location in that cached array in place and queues the same initialization again.
        /// </summary>
        public void ReInitializeProjectAsync(String NewServerLocation)
        {
            if (_ParameterCache.Length > 1)
            {
                _ParameterCache[1] = NewServerLocation;
                ThreadPool.QueueUserWorkItem(new WaitCallback(initializeProjectWorker), _ParameterCache);
            }
        }
        /// <summary>
        /// Shuts a project down locally: there is no ClientID and nothing is forwarded. An empty or
        /// unknown ID returns null. There is no try/catch, so exceptions reach the caller.
        /// </summary>
        public IBCONProject TerminateProject(String ID, Boolean SaveProject)
        {
            if (ID == "")
            {
                _LastException = new Exception("The TerminateProject method call contained invalid parameters: ID must not be empty.");
                return null;
            }

            if (_Items.ContainsKey(ID))
            {
                IBCONProject Project = _Items[ID];

                // A server unsubscribes the save delay timer from the same fourteen collections
                // that InitializeProject wired.
                if ((_LocalApplicationRole & VALTABEXProjectType.Server) == VALTABEXProjectType.Server)
                {
                    Project.Configuration.AccessProfiles.OnCollectionChange -= Configuration_OnCollectionChange;
                    Project.Configuration.AccessManager.OnCollectionChange -= Configuration_OnCollectionChange;
                    Project.Configuration.AlarmDevices.OnCollectionChange -= Configuration_OnCollectionChange;
                    Project.Configuration.AlarmHandler.OnCollectionChange -= Configuration_OnCollectionChange;
                    Project.Configuration.AlarmServer.OnCollectionChange -= Configuration_OnCollectionChange;
                    Project.Configuration.DataPoints.OnCollectionChange -= Configuration_OnCollectionChange;
                    Project.Configuration.MessageProfiles.OnCollectionChange -= Configuration_OnCollectionChange;
                    Project.Configuration.MessagePrograms.OnCollectionChange -= Configuration_OnCollectionChange;
                    Project.Configuration.TimerProfiles.OnCollectionChange -= Configuration_OnCollectionChange;
                    Project.Configuration.TimerPrograms.OnCollectionChange -= Configuration_OnCollectionChange;
                    Project.Configuration.ExceptionDatePrograms.OnCollectionChange -= Configuration_OnCollectionChange;
                    Project.Configuration.UserRecords.OnCollectionChange -= Configuration_OnCollectionChange;
                    Project.Configuration.WebServer.OnCollectionChange -= Configuration_OnCollectionChange;
                    Project.Configuration.Instructions.OnCollectionChange -= Configuration_OnCollectionChange;
                    // Turning off the timer drops a pending delayed save, so unsaved changes are
                    // written here only when SaveProject is true.
                    _SaveTimer.Enabled = false;
                    if (SaveProject && _ConfigurationFolder != null)
                        _ConfigurationFolder.Save(Project);
                }
                else if (_ServiceProxy != null)
                {
                    // A client leaves its server and resets the child collections that were bound
                    // to it.
                    _ServiceProxy.DetachFromServer();
                    ServiceProxy = null;
                    Project.Configuration.ResetChildCollections();
                    Project.Data.ResetChildCollections();
                    Project.Events.ResetChildCollections();
                }
                // The project leaves _Items only if the cache flag is set, inside
                // RaiseOnTerminateProject; otherwise it stays cached after termination.
                RaiseOnTerminateProject(Project);
                return Project;
            }
            return null;
        }
        public IBCONProject TerminateProject(String ID)
        {
            return TerminateProject(ID, false);
        }
        /// <summary>
        /// On the service, a change takes effect only for a self-requested call with a cached ID
        /// and a different state. Every other case raises the event with null and returns null.
        /// </summary>
        public IBCONProject SetProjectState(string ID, ProjectStateType ProjectState, bool ClearAlarms, string ClientID)
        {
            if (ID == "")
            {
                _LastException = new Exception("The SetProjectState method call contained invalid parameters: ID must not be empty.");
                return null;
            }
            if (ClientID == "")
            {
                _LastException = new Exception("The SetProjectState method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }
            try
            {
                if (_ServiceProxy == null)
                {
                    if (ClientID == _ID && _Items.ContainsKey(ID))
                    {
                        //we are executing the service and the service was requested from the service itself!!
                        VALTABEXProject Project = (VALTABEXProject)_Items[ID];
                        if (Project.ProjectState != ProjectState)
                        {
                            // Assigned before ProjectState, so it already holds this call's value
                            // when the state changes.
                            Project._ClearAlarmsOnStateChange = ClearAlarms;
                            Project.ProjectState = ProjectState;
                            RaiseOnSetProjectState(Project);
                            // Broadcast to clients whenever the change happened and a stub exists.
                            if (_ServiceStub != null)
                                _ServiceStub.BroadcastFunctionResult("SetProjectState", Project);
                            return Project;
                        }
                    }
                    RaiseOnSetProjectState(null);
                    return null;
                }
                _ServiceProxy.ForwardFunctionCall("SetProjectState", new Object[] { ID, ProjectState, ClearAlarms, ClientID }, true);
                return null;
            }
            catch (Exception ex)
            {
                _LastException = ex;
                return null;
            }
        }
        public IBCONProject SetProjectState(String ID, ProjectStateType ProjectState, Boolean ClearAlarms)
        {
            return SetProjectState(ID, ProjectState, ClearAlarms, _ID);
        }
        /// <summary>
        /// Alarms are cleared by default.
        /// </summary>
        public IBCONProject SetProjectState(String ID, ProjectStateType ProjectState)
        {
            return SetProjectState(ID, ProjectState, true, _ID);
        }

        /// <summary>
        /// Updates the basic properties of a project and distributes them to all clients
        /// by means of a stock project template carrying the new values.
        /// </summary>
        /// <param name="ID">The ID of the project to update.</param>
        /// <param name="Name">Contains the project name to set to the payload project</param>
        /// <param name="Description">Contains the project description to set to the payload project</param>
        /// <param name="AutoStart">Contains the project auto start option to set to the payload project</param>
        /// <param name="SysBool">Contains the array of project custom boolean system parameters to set to the payload project</param>
        /// <param name="SysString">Contains the array of project custom string system parameters to set to the payload project</param>
        /// <param name="SystemPrograms">Contains the array of project runtime system programs to set to the payload project</param>
        /// <param name="OPCFile">Contians the project OPC file path to set to the payload project</param>
        /// <param name="StartVI">Contians the project startup program to set to the payload project</param>
        /// <param name="SysNum">Contains the array of project custom numeric system parameters to set to the payload project</param>
        /// <param name="LogFile">Contians the data log file to export to</param>
        /// <param name="AlarmFile">Contians the alarm log file to export to</param>
        /// <param name="ProgramPaths">Contians the external program pool to set to the payload project</param>
        /// <param name="ClientID">The identity of the requesting client</param>
        /// <returns>Returns a reference to the updated project.</returns>
        public IBCONProject UpdateProjectProperties(String ID, String Name, String Description, bool AutoStart, bool[] SysBool, String[] SysString, bool[] SystemPrograms, string OPCFile, string StartVI, double[] SysNum, string LogFile, string AlarmFile, string[] ProgramPaths, string ClientID)
        {
            if (ID == "")
            {
                _LastException = new Exception("The UpdateProjectProperties method call contained invalid parameters: ID must not be empty.");
                return null;
            }
            if (ClientID == "")
            {
                _LastException = new Exception("The UpdateProjectProperties method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }
            try
            {
                // Applies the values to the live project and builds a separate carrier project
                // with the same ID and values. Only the carrier is broadcast, raised and returned.
                if (_ServiceProxy == null)
                {
                    IBCONProject UpdateCarrier = new VALTABEXProject();
                    // For an unknown ID the carrier stays blank, without an adopted ID, yet it is
                    // still raised and returned, so a non-null result does not mean the project
                    // exists.
                    if (_Items.ContainsKey(ID))
                    {
                        IBCONProject Project = _Items[ID];

                        Project.Name = Name;
                        Project.Description = Description;
                        Project.AutoStart = AutoStart;
                        Project.SysBool = SysBool;
                        Project.SysString = SysString;
                        Project.SystemPrograms = SystemPrograms;
                        Project.OPCFile = OPCFile;
                        Project.StartVI = StartVI;
                        Project.SysNum = SysNum;
                        Project.LogFile = LogFile;
                        Project.AlarmFile = AlarmFile;
                        Project.ProgramPaths = ProgramPaths;

                        ((VALTABEXProject)UpdateCarrier).AdoptID(ID);
                        UpdateCarrier.Name = Name;
                        UpdateCarrier.Description = Description;
                        UpdateCarrier.AutoStart = AutoStart;
                        UpdateCarrier.SysBool = SysBool;
                        UpdateCarrier.SysString = SysString;
                        UpdateCarrier.SystemPrograms = SystemPrograms;
                        UpdateCarrier.OPCFile = OPCFile;
                        UpdateCarrier.StartVI = StartVI;
                        UpdateCarrier.SysNum = SysNum;
                        UpdateCarrier.LogFile = LogFile;
                        UpdateCarrier.AlarmFile = AlarmFile;
                        UpdateCarrier.ProgramPaths = ProgramPaths;

                        if (ClientID == _ID && _ServiceStub != null)
                            _ServiceStub.BroadcastFunctionResult("UpdateProjectProperties", UpdateCarrier);
                    }
                    // On caching clients, RaiseOnUpdateProjectProperties copies the carrier into
                    // their cached project through UpdateFromTemplate.
                    RaiseOnUpdateProjectProperties(UpdateCarrier);
                    return UpdateCarrier;
                }
                // A client forwards every argument and returns null.
                _ServiceProxy.ForwardFunctionCall("UpdateProjectProperties", new Object[] { ID, Name, Description, AutoStart, SysBool, SysString, SystemPrograms, OPCFile, StartVI, SysNum, LogFile, AlarmFile, ProgramPaths, ClientID });
                return null;
            }
            catch (Exception ex)
            {
                _LastException = ex;
                return null;
            }
        }
        public IBCONProject UpdateProjectProperties(String ID, String Name, String Description, bool AutoStart, bool[] SysBool, String[] SysString, bool[] SystemPrograms, string OPCFile, string StartVI, double[] SysNum, string LogFile, string AlarmFile, string[] ProgramPaths)
        {
            return UpdateProjectProperties(ID, Name, Description, AutoStart, SysBool, SysString, SystemPrograms, OPCFile, StartVI, SysNum, LogFile, AlarmFile, ProgramPaths, _ID);
        }

        #endregion

        #region Service global update function and signals

        public string[] GlobalUpdateItems(string[] Data, string ColumnSeparator, bool AdjustCollection, string ClientID)
        {
            return null;
        }

        private VALTABEXProjectsEvent OnGlobalUpdateItemsHandler;
        public event VALTABEXProjectsEvent OnGlobalUpdateItems
        {
            add
            {
                VALTABEXProjectsEvent Handler = OnGlobalUpdateItemsHandler;
                VALTABEXProjectsEvent Update;
                do
                {
                    Update = Handler;
                    VALTABEXProjectsEvent Insert = (VALTABEXProjectsEvent)Delegate.Combine(Update, value);
                    Handler = Interlocked.CompareExchange(ref OnGlobalUpdateItemsHandler, Insert, Update);
                }
                while (Handler != Update);
            }
            remove
            {
                VALTABEXProjectsEvent Handler = OnGlobalUpdateItemsHandler;
                VALTABEXProjectsEvent Update;
                do
                {
                    Update = Handler;
                    VALTABEXProjectsEvent Remove = (VALTABEXProjectsEvent)Delegate.Remove(Update, value);
                    Handler = Interlocked.CompareExchange(ref OnGlobalUpdateItemsHandler, Remove, Update);
                }
                while (Handler != Update);
            }
        }
        /// <summary>
        /// Unlike the other Raise methods it does not touch the cache; it only notifies
        /// subscribers.
        /// </summary>
        public void RaiseOnGlobalUpdateItems(IBCONProject EditedProject)
        {
            VALTABEXProjectsEvent Handler = OnGlobalUpdateItemsHandler;
            if (Handler != null)
                Handler(this, new VALTABEXProjectsEventArgs(EditedProject));
        }
        #endregion
    }
}
