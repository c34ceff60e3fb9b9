/*
 * Gives each extension object a string ID, a fresh GUID at construction, and carries only that ID
 * through serialization: GetObjectData writes it under the key "_ID" and the serialization
 * constructor reads it back, so a deserialized object keeps its ID.
 */
using System;
using System.Runtime.Serialization;
using VALTABEX.Interface.Project.Extensions;

namespace VALTABEX.Project.Extensions
{
    /// <summary>
    /// Core of every extension object: its identity and its serialization.
    /// </summary>
    [Serializable()]
    public abstract class ExtensionCore : IExtensionCore
    {
        #region Private Members
            protected string _ID = Guid.NewGuid().ToString();
        #endregion
        #region Constructor
            protected ExtensionCore()
            {
            }
            /// <summary>
            /// Reads the same "_ID" key that GetObjectData writes; renaming it on one side only
            /// makes deserialization fail.
            /// </summary>
            protected ExtensionCore(SerializationInfo FieldData, StreamingContext Context)
            {
                _ID = FieldData.GetString("_ID");
            }
        #endregion
        #region Helper Functions
            public void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
            {
                FieldData.AddValue("_ID", _ID);
            }
        #endregion
        #region Interface IBCONObject
            public string ID
            {
                get
                {
                    return _ID;
                }
            }
        #endregion
    }
}
