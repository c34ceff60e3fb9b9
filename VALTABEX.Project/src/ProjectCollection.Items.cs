/*
 * Holds a project collection's add, update and clear operations and the Raise functions that
 * report their results to listeners. Without a service proxy, each operation changes _Items
 * directly and passes the result to the given callback. When the call was made under the
 * collection's own ID, it also broadcasts the result through the service stub. With a proxy, an
 * operation only forwards the call and returns default or null. While MaintainClientCache is set,
 * the Raise functions keep the local item cache in step with reported changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALTABEX.Interface;
using VALTABEX.Interface.Internal.Communication;
using VALTABEX.Interface.Project;

namespace VALTABEX.Project
{
    public partial class ProjectCollection<T>
    {
        #region Base methods

        public T AddItem(T NewItem, string ClientID, string CallerName, EventCallbackSingle<T> EventCallback)
        {
            // Without a proxy, this collection holds the items itself and does the work here.
            if (_ServiceProxy == null)
            {
                // Dictionary.Add throws on an ID that is already present, so a duplicate fails
                // before the callback runs; AddItems skips duplicates instead.
                _Items.Add(NewItem.ID, NewItem);
                EventCallback(NewItem);
                // Broadcasting happens only when ClientID equals this collection's own ID; calls
                // under any other client ID are not broadcast.
                if (ClientID == _ID && _ServiceStub != null) _ServiceStub.BroadcastFunctionResult(CallerName, NewItem);
                return NewItem;
            }
            _ServiceProxy.ForwardFunctionCall(CallerName, new object[] { NewItem, ClientID });
            // On a forwarding collection the caller gets default, not the item; NewItem and
            // ClientID are packed in that order for the remote call.
            return default(T);
        }

        /// <summary>
        /// Items whose ID is already present are left out.
        /// </summary>
        public T[] AddItems(T[] NewItems, string ClientID, string CallerName, EventCallbackMulti<T> EventCallback)
        {
            if (_ServiceProxy == null)
            {
                var Results = new List<T>();
                foreach (var NewItem in NewItems)
                {
                    // Also catches duplicates inside NewItems: the second item with a given ID
                    // finds the first one already added.
                    if (_Items.ContainsKey(NewItem.ID)) continue;
                    _Items.Add(NewItem.ID, NewItem);
                    Results.Add(NewItem);
                }
                var Items = Results.ToArray();
                // The callback runs even when every item was skipped, and then gets an empty
                // array.
                EventCallback(Items);
                if (ClientID == _ID && _ServiceStub != null) _ServiceStub.BroadcastFunctionResult(CallerName, Items);
                return Items;
            }
            _ServiceProxy.ForwardFunctionCall(CallerName, new object[] { NewItems, ClientID });
            return null;
        }

        /// <summary>
        /// The stored item's edit state must grant the update to the client; the new item takes
        /// over that edit state.
        /// </summary>
        public T UpdateItem(T ModifiedItem, string ClientID, string CallerName, EventCallbackSingle<T> EventCallback)
        {
            if (_ServiceProxy == null)
            {
                if (_Items.ContainsKey(ModifiedItem.ID))
                {
                    var OldItem = _Items[ModifiedItem.ID];
                    // The stored item's edit state decides for this client. When it refuses, or
                    // the ID is unknown, the stored item stays as it is and the callback gets
                    // default.
                    if (OldItem.EditState.ApplyStateChange(ClientID, EditOperationType.Update))
                    {
                        // Copying the old edit state over keeps the edit status with the stored
                        // entry; whatever state ModifiedItem carried in is discarded.
                        ModifiedItem.EditState = OldItem.EditState;
                        _Items[ModifiedItem.ID] = ModifiedItem;
                        EventCallback(ModifiedItem);
                        if (ClientID == _ID && _ServiceStub != null) _ServiceStub.BroadcastFunctionResult(CallerName, ModifiedItem);
                        return ModifiedItem;
                    }
                }
                EventCallback(default(T));
                return default(T);
            }
            _ServiceProxy.ForwardFunctionCall(CallerName, new object[] { ModifiedItem, ClientID }, true);
            return default(T);
        }

        public T[] UpdateItems(T[] ModifiedItems, string ClientID, string CallerName, EventCallbackMulti<T> EventCallback)
        {
            if (_ServiceProxy == null)
            {
                var Results = new List<T>();
                foreach (var ModifiedItem in ModifiedItems)
                {
                    if (!_Items.ContainsKey(ModifiedItem.ID)) continue;
                    var OldItem = _Items[ModifiedItem.ID];
                    // Refused or unknown items are left out of the result instead of ending the
                    // whole call.
                    if (!OldItem.EditState.ApplyStateChange(ClientID, EditOperationType.Update)) continue;
                    ModifiedItem.EditState = OldItem.EditState;
                    _Items[ModifiedItem.ID] = ModifiedItem;
                    Results.Add(ModifiedItem);
                }
                var Items = Results.ToArray();
                EventCallback(Items);
                if (ClientID == _ID && _ServiceStub != null) _ServiceStub.BroadcastFunctionResult(CallerName, Items);
                return Items;
            }
            _ServiceProxy.ForwardFunctionCall(CallerName, new object[] { ModifiedItems, ClientID }, true);
            return null;
        }

        /// <summary>
        /// Clears the items that the client can lock. With OnlyUnAssigned, items locked by others
        /// stay; otherwise one such item makes the clear release its locks and remove nothing.
        /// </summary>
        public T[] ClearItems(ClearanceBehaviourType ClearanceBehaviour, string ClientID, string CallerName, EventCallbackMulti<T> EventCallback)
        {
            if (_ServiceProxy == null)
            {
                var Results = new List<T>();
                // The first pass only collects; items are removed afterwards because removing from
                // _Items while enumerating its Values would throw.
                foreach (var Item in _Items.Values)
                {
                    // Example with items enumerated as A, B, C, where only B is refused: with
                    // OnlyUnAssigned, A and C are cleared. Otherwise A is released again at B, C
                    // is never tried, and nothing is removed.
                    if (Item.EditState.ApplyStateChange(ClientID, EditOperationType.Modify))
                        Results.Add(Item);
                    else if (ClearanceBehaviour != ClearanceBehaviourType.OnlyUnAssigned)
                    {
                        // Releases the Modify state already taken, so a refused clear leaves no
                        // item held by this client.
                        foreach (var TakenItem in Results)
                            TakenItem.EditState.ApplyStateChange(ClientID, EditOperationType.Release);
                        Results.Clear();
                        break;
                    }
                }
                foreach (var Item in Results)
                {
                    _Items.Remove(Item.ID);
                    // When a configuration folder is set, each cleared item's stored file is
                    // deleted as well.
                    if (_ConfigurationFolder != null) _ConfigurationFolder.Delete(Item.ID);
                }
                var Items = Results.ToArray();
                EventCallback(Items);
                if (ClientID == _ID && _ServiceStub != null) _ServiceStub.BroadcastFunctionResult(CallerName, Items);
                return Items;
            }
            // Only the behaviour and the client ID are forwarded; the items to clear are chosen
            // where the items are held.
            _ServiceProxy.ForwardFunctionCall(CallerName, new object[] { ClearanceBehaviour, ClientID });
            return null;
        }

        #endregion

        #region Raise functions

        // The collection functions hand their results to these; on a client the service proxy
        // calls them with the results that the server broadcasts.
        public void RaiseOnAddItem(T AddedItem) { raise(OnAddItem, AddedItem, false); }
        public void RaiseOnAddItems(T[] AddedItems) { raise(OnAddItems, AddedItems, false); }
        public void RaiseOnGetItem(T GotItem) { raise(OnGetItem, GotItem, false); }
        public void RaiseOnGetItems(T[] GotItems) { raise(OnGetItems, GotItems, false); }
        public void RaiseOnEditItem(T EditedItem) { raise(OnEditItem, EditedItem, false); }
        public void RaiseOnEditItems(T[] EditedItems) { raise(OnEditItems, EditedItems, false); }
        public void RaiseOnUpdateItem(T UpdatedItem) { raise(OnUpdateItem, UpdatedItem, false); }
        public void RaiseOnUpdateItems(T[] UpdatedItems) { raise(OnUpdateItems, UpdatedItems, false); }
        public void RaiseOnReleaseItem(T ReleasedItem) { raise(OnReleaseItem, ReleasedItem, false); }
        public void RaiseOnReleaseItems(T[] ReleasedItems) { raise(OnReleaseItems, ReleasedItems, false); }
        public void RaiseOnDeleteItem(T DeletedItem) { raise(OnDeleteItem, DeletedItem, true); }
        public void RaiseOnDeleteItems(T[] DeletedItems) { raise(OnDeleteItems, DeletedItems, true); }
        public void RaiseOnClearItems(T[] ClearedItems) { raise(OnClearItems, ClearedItems, true); }

        /// <summary>
        /// While the client cache is kept, stores the reported items in it, or removes them for
        /// deletions, then notifies the listeners.
        /// </summary>
        private void raise(ProjectEvent Handler, T[] ChangedItems, bool Removed)
        {
            // The cache is touched only while MaintainClientCache is set. Null entries are skipped
            // there but still reach the listeners in the array.
            if (_MaintainClientCache && ChangedItems != null)
                foreach (var Item in ChangedItems.Where(Item => Item != null))
                {
                    // Deletions and clears pass Removed as true and drop the items by ID; all
                    // other events insert or replace them.
                    if (Removed) _Items.Remove(Item.ID);
                    else _Items[Item.ID] = Item;
                }
            if (Handler != null) Handler(this, new ProjectEventArgs(ChangedItems == null ? null : ChangedItems.Cast<IProjectBase>().ToArray()));
        }

        private void raise(ProjectEvent Handler, T ChangedItem, bool Removed)
        {
            if (_MaintainClientCache && ChangedItem != null)
            {
                if (Removed) _Items.Remove(ChangedItem.ID);
                else _Items[ChangedItem.ID] = ChangedItem;
            }
            // Listeners are called even when the item is null.
            if (Handler != null) Handler(this, new ProjectEventArgs(ChangedItem));
        }

        #endregion
    }
}
