/*
 * Runs a node action as a player command and reports which nodes it changed. Whether it can be
 * undone, and whether its costs are deferred, both come from the action itself. Apply fires the
 * node's action-executed event and an animation, runs the action with this command as context,
 * fires a trigger for scripted actions, then reads an optional "changes" list from the action's
 * result. Revert asks the action to revert and reports the target plus that same list. Both
 * methods are iterators, so their bodies only run when the result is enumerated.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Meve.Worlds;
using Meve.Worlds.Events;
using Slipways.General.Animations;
using Slipways.General.Localizations;
using Slipways.Main.Costs;
using Slipways.Main.Empires.Triggers;
using Slipways.Main.GameActions;
using Slipways.Main.Things.Nodes;

namespace Slipways.Main.Commands.Explicit
{
    public class ExecuteAction : Command
    {
        public NodeAction Action { get; }
        
        private INode[] AdditionalChangedNodes { get; set; }

        public ExecuteAction(NodeAction action)
            : base(action.Target.World)
        {
            Action = action;
        }

        /// <summary>
        /// Builds the NodeAction from a node and the scripted action ID.
        /// </summary>
        public ExecuteAction(Node node, string scriptedActionID)
            : this(new NodeAction(node, scriptedActionID))
        {
        }

        public override IEnumerable<ISingleCost> Costs()
        {
            return Action.Cost.Costs;
        }

        public override bool IsReversible => Action.IsReversible;
        public override bool IsImplicit => false;
        public override bool DeferCosts => Action.DeferCosts;

        public override IEnumerable<INode> Apply()
        {
            RelevantLocation = Action.Target.Position;

            // The event and the animation are fired before the action executes.
            Action.Target.Trigger(NodeAction.Events.ActionExecuted, Action);
            AnimationEvents.TriggerAnimation(Action.Target, "ActionTaken:" + Action.AnimationID);
            Action.Execute(this);
            if (Action.Spec is ScriptedActionSpec scriptAction)
            {
                World.Only<Triggering>().Activate(Trigger.CustomActionStarted,
                    "node", Action.Target,
                    "action_type", scriptAction.ID);
            }
            
            
            // The changed nodes are read only when the result is an IDictionary<object, object>
            // holding a "changes" key. Each entry is cast to INode, and Cast throws
            // InvalidCastException for an entry that is not one. Otherwise an empty array is
            // stored so that Revert can still loop over it.
            if (Action.ResultWhenExecuted is IDictionary<object, object> actionResult
                && actionResult.ContainsKey(("changes")))
            {
                AdditionalChangedNodes = ((IList)actionResult["changes"]).Cast<INode>().ToArray();
            }
            else
            {
                AdditionalChangedNodes = new INode[0];
            }

            yield return Action.Target;

            // Nodes that the action discarded are left out of the report.
            foreach (var node in AdditionalChangedNodes)
            {
                if (!node.WasDiscarded)
                {
                    yield return node;    
                }
            }
        }

        public override IEnumerable<INode> Revert()
        {
            // Revert reuses the list stored by Apply, so it expects Apply to have been enumerated
            // first.
            Action.Revert();
            yield return Action.Target;

            foreach (var node in AdditionalChangedNodes)
            {
                if (!node.WasDiscarded)
                {
                    yield return node;    
                }
            }
            
        }

        public override string CommandString => Action.TypeSpecifier;

        public override LocalizedString UndoDescription => Action.Spec.UndoDescription(Action.Target);
    }
}
