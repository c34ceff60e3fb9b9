/*
 * Turns lists of subscription targets into subscribe and unsubscribe requests on the inherited
 * property-value cache, and passes change-of-value notices on to a host. Callers hand a list to
 * SubscribeAsync or UnsubscribeAsync, which queue it on the thread pool. The worker then marks
 * each physical target's value entry, either with update and resubscription intervals or with an
 * unsubscribe flag. It calls the base Subscribe or Unsubscribe while still holding one lock per
 * cache. Counters stagger the intervals, spreading them over a range instead of giving every
 * property the same value. SubscriptionTarget copies a property's address into an immutable value
 * for this hand-off.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using com.scadaengine.bacnet;
using VALTABEX.Project.Extensions.Connectivity;
using VALTABEX.Project.Extensions.Connectivity.DAE;
using VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine.Services;

namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine
{
    public class BACnetCache : CCache
    {
        /// <summary>
        /// Receives every change-of-value notice that reaches OnCOV; it is set once at construction
        /// and is not null-checked before use.
        /// </summary>
        private IOnCOVHost _COVHost;

        #region *CONSTRUCTION*

        public BACnetCache(IOnCOVHost covHost)
        {
            _COVHost = covHost;
        }

        #endregion

        #region *SUBSCRIBE*

        /// <summary>
        /// Per-instance lock that keeps subscribe and unsubscribe workers from overlapping, so
        /// flagging entries and the base call happen as one step.
        /// </summary>
        private readonly object _SubscribeLock = new object();

        /// <summary>
        /// Runs on a pool thread; state is the list given to SubscribeAsync, and anything that is
        /// not a List&lt;SubscriptionTarget&gt; becomes null through the 'as' cast.
        /// </summary>
        private void subscribeWorker(Object state)
        {
            var targets = state as List<SubscriptionTarget>;

            if (DebugEngine.WantMethodAudit("Subscribe"))
                DebugEngine.CreateLogEntry("Subscribe\tSTART\t" + (targets?.Count ?? 0), EventLogEntryType.SuccessAudit);

            // The audit entry above is written first, so even an empty request is logged; the
            // IsNullOrEmpty check then ends the work before the lock is taken.
            if (targets.IsNullOrEmpty())
                return;

            lock (_SubscribeLock)
            {
                // Counts only slow targets in this call, because the ternary evaluates counter++
                // only in its slow branch; it restarts at zero on every call.
                var counter = 0;

                foreach (var target in targets)
                {
                    // don't request subscriptions for non-physical values
                    if (target.Kind != CacheItemKind.Physical)
                        continue;

                    // Targets with no polling speed get no intervals and are not marked for
                    // subscription.
                    if (target.PollingSpeed == PollingSpeed.None)
                        continue;

                    // Fast targets share one interval, while slow ones get SlowPollingTime plus an
                    // offset below it. For example, if it were 30, successive slow targets would
                    // get 30, 31, ..., 59, then 30 again.
                    var updateInterval = target.PollingSpeed == PollingSpeed.Fast ? SimpleBACnetProperty.FastPollingTime :
                                         SimpleBACnetProperty.SlowPollingTime + (counter++ % SimpleBACnetProperty.SlowPollingTime);

                    // Add returns the value entry for this device, object, property and array
                    // index, which the setters below configure.
                    var objectValue = GetObjectPropertyValues().Add(target.DeviceId, target.ObjectType, target.Instance, target.PropertyIdentifier, target.ArrayIndex);

                    objectValue.SetUpdateInterval(updateInterval);

                    // Centres the interval on ResubscriptionInterval with an offset running from
                    // -60 to +59 over 120 properties; for example, a base of 600 gives 540, 541,
                    // ..., 659, then 540. _PropertyCount is static, so the cycle carries on across
                    // calls and cache instances.
                    var resubscriptionInterval = SimpleBACnetProperty.ResubscriptionInterval - 60 + (_PropertyCount++ % 120);

                    objectValue.SetResubscriptionInterval(resubscriptionInterval);

                    if (DebugEngine.WantMethodAudit("Subscribe"))
                        DebugEngine.CreateLogEntry("Subscribe\tCONTINUE\t" + string.Format("{0}\t{1}", target.Tag, resubscriptionInterval), EventLogEntryType.SuccessAudit);

                    // The flag is set after both intervals, so the base Subscribe below sees a
                    // fully configured entry.
                    objectValue.SetSubscribeRequired(true);
                }

                // perform subscribe now to avoid unexpected behaviors from external services... allows dedicated lock to be held
                base.Subscribe();
            }

            if (DebugEngine.WantMethodAudit("Subscribe"))
                DebugEngine.CreateLogEntry("Subscribe\tEND", EventLogEntryType.SuccessAudit);
        }

        /// <summary>
        /// Returns at once, and the work runs later on a pool thread. The list is passed by
        /// reference, so it should stay unchanged until the worker has read it. The pool does not
        /// order work items, so the lock prevents overlap with a queued unsubscribe but not
        /// reordering.
        /// </summary>
        public void SubscribeAsync(List<SubscriptionTarget> targets)
        {
            ThreadPool.QueueUserWorkItem(subscribeWorker, targets);
        }

        #endregion

        #region *UNSUBSCRIBE*

        /// <summary>
        /// Flags physical targets for unsubscription and lets the base class process them. It then
        /// removes the entries, all under the same lock as subscribeWorker.
        /// </summary>
        private void unsubscribeWorker(Object state)
        {
            var targets = state as List<SubscriptionTarget>;

            if (DebugEngine.WantMethodAudit("Unsubscribe"))
                DebugEngine.CreateLogEntry("Unsubscribe\tSTART\t" + (targets?.Count ?? 0), EventLogEntryType.SuccessAudit);

            if (targets.IsNullOrEmpty())
                return;

            lock (_SubscribeLock)
            {
                foreach (var target in targets)
                {
                    // don't request unsubscriptions for non-physical values
                    if (target.Kind != CacheItemKind.Physical)
                        continue;

                    var objectValue = GetObjectPropertyValues().GetPropertyValue(target.DeviceId, target.ObjectType, target.Instance, target.PropertyIdentifier, target.ArrayIndex);

                    objectValue.SetUnsubscribeRequired(true);
                }

                // Called before any entry is removed, so the entries flagged above are still in
                // the collection when it runs.
                base.Unsubscribe();

                // Removes every target, including the non-physical ones that were skipped when
                // flagging.
                foreach (var target in targets)
                    GetObjectPropertyValues().Remove(target.DeviceId, target.ObjectType, target.Instance, target.PropertyIdentifier, target.ArrayIndex);
            }

            if (DebugEngine.WantMethodAudit("Unsubscribe"))
                DebugEngine.CreateLogEntry("Unsubscribe\tEND", EventLogEntryType.SuccessAudit);
        }

        public void UnsubscribeAsync(List<SubscriptionTarget> targets)
        {
            ThreadPool.QueueUserWorkItem(unsubscribeWorker, targets);
        }

        #endregion

        #region *COV*

        /// <summary>
        /// Forwards each change-of-value notice unchanged to the host given at construction.
        /// </summary>
        public override void OnCOV(CBACnetObjectPropertyValue cov)
        {
            _COVHost.OnCOV(cov);
        }

        #endregion

        #region *MISC*

        /// <summary>
        /// Static, so it is shared by every BACnetCache; it keeps growing across subscribe calls
        /// and drives the resubscription offset.
        /// </summary>
        private static int _PropertyCount = 0;

        #endregion
    }

    /// <summary>
    /// Immutable snapshot of a property's address, polling speed and kind, handed to the worker
    /// threads in place of the property itself.
    /// </summary>
    public struct SubscriptionTarget
    {
        public readonly string Tag;
        public readonly int DeviceId;
        public readonly BACnetObjectType ObjectType;
        public readonly int Instance;
        public readonly BACnetPropertyIdentifier PropertyIdentifier;
        public readonly int ArrayIndex;
        public readonly PollingSpeed PollingSpeed;
        public readonly CacheItemKind Kind;

        /// <summary>
        /// Reads the device instance through the hosting object's hosting device; ArrayIndex is
        /// always -1 here, whatever the property.
        /// </summary>
        public SubscriptionTarget(SimpleBACnetProperty property)
        {
            Tag = property.Tag;           
            DeviceId = property.HostingObject.HostingDevice.Instance;
            ObjectType = property.HostingObject.ObjectType;
            Instance = property.HostingObject.Instance;
            PropertyIdentifier = property.PropertyIdentifier;
            ArrayIndex = -1;
            PollingSpeed = property.PollingSpeed;
            Kind = property.Kind;
        }
    }
}
