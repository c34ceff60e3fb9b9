/*
 * Keeps a project's web site configurations in a keyed collection. It offers operations to add,
 * read, lock, release, delete, update, clear, initialize and start or stop sites. Each operation
 * either runs locally or is forwarded through a service proxy, in which case it returns null.
 * Reads also run locally when the client cache flag is set. A local run checks access through the
 * access manager, changes _Items, persists through the configuration folder, raises its event and
 * may broadcast the result through the service stub. Each event has a RaiseOn method that, with
 * the client cache flag on, mirrors the change into _Items before its handlers run, and the
 * operation methods report failures by storing them in _LastException and returning null rather
 * than throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Configuration;
using VALTABEX.Interface.Project.Configuration.Web;
using VALTABEX.Interface.Static;

namespace VALTABEX.Project.Configuration.Web
{
    using Access = VALTABEX.Interface.Project.Configuration.Access;

    /// <summary>
    /// Marked serializable so an instance can be written through GetObjectData and rebuilt through
    /// the deserialization constructor; the items and shared fields such as _Items, _ServiceProxy
    /// and _ID come from the ConfigurationCollection base.
    /// </summary>
    [Serializable]
    public class WebSites : ConfigurationCollection<IWebSite>, IWebSites
    {
        /// <summary>
        /// Only this constructor assigns the default multicast address; the deserialization
        /// constructor does not set it itself.
        /// </summary>
        public WebSites()
        {
            // set default multicast address for web web site configuration connection service
            this._MulticastAddress = "225.5.5.15:80";
        }

        /// <summary>
        /// Rebuilds the collection entirely through the base deserialization constructor; this
        /// class reads no serialized fields of its own.
        /// </summary>
        internal WebSites(SerializationInfo FieldData, StreamingContext Context): base(FieldData, Context)
        {
            try
            {
            }
            catch (Exception Ex)
            {
                DebugEngine.CreateLogEntry("Error while deserializing object of type " + GetType().FullName + ", .NET exception raised: " + Ex.Message, System.Diagnostics.EventLogEntryType.Warning);
            }
        }

        /// <summary>
        /// Declared with new, so it hides the base method instead of overriding it; a call through
        /// a base-typed reference reaches the base version directly, and both write the same data
        /// because this one only delegates.
        /// </summary>
        public new void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
        {
            base.GetObjectData(FieldData, Context);
        }

        // event source methods

        private WebSitesEvent _OnAddSite;

        /// <summary>
        /// The custom accessors subscribe and unsubscribe without a lock: each reads the current
        /// delegate, builds a new list and publishes it with CompareExchange only if the field
        /// still holds the list it read.
        /// </summary>
        public event WebSitesEvent OnAddSite
        {
            add
            {
                // Snapshot of the handler list; delegates are immutable, so Combine builds a new
                // list and leaves this one untouched for other readers.
                WebSitesEvent oldEvent = _OnAddSite;
                WebSitesEvent lastEvent;

                // Repeats until the exchange succeeds; under contention each pass starts again
                // from the list another thread has just published.
                do
                {
                    lastEvent        = oldEvent;
                    // Combine with a null snapshot simply yields the new handler, so the first
                    // subscription needs no special case.
                    var combination  = System.Delegate.Combine(lastEvent, value);

                    // CompareExchange returns what the field held before the call. Example: thread
                    // A reads list L while thread B publishes L+b, so A's exchange returns L+b,
                    // which differs from L, and A loops to build L+b+a instead of dropping b.
                    oldEvent         = System.Threading.Interlocked.CompareExchange(ref _OnAddSite, (WebSitesEvent)combination, lastEvent);
                }
                while (oldEvent != lastEvent);
            }
            // Mirrors add with Delegate.Remove, which returns the list unchanged when the handler
            // is not subscribed and null once the last handler is removed.
            remove
            {
                WebSitesEvent oldEvent = _OnAddSite;
                WebSitesEvent lastEvent;

                do
                {
                    lastEvent        = oldEvent;
                    var removal      = System.Delegate.Remove(lastEvent, value);

                    // The same compare-and-retry rule as in add keeps a concurrent add from being
                    // lost when a removal is published.
                    oldEvent         = System.Threading.Interlocked.CompareExchange(ref _OnAddSite, (WebSitesEvent)removal, lastEvent);
                }
                while (oldEvent != lastEvent);
            }
        }

        /// <summary>
        /// With the client cache flag on, the site is added to _Items before the handlers run, so
        /// handlers already find it in the collection. Any exception from that add is stored in
        /// _LastException, and the handlers are still invoked.
        /// </summary>
        public void RaiseOnAddSite(IWebSite AddedSite)
        {
            // A null site skips the cache step but still reaches the handlers; the operation
            // methods raise with null to report a refused or failed call.
            if (this._MaintainClientCache && AddedSite != null)
            {
                try
                {
                    this._Items.Add(AddedSite.ID, AddedSite);
                }
                catch (Exception Ex)
                {
                    this._LastException = Ex;
                }
            }

            // Copies the field to a local so that a concurrent unsubscribe setting it to null
            // between the check and the call cannot cause a null invocation.
            WebSitesEvent local = this._OnAddSite;

            // Handlers run synchronously on the caller's thread; an exception from a handler
            // propagates out of this method, and when raised from an operation method it ends in
            // that method's catch.
            if (local != null) { local(this, new WebSitesEventArgs(AddedSite)); }

            #region Event Source Template
            /* <Events>
             *   <MethodEvent 
             *     Name="AddSite">
             *     <Arguments>
             *       <Argument 
             *         Name="AddedSite" 
             *         Type="IWebSite" />
             *     </Arguments>
             *     <Guards>
             *       <This 
             *         Condition="AddedSite != null">
             *         <MemberOf 
             *           Type="IWebSites"
             *           Member="this._Items" 
             *           AccessStatement="Add(AddedSite.ID, AddedSite);" />
             *       </This>
             *     </Guards>
             *   </MethodEvent>
             * </Events>
             */
            #endregion
        }

        /// <summary>
        /// Backing delegate for OnDeleteSite, written only through the compare-and-swap accessors
        /// below and read once for each raise.
        /// </summary>
        private WebSitesEvent _OnDeleteSite;

        /// <summary>
        /// Uses the same lock-free add and remove loop as OnAddSite, here over _OnDeleteSite.
        /// </summary>
        public event WebSitesEvent OnDeleteSite
        {
            add
            {
                WebSitesEvent oldEvent = _OnDeleteSite;
                WebSitesEvent lastEvent;

                do
                {
                    lastEvent        = oldEvent;
                    var combination  = System.Delegate.Combine(lastEvent, value);

                    oldEvent         = System.Threading.Interlocked.CompareExchange(ref _OnDeleteSite, (WebSitesEvent)combination, lastEvent);
                }
                while (oldEvent != lastEvent);
            }
            remove
            {
                WebSitesEvent oldEvent = _OnDeleteSite;
                WebSitesEvent lastEvent;

                do
                {
                    lastEvent        = oldEvent;
                    var removal      = System.Delegate.Remove(lastEvent, value);

                    // A failed exchange means another subscriber changed the list in between, so
                    // the removal is retried against the list now stored.
                    oldEvent         = System.Threading.Interlocked.CompareExchange(ref _OnDeleteSite, (WebSitesEvent)removal, lastEvent);
                }
                while (oldEvent != lastEvent);
            }
        }

        /// <summary>
        /// Removes the cached entry only when its ID is present. DeleteSite removes the site from
        /// _Items before raising, so with the cache flag on this step finds nothing and does not
        /// try to remove it a second time.
        /// </summary>
        public void RaiseOnDeleteSite(IWebSite DeletedSite)
        {
            if (this._MaintainClientCache && DeletedSite != null)
            {
                try
                {
                    if (this._Items.ContainsKey(DeletedSite.ID)) { this._Items.Remove(DeletedSite.ID); }
                }
                catch (Exception Ex)
                {
                    this._LastException = Ex;
                }
            }

            WebSitesEvent local = this._OnDeleteSite;

            // Handlers receive the deleted object itself, or null when the delete was refused or
            // the site was not found.
            if (local != null) { local(this, new WebSitesEventArgs(DeletedSite)); }

            #region Event Source Template
            /* <Events>
             *   <MethodEvent 
             *     Name="DeleteSite">
             *     <Arguments>
             *       <Argument 
             *         Name="DeletedSite" 
             *         Type="IWebSite" />
             *     </Arguments>
             *     <Guards>
             *       <This 
             *         Condition="DeletedSite != null">
             *         <MemberOf 
             *           Type="IWebSites"
             *           Member="this._Items" 
             *           AccessStatement="Remove(DeletedSite.ID);" />
             *       </This>
             *     </Guards>
             *   </MethodEvent>
             * </Events>
             */
            #endregion
        }

        /// <summary>
        /// Backing delegate for OnEditSite, changed only through the compare-and-swap accessors.
        /// </summary>
        private WebSitesEvent _OnEditSite;

        /// <summary>
        /// Lock-free subscription as for the other events; subscribers learn of lock attempts made
        /// through EditSite.
        /// </summary>
        public event WebSitesEvent OnEditSite
        {
            add
            {
                WebSitesEvent oldEvent = _OnEditSite;
                WebSitesEvent lastEvent;

                do
                {
                    lastEvent        = oldEvent;
                    var combination  = System.Delegate.Combine(lastEvent, value);

                    oldEvent         = System.Threading.Interlocked.CompareExchange(ref _OnEditSite, (WebSitesEvent)combination, lastEvent);
                }
                while (oldEvent != lastEvent);
            }
            remove
            {
                WebSitesEvent oldEvent = _OnEditSite;
                WebSitesEvent lastEvent;

                do
                {
                    lastEvent        = oldEvent;
                    var removal      = System.Delegate.Remove(lastEvent, value);

                    oldEvent         = System.Threading.Interlocked.CompareExchange(ref _OnEditSite, (WebSitesEvent)removal, lastEvent);
                }
                while (oldEvent != lastEvent);
            }
        }

        /// <summary>
        /// Copies only EditState onto the cached entry with the same ID instead of replacing that
        /// entry, so the cached object keeps its other values while taking on the new lock state.
        /// If the lookup or assignment throws, the exception goes to _LastException and the
        /// handlers still run.
        /// </summary>
        public void RaiseOnEditSite(IWebSite EditedSite)
        {
            if (this._MaintainClientCache && EditedSite != null)
            {
                try
                {
                    this._Items[EditedSite.ID].EditState = EditedSite.EditState;
                }
                catch (Exception Ex)
                {
                    this._LastException = Ex;
                }
            }

            WebSitesEvent local = this._OnEditSite;

            if (local != null) { local(this, new WebSitesEventArgs(EditedSite)); }

            #region Event Source Template
            /* <Events>
             *   <MethodEvent 
             *     Name="EditSite">
             *     <Arguments>
             *       <Argument 
             *         Name="EditedSite" 
             *         Type="IWebSite" />
             *     </Arguments>
             *     <Guards>
             *       <This 
             *         Condition="EditedSite != null">
             *         <MemberOf
             *           Type="IWebSites"
             *           Member="this._Items" 
             *           AccessStatement="[EditedSite.ID].EditState = EditedSite.EditState;" />
             *       </This>
             *     </Guards>
             *   </MethodEvent>
             * </Events>
             */
            #endregion
        }

        /// <summary>
        /// Backing delegate for OnGetSite, read once for each raise.
        /// </summary>
        private WebSitesEvent _OnGetSite;

        /// <summary>
        /// Lock-free subscription for single-site read results.
        /// </summary>
        public event WebSitesEvent OnGetSite
        {
            add
            {
                WebSitesEvent oldEvent = _OnGetSite;
                WebSitesEvent lastEvent;

                do
                {
                    lastEvent        = oldEvent;
                    var combination  = System.Delegate.Combine(lastEvent, value);

                    oldEvent         = System.Threading.Interlocked.CompareExchange(ref _OnGetSite, (WebSitesEvent)combination, lastEvent);
                }
                while (oldEvent != lastEvent);
            }
            remove
            {
                WebSitesEvent oldEvent = _OnGetSite;
                WebSitesEvent lastEvent;

                do
                {
                    lastEvent        = oldEvent;
                    var removal      = System.Delegate.Remove(lastEvent, value);

                    oldEvent         = System.Threading.Interlocked.CompareExchange(ref _OnGetSite, (WebSitesEvent)removal, lastEvent);
                }
                while (oldEvent != lastEvent);
            }
        }

        /// <summary>
        /// Upserts the received site into the cache: an entry with the same ID is replaced, and a
        /// missing one is added.
        /// </summary>
        public void RaiseOnGetSite(IWebSite GotSite)
        {
            if (this._MaintainClientCache && GotSite != null)
            {
                if (this._Items.ContainsKey(GotSite.ID)) { this._Items[GotSite.ID] = GotSite; }
                else { this._Items.Add(GotSite.ID, GotSite); }
            }

            WebSitesEvent local = this._OnGetSite;

            // Handlers also receive null when the read was refused or the ID was unknown.
            if (local != null) { local(this, new WebSitesEventArgs(GotSite)); }

            #region Event Source Template
            /* <Events>
             *   <MethodEvent 
             *     Name="GetSite">
             *     <Arguments>
             *       <Argument 
             *         Name="GotSite" 
             *         Type="IWebSite" />
             *     </Arguments>
             *     <Guards>
             *       <This 
             *         Condition="GotSite != null">
             *         <MemberOf
             *           Type="IWebSites"
             *           Member="this._Items" 
             *           AccessStatement="[GotSite.ID] = GotSite;" />
             *       </This>
             *     </Guards>
             *   </MethodEvent>
             * </Events>
             */
            #endregion
        }

        /// <summary>
        /// Backing delegate for OnGetSites.
        /// </summary>
        private WebSitesEvent _OnGetSites;

        /// <summary>
        /// Lock-free subscription for whole-collection read results.
        /// </summary>
        public event WebSitesEvent OnGetSites
        {
            add
            {
                WebSitesEvent oldEvent = _OnGetSites;
                WebSitesEvent lastEvent;

                do
                {
                    lastEvent        = oldEvent;
                    var combination  = System.Delegate.Combine(lastEvent, value);

                    oldEvent         = System.Threading.Interlocked.CompareExchange(ref _OnGetSites, (WebSitesEvent)combination, lastEvent);
                }
                while (oldEvent != lastEvent);
            }
            remove
            {
                WebSitesEvent oldEvent = _OnGetSites;
                WebSitesEvent lastEvent;

                do
                {
                    lastEvent        = oldEvent;
                    var removal      = System.Delegate.Remove(lastEvent, value);

                    oldEvent         = System.Threading.Interlocked.CompareExchange(ref _OnGetSites, (WebSitesEvent)removal, lastEvent);
                }
                while (oldEvent != lastEvent);
            }
        }

        /// <summary>
        /// Upserts each site of the array, each inside its own try, so one failing element, for
        /// example a null entry, does not stop the rest; only the last failure remains in
        /// _LastException. A null or empty array skips caching, but the handlers still receive it.
        /// </summary>
        public void RaiseOnGetSites(IWebSite[] GotSites)
        {
            if (this._MaintainClientCache && GotSites != null && GotSites.Length > 0)
            {
                foreach (var webSite in GotSites)
                {
                    try
                    {
                        if (this._Items.ContainsKey(webSite.ID)) { this._Items[webSite.ID] = webSite; }
                        else { this._Items.Add(webSite.ID, webSite); }
                    }
                    catch (Exception Ex)
                    {
                        this._LastException = Ex;
                    }
                }
            }

            WebSitesEvent local = this._OnGetSites;

            // The same array that GetSites returns is handed to the handlers, so a change a
            // handler makes to the array is visible to the caller.
            if (local != null) { local(this, new WebSitesEventArgs(GotSites)); }

            #region Event Source Template
            /* <Events>
             *   <MethodEvent 
             *     Name="GetSites">
             *     <Arguments>
             *       <Argument 
             *         Name="GotSites" 
             *         Type="IWebSite[]" />
             *     </Arguments>
             *     <Guards>
             *       <This
             *         Condition="GotSites != null && GotSites.Length > 0">
             *         <Instancewise>
             *           <Iterate
             *             Set="GotSites"
             *             Items="IWebSite">
             *             <MemberOf
             *               Type="IWebSites"
             *               Member="this._Items" 
             *               AccessStatement="[IWebSite.ID] = IWebSite;" />
             *           </Iterate>
             *         </Instancewise>
             *       </This>
             *     </Guards>
             *   </MethodEvent>
             * </Events>
             */
            #endregion
        }

        /// <summary>
        /// Backing delegate for OnReleaseSite.
        /// </summary>
        private WebSitesEvent _OnReleaseSite;

        /// <summary>
        /// Lock-free subscription for lock releases made through ReleaseSite.
        /// </summary>
        public event WebSitesEvent OnReleaseSite
        {
            add
            {
                WebSitesEvent oldEvent = _OnReleaseSite;
                WebSitesEvent lastEvent;

                do
                {
                    lastEvent        = oldEvent;
                    var combination  = System.Delegate.Combine(lastEvent, value);

                    oldEvent         = System.Threading.Interlocked.CompareExchange(ref _OnReleaseSite, (WebSitesEvent)combination, lastEvent);
                }
                while (oldEvent != lastEvent);
            }
            remove
            {
                WebSitesEvent oldEvent = _OnReleaseSite;
                WebSitesEvent lastEvent;

                do
                {
                    lastEvent        = oldEvent;
                    var removal      = System.Delegate.Remove(lastEvent, value);

                    oldEvent         = System.Threading.Interlocked.CompareExchange(ref _OnReleaseSite, (WebSitesEvent)removal, lastEvent);
                }
                while (oldEvent != lastEvent);
            }
        }

        /// <summary>
        /// As with edits, only the EditState of the cached entry is overwritten, here with the
        /// released lock state, and the cached object is otherwise kept.
        /// </summary>
        public void RaiseOnReleaseSite(IWebSite ReleasedSite)
        {
            if (this._MaintainClientCache && ReleasedSite != null)
            {
                try
                {
                    this._Items[ReleasedSite.ID].EditState = ReleasedSite.EditState;
                }
                catch (Exception Ex)
                {
                    this._LastException = Ex;
                }
            }

            WebSitesEvent local = this._OnReleaseSite;

            if (local != null) { local(this, new WebSitesEventArgs(ReleasedSite)); }

            #region Event Source Template
            /* <Events>
             *   <MethodEvent 
             *     Name="ReleaseSite">
             *     <Arguments>
             *       <Argument 
             *         Name="ReleasedSite" 
             *         Type="IWebSite" />
             *     </Arguments>
             *     <Guards>
             *       <This 
             *         Condition="ReleasedSite != null">
             *         <MemberOf
             *           Type="IWebSites"
             *           Member="this._Items" 
             *           AccessStatement="[ReleasedSite.ID].EditState = ReleasedSite.EditState;" />
             *       </This>
             *     </Guards>
             *   </MethodEvent>
             * </Events>
             */
            #endregion
        }

        /// <summary>
        /// Backing delegate for OnUpdateSite.
        /// </summary>
        private WebSitesEvent _OnUpdateSite;

        /// <summary>
        /// Lock-free subscription for replaced sites.
        /// </summary>
        public event WebSitesEvent OnUpdateSite
        {
            add
            {
                WebSitesEvent oldEvent = _OnUpdateSite;
                WebSitesEvent lastEvent;

                do
                {
                    lastEvent        = oldEvent;
                    var combination  = System.Delegate.Combine(lastEvent, value);

                    oldEvent         = System.Threading.Interlocked.CompareExchange(ref _OnUpdateSite, (WebSitesEvent)combination, lastEvent);
                }
                while (oldEvent != lastEvent);
            }
            remove
            {
                WebSitesEvent oldEvent = _OnUpdateSite;
                WebSitesEvent lastEvent;

                do
                {
                    lastEvent        = oldEvent;
                    var removal      = System.Delegate.Remove(lastEvent, value);

                    oldEvent         = System.Threading.Interlocked.CompareExchange(ref _OnUpdateSite, (WebSitesEvent)removal, lastEvent);
                }
                while (oldEvent != lastEvent);
            }
        }

        /// <summary>
        /// Replaces the cached entry only when its ID is already cached, so an update for an
        /// unknown site is not inserted; the get, initialize and state-change raises, by contrast,
        /// add missing sites.
        /// </summary>
        public void RaiseOnUpdateSite(IWebSite UpdatedSite)
        {
            if (this._MaintainClientCache && UpdatedSite != null)
            {
                try
                {
                    if (this._Items.ContainsKey(UpdatedSite.ID)) { this._Items[UpdatedSite.ID] = UpdatedSite; }
                }
                catch (Exception Ex)
                {
                    this._LastException = Ex;
                }
            }

            WebSitesEvent local = this._OnUpdateSite;

            if (local != null) { local(this, new WebSitesEventArgs(UpdatedSite)); }

            #region Event Source Template
            /* <Events>
             *   <MethodEvent 
             *     Name="UpdateSite">
             *     <Arguments>
             *       <Argument 
             *         Name="UpdatedSite" 
             *         Type="IWebSite" />
             *     </Arguments>
             *     <Guards>
             *       <This 
             *         Condition="UpdatedSite != null">
             *         <MemberOf
             *           Type="IWebSites"
             *           Member="this._Items" 
             *           AccessStatement="[UpdatedSite.ID] = UpdatedSite;" />
             *       </This>
             *     </Guards>
             *   </MethodEvent>
             * </Events>
             */
            #endregion
        }

        /// <summary>
        /// Backing delegate for OnClearSites.
        /// </summary>
        private WebSitesEvent _OnClearSites;

        /// <summary>
        /// Lock-free subscription for bulk removals made by ClearSites.
        /// </summary>
        public event WebSitesEvent OnClearSites
        {
            add
            {
                WebSitesEvent oldEvent = _OnClearSites;
                WebSitesEvent lastEvent;

                do
                {
                    lastEvent        = oldEvent;
                    var combination  = System.Delegate.Combine(lastEvent, value);

                    oldEvent         = System.Threading.Interlocked.CompareExchange(ref _OnClearSites, (WebSitesEvent)combination, lastEvent);
                }
                while (oldEvent != lastEvent);
            }
            remove
            {
                WebSitesEvent oldEvent = _OnClearSites;
                WebSitesEvent lastEvent;

                do
                {
                    lastEvent        = oldEvent;
                    var removal      = System.Delegate.Remove(lastEvent, value);

                    oldEvent         = System.Threading.Interlocked.CompareExchange(ref _OnClearSites, (WebSitesEvent)removal, lastEvent);
                }
                while (oldEvent != lastEvent);
            }
        }

        /// <summary>
        /// Removes every listed ID that is still cached. One try wraps the whole loop, so the first
        /// failure, such as a null element, stops removal of the remaining entries.
        /// </summary>
        public void RaiseOnClearSites(IWebSite[] ClearedSites)
        {
            if (this._MaintainClientCache && ClearedSites != null && ClearedSites.Length > 0)
            {
                try
                {
                    foreach (var webSite in ClearedSites)
                    {
                        if (this._Items.ContainsKey(webSite.ID)) { this._Items.Remove(webSite.ID); }
                    }
                }
                catch (Exception Ex)
                {
                    this._LastException = Ex;
                }
            }

            WebSitesEvent local = this._OnClearSites;

            // Handlers receive the array of removed sites, which can be empty when nothing was
            // cleared, or null when the clear was refused.
            if (local != null) { local(this, new WebSitesEventArgs(ClearedSites)); }

            #region Event Source Template
            /* <Events>
             *   <MethodEvent 
             *     Name="ClearSites">
             *     <Arguments>
             *       <Argument 
             *         Name="ClearedSites" 
             *         Type="IWebSite[]" />
             *     </Arguments>
             *     <Guards>
             *       <This
             *         Condition="ClearedSites != null && ClearedSites.Length > 0">
             *         <Instancewise>
             *           <Iterate
             *             Set="ClearedSites"
             *             Items="IWebSite">
             *             <MemberOf
             *               Type="IWebSites"
             *               Member="this._Items" 
             *               AccessStatement="Remove([IWebSite.ID]);" />
             *           </Iterate>
             *         </Instancewise>
             *       </This>
             *     </Guards>
             *   </MethodEvent>
             * </Events>
             */
            #endregion
        }

        /// <summary>
        /// Backing delegate for OnInitializeSite.
        /// </summary>
        private WebSitesEvent _OnInitializeSite;

        /// <summary>
        /// Lock-free subscription for sites configured through InitializeSite.
        /// </summary>
        public event WebSitesEvent OnInitializeSite
        {
            add
            {
                WebSitesEvent oldEvent = _OnInitializeSite;
                WebSitesEvent lastEvent;

                do
                {
                    lastEvent        = oldEvent;
                    var combination  = System.Delegate.Combine(lastEvent, value);

                    oldEvent         = System.Threading.Interlocked.CompareExchange(ref _OnInitializeSite, (WebSitesEvent)combination, lastEvent);
                }
                while (oldEvent != lastEvent);
            }
            remove
            {
                WebSitesEvent oldEvent = _OnInitializeSite;
                WebSitesEvent lastEvent;

                do
                {
                    lastEvent        = oldEvent;
                    var removal      = System.Delegate.Remove(lastEvent, value);

                    oldEvent         = System.Threading.Interlocked.CompareExchange(ref _OnInitializeSite, (WebSitesEvent)removal, lastEvent);
                }
                while (oldEvent != lastEvent);
            }
        }

        /// <summary>
        /// Upserts the initialized site, so a site created by InitializeSite elsewhere also appears
        /// in this cache.
        /// </summary>
        public void RaiseOnInitializeSite(IWebSite InitializedSite)
        {
            if (this._MaintainClientCache && InitializedSite != null)
            {
                try
                {
                    if (this._Items.ContainsKey(InitializedSite.ID)) { this._Items[InitializedSite.ID] = InitializedSite; }
                    else { this._Items.Add(InitializedSite.ID, InitializedSite); }
                }
                catch (Exception Ex)
                {
                    this._LastException = Ex;
                }
            }

            WebSitesEvent local = this._OnInitializeSite;

            if (local != null) { local(this, new WebSitesEventArgs(InitializedSite)); }

            #region Event Source Template
            /* <Events>
             *   <MethodEvent 
             *     Name="InitializeSite">
             *     <Arguments>
             *       <Argument 
             *         Name="InitializedSite" 
             *         Type="IWebSite" />
             *     </Arguments>
             *     <Guards>
             *       <This
             *         Condition="InitializedSite != null">
             *         <MemberOf
             *           Type="IWebSites"
             *           Member="this._Items" 
             *           AccessStatement="[InitializedSite.ID] = InitializedSite;" />
             *       </This>
             *     </Guards>
             *   </MethodEvent>
             * </Events>
             */
            #endregion
        }

        /// <summary>
        /// Backing delegate for OnSetSiteState.
        /// </summary>
        private WebSitesEvent _OnSetSiteState;

        /// <summary>
        /// Lock-free subscription for start and stop requests.
        /// </summary>
        public event WebSitesEvent OnSetSiteState
        {
            add
            {
                WebSitesEvent oldEvent = _OnSetSiteState;
                WebSitesEvent lastEvent;

                do
                {
                    lastEvent        = oldEvent;
                    var combination  = System.Delegate.Combine(lastEvent, value);

                    oldEvent         = System.Threading.Interlocked.CompareExchange(ref _OnSetSiteState, (WebSitesEvent)combination, lastEvent);
                }
                while (oldEvent != lastEvent);
            }
            remove
            {
                WebSitesEvent oldEvent = _OnSetSiteState;
                WebSitesEvent lastEvent;

                do
                {
                    lastEvent        = oldEvent;
                    var removal      = System.Delegate.Remove(lastEvent, value);

                    oldEvent         = System.Threading.Interlocked.CompareExchange(ref _OnSetSiteState, (WebSitesEvent)removal, lastEvent);
                }
                while (oldEvent != lastEvent);
            }
        }

        /// <summary>
        /// Upserts the site whose state was set, replacing any cached entry with the same ID.
        /// </summary>
        public void RaiseOnSetSiteState(IWebSite StateChangedSite)
        {
            if (this._MaintainClientCache && StateChangedSite != null)
            {
                try
                {
                    if (this._Items.ContainsKey(StateChangedSite.ID)) { this._Items[StateChangedSite.ID] = StateChangedSite; }
                    else { this._Items.Add(StateChangedSite.ID, StateChangedSite); }
                }
                catch (Exception Ex)
                {
                    this._LastException = Ex;
                }
            }

            WebSitesEvent local = this._OnSetSiteState;

            if (local != null) { local(this, new WebSitesEventArgs(StateChangedSite)); }

            #region Event Source Template
            /* <Events>
             *   <MethodEvent 
             *     Name="SetSiteState">
             *     <Arguments>
             *       <Argument 
             *         Name="StateChangedSite" 
             *         Type="IWebSite" />
             *     </Arguments>
             *     <Guards>
             *       <This
             *         Condition="StateChangedSite != null">
             *         <MemberOf
             *           Type="IWebSites"
             *           Member="this._Items" 
             *           AccessStatement="[StateChangedSite.ID] = StateChangedSite;" />
             *       </This>
             *     </Guards>
             *   </MethodEvent>
             * </Events>
             */
            #endregion
        }

        // server interaction methods
        public IWebSite AddSite(IWebSite NewSite, string ClientID)
        {
            // Both argument checks record the reason in _LastException and return null without
            // raising any event; only the empty string counts as an invalid ClientID here.
            if (NewSite == null)
            {
                this._LastException = new Exception("The AddSite method call contained invalid parameters: NewSite null reference.");
                return null;
            }

            if (ClientID == "")
            {
                this._LastException = new Exception("The AddSite method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }

            try
            {
                // Without a service proxy, this instance changes its own collection; with one, the
                // call is forwarded and null is returned, because no local result exists.
                if (this._ServiceProxy == null)
                {
                    if (this._AccessManager != null)
                    {
                        // Adding needs the Add permission for this ClientID; a refusal raises
                        // OnAddSite with null so subscribers see the failed request.
                        if (!this._AccessManager.ValidateAccess<IWebSite>(this, ClientID, Access.AccessPermissionType.Add))
                        {
                            this._LastException = new Exception("The requesting client/operator does not have sufficient rights to execute a writing access.");

                            this.RaiseOnAddSite(null);
                            return null;
                        }
                    }

                    // If _Items throws here, for example on an ID already present, the catch below
                    // stores the exception and nothing is saved, raised or broadcast.
                    this._Items.Add(NewSite.ID, NewSite);

                    // Persists the site only after it is in memory; without a configuration folder
                    // the site exists in memory only.
                    if (this._ConfigurationFolder != null) { this._ConfigurationFolder.Save(NewSite); }

                    // The specific add event is raised first, then the general collection-change
                    // notification.
                    this.RaiseOnAddSite(NewSite);
                    this.RaiseOnCollectionChange();

                    // Broadcasts only when ClientID equals this collection's own _ID, so requests
                    // made for another client ID are not broadcast from here.
                    if (ClientID == this._ID && this._ServiceStub != null) { this._ServiceStub.BroadcastFunctionResult("AddSite", NewSite); }

                    return NewSite;
                }
                else { this._ServiceProxy.ForwardFunctionCall("AddSite", new object[] { NewSite, ClientID }); }

                // Reached only after forwarding to the proxy; the forwarded call yields no local
                // return value.
                return null;
            }
            catch (Exception Ex)
            {
                // Exceptions from the access check, storage, persistence, event handlers or
                // forwarding all end here with a null result.
                this._LastException = Ex;
                return null;
            }
        }

        public IWebSite AddSite(IWebSite NewSite)
        {
            // Uses this collection's own _ID as the client, which also lets the full overload
            // broadcast the result.
            return this.AddSite(NewSite, this._ID);
        }

        public IWebSite GetSite(string ID, string ClientID)
        {
            // An empty ID or ClientID returns null without an event; a null ID is not caught by
            // these checks.
            if (ID == "")
            {
                this._LastException = new Exception("The GetSite method call contained invalid parameters: ID must not be empty.");
                return null;
            }

            if (ClientID == "")
            {
                this._LastException = new Exception("The GetSite method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }

            try
            {
                // Reads run locally when there is no proxy or when the client cache is kept, so a
                // caching client answers from _Items without forwarding.
                if (this._ServiceProxy == null || this._MaintainClientCache)
                {
                    if (this._AccessManager != null)
                    {
                        if (!this._AccessManager.ValidateAccess<IWebSite>(this, ClientID, Access.AccessPermissionType.Read))
                        {
                            this._LastException = new Exception("The requesting client/operator does not have sufficient rights to execute a reading access.");
                            // Read results raise OnGetSite only for this instance's own requests
                            // or when _RaiseClientInfoEvents is set, so reads made for other
                            // clients stay silent otherwise.
                            if (ClientID == this._ID || this._RaiseClientInfoEvents) { this.RaiseOnGetSite(null); }
                            return null;
                        }
                    }

                    // An unknown ID gives null rather than an exception, and that null is also
                    // what the event carries.
                    var GotSite = this._Items.ContainsKey(ID) ? this._Items[ID] : null;
                    if (ClientID == this._ID || this._RaiseClientInfoEvents) { this.RaiseOnGetSite(GotSite); }

                    return GotSite;
                }
                else { this._ServiceProxy.ForwardFunctionCall("GetSite", new object[] { ID, ClientID }, true); }

                // Forwarded reads pass true as a third argument to ForwardFunctionCall, as
                // EditSite and ReleaseSite do, and return null here.
                return null;
            }
            catch (Exception Ex)
            {
                this._LastException = Ex;
                return null;
            }
        }

        public IWebSite GetSite(string ID)
        {
            // Reads on behalf of this instance's own ID, so OnGetSite is always raised.
            return this.GetSite(ID, this._ID);
        }

        public IWebSite[] GetSites(string ClientID)
        {
            if (ClientID == "")
            {
                this._LastException = new Exception("The GetSites method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }

            try
            {
                // Same rule as GetSite: served locally when there is no proxy or when the client
                // cache is kept.
                if (this._ServiceProxy == null || this._MaintainClientCache)
                {
                    if (this._AccessManager != null)
                    {
                        if (!this._AccessManager.ValidateAccess<IWebSite>(this, ClientID, Access.AccessPermissionType.Read))
                        {
                            this._LastException = new Exception("The requesting client/operator does not have sufficient rights to execute a reading access.");
                            if (ClientID == this._ID || this._RaiseClientInfoEvents) { this.RaiseOnGetSites(null); }
                            return null;
                        }
                    }

                    // Takes the whole collection as an array from the base collection's ItemArray;
                    // with the cache flag on, the raise below writes the same entries back into
                    // _Items.
                    var GotSites = this.ItemArray;
                    if (ClientID == this._ID || this._RaiseClientInfoEvents) { this.RaiseOnGetSites(GotSites); }

                    return GotSites;
                }
                else { this._ServiceProxy.ForwardFunctionCall("GetSites", new object[] { ClientID }, true); }

                return null;
            }
            catch (Exception Ex)
            {
                this._LastException = Ex;
                return null;
            }
        }

        public IWebSite[] GetSites()
        {
            // Reads all sites on behalf of this instance's own ID.
            return this.GetSites(this._ID);
        }

        public IWebSite EditSite(string ID, EditOperationType IntendedOperation, string ClientID)
        {
            // Tries to lock one site for ClientID; ApplyStateChange with Edit decides whether that
            // client may take the lock.
            if (ID == "")
            {
                this._LastException = new Exception("The EditSite method call contained invalid parameters: ID must not be empty.");
                return null;
            }

            if (ClientID == "")
            {
                this._LastException = new Exception("The EditSite method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }

            try
            {
                if (this._ServiceProxy == null)
                {
                    if (this._AccessManager != null)
                    {
                        // Taking a lock counts as a write and is checked against the Add
                        // permission.
                        if (!this._AccessManager.ValidateAccess<IWebSite>(this, ClientID, Access.AccessPermissionType.Add))
                        {
                            this._LastException = new Exception("The requesting client/operator does not have sufficient rights to execute a writing access.");
                            if (ClientID == this._ID || this._RaiseClientInfoEvents) { this.RaiseOnEditSite(null); }
                            return null;
                        }
                    }

                    // An unknown ID skips straight to the null event and null result below.
                    if (this._Items.ContainsKey(ID))
                    {
                        var site = this._Items[ID];

                        // set data object to edit state
                        if (site.EditState.ApplyStateChange(ClientID, EditOperationType.Edit))
                        {
                            // The intended operation is recorded only after the lock is granted,
                            // so a refused lock leaves the earlier intention in place.
                            site.EditState.IntendedOperation = IntendedOperation;

                            if (ClientID == this._ID || this._RaiseClientInfoEvents) { this.RaiseOnEditSite(site); }

                            // The returned object is the instance stored in _Items, not a copy, so
                            // changes to it affect the collection directly.
                            return site;
                        }
                    }

                    // An unknown ID and a refused lock both end here, so callers cannot tell them
                    // apart from the return value alone.
                    if (ClientID == this._ID || this._RaiseClientInfoEvents) { this.RaiseOnEditSite(null); }

                    return null;
                }
                else { this._ServiceProxy.ForwardFunctionCall("EditSite", new object[] { ID, IntendedOperation, ClientID }, true); }

                return null;
            }
            catch (Exception Ex)
            {
                this._LastException = Ex;
                return null;
            }
        }

        public IWebSite EditSite(string ID, EditOperationType IntendedOperation)
        {
            // Locks for this instance's own ID with the given intended operation.
            return this.EditSite(ID, IntendedOperation, this._ID);
        }

        public IWebSite EditSite(string ID, string ClientID)
        {
            // Locks with the intended operation set to None.
            return this.EditSite(ID, EditOperationType.None, ClientID);
        }

        public IWebSite EditSite(string ID)
        {
            // Locks for this instance's own ID with the intended operation set to None.
            return this.EditSite(ID, EditOperationType.None, this._ID);
        }

        public IWebSite DeleteSite(string ID, string ClientID)
        {
            // Deletes a site only if ApplyStateChange with Delete succeeds for ClientID; otherwise
            // it returns null.
            if (ID == "")
            {
                this._LastException = new Exception("The DeleteSite method call contained invalid parameters: ID must not be empty.");
                return null;
            }

            if (ClientID == "")
            {
                this._LastException = new Exception("The DeleteSite method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }

            try
            {
                if (this._ServiceProxy == null)
                {
                    if (this._AccessManager != null)
                    {
                        if (!this._AccessManager.ValidateAccess<IWebSite>(this, ClientID, Access.AccessPermissionType.Add))
                        {
                            this._LastException = new Exception("The requesting client/operator does not have sufficient rights to execute a writing access.");

                            // Unlike the read and lock methods, refusals here raise the event
                            // whatever the ClientID.
                            this.RaiseOnDeleteSite(null);
                            return null;
                        }
                    }

                    if (this._Items.ContainsKey(ID))
                    {
                        var site = this._Items[ID];

                        // set data object to delete state
                        if (site.EditState.ApplyStateChange(ClientID, EditOperationType.Delete))
                        {
                            // The entry leaves memory before the stored copy is deleted by ID, and
                            // the removed object is what the event, broadcast and return value
                            // carry.
                            this._Items.Remove(ID);
                            if (this._ConfigurationFolder != null) { this._ConfigurationFolder.Delete(ID); }

                            this.RaiseOnDeleteSite(site);
                            this.RaiseOnCollectionChange();

                            if (ClientID == this._ID && this._ServiceStub != null) { this._ServiceStub.BroadcastFunctionResult("DeleteSite", site); }

                            return site;
                        }
                    }

                    // Reached for an unknown ID or a refused state change; both raise OnDeleteSite
                    // with null.
                    this.RaiseOnDeleteSite(null);
                    return null;
                }
                else { this._ServiceProxy.ForwardFunctionCall("DeleteSite", new object[] { ID, ClientID }); }

                return null;
            }
            catch (Exception Ex)
            {
                this._LastException = Ex;
                return null;
            }
        }

        public IWebSite DeleteSite(string ID)
        {
            // Deletes on behalf of this instance's own ID, which enables the broadcast.
            return this.DeleteSite(ID, this._ID);
        }

        public IWebSite UpdateSite(IWebSite ModifiedSite, string ClientID)
        {
            // Replaces a stored site with ModifiedSite when ApplyStateChange with Update succeeds
            // for ClientID.
            if (ModifiedSite == null)
            {
                this._LastException = new Exception("The UpdateSite method call contained invalid parameters: ModifiedSite null reference.");
                return null;
            }

            if (ClientID == "")
            {
                this._LastException = new Exception("The UpdateSite method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }

            try
            {
                if (this._ServiceProxy == null)
                {
                    if (this._AccessManager != null)
                    {
                        if (!this._AccessManager.ValidateAccess<IWebSite>(this, ClientID, Access.AccessPermissionType.Add))
                        {
                            this._LastException = new Exception("The requesting client/operator does not have sufficient rights to execute a writing access.");

                            this.RaiseOnUpdateSite(null);
                            return null;
                        }
                    }

                    // The lookup uses ModifiedSite.ID, so an update for a site not in the
                    // collection is never inserted and ends with a null event.
                    if (this._Items.ContainsKey(ModifiedSite.ID))
                    {
                        var site = this._Items[ModifiedSite.ID];

                        // set data object to update state
                        if (site.EditState.ApplyStateChange(ClientID, EditOperationType.Update))
                        {
                            // transfer edit state to updated site (this value must no change)
                            ModifiedSite.EditState = site.EditState;

                            // replace old item with updated value
                            this._Items[site.ID] = ModifiedSite;

                            // Saves the replacing object after the in-memory swap, so a failed
                            // save leaves memory already updated and reports through the catch.
                            if (this._ConfigurationFolder != null) { this._ConfigurationFolder.Save(ModifiedSite); }

                            this.RaiseOnUpdateSite(ModifiedSite);
                            this.RaiseOnCollectionChange();

                            // As in AddSite, only requests made under this instance's own ID are
                            // broadcast.
                            if (ClientID == this._ID && this._ServiceStub != null) { this._ServiceStub.BroadcastFunctionResult("UpdateSite", ModifiedSite); }

                            return ModifiedSite;
                        }
                    }

                    this.RaiseOnUpdateSite(null);
                    return null;
                }
                else { this._ServiceProxy.ForwardFunctionCall("UpdateSite", new object[] { ModifiedSite, ClientID }); }

                return null;
            }
            catch (Exception Ex)
            {
                this._LastException = Ex;
                return null;
            }
        }

        public IWebSite UpdateSite(IWebSite ModifiedSite)
        {
            // Updates on behalf of this instance's own ID.
            return this.UpdateSite(ModifiedSite, this._ID);
        }

        public IWebSite ReleaseSite(string ID, string ClientID)
        {

            // Releases the lock that ClientID holds on a site, through ApplyStateChange with
            // Release.
            if (ID == "")
            {
                this._LastException = new Exception("The ReleaseSite method call contained invalid parameters: ID must not be empty.");
                return null;
            }

            if (ClientID == "")
            {
                this._LastException = new Exception("The ReleaseSite method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }

            try
            {
                if (this._ServiceProxy == null)
                {
                    if (this._AccessManager != null)
                    {
                        // Releasing, like locking, is checked against the Add permission.
                        if (!this._AccessManager.ValidateAccess<IWebSite>(this, ClientID, Access.AccessPermissionType.Add))
                        {
                            this._LastException = new Exception("The requesting client/operator does not have sufficient rights to execute a writing access.");
                            if (ClientID == this._ID || this._RaiseClientInfoEvents) { this.RaiseOnReleaseSite(null); }
                            return null;
                        }
                    }

                    if (this._Items.ContainsKey(ID))
                    {
                        var site = this._Items[ID];

                        // set data object to release state
                        if (site.EditState.ApplyStateChange(ClientID, EditOperationType.Release))
                        {
                            // Like EditSite, the release event is raised only for this instance's
                            // own requests or when _RaiseClientInfoEvents is set.
                            if (ClientID == this._ID || this._RaiseClientInfoEvents) { this.RaiseOnReleaseSite(site); }

                            // The released site stays in the collection; only its edit state has
                            // changed.
                            return site;
                        }
                    }

                    // Reached for an unknown ID or a release that ApplyStateChange refused.
                    if (ClientID == this._ID || this._RaiseClientInfoEvents) { this.RaiseOnReleaseSite(null); }

                    return null;
                }
                else { this._ServiceProxy.ForwardFunctionCall("ReleaseSite", new object[] { ID, ClientID }, true); }

                return null;
            }
            catch (Exception Ex)
            {
                this._LastException = Ex;
                return null;
            }
        }

        public IWebSite ReleaseSite(string ID)
        {
            // Releases on behalf of this instance's own ID.
            return this.ReleaseSite(ID, this._ID);
        }

        public IWebSite[] ClearSites(ClearanceBehaviourType ClearanceBehaviour, string ClientID)
        {
            // Deletes every site that ClientID can lock, according to ClearanceBehaviour.
            if (ClientID == "")
            {
                this._LastException = new Exception("The ClearSites method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }

            try
            {
                if (this._ServiceProxy == null)
                {
                    if (this._AccessManager != null)
                    {
                        if (!this._AccessManager.ValidateAccess<IWebSite>(this, ClientID, Access.AccessPermissionType.Add))
                        {
                            this._LastException = new Exception("The requesting client/operator does not have sufficient rights to execute a writing access.");

                            this.RaiseOnClearSites(null);
                            return null;
                        }
                    }

                    // Collects the sites this client could lock; only these are deleted
                    // afterwards. Example: with sites A, B and C where B is locked by another
                    // client, FailOnAnyConflict locks A, fails on B, releases A and returns an
                    // empty array, while any other ClearanceBehaviour value returns A and C.
                    List<IWebSite> removedItems = new List<IWebSite>();
                    foreach (var site in this._Items.Values)
                    {
                        // set all sites to edit state
                        if (site.EditState.ApplyStateChange(ClientID, EditOperationType.Edit) == true)
                        {
                            removedItems.Add(site);
                        }
                        else
                        {
                            // check whether the deletion should be aborted if any site cannot be deleted
                            if (ClearanceBehaviour == ClearanceBehaviourType.FailOnAnyConflict)
                            {
                                // release all items
                                foreach (var LockedSite in removedItems)
                                {
                                    // Releases the locks taken earlier in this pass, so a clear
                                    // aborted by a conflict deletes nothing.
                                    LockedSite.EditState.ApplyStateChange(ClientID, EditOperationType.Release);
                                }

                                // clear removed items
                                removedItems.Clear();

                                // Stops the scan at the first conflict; with any other behaviour
                                // the conflicting site is skipped and the scan goes on.
                                break;
                            }
                        }
                    }


                    // Removal waits until after the scan so that _Items is not changed while its
                    // Values are being enumerated.
                    foreach (var site in removedItems)
                    {
                        this._Items.Remove(site.ID);
                        if (this._ConfigurationFolder != null) { this._ConfigurationFolder.Delete(site.ID); }
                    }

                    // OnClearSites is raised even when nothing was removed, with an empty array;
                    // the collection-change event fires only when at least one site was removed.
                    this.RaiseOnClearSites(removedItems.ToArray());
                    if (removedItems.Count > 0) this.RaiseOnCollectionChange();

                    if (ClientID == this._ID && this._ServiceStub != null) { this._ServiceStub.BroadcastFunctionResult("ClearSites", removedItems.ToArray()); }

                    // Each ToArray call builds a new array, so the event, the broadcast and the
                    // caller each get their own array with the same sites.
                    return removedItems.ToArray();
                }
                else { this._ServiceProxy.ForwardFunctionCall("ClearSites", new object[] { ClearanceBehaviour, ClientID }); }

                return null;
            }
            catch (Exception Ex)
            {
                this._LastException = Ex;
                return null;
            }
        }

        public IWebSite[] ClearSites(ClearanceBehaviourType ClearanceBehaviour)
        {
            // Clears on behalf of this instance's own ID.
            return this.ClearSites(ClearanceBehaviour, this._ID);
        }

        public IWebSite[] ClearSites(string ClientID)
        {
            // Defaults to FailOnAnyConflict, so a single locked site aborts the whole clear.
            return this.ClearSites(ClearanceBehaviourType.FailOnAnyConflict, ClientID);
        }

        public IWebSite[] ClearSites()
        {
            // Clears under this instance's own ID with FailOnAnyConflict.
            return this.ClearSites(ClearanceBehaviourType.FailOnAnyConflict, this._ID);
        }


        public IWebSite InitializeSite(string ID, IBCONProject HostingProject, string LANLocation, int LANPort, string WANLocation, int WANPort, int MaximumClientCount, string ClientID)
        {
            // Unlike the other write methods, ID is not rejected when empty, because an empty ID
            // selects a default site.
            if (ClientID == "")
            {
                this._LastException = new Exception("The InitializeSite method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }

            try
            {
                if (this._ServiceProxy == null)
                {
                    if (this._AccessManager != null)
                    {
                        if (!this._AccessManager.ValidateAccess<IWebSite>(this, ClientID, Access.AccessPermissionType.Add))
                        {
                            this._LastException = new Exception("The requesting client/operator does not have sufficient rights to execute a writing access.");

                            this.RaiseOnInitializeSite(null);
                            return null;
                        }
                    }

                    IWebSite tempSite = null;

                    // An empty ID picks the first item from GetItems when the collection has any;
                    // otherwise an existing site with that ID is reused, or a new one is created
                    // below. Example: an empty ID on an empty collection creates a site with a
                    // generated ID.
                    if (ID == "" && this._Items.Count > 0)
                    {
                        // default site is pure configuration object
                        tempSite = this.GetItems()[0];
                    }
                    else if (this._Items.ContainsKey(ID))
                    {
                        tempSite = this._Items[ID];
                    }
                    else
                    {
                        // A new site takes the requested ID, so a later call with it finds the
                        // site; only an empty ID leaves the site its generated one.
                        tempSite = ID == "" ? new WebSite() : new WebSite(ID);
                        this._Items.Add(tempSite.ID, tempSite);
                    }

                    // HostingProject is always assigned, null included.
                    tempSite.HostingProject = HostingProject;

                    // Locations and ports overwrite only when given: an empty location or a port
                    // of 0 keeps the current value. Example: LANLocation null, LANPort 0,
                    // WANLocation "host" and WANPort 8080 change only the WAN pair.
                    if (!String.IsNullOrEmpty(LANLocation)) { tempSite.LANLocation = LANLocation; }
                    if (LANPort != 0) { tempSite.LANPort = LANPort; }

                    if (!String.IsNullOrEmpty(WANLocation)) { tempSite.WANLocation = WANLocation; }
                    if (WANPort != 0) { tempSite.WANPort = WANPort; }

                    // MaximumClientCount has no such guard, so a value of 0 is written as given.
                    tempSite.MaximumClientCount = MaximumClientCount;

                    // The site is changed in place before the event, so handlers and the broadcast
                    // see the new settings.
                    this.RaiseOnInitializeSite(tempSite);

                    if (ClientID == this._ID && this._ServiceStub != null) { this._ServiceStub.BroadcastFunctionResult("InitializeSite", tempSite); }

                    return tempSite;
                }
                else { this._ServiceProxy.ForwardFunctionCall("InitializeSite", new object[] { ID, WANLocation }); }

                // Forwarding returns null, as in the other write methods.
                return null;
            }
            catch (Exception Ex)
            {
                this._LastException = Ex;
                return null;
            }
        }

        public IWebSite InitializeSite(string ID, IBCONProject HostingProject, string LANLocation, int LANPort, string WANLocation, int WANPort, int MaximumClientCount)
        {
            // Initializes on behalf of this instance's own ID, which enables the broadcast.
            return this.InitializeSite(ID, HostingProject, LANLocation, LANPort, WANLocation, WANPort, MaximumClientCount, this._ID);
        }

        public IWebSite SetSiteState(string ID, SiteStateType SiteState, string ClientID)
        {
            // Starts or stops a site; ID is not checked for empty, and an unknown ID falls through
            // to the null result.
            if (ClientID == "")
            {
                this._LastException = new Exception("The SetSiteState method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }

            try
            {
                if (this._ServiceProxy == null)
                {
                    if (this._AccessManager != null)
                    {
                        if (!this._AccessManager.ValidateAccess<IWebSite>(this, ClientID, Access.AccessPermissionType.Add))
                        {
                            this._LastException = new Exception("The requesting client/operator does not have sufficient rights to execute a writing access.");

                            this.RaiseOnSetSiteState(null);
                            return null;
                        }
                    }

                    // The state changes only for this instance's own requests and a known ID; any
                    // other ClientID or an unknown ID ends with a null event and a null result.
                    if (ClientID == this._ID && this._Items.ContainsKey(ID))
                    {
                        // Start and Stop belong to the concrete WebSite type, so the stored
                        // IWebSite is cast to it.
                        var tempSite = this._Items[ID] as WebSite;

                        // Start or Stop runs only when the state actually changes; asking for the
                        // current state does nothing but still raises the event and the broadcast.
                        if (tempSite.SiteState != SiteState)
                        {
                            // Only Active and Offline lead to an action; other SiteStateType
                            // values leave the site as it is.
                            switch (SiteState)
                            {
                                case SiteStateType.Active: tempSite.Start(); break;
                                case SiteStateType.Offline: tempSite.Stop(); break;
                            }
                        }

                        this.RaiseOnSetSiteState(tempSite);

                        // No ClientID test is needed before broadcasting, because this branch
                        // already requires this instance's own ID.
                        if (this._ServiceStub != null) { this._ServiceStub.BroadcastFunctionResult("SetSiteState", tempSite); }

                        return tempSite;
                    }

                    this.RaiseOnSetSiteState(null);
                    return null;
                }
                else { this._ServiceProxy.ForwardFunctionCall("SetSiteState", new object[] { ID, SiteState }); }

                return null;
            }
            catch (Exception Ex)
            {
                this._LastException = Ex;
                return null;
            }
        }

        public IWebSite SetSiteState(string ID, SiteStateType SiteState)
        {
            // Sets the state on behalf of this instance's own ID, the only ClientID the full
            // overload acts on.
            return this.SetSiteState(ID, SiteState, this._ID);
        }
    }
}
