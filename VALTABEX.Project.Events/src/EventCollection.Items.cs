using VALTABEX.Interface;
using VALTABEX.Interface.Internal.Communication;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Events;
using System;
using System.Linq;
using System.Collections.Generic;

namespace VALTABEX.Project.Events
{
    public partial class EventCollection<T>
    {
        #region Item Functions
        /// <summary>
        /// Stores a new item to the collection.
        /// </summary>
        /// <param name="NewItem">Item to be added.</param>
        /// <param name="ClientID">ID of operator performing operation on collection.</param>
        /// <returns>The stored item, or default in proxy mode.</returns>
        public T AddItem(T NewItem, string ClientID, string CallerName, EventCallbackSingle<T> EventCallback)
        {
            if (this._ServiceProxy == null)
            {
                this._Items.Add(NewItem.ID, NewItem);
                EventCallback(NewItem);
                if (ClientID == this._ID && this._ServiceStub != null)
                    this._ServiceStub.BroadcastFunctionResult(CallerName, NewItem);
                return NewItem;
            }
            else
            {
                this._ServiceProxy.ForwardFunctionCall(CallerName, new object[] { NewItem, ClientID });
                return default(T);
            }
        }
        /// <summary>
        /// Stores multiple new items into the collection. Items whose ID is already present are
        /// left out.
        /// </summary>
        /// <param name="NewItems">Items to be added.</param>
        /// <param name="ClientID">ID of operator performing operation on collection.</param>
        /// <returns>The stored items, or null in proxy mode.</returns>
        public T[] AddItems(T[] NewItems, string ClientID, string CallerName, EventCallbackMulti<T> EventCallback)
        {
            if (this._ServiceProxy == null)
            {
                List<T> Items = new List<T>();
                foreach (T NewItem in NewItems)
                    if (!this._Items.ContainsKey(NewItem.ID))
                    {
                        this._Items.Add(NewItem.ID, NewItem);
                        Items.Add(NewItem);
                    }
                T[] tmpItems = Items.ToArray();
                EventCallback(tmpItems);
                if (ClientID == this._ID && this._ServiceStub != null)
                    this._ServiceStub.BroadcastFunctionResult(CallerName, tmpItems);
                return tmpItems;
            }
            else
            {
                this._ServiceProxy.ForwardFunctionCall(CallerName, new object[] { NewItems, ClientID });
                return null;
            }
        }
        /// <summary>
        /// Updates a previously stored item. The stored item's edit state must grant the update
        /// to the client; the new item takes over that edit state.
        /// </summary>
        /// <param name="ModifiedItem">The updated item.</param>
        /// <param name="ClientID">ID of operator performing operation on collection.</param>
        /// <returns>The updated item or default.</returns>
        public T UpdateItem(T ModifiedItem, string ClientID, string CallerName, EventCallbackSingle<T> EventCallback)
        {
            if (this._ServiceProxy == null)
            {
                if (this._Items.ContainsKey(ModifiedItem.ID))
                {
                    T OldItem = this._Items[ModifiedItem.ID];
                    if (OldItem.EditState.ApplyStateChange(ClientID, EditOperationType.Update))
                    {
                        ModifiedItem.EditState = OldItem.EditState;
                        this._Items[ModifiedItem.ID] = ModifiedItem;
                        EventCallback(ModifiedItem);
                        if (ClientID == this._ID && this._ServiceStub != null)
                            this._ServiceStub.BroadcastFunctionResult(CallerName, ModifiedItem);
                        return ModifiedItem;
                    }
                }
                EventCallback(default(T));
                return default(T);
            }
            else
            {
                this._ServiceProxy.ForwardFunctionCall(CallerName, new object[] { ModifiedItem, ClientID }, true);
                return default(T);
            }
        }
        /// <summary>
        /// Updates previously stored items. Items that are missing or whose edit state refuses the
        /// update are left out.
        /// </summary>
        /// <param name="ModifiedItems">The updated items.</param>
        /// <param name="ClientID">ID of operator performing operation on collection.</param>
        /// <returns>The updated items, or null in proxy mode.</returns>
        public T[] UpdateItems(T[] ModifiedItems, string ClientID, string CallerName, EventCallbackMulti<T> EventCallback)
        {
            if (this._ServiceProxy == null)
            {
                List<T> Items = new List<T>();
                foreach (T ModifiedItem in ModifiedItems)
                    if (this._Items.ContainsKey(ModifiedItem.ID))
                    {
                        T OldItem = this._Items[ModifiedItem.ID];
                        if (OldItem.EditState.ApplyStateChange(ClientID, EditOperationType.Update))
                        {
                            ModifiedItem.EditState = OldItem.EditState;
                            this._Items[ModifiedItem.ID] = ModifiedItem;
                            Items.Add(ModifiedItem);
                        }
                    }
                T[] tmpItems = Items.ToArray();
                EventCallback(tmpItems);
                if (ClientID == this._ID && this._ServiceStub != null)
                    this._ServiceStub.BroadcastFunctionResult(CallerName, tmpItems);
                return tmpItems;
            }
            else
            {
                this._ServiceProxy.ForwardFunctionCall(CallerName, new object[] { ModifiedItems, ClientID }, true);
                return null;
            }
        }
        /// <summary>
        /// Clears the items that the client can lock. With OnlyUnAssigned, items locked by others
        /// stay; otherwise one such item makes the clear release its locks and remove nothing.
        /// </summary>
        /// <param name="ClearanceBehaviour">Determines whether to delete
        /// all items or only released items.</param>
        /// <param name="ClientID">ID of operator performing operation on collection.</param>
        /// <returns>The deleted items, or null in proxy mode.</returns>
        public T[] ClearItems(ClearanceBehaviourType ClearanceBehaviour, string ClientID, string CallerName, EventCallbackMulti<T> EventCallback)
        {
            if (this._ServiceProxy == null)
            {
                List<T> Items = new List<T>();
                foreach (T Item in this._Items.Values)
                {
                    if (Item.EditState.ApplyStateChange(ClientID, EditOperationType.Edit))
                        Items.Add(Item);
                    else if (ClearanceBehaviour != ClearanceBehaviourType.OnlyUnAssigned)
                    {
                        foreach (T TakenItem in Items)
                            TakenItem.EditState.ApplyStateChange(ClientID, EditOperationType.Release);
                        Items.Clear();
                        break;
                    }
                }
                foreach (T Item in Items)
                    this._Items.Remove(Item.ID);
                T[] tmpItems = Items.ToArray();
                EventCallback(tmpItems);
                if (ClientID == this._ID && this._ServiceStub != null)
                    this._ServiceStub.BroadcastFunctionResult(CallerName, tmpItems);
                return tmpItems;
            }
            else
            {
                this._ServiceProxy.ForwardFunctionCall(CallerName, new object[] { ClearanceBehaviour, ClientID });
                return null;
            }
        }
        #endregion

        #region Raise Functions
        // The collection functions hand their results to these; on a client the service proxy
        // calls them with the results that the server broadcasts.
        public void RaiseOnAddItem(T AddedItem) { this._RaiseEvent(this.OnAddItem, AddedItem, false); }
        public void RaiseOnAddItems(T[] AddedItems) { this._RaiseEvent(this.OnAddItems, AddedItems, false); }
        public void RaiseOnGetItem(T GotItem) { this._RaiseEvent(this.OnGetItem, GotItem, false); }
        public void RaiseOnGetItems(T[] GotItems) { this._RaiseEvent(this.OnGetItems, GotItems, false); }
        public void RaiseOnEditItem(T EditedItem) { this._RaiseEvent(this.OnEditItem, EditedItem, false); }
        public void RaiseOnEditItems(T[] EditedItems) { this._RaiseEvent(this.OnEditItems, EditedItems, false); }
        public void RaiseOnUpdateItem(T UpdatedItem) { this._RaiseEvent(this.OnUpdateItem, UpdatedItem, false); }
        public void RaiseOnUpdateItems(T[] UpdatedItems) { this._RaiseEvent(this.OnUpdateItems, UpdatedItems, false); }
        public void RaiseOnReleaseItem(T ReleasedItem) { this._RaiseEvent(this.OnReleaseItem, ReleasedItem, false); }
        public void RaiseOnReleaseItems(T[] ReleasedItems) { this._RaiseEvent(this.OnReleaseItems, ReleasedItems, false); }
        public void RaiseOnDeleteItem(T DeletedItem) { this._RaiseEvent(this.OnDeleteItem, DeletedItem, true); }
        public void RaiseOnDeleteItems(T[] DeletedItems) { this._RaiseEvent(this.OnDeleteItems, DeletedItems, true); }
        public void RaiseOnClearItems(T[] ClearedItems) { this._RaiseEvent(this.OnClearItems, ClearedItems, true); }

        /// <summary>
        /// While the client cache is kept, stores the reported items in it, or removes them for
        /// deletions, then notifies the listeners.
        /// </summary>
        private void _RaiseEvent(EventsEvent Handler, T[] ChangedItems, bool Removed)
        {
            if (this._MaintainClientCache && ChangedItems != null)
                foreach (T Item in ChangedItems)
                    if (Item != null)
                    {
                        if (Removed) this._Items.Remove(Item.ID);
                        else this._Items[Item.ID] = Item;
                    }
            if (Handler != null) Handler(this, new EventsEventArgs(ChangedItems == null ? null : ChangedItems.Cast<IEventBase>().ToArray()));
        }
        private void _RaiseEvent(EventsEvent Handler, T ChangedItem, bool Removed)
        {
            if (this._MaintainClientCache && ChangedItem != null)
            {
                if (Removed) this._Items.Remove(ChangedItem.ID);
                else this._Items[ChangedItem.ID] = ChangedItem;
            }
            if (Handler != null) Handler(this, new EventsEventArgs(ChangedItem));
        }
        #endregion
    }
}
