using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using VALTABEX.Interface.Project.Events;
using VALTABEX.Interface.Project.Events.Log;
using VALTABEX.Interface.Static;

namespace VALTABEX.Project.Events.Log
{
    #region SystemEvent

    /// <summary>Implements a system event.</summary>
    [Serializable()]
    public class SystemEvent : EventBase, ISystemEvent
    {
        #region Members

        bool _NoLogging = false;
        SystemEventContext _EventContext = SystemEventContext.ANY;
        String _Reference = String.Empty;
        String _SourceID = String.Empty;
        String _SourceDetail = String.Empty;
        String _OperatorID = String.Empty;
        String _OperatorDetail = String.Empty;
        /// <summary>
        /// This is set only on the first event of a retrieved page, and holds the row count, the
        /// last page index and the requested page.
        /// </summary>
        String _AEMmetrics = String.Empty; // Temporary storage for AEM metrics

        #endregion

        #region Constructors

        /// <summary>Default constructor.</summary>
        public SystemEvent()
        {
        }
        /// <summary>Local constructor.</summary>
        internal SystemEvent(String ID, DateTime CreationTime, SystemEventContext EventContext, String Reference, String SourceID, String SourceDetail, String OperatorID, String OperatorDetail) 
        {
            _ID = ID;
            // Times read back from the store are UTC, so the kind is set explicitly. This keeps
            // later ToLocalTime and ToUniversalTime calls correct.
            _CreationTime = DateTime.SpecifyKind(CreationTime, DateTimeKind.Utc);
            _EventContext = EventContext;
            _Reference = Reference;
            _SourceID = SourceID;
            _SourceDetail = SourceDetail;
            _OperatorID = OperatorID;
            _OperatorDetail = OperatorDetail;
        }
        /// <summary>.NET Remoting constructor.</summary>
        internal SystemEvent(SerializationInfo FieldData, StreamingContext Context) : base(FieldData, Context)
        {
            try
            {
                // The keys must match those written in GetObjectData. If any field is missing, the
                // fields after it keep their defaults and only a warning is logged.
                _EventContext = (SystemEventContext)FieldData.GetValue("_EventContext", typeof(SystemEventContext));
                _Reference = (String)FieldData.GetValue("_Reference", typeof(String));
                _SourceID = (String)FieldData.GetValue("_SourceID", typeof(String));
                _SourceDetail = (String)FieldData.GetValue("_SourceDetail", typeof(String));
                _OperatorID = (String)FieldData.GetValue("_OperatorID", typeof(String));
                _OperatorDetail = (String)FieldData.GetValue("_OperatorDetail", typeof(String));
                // NoLogging is written after the string fields, but it is read by key, so the
                // order does not matter here.
                _NoLogging = (bool)FieldData.GetValue("_NoLogging", typeof(bool));
                _AEMmetrics = (String)FieldData.GetValue("_AEMmetrics", typeof(String));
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
            FieldData.AddValue("_EventContext", _EventContext);
            FieldData.AddValue("_Reference", _Reference);
            FieldData.AddValue("_SourceID", _SourceID);
            FieldData.AddValue("_SourceDetail", _SourceDetail);
            FieldData.AddValue("_OperatorID", _OperatorID);
            FieldData.AddValue("_OperatorDetail", _OperatorDetail);
            FieldData.AddValue("_NoLogging", _NoLogging);
            // This is serialised so the paging metrics put on the first retrieved event reach
            // remote clients along with the result.
            FieldData.AddValue("_AEMmetrics", _AEMmetrics);
        }

        #endregion

        #region Accessors

        /// <summary>Gets or sets the property whether the event should not be logged.</summary>
        public bool NoLogging { get { return _NoLogging; } set { _NoLogging = value; } }
        /// <summary>Gets or sets the event context.</summary>
        public SystemEventContext EventContext { get { return _EventContext; } set { _EventContext = value; } }
        /// <summary>Gets or sets the servable reference of the event.</summary>
        public String Reference { get { return _Reference; } set { _Reference = value; } }
        /// <summary>Gets or sets the source ID of the event.</summary>
        public String SourceID { get { return _SourceID; } set { _SourceID = value; } }
        /// <summary>Gets or sets the source detail of the event.</summary>
        public String SourceDetail { get { return _SourceDetail; } set { _SourceDetail = value; } }
        /// <summary>Gets or sets the id of the operator of the event.</summary>
        public String OperatorID { get { return _OperatorID; } set { _OperatorID = value; } }
        /// <summary>Gets or sets the detail of the operator of the event.</summary>
        public String OperatorDetail { get { return _OperatorDetail; } set { _OperatorDetail = value; } }
        /// <summary>Gets or sets the result set metrics. Temporary storage due to lack of better space.</summary>
        public String AEMmetrics { get { return _AEMmetrics; } set { _AEMmetrics = value; } }
        #endregion
    }

    #endregion
}
