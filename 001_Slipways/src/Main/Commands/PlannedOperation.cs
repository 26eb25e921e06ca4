/*
 * Executes a planned operation's command through the command issuer and reports the outcome as
 * events. An invalid operation raises OperationImpossible. A valid one is issued, and
 * OperationExecuted fires only if the issuer accepts it. OperationGameState supplies a world-mode
 * override that disables hotkeys, prevents all actions and blocks saving.
 */
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Slipways.General.Permissions;
using Slipways.Main.Commands.Views;
using Slipways.Main.States;
using Slipways.Main.States.Interactions;

namespace Slipways.Main.Commands
{
    public static class PlannedOperation
    {
        public static bool ExecuteIfPossible(this IPlannedOperation operation)
        {
            if (operation.OperationValid().Allowed)
            {
                if (operation.World.Only<CommandIssuer>().Issue(operation.PlannedCommand))
                {
                    operation.Trigger(Events.OperationExecuted, operation.PlannedCommand);
                    return true;
                }

                // The issuer declined, which happens when the game state stops the command; no
                // event fires in this case.
                return false;
            }

            operation.Trigger(Events.OperationImpossible, operation.PlannedCommand);
            return false;
        }

        public static class Events
        {
            public static readonly Event<ICommand> OperationExecuted = new(nameof(OperationExecuted));
            public static readonly Event<ICommand> OperationCancelled = new(nameof(OperationCancelled));
            public static readonly Event<ICommand> OperationImpossible = new(nameof(OperationImpossible));
        }

        public static GameStateOverrides OperationGameState()
        {
            return GameStateOverrides.Make(GameStatePriority.WorldMode).Disable(InteractionLayer.Hotkeys).PreventAll().BlockSaving();
        }
    }
}
