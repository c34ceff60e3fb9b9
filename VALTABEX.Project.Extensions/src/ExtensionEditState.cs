using System;
using VALTABEX.Interface;
using VALTABEX.Interface.Static;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Extensions;

namespace VALTABEX.Project.Extensions
{
    /// <summary>
    /// Extension data that holds information about what operation is an edit state.
    /// </summary>
    [Serializable()]
    public class ExtensionEditState : ExtensionCore, IExtensionEditState, IProjectEditState
    {
        #region Private Members
            private EditStateType _StateType = EditStateType.StateUnlocked;
            private EditOperationType _IntendedOperation = EditOperationType.NoOperation;
            /// <summary>
            /// Starts in the past so a fresh object never looks as if it holds a live lock.
            /// </summary>
            private DateTime _LockedUntil = DateTime.SpecifyKind(new DateTime(2000,1,1), DateTimeKind.Utc);
            private String _EditorID = String.Empty;
        #endregion
        #region Constructor
            /// <summary>
            /// Common constructor.
            /// </summary>
            public ExtensionEditState()
            {
                // This constructor left empty intentionally
            }
            /// <summary>
            /// Deserializing constructor.
            /// </summary>
            /// <param name="FieldData">Serialized data.</param>
            /// <param name="Context">Serialization context.</param>
            internal ExtensionEditState(System.Runtime.Serialization.SerializationInfo FieldData, System.Runtime.Serialization.StreamingContext Context)
                : base(FieldData, Context)
            {
                // On any failure the fields read before it keep their loaded values and the rest
                // keep their defaults. The object is still created, and the error is only logged
                // as a warning.
                try
                { // Preload the object with the serialized data
                    _StateType        = (EditStateType)        FieldData.GetValue("_StateType",        typeof(EditStateType));
                    _IntendedOperation= (EditOperationType)    FieldData.GetValue("_IntendedOperation",typeof(EditOperationType));
                    _LockedUntil      = (DateTime)             FieldData.GetValue("_LockedUntil",      typeof(DateTime));
                    _EditorID         = (String)               FieldData.GetValue("_EditorID",         typeof(String));
                }
                catch (Exception E)
                { // Some error ocurred so log it
                    DebugEngine.CreateLogEntry("Error while deserializing object of type " + this.GetType().FullName + ", .NET exception raised: " + E.Message, System.Diagnostics.EventLogEntryType.Warning);
                }
            }
        #endregion
        #region Helper Functions
            /// <summary>
            /// This function is called when the object should be serialized.
            /// </summary>
            /// <param name="FieldData">Serialized data parameter.</param>
            /// <param name="Context">Serializing contex.</param>
            public new void GetObjectData(System.Runtime.Serialization.SerializationInfo FieldData, System.Runtime.Serialization.StreamingContext Context)
            {
                // The base data is written first, matching the base constructor call in the
                // deserializing constructor. The key names below must match those read in that
                // constructor, or stored state will not load.
                base.GetObjectData(FieldData, Context);
                FieldData.AddValue("_StateType",        _StateType);
                FieldData.AddValue("_IntendedOperation",_IntendedOperation);
                FieldData.AddValue("_LockedUntil",      _LockedUntil);
                FieldData.AddValue("_EditorID",         _EditorID);
            }
        #endregion
        #region Interface IExtensionEditState
            /// <summary>
            /// Gets or sets the project edit state.
            /// </summary>
            public EditStateType StateType
            {
                get
                {
                    return _StateType;
                }
                set
                {
                    _StateType = value;
                }
            }
            /// <summary>
            /// Gets or sets the lock operation.
            /// </summary>
            public EditOperationType IntendedOperation
            {
                get
                {
                    return _IntendedOperation;
                }
                set
                {
                    _IntendedOperation = value;
                }
            }
            /// <summary>
            /// Gets or sets the lock expiration time.
            /// </summary>
            public DateTime LockedUntil
            {
                get
                {
                    return _LockedUntil;
                }
                set
                {
                    _LockedUntil = value;
                }
            }
            /// <summary>
            /// Gets or sets the editor ID (ClientID).
            /// </summary>
            public String EditorID
            {
                get
                {
                    return _EditorID;
                }
                set
                {
                    _EditorID = value;
                }
            }
            /// <summary>
            /// Applies state change according to the requested operation.
            /// </summary>
            /// <param name="ClientID">ClientID of the client requesting the operation.</param>
            /// <param name="RequestedOperation">Requested operation</param>
            /// <param name="TestOnly">If set to true, the operation will be just simulated.</param>
            /// <returns>True, if change was applied, false if not (denied for example).</returns>
            public bool ApplyStateChange(String ClientID, EditOperationType RequestedOperation, Boolean TestOnly)
            {
                // Returns true only when the operation is allowed. With TestOnly set, the same
                // checks run but no field changes, so a caller can ask first and apply later.
                // NoOperation and any unlisted value always return false.
                switch (RequestedOperation)
                {
                    case EditOperationType.NoOperation:
                    {
                        break;
                    }
                    case EditOperationType.Lock:
                    {
                        // Lock is granted when the item is unlocked, when the same client already
                        // holds it, or when another client's lock has expired. A held lock is
                        // re-granted and its expiry renewed, so repeated Lock calls from the owner
                        // extend it like Prolong.
                        if ((_StateType == EditStateType.StateUnlocked) || ((_StateType == EditStateType.StateLocked) && ((_EditorID == ClientID) || (_LockedUntil < DateTime.UtcNow))))
                        {
                            if (!TestOnly)
                            {
                                _StateType = EditStateType.StateLocked;
                                // Expiry is kept in UTC and compared against DateTime.UtcNow, so
                                // the five-minute window does not depend on the server time zone.
                                // A lock taken at 10:00:00 UTC blocks other clients until 10:05:00
                                // UTC.
                                _LockedUntil = DateTime.UtcNow.AddMinutes(5);
                                _EditorID = ClientID;
                            }
                            return true;
                        }
                        break;
                    }
                    case EditOperationType.Update:
                    {
                        // Update changes nothing. It only confirms the caller still holds an
                        // unexpired lock, so TestOnly has no effect here.
                        if ((_StateType == EditStateType.StateLocked) && (_EditorID == ClientID) && (_LockedUntil > DateTime.UtcNow))
                        {
                            return true;
                        }
                        break;
                    }
                    case EditOperationType.Prolong:
                    {
                        // Prolong needs a lock that has not yet expired. Once expired, the owner
                        // must Lock again, which can fail if another client took it in the
                        // meantime.
                        if ((_StateType == EditStateType.StateLocked) && (_EditorID == ClientID) && (_LockedUntil > DateTime.UtcNow))
                        {
                            if (!TestOnly)
                            {
                                _LockedUntil = DateTime.UtcNow.AddMinutes(5);
                            }
                            return true;
                        }
                        break;
                    }
                    case EditOperationType.Unlock:
                    {
                        // Unlock is refused for an expired lock, even from its owner. The item
                        // then stays in StateLocked until someone locks it again, and Lock treats
                        // it as free.
                        if ((_StateType == EditStateType.StateLocked) && (_EditorID == ClientID) && (_LockedUntil > DateTime.UtcNow))
                        {
                            if (!TestOnly)
                            {
                                _StateType = EditStateType.StateUnlocked;
                                // This value is Unspecified kind, not Utc like the initial value.
                                // It only has to lie in the past for the expiry comparisons to
                                // hold.
                                _LockedUntil = new DateTime(2000, 1, 1);
                                _EditorID = "";
                            }
                            return true;
                        }
                        break;
                    }
                }
                return false;
            }
            /// <summary>
            /// Applies state change according to the requested operation.
            /// </summary>
            /// <param name="ClientID">ClientID of the client requesting the operation.</param>
            /// <param name="RequestedOperation">Requested operation</param>
            /// <returns>True, if change was applied, false if not (denied for example).</returns>
            public bool ApplyStateChange(String ClientID, EditOperationType RequestedOperation)
            {
                // Applies the change for real, with no test-only simulation.
                return ApplyStateChange(ClientID, RequestedOperation, false);
            }
        #endregion
    }
}
