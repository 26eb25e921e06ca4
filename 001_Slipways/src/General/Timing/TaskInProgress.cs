/*
 * A transient element that tracks a Task and discards itself on the first real-time tick after the
 * task has completed. WhenDone subscribes an action to its AfterDiscarded event, so callers are
 * told when the task finishes.
 */
using System;
using System.Threading.Tasks;
using Meve.Utilities;
using Meve.Worlds.Elements;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;

namespace Slipways.General.Timing
{    
    [Transient]
    public class TaskInProgress : Element<IModel>, IRealtimeDependent
    {
        private Task _rebuildTask;
        
        public TaskInProgress(Task rebuildTask)
        {
            _rebuildTask = rebuildTask;
        }
        
        public void RealtimePassed(float dt)
        {
            // IsCompleted is also true for faulted and canceled tasks, so any finished task ends
            // the tracking.
            if (_rebuildTask.IsCompleted || _rebuildTask.IsFaulted)
            {
                Discard();
            }
        }

        public void WhenDone(Action action)
        {
            // The action fires on any discard of this element, not only one caused by the task
            // finishing.
            ListenTo<Model>(Model.Events.AfterDiscarded, action);
        }
    }
}
