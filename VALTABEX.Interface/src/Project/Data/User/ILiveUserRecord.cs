namespace VALTABEX.Interface.Project.Data.User
{
    /// <summary>
    /// This interface supports the storage of data pertaining to a particular user at runtime
    /// This may include ...
    /// ... the logged-on user
    /// ... the user'ss commandor privilege levels
    /// ... the generated alarms and events and ...
    /// ... the user's ack and enable status
    /// </summary>
    public interface ILiveUserRecord : IDataBase
    {
        /// <summary>
        /// The record holds three payload forms side by side: object, string and bytes. This
        /// contract does not say which one goes with a given RecordDescriptor.
        /// </summary>
        object DataObject { get; set; }
        string DataString { get; set; }
        byte[] DataArray { get; set; }
        string[] RecordDescriptor { get; set; } // indentifies a single user record
    }
}
