/*
 * Keeps the edit lock for a configuration (lock state, intended operation, expiry time and holding
 * client ID) and decides whether a client's requested operation is allowed. ApplyStateChange
 * checks a request against the current lock and, unless TestOnly is set, changes it: Edit takes
 * the lock for five minutes, Renew extends it, Release clears it, and Save only checks. The
 * serialization constructor reads the same four keys that GetObjectData writes on top of the base
 * class data, so the key names in both must stay identical.
 */
namespace VALTABEX.Project.Configuration
{
    using VALTABEX.Interface.Project;
    using VALTABEX.Interface.Project.Configuration;
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class ConfigurationEditState : ConfigurationCore, IConfigurationEditState
    {
        private EditStateType _StateType = EditStateType.Unlocked;
        private EditOperationType _IntendedOperation = EditOperationType.ReadOnly;
        /// <summary>
        /// The default expiry is a fixed UTC date long past, so a new object never looks like it
        /// holds a live lock.
        /// </summary>
        private DateTime _LockedUntil = DateTime.SpecifyKind(new DateTime(2000, 1, 1), DateTimeKind.Utc);
        private string _EditorID = string.Empty;

        public ConfigurationEditState()
        {
        }

        internal ConfigurationEditState(SerializationInfo FieldData, StreamingContext Context) : base(FieldData, Context)
        {
            // If a key is missing or has the wrong type, a warning is logged and construction
            // still succeeds. Fields read before the failure keep their read values, and the rest
            // keep their defaults.
            try
            {
                this._StateType = (EditStateType) FieldData.GetValue("_StateType", typeof(EditStateType));
                this._IntendedOperation = (EditOperationType) FieldData.GetValue("_IntendedOperation", typeof(EditOperationType));
                this._LockedUntil = (DateTime) FieldData.GetValue("_LockedUntil", typeof(DateTime));
                this._EditorID = (string) FieldData.GetValue("_EditorID", typeof(string));
            }
            catch (Exception exception)
            {
                VALTABEX.Interface.Static.DebugEngine.CreateLogEntry("Error while deserializing object of type " + base.GetType().FullName + ", .NET exception raised: " + exception.Message,
                                                                  System.Diagnostics.EventLogEntryType.Warning);
            }
        }

        public void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
        {
            // Base data is written first, then the four keys that the serialization constructor
            // reads back.
            base.GetObjectData(FieldData, Context);
            FieldData.AddValue("_StateType", this._StateType);
            FieldData.AddValue("_IntendedOperation", this._IntendedOperation);
            FieldData.AddValue("_LockedUntil", this._LockedUntil);
            FieldData.AddValue("_EditorID", this._EditorID);
        }
                
        public EditStateType StateType
        {
            get { return this._StateType; }
            set { this._StateType = value; }
        }
        
        public EditOperationType IntendedOperation
        {
            get { return this._IntendedOperation; }
            set { this._IntendedOperation = value; }
        }
        
        public DateTime LockedUntil
        {
            get { return this._LockedUntil; }
            set { this._LockedUntil = value; }
        }
        
        public string EditorID
        {
            get { return this._EditorID; }
            set { this._EditorID = value; }
        }

        /// <summary>
        /// Returns true when the request is permitted. When TestOnly is true it only checks and
        /// leaves the lock unchanged.
        /// </summary>
        public bool ApplyStateChange(string ClientID, EditOperationType RequestedOperation, bool TestOnly)
        {
            switch (RequestedOperation)
            {
                // ReadOnly breaks out to the final return false.
                case EditOperationType.ReadOnly:
                    break;
                case EditOperationType.Edit:
                    // Edit is granted when the lock is unlocked, when the same client holds it
                    // (even if expired), or when another client's lock has expired. Example:
                    // client A holds the lock until 10:00; client B asks at 10:01, takes it and
                    // holds it until 10:06.
                    if (
                        ((this._StateType == EditStateType.Unlocked) || ((this._StateType == EditStateType.Locked) && (this._EditorID == ClientID))) ||
                        ((this._StateType == EditStateType.Locked) && (this._LockedUntil < DateTime.UtcNow)))
                    {
                        if (!TestOnly)
                        {
                            this._StateType = EditStateType.Locked;
                            this._LockedUntil = DateTime.UtcNow.AddMinutes(5.0);
                            this._EditorID = ClientID;
                        }
                        return true;
                    }
                    break;
                case EditOperationType.Save:
                    // Save only validates an unexpired lock held by this client and changes no
                    // state, so TestOnly makes no difference here.
                    if ((this._StateType == EditStateType.Locked) && (this._EditorID == ClientID) && (this._LockedUntil > DateTime.UtcNow))
                    {
                        return true;
                    }
                    break;
                case EditOperationType.Renew:
                    // Renew needs an unexpired lock held by the same client. Once the lock has
                    // expired, that client must request Edit again.
                    if ((this._StateType == EditStateType.Locked) && (this._EditorID == ClientID) && (this._LockedUntil > DateTime.UtcNow))
                    {
                        if (!TestOnly)
                        {
                            this._LockedUntil = DateTime.UtcNow.AddMinutes(5.0);
                        }
                        return true;
                    }
                    break;
                case EditOperationType.Release:
                    // Release needs the same unexpired lock held by the same client, then resets
                    // the state, expiry and editor to the unlocked values.
                    if ((this._StateType == EditStateType.Locked) && (this._EditorID == ClientID) && (this._LockedUntil > DateTime.UtcNow))
                    {
                        if (!TestOnly)
                        {
                            this._StateType = EditStateType.Unlocked;
                            this._LockedUntil = new DateTime(2000, 1, 1);
                            this._EditorID = "";
                        }
                        return true;
                    }
                    break;
                // Any other enum value is refused.
                default:
                    return false;
            }
            return false;
        }

        /// <summary>
        /// Applies the change for real, with TestOnly false.
        /// </summary>
        public bool ApplyStateChange(string ClientID, EditOperationType RequestedOperation)
        {
            return this.ApplyStateChange(ClientID, RequestedOperation, false);
        }
    }
}
