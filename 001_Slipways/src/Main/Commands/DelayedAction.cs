/*
 * Runs a callback once after a delay and then removes itself from the world. It accepts either a
 * script function, which is turned into an Action, or a plain Action, and it runs the callback
 * through guarded script execution. While the model exists it requests a GUI-mode game state that
 * blocks saving and disables all actions, so the player cannot act before the callback fires.
 */
using System;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Models;
using Slipways.General;
using Slipways.General.Timing;
using Slipways.Main.States;

namespace Slipways.Main.Commands
{
    [Transient]
    public class DelayedAction : Model, IStateSource
    {
        private float _delay;
        private Action _callback;

        public DelayedAction(float delay, object pyFunction)
        {
            _delay = delay;
            _callback = G.Scripting.ResolveToDelegate<Action>(pyFunction);
        }
        
        public DelayedAction(float delay, Action callback)
        {
            _delay = delay;
            _callback = callback;
        }

        protected override void OnCreate()
        {
            Delayed.After(_delay, () =>
            {
                G.Scripting.RunGuarded(_callback);
                
                Discard();
            });
        }

        public GameStateOverrides DesiredGameState() => GameStateOverrides.Make(GameStatePriority.GuiMode).BlockSaving().DisableAllActions();
    }
}
