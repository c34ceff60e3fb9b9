/*
 * Holds one project's settings as plain fields and serializes them by name. GetObjectData writes
 * each field under its own name, and the protected constructor reads the same keys back, with
 * events included only when the streaming context is not File. Live data, extensions, the hosting
 * collection and the alarm-clearing flag are never serialized; Data, Events and Extensions are
 * created on first access through their getters instead. Setting ProjectState can clear alarms,
 * rebuilds the live data points from the active configuration data points for the running and
 * refresh values, and stores only values below pstStopCommunication.
 */
using System;
using System.Runtime.Serialization;
using VALTABEX.Interface;
using VALTABEX.Interface.Internal.DataHandling;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Configuration;
using VALTABEX.Interface.Project.Configuration.Data;
using VALTABEX.Interface.Project.Data;
using VALTABEX.Interface.Project.Data.Live;
using VALTABEX.Interface.Project.Events;
using VALTABEX.Interface.Project.Extensions;
using VALTABEX.Interface.Project.Settings;
using VALTABEX.Interface.Static;
using VALTABEX.Project.Extensions;

namespace VALTABEX.Project
{
    /// <summary>
    /// A project: its properties and configuration, which the project file keeps, and its live
    /// data and extensions, which are built anew where the project runs; its events travel with
    /// the project handed to a client, not into the project file.
    /// </summary>
    [Serializable]
    public class VALTABEXProject : ProjectCore, IBCONProject, ISerializable
    {
        #region Data members

        private bool _Active = true;
        private string _Name = string.Empty;
        private string _Description = string.Empty;
        /// <summary>
        /// Starts as a new ExtensionEditState, which the deserialized edit state replaces when a
        /// project is loaded.
        /// </summary>
        private IProjectEditState _EditState = new ExtensionEditState();
        private int _Usage;
        private IStorageCollection _Storage = new StorageCollection();
        private IMethodError _MethodError;
        private string _ServerLocation = string.Empty;
        private VALTABEXProjectType _ApplicationRole;
        private ProjectStateType _ProjectState = ProjectStateType.pstHalted;
        private bool _AutoStart;
        private string _AlarmFile = string.Empty;
        private string _LogFile = string.Empty;
        private string _StartVI = string.Empty;
        private string _OPCFile = string.Empty;
        private string _SystemHelp = string.Empty;
        private int _OperationTime;
        /// <summary>
        /// The array fields start empty, not null, so a new project hands callers zero-length
        /// arrays. The getters below return these array objects themselves, so changing an element
        /// through a getter changes the project.
        /// </summary>
        private string[] _SysString = new string[0];
        private bool[] _SysBool = new bool[0];
        private double[] _SysNum = new double[0];
        private string[] _AvailTask = new string[0];
        private bool[] _SystemPrograms = new bool[0];
        private string[] _ProgramPaths = new string[0];
        private IMailServerSetting[] _MailServerSettings = new IMailServerSetting[0];
        /// <summary>
        /// Made through ObjectFactory on every construction, the deserializing one included, where
        /// the stored configuration then replaces it.
        /// </summary>
        private IBCONProjectConfiguration _Configuration = ObjectFactory.CreateInstance<IBCONProjectConfiguration>();
        /// <summary>
        /// Never stored, so it is null after loading until the Data getter creates a new data
        /// object.
        /// </summary>
        [NonSerialized]
        private IBCONProjectData _Data;
        /// <summary>
        /// Not marked NonSerialized, but GetObjectData writes it only for non-File contexts, so a
        /// project loaded from its file starts with null events.
        /// </summary>
        private IBCONProjectEvents _Events;
        [NonSerialized]
        private IBCONExtensions _Extensions;
        [NonSerialized]
        private IBCONProjects _HostingCollection;
        [NonSerialized]
        private Exception _LastException;

        /// <summary>
        /// Set by the hosting collection before a state change: the change then clears the
        /// project's alarms.
        /// </summary>
        [NonSerialized]
        internal bool _ClearAlarmsOnStateChange;

        #endregion

        #region Constructors

        /// <summary>
        /// Fields take their initializers: active, halted, empty texts and arrays, a new
        /// configuration, and a new GUID from the base constructor.
        /// </summary>
        public VALTABEXProject()
        {
        }

        /// <summary>
        /// Called by the formatter through ISerializable. The base part restores the ID first, and
        /// the field initializers have already run, so each read here overwrites a default. Every
        /// key must have been written by GetObjectData, because SerializationInfo throws a
        /// SerializationException for a name it does not hold.
        /// </summary>
        protected VALTABEXProject(SerializationInfo FieldData, StreamingContext Context) : base(FieldData, Context)
        {
            _Active = FieldData.GetBoolean("_Active");
            _Name = FieldData.GetString("_Name");
            _Description = FieldData.GetString("_Description");
            _EditState = (IProjectEditState)FieldData.GetValue("_EditState", typeof(IProjectEditState));
            _Usage = FieldData.GetInt32("_Usage");
            _Storage = (IStorageCollection)FieldData.GetValue("_Storage", typeof(IStorageCollection));
            _MethodError = (IMethodError)FieldData.GetValue("_MethodError", typeof(IMethodError));
            _ServerLocation = FieldData.GetString("_ServerLocation");
            _ApplicationRole = (VALTABEXProjectType)FieldData.GetValue("_ApplicationRole", typeof(VALTABEXProjectType));
            _ProjectState = (ProjectStateType)FieldData.GetValue("_ProjectState", typeof(ProjectStateType));
            _AutoStart = FieldData.GetBoolean("_AutoStart");
            _AlarmFile = FieldData.GetString("_AlarmFile");
            _LogFile = FieldData.GetString("_LogFile");
            _StartVI = FieldData.GetString("_StartVI");
            _OPCFile = FieldData.GetString("_OPCFile");
            _SystemHelp = FieldData.GetString("_SystemHelp");
            _OperationTime = FieldData.GetInt32("_OperationTime");
            _SysString = (string[])FieldData.GetValue("_SysString", typeof(string[]));
            _SysBool = (bool[])FieldData.GetValue("_SysBool", typeof(bool[]));
            _SysNum = (double[])FieldData.GetValue("_SysNum", typeof(double[]));
            _AvailTask = (string[])FieldData.GetValue("_AvailTask", typeof(string[]));
            _SystemPrograms = (bool[])FieldData.GetValue("_SystemPrograms", typeof(bool[]));
            _ProgramPaths = (string[])FieldData.GetValue("_ProgramPaths", typeof(string[]));
            _MailServerSettings = (IMailServerSetting[])FieldData.GetValue("_MailServerSettings", typeof(IMailServerSetting[]));
            _Configuration = (IBCONProjectConfiguration)FieldData.GetValue("_Configuration", typeof(IBCONProjectConfiguration));
            // Must use the same test as the write in GetObjectData: reading "_Events" from a File
            // stream would throw, because the key was never written there.
            if (Context.State != StreamingContextStates.File) _Events = (IBCONProjectEvents)FieldData.GetValue("_Events", typeof(IBCONProjectEvents));
        }

        /// <summary>
        /// Hides the base method rather than overriding it. Because this class lists ISerializable
        /// itself, the interface maps to this method, so a formatter reaches these fields; a call
        /// through a ProjectCore reference writes only the ID.
        /// </summary>
        public new void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
        {
            // Writes "_ID" first, which the base deserializing constructor reads back.
            base.GetObjectData(FieldData, Context);
            FieldData.AddValue("_Active", _Active);
            FieldData.AddValue("_Name", _Name);
            FieldData.AddValue("_Description", _Description);
            FieldData.AddValue("_EditState", _EditState);
            FieldData.AddValue("_Usage", _Usage);
            FieldData.AddValue("_Storage", _Storage);
            FieldData.AddValue("_MethodError", _MethodError);
            FieldData.AddValue("_ServerLocation", _ServerLocation);
            FieldData.AddValue("_ApplicationRole", _ApplicationRole);
            FieldData.AddValue("_ProjectState", _ProjectState);
            FieldData.AddValue("_AutoStart", _AutoStart);
            FieldData.AddValue("_AlarmFile", _AlarmFile);
            FieldData.AddValue("_LogFile", _LogFile);
            FieldData.AddValue("_StartVI", _StartVI);
            FieldData.AddValue("_OPCFile", _OPCFile);
            FieldData.AddValue("_SystemHelp", _SystemHelp);
            FieldData.AddValue("_OperationTime", _OperationTime);
            FieldData.AddValue("_SysString", _SysString);
            FieldData.AddValue("_SysBool", _SysBool);
            FieldData.AddValue("_SysNum", _SysNum);
            FieldData.AddValue("_AvailTask", _AvailTask);
            FieldData.AddValue("_SystemPrograms", _SystemPrograms);
            FieldData.AddValue("_ProgramPaths", _ProgramPaths);
            FieldData.AddValue("_MailServerSettings", _MailServerSettings);
            FieldData.AddValue("_Configuration", _Configuration);
            // The project file keeps no events; a client that the project is handed to gets its alarms.
            if (Context.State != StreamingContextStates.File) FieldData.AddValue("_Events", _Events);
        }

        #endregion

        #region Identity and templates

        /// <summary>
        /// Gives a placeholder or carrier the ID of the project it stands for.
        /// </summary>
        public void AdoptID(string ID)
        {
            // Overwrites the GUID given at construction and takes the value as it comes, with no
            // check of null or format.
            _ID = ID;
        }

        /// <summary>
        /// Takes over the properties that UpdateProjectProperties distributes.
        /// </summary>
        public void UpdateFromTemplate(IBCONProject Template)
        {
            // Copies twelve properties. The ID, Active, edit state, usage, storage, configuration,
            // server location, role, state, system help, operation time, available tasks and mail
            // settings keep their own values. Arrays are assigned as the template's getters return
            // them, and this method makes no copy of its own.
            _Name = Template.Name;
            _Description = Template.Description;
            _AutoStart = Template.AutoStart;
            _SysBool = Template.SysBool;
            _SysString = Template.SysString;
            _SystemPrograms = Template.SystemPrograms;
            _OPCFile = Template.OPCFile;
            _StartVI = Template.StartVI;
            _SysNum = Template.SysNum;
            _LogFile = Template.LogFile;
            _AlarmFile = Template.AlarmFile;
            _ProgramPaths = Template.ProgramPaths;
        }

        #endregion

        #region Project state

        public ProjectStateType ProjectState
        {
            get { return _ProjectState; }
            set
            {
                // Runs on every assignment, the action values included, and before the points are
                // rebuilt. Reading Events creates the events object if none exists yet.
                if (_ClearAlarmsOnStateChange && Events.DataAlarms != null) Events.DataAlarms.ClearAlarms();
                // Both values rebuild the live data points, and the rebuild comes before the state
                // is stored, so assigning pstRunning to a project that is already running also
                // clears and rebuilds its points.
                if (value == ProjectStateType.pstRunning || value == ProjectStateType.pstRefreshLiveDataPoints)
                    createLiveDataPoints();
                // Stopping, restarting the communication and refreshing the live data points are
                // actions; the project stays in its state.
                if (value < ProjectStateType.pstStopCommunication) _ProjectState = value;
            }
        }

        /// <summary>
        /// Builds the live data points anew from the active configuration data points, as far as
        /// the license credits granted reach.
        /// </summary>
        private void createLiveDataPoints()
        {
            // Returns without clearing the old points when either collection is missing. Reading
            // Data here first creates an empty data object if needed.
            if (Data.DataPoints == null || _Configuration.DataPoints == null) return;
            Data.DataPoints.ClearDataPoints();
            // The counter is passed by reference, so whatever one data point's CreateLiveDataPoint
            // leaves in it is what the next one gets. The order of ItemArray therefore decides
            // which points are served first.
            int RemainingLicenseCredits = _Configuration.DataPoints.LicenseCreditsGranted;
            foreach (IConfigurationDataPoint DataPoint in _Configuration.DataPoints.ItemArray)
            {
                // Inactive points get no live point and never see the counter.
                if (!DataPoint.Active) continue;
                ILiveDataPoint LiveDataPoint = DataPoint.CreateLiveDataPoint(ref RemainingLicenseCredits);
                // A null result adds nothing to the live collection and does not stop the loop.
                if (LiveDataPoint != null) Data.DataPoints.AddDataPoint(LiveDataPoint);
            }
        }

        #endregion

        #region Parts

        public IBCONProjectConfiguration Configuration
        {
            get { return _Configuration; }
        }

        public IBCONProjectData Data
        {
            // Created on first access, which is also the path after loading, since _Data is never
            // serialized.
            get { return _Data ?? (_Data = ObjectFactory.CreateInstance<IBCONProjectData>()); }
        }

        public IBCONProjectEvents Events
        {
            // After loading from the project file _Events is null, so the first access gives a
            // freshly created events object.
            get { return _Events ?? (_Events = ObjectFactory.CreateInstance<IBCONProjectEvents>()); }
        }

        public IBCONExtensions Extensions
        {
            // One extensions object per project instance, made on first access and never
            // serialized.
            get { return _Extensions ?? (_Extensions = new VALTABEXProjectExtensions()); }
        }

        /// <summary>
        /// Not serialized: a loaded project has no hosting collection until one is assigned again.
        /// </summary>
        public IBCONProjects HostingCollection
        {
            get { return _HostingCollection; }
            set { _HostingCollection = value; }
        }

        #endregion

        #region Properties

        public bool Active { get { return _Active; } set { _Active = value; } }
        public string Name { get { return _Name; } set { _Name = value; } }
        public string Description { get { return _Description; } set { _Description = value; } }
        public IProjectEditState EditState { get { return _EditState; } set { _EditState = value; } }
        public Exception LastException { get { return _LastException; } }
        public int Usage { get { return _Usage; } set { _Usage = value; } }
        /// <summary>
        /// No setter: the storage collection is replaced only by deserialization.
        /// </summary>
        public IStorageCollection Storage { get { return _Storage; } }
        public IMethodError MethodError { get { return _MethodError; } set { _MethodError = value; } }
        public string ServerLocation { get { return _ServerLocation; } set { _ServerLocation = value; } }
        public VALTABEXProjectType ApplicationRole { get { return _ApplicationRole; } set { _ApplicationRole = value; } }
        public bool AutoStart { get { return _AutoStart; } set { _AutoStart = value; } }
        public string AlarmFile { get { return _AlarmFile; } set { _AlarmFile = value; } }
        public string LogFile { get { return _LogFile; } set { _LogFile = value; } }
        public string StartVI { get { return _StartVI; } set { _StartVI = value; } }
        public string OPCFile { get { return _OPCFile; } set { _OPCFile = value; } }
        public string SystemHelp { get { return _SystemHelp; } set { _SystemHelp = value; } }
        public int OperationTime { get { return _OperationTime; } set { _OperationTime = value; } }
        public string[] SysString { get { return _SysString; } set { _SysString = value; } }
        public bool[] SysBool { get { return _SysBool; } set { _SysBool = value; } }
        public double[] SysNum { get { return _SysNum; } set { _SysNum = value; } }
        public string[] AvailTask { get { return _AvailTask; } set { _AvailTask = value; } }
        public bool[] SystemPrograms { get { return _SystemPrograms; } set { _SystemPrograms = value; } }
        public string[] ProgramPaths { get { return _ProgramPaths; } set { _ProgramPaths = value; } }
        public IMailServerSetting[] MailServerSettings { get { return _MailServerSettings; } set { _MailServerSettings = value; } }

        #endregion
    }
}
