/*
 * Removes a scripted situation from its node as an implicit, undoable command. Apply remembers the
 * node and the event ID, then discards the situation. Revert creates a new situation with that
 * event ID and adds it to the same node, so the restored situation is a fresh instance and not the
 * discarded one.
 */
using System.Collections;
using System.Collections.Generic;
using Meve.Extensions;
using Meve.Worlds;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using NaughtyAttributes;
using Newtonsoft.Json;
using Slipways.General;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Situations;
using UnityEngine;

namespace Slipways.Main.Commands.Implicit
{
    public class ResolveSituation : Command
    {
        private ScriptedSituation _target;
        private INode _node;
        private string _eventId;

        public ResolveSituation(World world, ScriptedSituation target)
            : base(world)
        {
            _target = target;
        }

        public override bool IsReversible => true;

        public override bool IsImplicit => true;

        public override IEnumerable<INode> Apply()
        {
            // The node and event ID are read before Discard so that Revert can rebuild the
            // situation from them.
            _node = _target.Node;
            _eventId = _target.EventID;
            
            _target.Discard();
            _node.TriggerChange();

            return new[] { _node };
        }

        public override IEnumerable<INode> Revert()
        {
            // Only the event ID carries over, and this relies on Apply having run first.
            var situation = new ScriptedSituation(_eventId);
            _node.AddElement(situation);
            _node.TriggerChange();
            return new[] { _node };
        }
    }
}
