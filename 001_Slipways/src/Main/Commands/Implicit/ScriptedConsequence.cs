/*
 * Runs script-supplied logic as an implicit command. The constructor binds the script object's
 * apply, applyWithContext and revert methods onto a ScriptAccess through the scripting host. The
 * command counts as reversible only when revert is bound. Apply and Revert each call the script,
 * cast the returned list to nodes, signal a change on every node and report them.
 */
using System;
using System.Collections;
using System.Linq;
using Meve.Extensions;
using Meve.Worlds;
using Slipways.General;
using Slipways.Main.Rules.Attributes;
using Slipways.Main.Things.Nodes;
using UnityEngine;

namespace Slipways.Main.Commands.Implicit
{
    public class ScriptedConsequence : Command
    {
        /// <summary>
        /// Holds the script methods; each one is marked optional, so any of them may stay null
        /// after binding.
        /// </summary>
        public class ScriptAccess
        {
            [OptionalRule] public Func<IList> apply;
            [OptionalRule] public Func<Command, IList> applyWithContext;
            [OptionalRule] public Func<IList> revert;
        }

        private ScriptAccess _logic;

        public ScriptedConsequence(World world, object pyObject)
            : base(world)
        {
            _logic = G.Scripting.SetupMethodAccess(new ScriptAccess(), pyObject);
        }

        public override bool IsImplicit => true;
        public override bool IsReversible => _logic.revert != null;

        public override System.Collections.Generic.IEnumerable<INode> Apply()
        {
            // applyWithContext takes priority and receives this command. A null list from either
            // method becomes an empty array.
            var nodes = _logic.applyWithContext != null
                ? _logic.applyWithContext(this)?.Cast<INode>().ToArray() ?? new INode[] { }
                : _logic.apply()?.Cast<INode>().ToArray() ?? new INode[] {};

            nodes.ForEach(node => node.TriggerChange());
            return nodes;
        }

        public override System.Collections.Generic.IEnumerable<INode> Revert()
        {
            // A null list from revert likewise yields no nodes.
            var nodes = _logic.revert()?.Cast<INode>().ToArray() ?? new INode[] { };
            nodes.ForEach(node => node.TriggerChange());
            return nodes;
        }
    }
}
