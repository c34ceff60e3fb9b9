using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using VALTABEX.Interface.Internal.DataHandling;
using VALTABEX.Interface.Project.Events;
using VALTABEX.Interface.Static;

namespace VALTABEX.Project.Events
{
    #region EventBase

    /// <summary>Base of alarms and system events: name, active flag, edit lock, usage, storage and creation time.</summary>
    [Serializable()]
    public class EventBase : EventCore, IEventBase
    {
        #region Members

        protected String _Name = String.Empty;
        protected bool _Active = true;
        protected IEventEditState _EditState = new EventEditState();
        protected int _Usage = 0;
        protected IStorageCollection _Storage = new StorageCollection();
        /// <summary>Creation time, UTC.</summary>
        protected DateTime _CreationTime = DateTime.UtcNow;
        [NonSerialized()]
        protected Exception _LastException = null;

        #endregion

        #region Constructors

        /// <summary>Default constructor.</summary>
        public EventBase()
        {
        }
        /// <summary>.NET Remoting constructor.</summary>
        internal EventBase(SerializationInfo FieldData, StreamingContext Context) : base(FieldData, Context)
        {
            try
            {
                _Name = (String)FieldData.GetValue("_Name", typeof(String));
                _Active = (bool)FieldData.GetValue("_Active", typeof(bool));
                _EditState = (IEventEditState)FieldData.GetValue("_EditState", typeof(IEventEditState));
                _Usage = (int)FieldData.GetValue("_Usage", typeof(int));
                _Storage = (IStorageCollection)FieldData.GetValue("_Storage", typeof(IStorageCollection));
                _CreationTime = (DateTime)FieldData.GetValue("_CreationTime", typeof(DateTime));
            }
            catch (Exception Exc)
            {
                DebugEngine.CreateLogEntry(String.Format("Error while deserializing object of type {0}, .NET exception raised: {1}", GetType().FullName, Exc.Message), EventLogEntryType.Warning);
            }
        }
        /// <summary>.NET Remoting support.</summary>
        new public void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
        {
            base.GetObjectData(FieldData, Context);
            FieldData.AddValue("_Name", _Name);
            FieldData.AddValue("_Active", _Active);
            FieldData.AddValue("_EditState", _EditState);
            FieldData.AddValue("_Usage", _Usage);
            FieldData.AddValue("_Storage", _Storage);
            FieldData.AddValue("_CreationTime", _CreationTime);
        }

        #endregion

        #region Accessors

        /// <summary>Gets or sets the name of the event.</summary>
        public String Name { get { return _Name; } set { _Name = value; } }
        /// <summary>Gets or sets whether the event is active.</summary>
        public bool Active { get { return _Active; } set { _Active = value; } }
        /// <summary>Gets or sets the edit state (lock) of the event.</summary>
        public IEventEditState EditState { get { return _EditState; } set { _EditState = value; } }
        /// <summary>Gets or sets the usage count of the event.</summary>
        public int Usage { get { return _Usage; } set { _Usage = value; } }
        /// <summary>Gets the free-form storage of the event.</summary>
        public IStorageCollection Storage { get { return _Storage; } }
        /// <summary>Gets the creation time of the event (UTC).</summary>
        public DateTime CreationTime { get { return _CreationTime; } }
        /// <summary>Gets the last exception that was raised.</summary>
        public Exception LastException { get { return _LastException; } }

        #endregion
    }

    #endregion
}
