using System.Collections.Generic;
using Slipways.General.Localizations;
using Slipways.General.Permissions;
using Slipways.General.UI.BlockLists;
using Slipways.Main.Commands;
using Slipways.Main.Costs;
using Slipways.Main.Things.Nodes;
using UnityEngine;

namespace Slipways.Main.GameActions
{
    /// <summary>
    /// This interfaces provides an action specifier.
    /// </summary>
    public interface IActionSpec
    {
        /// <summary>
        /// Identifier of this action spec.
        /// </summary>
        string ID { get; }

        /// <summary>
        /// This provides an ID (key) to be used to compare influences or apply actions.
        /// To color a node, this is applied on a target database given to the action.
        /// This way when the mouse hovers over an ID, that particular neighbor node gets provided.
        /// </summary>
        /// <param name="node">The node to apply this ID to.</param>
        /// <returns>A unique ID for that action, probably a constant.</returns>
        string TypeSpecifier(INode node);

        /// <summary>
        /// The name of the action. Localized.
        /// </summary>
        string LName { get; }

        /// <summary>
        /// The description of the action that appears when selecting the action.
        /// </summary>
        string LDescription { get; }

        /// <summary>
        /// Whether or not the action can be undone. Probably not. Not implemented properly.
        /// </summary>
        bool IsReversible { get; }

        /// <summary>
        /// Tags allow a technology to selectively unlock action or change action characteristics.
        /// This provides all of the possible tags this spec will include when applied to a node.
        /// </summary>
        string LTags(INode node);

        /// <summary>
        /// Applies the cost of the action to a particular node.
        /// </summary>
        CompoundCost Costs(INode node);

        /// <summary>
        /// Whether costs are evaluated later rather than at preview time, as with
        /// ICommand.DeferCosts.
        /// </summary>
        bool DeferCosts { get; }

        /// <summary>
        /// Returns the ID of the animation that should play when this action is selected.
        /// </summary>
        string AnimationID { get; }

        /// <summary>
        /// Hilights a particular action influence on the target neighborhood.
        /// Things like industry operations determining things, etc.
        /// </summary>
        IEnumerable<NodeInfluence> DetermineInfluences(INode actionNode);

        /// <summary>
        /// Executes this action specifier on a given node, and returns the outcome of the execution.
        /// This is guaranteed to only be called once.
        /// </summary>
        /// <param name="node">Node to apply to.</param>
        /// <returns>Outcome of the action, if applicable, otherwise null.</returns>
        object Execute(ICommand sourceCommand, INode node);


        /// <summary>
        /// Reverts the action executed on a node. Will only be called if
        /// <see cref="P:Slipways.Main.GameActions.IActionSpec.IsReversible" /> returns true.
        /// Pass it the outcome of <see cref="M:Slipways.Main.GameActions.IActionSpec.Execute(Slipways.Main.Commands.ICommand,Slipways.Main.Things.Nodes.INode)" />, it might need it.
        /// </summary>
        void Revert(INode node, object originalResult);

        /// <summary>
        /// Generates a tooltip for displaying.
        /// </summary>
        IEnumerable<IUIBlock> GenerateTooltipInfo(Meve.Worlds.World world, NodeAction action, Permission permission, bool pinned);

        /// <summary>
        /// The display name of the action when it is shown for the given node.
        /// </summary>
        string LDisplayNameFor(INode node);
        
        /// <summary>
        /// The icon for the action on the given node.
        /// </summary>
        Sprite Icon(INode node);

        /// <summary>
        /// Sort key used to order actions on the given node.
        /// </summary>
        int Order(INode node);

        /// <summary>
        /// The text shown for this action in the undo list.
        /// </summary>
        LocalizedString UndoDescription(INode node);
    }
}
