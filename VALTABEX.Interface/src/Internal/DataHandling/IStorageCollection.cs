using System.Collections.Generic;

namespace VALTABEX.Interface.Internal.DataHandling
{
    /// <summary>
    /// Provides generic storage functionality. It mimics a Dictionary with the means of the base class.
    /// </summary>
    public interface IStorageCollection : IDictionary<string, object>
    {
        #region IStorageCollection properties

        /// <summary>
        /// Snapshots of the dictionary keys and values as arrays.
        /// </summary>
        string[] KeysArray { get; }
        object[] ValuesArray { get; }

        #endregion

        #region IStorageCollection functions

        object Get(string Key);
        /// <summary>
        /// Returns DefaultValue when Key has no entry.
        /// </summary>
        object Get(string Key, object DefaultValue);

        /// <summary>
        /// Typed read; DefaultValue covers a key with no entry.
        /// </summary>
        T GetTyped<T>(string Key, T DefaultValue);
        
        bool Set(string Key, object Value);
        
        #endregion
    }
}
