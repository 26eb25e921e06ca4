/*
 * Base for run sources that load on worker threads but must raise their events from the thread
 * that drains a queue. Workers add actions through RunInMainThread. RealtimePassed runs and clears
 * the queue under the same lock, so RunLoaded and LoadComplete reach listeners on the thread that
 * calls it.
 */
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General.Timing;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Slipways.Main.RunResults.RunViewing
{
    [Transient]
    public abstract class RunDataSource : Model, IRealtimeDependent
    {
        List<Action> _mainThreadQueue = new List<Action>();

        public static class Events
        {
            public static readonly Event<RunRecord> RunLoaded = new Event<RunRecord>("RunLoaded");
            public static readonly Event<bool> LoadComplete = new Event<bool>("LoadComplete");
        }

        public abstract void RequestMore(int howManyToLoad);

        protected void RunInMainThread(Action a)
        {
            lock (_mainThreadQueue)
            {
                _mainThreadQueue.Add(a);
            }
        }

        protected void TriggerFromMainThread<T>(Event<T> evt, T payload)
        {
            RunInMainThread(() => Trigger(evt, payload));
        }

        public void RealtimePassed(float dt)
        {
            lock (_mainThreadQueue)
            {
                foreach (var action in _mainThreadQueue)
                {
                    try
                    {
                        // Each action is caught on its own, so one failing handler does not stop
                        // the rest. Workers trying to add an action wait until the drain finishes.
                        action();
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError(ex);
                    }
                }
                _mainThreadQueue.Clear();
            }

        }
    }
}
