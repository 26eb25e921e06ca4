/*
 * A transient element that passes each realtime tick's elapsed time to a stored action, only while
 * its parent GlobalCondition is active; ticks while inactive are skipped, not queued.
 */
using System;
using Meve.Worlds.Elements;
using Slipways.General.Timing;

namespace Slipways.Main.Empires.Conds
{
    [Meve.Worlds.Persistence.Attributes.Transient]
    public class RealtimeConditionRunner
        : Element<GlobalCondition>, IRealtimeDependent
    {
        private Action<float> _action;

        public RealtimeConditionRunner(Action<float> action)
        {
            _action = action;
        }

        public void RealtimePassed(float dt)
        {
            if (ParentModel.IsActive)
                _action(dt);
        }
    }
}
