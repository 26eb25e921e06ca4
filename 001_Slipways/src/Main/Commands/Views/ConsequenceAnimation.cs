/*
 * Plays a scripted animation and applies its consequence only after the animation ends. On
 * creation the script object is bound to a method table and its optional init hook runs. Each
 * real-time tick passes the elapsed time to the progress hook. When that hook reports completion,
 * the same script object is issued as a ScriptedConsequence and the model discards itself. While
 * alive it requests animation mode with saving blocked and all actions disabled.
 */
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Models;
using Slipways.General;
using Slipways.General.Timing;
using Slipways.Main.Commands.Implicit;
using Slipways.Main.States;

namespace Slipways.Main.Commands.Views
{
    [Transient]
    public class ConsequenceAnimation : Model, IRealtimeDependent, IStateSource
    {
        private object _pyLogic;
        private AnimatedConsequence.ScriptAccess _logic;

        public ConsequenceAnimation(object pyLogic)
        {
            _pyLogic = pyLogic;
        }

        protected override void OnCreate()
        {
            _logic = G.Scripting.SetupMethodAccess<AnimatedConsequence.ScriptAccess>(new(), _pyLogic);
            
            _logic.initAnimation?.Invoke();
        }

        public void RealtimePassed(float dt)
        {
            var finished = _logic.progressAnimation(dt);
            if (finished)
            {
                World.Only<CommandIssuer>().IssueScriptedConsequence(_pyLogic);
                Discard();
            }
        }
        
        public GameStateOverrides DesiredGameState() => GameStateOverrides.Make(GameStatePriority.AnimationMode).BlockSaving().DisableAllActions();
    }
}
