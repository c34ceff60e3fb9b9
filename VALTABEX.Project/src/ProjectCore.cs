/*
 * Gives each project object a string ID, a new GUID on construction, that is stored and restored
 * under the key "_ID" in serialization.
 */
using System;
using System.Runtime.Serialization;
using VALTABEX.Interface.Project;

namespace VALTABEX.Project
{
    /// <summary>
    /// Core of every project object: its identity and its serialization.
    /// </summary>
    [Serializable]
    public abstract class ProjectCore : IProjectCore
    {
        protected string _ID = Guid.NewGuid().ToString();

        protected ProjectCore()
        {
        }

        protected ProjectCore(SerializationInfo FieldData, StreamingContext Context)
        {
            // Replaces the GUID that the field initializer has just made, so the ID survives a
            // save and a load.
            _ID = FieldData.GetString("_ID");
        }

        public string ID
        {
            get { return _ID; }
        }

        public void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
        {
            FieldData.AddValue("_ID", _ID);
        }
    }
}
