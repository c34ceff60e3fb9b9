/*
 * Holds one session's login, operation level, expiry time and list of client locations, and
 * serializes them on top of what CommunicationCore writes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using VALTABEX.Interface.Internal.Communication;

namespace VALTABEX.Internal.Communication
{
    /// <summary>
    /// A logged-in operator's session: login, operation level, expiry and the client addresses
    /// it is used from.
    /// </summary>
    [Serializable()]
    public class SessionContainer : CommunicationCore, ISessionContainer
    {
        private string _Login = string.Empty;
        private int _OperationLevel;
        private DateTime _Timeout;
        private List<string> _Locations = new List<string>();

        public SessionContainer()
        {
        }

        /// <summary>
        /// Unlike the configuration classes, this constructor does not catch anything, so a missing
        /// key throws out of it.
        /// </summary>
        protected SessionContainer(SerializationInfo FieldData, StreamingContext Context)
            : base(FieldData, Context)
        {
            _Login = FieldData.GetString("_Login");
            _OperationLevel = FieldData.GetInt32("_OperationLevel");
            _Timeout = FieldData.GetDateTime("_Timeout");
            _Locations = (List<string>)FieldData.GetValue("_Locations", typeof(List<string>));
        }

        /// <summary>
        /// Hides the base method with new rather than overriding it. The base data is written first
        /// and then the four session keys, which the protected constructor reads back after its
        /// base call.
        /// </summary>
        public new void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
        {
            base.GetObjectData(FieldData, Context);
            FieldData.AddValue("_Login", _Login);
            FieldData.AddValue("_OperationLevel", _OperationLevel);
            FieldData.AddValue("_Timeout", _Timeout);
            FieldData.AddValue("_Locations", _Locations);
        }

        public string Login { get { return _Login; } set { _Login = value; } }
        public int OperationLevel { get { return _OperationLevel; } set { _OperationLevel = value; } }
        public DateTime Timeout { get { return _Timeout; } set { _Timeout = value; } }
        /// <summary>
        /// There is no setter, so callers change the live list itself, and those changes are part
        /// of what GetObjectData writes next.
        /// </summary>
        public List<string> Locations { get { return _Locations; } }
    }
}
