using System.Collections.Generic;

namespace VALTABEX.Interface.Project
{
    /// <summary>
    /// This interface provides means to an object to create a 'shadow'
    /// copy of itself. Shadow copies are intended to be applicated in
    /// multiple user environment with the intent of avoiding locking
    /// techniques to the primary documents.
    /// </summary>
    public interface IShadowCopySupport : IBCONObject
    {
        #region IShadowCopySupport properties

        /// <summary>
        /// Set on copies, so a copy can be told apart from its original.
        /// </summary>
        bool IsShadowCopy { get; set; }

        #endregion

        #region IShadowCopySupport functions

        /// <summary>
        /// Returns a copy of the item as T; T must also support shadow copies.
        /// </summary>
        T CreateShadowCopy<T>() where T : IShadowCopySupport;

        /// <summary>
        /// This function performs a callback to the orignal object,
        /// which has to perform a mass-update using information from
        /// external properties.
        /// </summary>
        bool UpdateFromShadowCopy<T>(T ShadowCopy) where T : IShadowCopySupport;


        /// <summary>
        /// Changes are tracked as name-to-value pairs; ResetChangeGuard clears what has been
        /// tracked.
        /// </summary>
        IDictionary<string, object> GetChanges();
        void ResetChangeGuard();

        #endregion
    }
}
