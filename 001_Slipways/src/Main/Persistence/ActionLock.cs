/*
 * Supplies game state overrides at priority 100 that disable all actions. When the model is
 * constructed with lockUI set, the overrides also turn off every interaction layer listed below,
 * from dialogs to always-available input.
 */
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.Main.States;
using Slipways.Main.States.Interactions;

namespace Slipways.Main.Persistence
{
    [Transient]
    public class ActionLock : Model, IStateSource
    {
        public bool LockUI { get; }

        public ActionLock(bool lockUI = false)
        {
            LockUI = lockUI;
        }

        public GameStateOverrides DesiredGameState()
        {
            var overrides = GameStateOverrides.Make(priority: 100).DisableAllActions();
            // LockUI is fixed in the constructor, so locking the interface as well needs an
            // instance created with lockUI true.
            if (LockUI)
                overrides.Disable(
                    InteractionLayer.Dialogs,
                    InteractionLayer.HUD,
                    InteractionLayer.MapScrolling,
                    InteractionLayer.MapObjects,
                    InteractionLayer.Hotkeys,
                    InteractionLayer.Tutorials,
                    InteractionLayer.AlwaysAvailable);
            return overrides;
        }
    }
}
