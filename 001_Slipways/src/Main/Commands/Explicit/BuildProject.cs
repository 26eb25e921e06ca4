/*
 * Attaches a built project element to a target node as an undoable command. Costs asks the project
 * for its current cost on that node each time it is called, so the cost is not fixed when the
 * command is created. Apply creates the element, adds it, signals a change, runs the project's
 * optional whenBuilt rule and fires the project-built trigger. Both Apply and Revert report the
 * nodes that the reachability system considers influenced by the target.
 */
using System.Collections.Generic;
using Meve.Worlds;
using Meve.Worlds.Models;
using Slipways.General;
using Slipways.General.Localizations;
using Slipways.Main.Commands.Implicit;
using Slipways.Main.Costs;
using Slipways.Main.Empires;
using Slipways.Main.Empires.Triggers;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Projects;
using UnityEngine;

namespace Slipways.Main.Commands.Explicit
{
    public class BuildProject : Command
    {
        private BuiltProject _projectModel;
        
        public ProjectKind Project { get; }

        public INode TargetNode { get; }

        public BuildProject(World world, ProjectKind project, INode targetNode)
            : base(world)
        {
            Project = project;
            TargetNode = targetNode;
        }

        public override bool IsReversible => true;
        public override bool IsImplicit => false;

        public override IEnumerable<ISingleCost> Costs()
        {
            return Project.CurrentCost(TargetNode).Costs;
        }

        public override IEnumerable<INode> Apply()
        {
            // Each Apply makes a fresh element, and Revert discards the one made by the latest
            // Apply.
            _projectModel = new BuiltProject(Project);
            RelevantLocation = TargetNode.Position;

            TargetNode.AddElement(_projectModel);
            TargetNode.TriggerChange();
            
            // Projects without a whenBuilt rule skip this step.
            Project.Rules.whenBuilt?.Invoke(_projectModel);
            World.Only<Triggering>().Activate(Trigger.ProjectBuilt,
                "node", TargetNode,
                "project", _projectModel);
            return World.Only<Reachability>().InfluencedNodes(TargetNode);
        }

        public override IEnumerable<INode> Revert()
        {
            // If Apply never ran, or the element was already discarded, the discard is skipped but
            // the node is still told it changed.
            if (_projectModel != null && !_projectModel.WasDiscarded)
            {
                _projectModel.Discard();
            }
            TargetNode.TriggerChange();
            return World.Only<Reachability>().InfluencedNodes(TargetNode);
        }

        /// <summary>
        /// Format is project/&lt;node identifier&gt;/&lt;project ID&gt;.
        /// </summary>
        public override string CommandString => "project/" + TargetNode.NodeIdentifier + "/" + Project.ID;

        public override LocalizedString UndoDescription
            => Localization.LS("ui.command.build_project", null, Project.LName);
    }
}
