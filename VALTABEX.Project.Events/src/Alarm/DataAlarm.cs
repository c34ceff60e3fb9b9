/*
 * Holds one alarm: its condition and state, priority, source, texts, a user ID and comment, and
 * the times it was triggered, alerted and last changed. An alarm is built empty, from stored
 * values through the internal constructor, or by deserialization, and UpdateFromTemplate can fill
 * it from another alarm. UpdateItemFromDataString applies a row whose layout mirrors
 * DataStringFormat. It compares the formatted alarm before and after and stamps ModificationTime
 * only when something in that format changed. The reflection-based ToString produces that row.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;
using VALTABEX.Interface.Internal.DataHandling;
using VALTABEX.Interface.Project.Events;
using VALTABEX.Interface.Project.Events.Alarm;
using VALTABEX.Interface.Static;
using Tools = VALTABEX.Project.Extensions.Connectivity.DAE.Tools;

namespace VALTABEX.Project.Events.Alarm
{
    #region DataAlarm

    /// <summary>Implements a data alarm.</summary>
    [Serializable()]
    public class DataAlarm : EventBase, IDataAlarm
    {
        #region Members

        bool _Condition = false;
        AlarmStateType _State = AlarmStateType.astUnknown;
        String _Description = String.Empty;
        String _Reference = String.Empty;
        int _Priority = 0;
        String _SourceID = String.Empty;
        bool _External = false;
        /// <summary>
        /// Each of the three times starts as the moment the alarm object is created, in UTC.
        /// </summary>
        DateTime _TriggerTime = DateTime.UtcNow;
        DateTime _AlertingTime = DateTime.UtcNow;
        String _UserID = String.Empty;
        String _UserComment = String.Empty;
        DateTime _ModificationTime = DateTime.UtcNow;
        String _ModificationValue = String.Empty;
        String _AlarmVI = String.Empty;
        String _Group = String.Empty;
        String _Instructions = String.Empty;
        String _AEMmetrics = String.Empty; // Temporary storage for AEM metrics

        /// <summary>
        /// A data string holds the alarm's ID and then the columns in the order of AlarmEventColumn.
        /// </summary>
        const String DataStringFormat = "{ID}\t{Active}\t{AlertingTime}\t{Condition}\t{Description}\t{SourceID}\t{Priority}\t{State}\t{TriggerTime}\t{UserID}\t{ModificationValue}\t{AlarmVI}\t{Group}\t{Instructions}";

        #endregion

        #region Constructors

        /// <summary>Default constructor.</summary>
        public DataAlarm()
        {
        }
        /// <summary>Local constructor.</summary>
        internal DataAlarm(String ID, DateTime TriggerTime, String SourceID, String Description, int Priority, String UserID, String UserComment, DateTime ModificationTime, bool Condition, AlarmStateType State, String ModificationValue, String AlarmVI, String Group, String Instructions)
        {
            // AlertingTime, Reference, External and AEMmetrics are not parameters here and keep
            // their initial values.
            _ID = ID;
            // Times read back from the store are UTC.
            _TriggerTime = DateTime.SpecifyKind(TriggerTime, DateTimeKind.Utc);
            _SourceID = SourceID;
            _Description = Description;
            _Priority = Priority;
            _UserID = UserID;
            _UserComment = UserComment;
            // SpecifyKind changes only the Kind and not the clock value, so the stored clock time
            // is kept as given.
            _ModificationTime = DateTime.SpecifyKind(ModificationTime, DateTimeKind.Utc);
            _Condition = Condition;
            _State = State;
            _ModificationValue = ModificationValue;
            _AlarmVI = AlarmVI;
            _Group = Group;
            _Instructions = Instructions;
        }
        /// <summary>.NET Remoting constructor.</summary>
        internal DataAlarm(SerializationInfo FieldData, StreamingContext Context) : base(FieldData, Context)
        {
            // Reads the fields in the order GetObjectData writes them. If one read fails, the
            // warning is logged and the rest keep their initial values; for the times, that is the
            // moment of construction.
            try
            {
                _Condition = (bool)FieldData.GetValue("_Condition", typeof(bool));
                _State = (AlarmStateType)FieldData.GetValue("_State", typeof(AlarmStateType));
                _Description = (String)FieldData.GetValue("_Description", typeof(String));
                _Reference = (String)FieldData.GetValue("_Reference", typeof(String));
                _Priority = (int)FieldData.GetValue("_Priority", typeof(int));
                _SourceID = (String)FieldData.GetValue("_SourceID", typeof(String));
                _External = (bool)FieldData.GetValue("_External", typeof(bool));
                _TriggerTime = (DateTime)FieldData.GetValue("_TriggerTime", typeof(DateTime));
                _AlertingTime = (DateTime)FieldData.GetValue("_AlertingTime", typeof(DateTime));
                _UserID = (String)FieldData.GetValue("_UserID", typeof(String));
                _UserComment = (String)FieldData.GetValue("_UserComment", typeof(String));
                _ModificationTime = (DateTime)FieldData.GetValue("_ModificationTime", typeof(DateTime));
                _ModificationValue = (String)FieldData.GetValue("_ModificationValue", typeof(String));
                _AlarmVI = (String)FieldData.GetValue("_AlarmVI", typeof(String));
                _Group = (String)FieldData.GetValue("_Group", typeof(String));
                _Instructions = (String)FieldData.GetValue("_Instructions", typeof(String));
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
            // The base class writes its fields first. Every key here must match the one the
            // deserialization constructor reads, _AEMmetrics included.
            base.GetObjectData(FieldData, Context);
            FieldData.AddValue("_Condition", _Condition);
            FieldData.AddValue("_State", _State);
            FieldData.AddValue("_Description", _Description);
            FieldData.AddValue("_Reference", _Reference);
            FieldData.AddValue("_Priority", _Priority);
            FieldData.AddValue("_SourceID", _SourceID);
            FieldData.AddValue("_External", _External);
            FieldData.AddValue("_TriggerTime", _TriggerTime);
            FieldData.AddValue("_AlertingTime", _AlertingTime);
            FieldData.AddValue("_UserID", _UserID);
            FieldData.AddValue("_UserComment", _UserComment);
            FieldData.AddValue("_ModificationTime", _ModificationTime);
            FieldData.AddValue("_ModificationValue", _ModificationValue);
            FieldData.AddValue("_AlarmVI", _AlarmVI);
            FieldData.AddValue("_Group", _Group);
            FieldData.AddValue("_Instructions", _Instructions);
            FieldData.AddValue("_AEMmetrics", _AEMmetrics);
        }

        #endregion

        #region Accessors

        /// <summary>Gets or sets the alarm condition.</summary>
        public bool Condition { get { return _Condition; } set { _Condition = value; } }
        /// <summary>Gets or sets the alarm state.</summary>
        public AlarmStateType State { get { return _State; } set { _State = value; } }
        /// <summary>Gets or sets the alarm description.</summary>
        public String Description { get { return _Description; } set { _Description = value; } }
        /// <summary>Gets or sets the alarm reference.</summary>
        public String Reference { get { return _Reference; } set { _Reference = value; } }
        /// <summary>Gets or sets the alarm priority.</summary>
        public int Priority { get { return _Priority; } set { _Priority = value; } }
        /// <summary>Gets or sets the source ID of the alarm.</summary>
        public String SourceID { get { return _SourceID; } set { _SourceID = value; } }
        /// <summary>Gets or sets whether the alarm comes from an external service.</summary>
        public bool External { get { return _External; } set { _External = value; } }
        /// <summary>Gets or sets the trigger time (UTC).</summary>
        public DateTime TriggerTime { get { return _TriggerTime; } set { _TriggerTime = value; } }
        /// <summary>Gets or sets the alerting time (UTC).</summary>
        public DateTime AlertingTime { get { return _AlertingTime; } set { _AlertingTime = value; } }
        /// <summary>Gets or sets the acknowledging user ID.</summary>
        public String UserID { get { return _UserID; } set { _UserID = value; } }
        /// <summary>Gets or sets the user comment.</summary>
        public String UserComment { get { return _UserComment; } set { _UserComment = value; } }
        /// <summary>Gets or sets the time of the last modification (UTC).</summary>
        public DateTime ModificationTime { get { return _ModificationTime; } set { _ModificationTime = value; } }
        /// <summary>Gets or sets the modification value.</summary>
        public String ModificationValue { get { return _ModificationValue; } set { _ModificationValue = value; } }
        /// <summary>Gets or sets the visual indicator expression.</summary>
        public String AlarmVI { get { return _AlarmVI; } set { _AlarmVI = value; } }
        /// <summary>Gets or sets the presentation group.</summary>
        public String Group { get { return _Group; } set { _Group = value; } }
        /// <summary>Gets or sets the alarm instructions.</summary>
        public String Instructions { get { return _Instructions; } set { _Instructions = value; } }
        /// <summary>Gets or sets the result set metrics. Temporary storage due to lack of better space.</summary>
        public String AEMmetrics { get { return _AEMmetrics; } set { _AEMmetrics = value; } }

        #endregion

        #region Data strings

        /// <summary>
        /// Takes over the values of the template, keeping this alarm's ID, edit state and storage.
        /// </summary>
        public void UpdateFromTemplate(IDataAlarm Template)
        {
            // The inherited name, active flag and usage are taken over as well; AEMmetrics is the
            // one own field not copied. A null Template throws on the first read.
            _Name = Template.Name;
            _Active = Template.Active;
            _Usage = Template.Usage;
            _Condition = Template.Condition;
            _State = Template.State;
            _Description = Template.Description;
            _Reference = Template.Reference;
            _Priority = Template.Priority;
            _SourceID = Template.SourceID;
            _External = Template.External;
            _TriggerTime = Template.TriggerTime;
            _AlertingTime = Template.AlertingTime;
            _UserID = Template.UserID;
            _UserComment = Template.UserComment;
            _ModificationTime = Template.ModificationTime;
            _ModificationValue = Template.ModificationValue;
            _AlarmVI = Template.AlarmVI;
            _Group = Template.Group;
            _Instructions = Template.Instructions;
        }

        /// <summary>
        /// Updates the alarm from a data string: its ID, then the columns of AlarmEventColumn.
        /// Missing columns leave their values. Returns the alarm's data string (tab-separated)
        /// when the update changed it, else the ID alone.
        /// </summary>
        public String UpdateItemFromDataString(String Data, String ColumnSeparator)
        {
            // Snapshot of the formatted alarm, compared with the one built after the update to
            // decide whether anything changed.
            String Before = ToString(DataStringFormat);
            String[] Columns = Data.Split(new String[] { ColumnSeparator }, StringSplitOptions.None);
            // Column 0 is the ID, so a column enum with value n reads index n + 1; value 0 reads
            // index 1. Past the end of the row it gives null, which every assignment below treats
            // as keeping the current value.
            Func<AlarmEventColumn, String> Column = c => (int)c + 1 < Columns.Length ? Columns[(int)c + 1] : null;
            // A missing or unparseable time keeps the old value. Text without an offset is taken
            // as UTC, and text with one is converted, so "+02:00" moves the clock two hours back.
            // The result's Kind is Utc.
            Func<AlarmEventColumn, DateTime, DateTime> Time = (c, Value) => { DateTime Result; return Column(c) != null && DateTime.TryParse(Column(c), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out Result) ? Result : Value; };
            AlarmStateType NewState;

            // An empty ID column keeps the current ID. A different one replaces it and counts as a
            // change, since ID is in the format.
            if (Columns[0] != "") _ID = Columns[0];
            if (Column(AlarmEventColumn.aecActive) != null) _Active = Tools.ConvertStringToBoolean(Column(AlarmEventColumn.aecActive), _Active, true);
            _AlertingTime = Time(AlarmEventColumn.aecAlertingTime, _AlertingTime);
            if (Column(AlarmEventColumn.aecCondition) != null) _Condition = Tools.ConvertStringToBoolean(Column(AlarmEventColumn.aecCondition), _Condition, true);
            // Only a missing column keeps the text; a present but empty column clears it. The same
            // holds for the other text columns below.
            _Description = Column(AlarmEventColumn.aecDescription) ?? _Description;
            _SourceID = Column(AlarmEventColumn.aecSourceID) ?? _SourceID;
            if (Column(AlarmEventColumn.aecPriority) != null) _Priority = Tools.ConvertStringToInt32(Column(AlarmEventColumn.aecPriority), _Priority);
            // Enum.TryParse fails on a missing (null) column and the state is kept. It is
            // case-sensitive and also accepts numeric text.
            if (Enum.TryParse(Column(AlarmEventColumn.aecState), out NewState)) _State = NewState;
            _TriggerTime = Time(AlarmEventColumn.aecTriggerTime, _TriggerTime);
            _UserID = Column(AlarmEventColumn.aecUserID) ?? _UserID;
            _ModificationValue = Column(AlarmEventColumn.aecModificationValue) ?? _ModificationValue;
            _AlarmVI = Column(AlarmEventColumn.aecAlarmVI) ?? _AlarmVI;
            _Group = Column(AlarmEventColumn.aecGroup) ?? _Group;
            _Instructions = Column(AlarmEventColumn.aecInstructions) ?? _Instructions;

            // UserComment, Reference, External and AEMmetrics are neither in the format nor set
            // above, so a row can't change them.
            String After = ToString(DataStringFormat);
            // When nothing changed, the caller gets only the ID and ModificationTime is left
            // alone.
            if (After == Before) return _ID;
            // Stamped after After is built. ModificationTime is not in DataStringFormat, so the
            // returned row doesn't show it.
            _ModificationTime = DateTime.UtcNow;
            return After;
        }
        /// <summary>
        /// Runs synchronously on the calling thread; the result is dropped.
        /// </summary>
        public void UpdateItemFromDataStringAsync(String Data, String ColumnSeparator)
        {
            UpdateItemFromDataString(Data, ColumnSeparator);
        }
        public String UpdateItemFromDataString(String Data)
        {
            // Tab is the separator DataStringFormat uses, so a row produced by ToString can be fed
            // back here.
            return UpdateItemFromDataString(Data, "\t");
        }
        public void UpdateItemFromDataStringAsync(String Data)
        {
            UpdateItemFromDataString(Data, "\t");
        }

        /// <summary>
        /// Formats the alarm: each {PropertyName} in FormatString is replaced by that property's
        /// value, times as "yyyy-MM-ddTHH:mm:ssZ".
        /// </summary>
        public String ToString(String FormatString)
        {
            // A null format gives an empty string.
            String Result = FormatString ?? String.Empty;
            // Every public property is tried and indexers are skipped. A placeholder with no
            // matching property stays as written, and a null value becomes empty text.
            foreach (PropertyInfo Property in GetType().GetProperties())
            {
                String Key = "{" + Property.Name + "}";
                if (Property.GetIndexParameters().Length == 0 && Result.Contains(Key))
                {
                    Object Value = Property.GetValue(this, null);
                    // Dates use the DAE tools format as stored, without converting their Kind.
                    // Everything else is formatted invariantly, so booleans print "True" or
                    // "False" and a priority of 5 prints "5".
                    Result = Result.Replace(Key, Value is DateTime ? ((DateTime)Value).ToString(Tools.DateTimeToStringFormat, CultureInfo.InvariantCulture) : Convert.ToString(Value, CultureInfo.InvariantCulture));
                }
            }
            return Result;
        }

        #endregion
    }

    #endregion
}
