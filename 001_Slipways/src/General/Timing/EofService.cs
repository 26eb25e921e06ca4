/*
 * Collects actions and runs them once in LateUpdate, in the order given by a short priority
 * through a SortedSet. A non-null owner or id acts as a deduplication key: repeat Schedule calls
 * with the same key before the next flush are ignored. The flush takes a snapshot and clears both
 * collections under a lock, then runs each action, logging its exception so one failure does not
 * stop the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Extensions;
using Meve.Worlds.Services;
using Slipways.General.Data;
using UnityEngine;

namespace Slipways.General.Timing
{
    public class EofService : MonoBehaviourService
    {
        /// <summary>
        /// Each script action is wrapped in G.Scripting.RunGuarded. It has no owner, so it is never
        /// deduplicated.
        /// </summary>
        public void ScheduleFromScript(Action update, short order = 0) => Schedule(() => G.Scripting.RunGuarded(update), order);

        public void Schedule(Action update, short order = 0, object ownerOrId = null)
        {
            lock (_collectionLock)
            {
                if (ownerOrId != null)
                {
                    if (_scheduled.Contains(ownerOrId)) return;
                    _scheduled.Add(ownerOrId);
                }

                // The SortedSet orders items by PrioritizedItem's comparison. If that comparison
                // treats two items as equal, Add keeps only the first.
                _scheduledInOrder.Add(new ScheduledItem(order, ownerOrId, update));
            }
        }

        private class ScheduledItem : PrioritizedItem
        {
            public Action scheduled;
            public object ownerOrId;

            public ScheduledItem(short priority, object ownerOrId, Action scheduled) : base(priority)
            {
                this.scheduled = scheduled;
                this.ownerOrId = ownerOrId;
            }
        }

        private void LateUpdate()
        {
            lock (_collectionLock)
            {
                if (_scheduledInOrder.Count == 0) return;

                // The snapshot is taken before clearing, so actions scheduled during the flush go
                // into the emptied collections and run in the next LateUpdate. The lock is
                // reentrant on the same thread, so Schedule from inside an action succeeds.
                var allScheduled = _scheduledInOrder.ToArray();
                _scheduled.Clear();
                _scheduledInOrder.Clear();

                foreach (var item in allScheduled)
                {
                    // Exceptions are caught per action.
                    try { item.scheduled(); }
                    catch (Exception exc)
                    {
                        if(item.ownerOrId != null)
                            Debug.LogWarning($"Exception during scheduled action from: {item.ownerOrId}: {exc.Message}");
                        else
                            Debug.LogWarning($"Exception during scheduled action with no owner: {exc.Message}");

                        Debug.LogWarning(exc);
                    }
                }
            }
        }

        private readonly HashSet<object> _scheduled = new HashSet<object>();
        private readonly SortedSet<ScheduledItem> _scheduledInOrder = new SortedSet<ScheduledItem>();
        private readonly object _collectionLock = new object();
    }
}
