using VALTABEX.Interface.Static.Filters;

namespace VALTABEX.Interface.Project
{
    /// <summary>
    /// This interface provides collections with the capability to offer shadow copies
    /// to a 3rd party application for modifications. First, shadow copies are booked
    /// out, then 3rd party application does all changes on shadow copies, afterwards a
    /// (mass-) update of the original collection will be issued.
    /// </summary>
    public interface IShadowCopyCollection<T> : IBCONObject
        where T : IShadowCopySupport
    {
        #region IShadowCopyCollection functions

        /// <summary>
        /// Filter limits which items are copied; the overload without it copies every item.
        /// </summary>
        T[] CreateShadowCopies(FilterExpression Filter);
        T[] CreateShadowCopies();

        /// <summary>
        /// Updates collection from ShadowCopies, singled out in different lists
        /// </summary>
        /// <param name="UpdatedItems">Changed ShadowCopies.</param>
        /// <param name="AddedItems">Added itmes.</param>
        /// <param name="DeletedItems">Critereas for item deletion</param>
        /// <param name="ClientID">Client applying the changes</param>
		bool UpdateFromShadowCopies(T[] UpdatedItems, T[] AddedItems, T[] DeletedItems, string ClientID);
        /// <summary>
        /// The three lists keep changed, added and deleted items apart, so each kind is applied in
        /// its own way.
        /// </summary>
        bool UpdateFromShadowCopies(T[] UpdatedItems, T[] AddedItems, T[] DeletedItems);

        /// <summary>
        /// Wrapper for UpdateFromShadowCopies, does single user mode from client
        /// </summary>
        /// <param name="ShadowCopies">The shadow copies.</param>
        /// <param name="AdjustCollection">if set to <c>true</c> [adjust collection].</param>
        /// <param name="ClientID">The client ID.</param>
		bool UpdateFromShadowCopies(T[] ShadowCopies, bool AdjustCollection, string ClientID);
		/// <summary>
		/// The single-list overloads wrap the three-list update; AdjustCollection is passed
		/// through.
		/// </summary>
		bool UpdateFromShadowCopies(T[] ShadowCopies, bool AdjustCollection);
		bool UpdateFromShadowCopies(T[] ShadowCopies, string ClientID);
		bool UpdateFromShadowCopies(T[] ShadowCopies);
        #endregion
    }
}
