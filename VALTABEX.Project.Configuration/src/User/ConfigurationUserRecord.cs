using System;
using System.Runtime.Serialization;
using VALTABEX.Interface.Project.Configuration.User;
using System.Diagnostics;
using VALTABEX.Interface.Static;

namespace VALTABEX.Project.Configuration.User
{
    /// <summary>
    /// Represents a variable value container for the user to utilize.
    /// </summary>
    [Serializable]
    public class ConfigurationUserRecord : ConfigurationBase, IConfigurationUserRecord
    {
        private object _DataObject;
        private string _DataString;
        private byte[] _DataArray;
        /// <summary>
        /// A new record starts with an empty descriptor array. A stored null, or a value set
        /// through the property, can still make it null.
        /// </summary>
        private string[] _RecordDescriptor = new string[0];

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationUserRecord" /> class.
        /// </summary>
        public ConfigurationUserRecord()
        {

        }

        /// <summary>
        /// The keys are read in a different order from the one they are written in, which works
        /// because lookup is by name. If reading the descriptor fails, the data array is never read
        /// and stays null. The failure is logged and the constructor still finishes.
        /// </summary>
        internal ConfigurationUserRecord(SerializationInfo FieldData, StreamingContext Context) : base(FieldData, Context)
        {
            try
            {
                // The stored object must itself be serializable for the record to round-trip.
                _DataObject = FieldData.GetValue("_DataObject", typeof(object));
                _DataString = (string)FieldData.GetValue("_DataString", typeof(string));
                _RecordDescriptor = (string[])FieldData.GetValue("_RecordDescriptor", typeof(string[]));
                _DataArray = (byte[])FieldData.GetValue("_DataArray", typeof(byte[]));
            }
            catch (Exception e)
            {
                DebugEngine.CreateLogEntry("Error while deserializing object of type " + GetType().FullName + ", .NET exception raised: " + e.Message, EventLogEntryType.Warning);
            }
        }

        /// <summary>
        /// Implements interface ISerializable.
        /// </summary>
        public new void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
        {
            // The base data is written first, so the inherited state is saved along with this
            // record's fields.
            base.GetObjectData(FieldData, Context);
            FieldData.AddValue("_DataObject", _DataObject);
            FieldData.AddValue("_DataString", _DataString);
            FieldData.AddValue("_RecordDescriptor", _RecordDescriptor);
            FieldData.AddValue("_DataArray", _DataArray);
        }

        /// <summary>
        /// Retrieves or configures the object value in the container.
        /// </summary>
        public object DataObject
        {
            get
            {
                return _DataObject;
            }
            set
            {
                _DataObject = value;
                _RecordItemChange();
            }
        }

        /// <summary>
        /// Retrieves or configures the string value in the container.
        /// </summary>
        public string DataString
        {
            get
            {
                return _DataString;
            }
            set
            {
                _DataString = value;
                _RecordItemChange();
            }
        }

        /// <summary>
        /// Retrieves or configures the byte array value in the container.
        /// </summary>
        public byte[] DataArray
        {
            get
            {
                // The array itself is returned, not a copy. Changes made to its elements bypass
                // _RecordItemChange and are not recorded.
                return _DataArray;
            }
            set
            {
                _DataArray = value;
                _RecordItemChange();
            }
        }

        /// <summary>
        /// Retrieves or configures the string array value, typically used to describe the various qualities of the data record in the container.
        /// </summary>
        public string[] RecordDescriptor
        {
            get
            {
                // The array itself is returned, not a copy. Changing its elements records no
                // change, while assigning a new array through the setter does.
                return _RecordDescriptor;
            }
            set
            {
                _RecordDescriptor = value;
                _RecordItemChange();
            }
        }
    }
}
