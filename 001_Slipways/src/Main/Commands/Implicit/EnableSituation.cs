/*
 * Adds a scripted situation with a given event id to a node, increments a per-event counter in the
 * node's custom data, and raises a change notification. Revert removes the situation, lowers the
 * counter and notifies again.
 */
using Meve.Worlds;
using Slipways.General;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Situations;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Slipways.Main.Commands.Implicit
{
    public class EnableSituation : Command
	{
        public INode Node { get; }

		string _eventId;
		bool _duplicate = false;

        public EnableSituation(World world, INode node, string eventId) : base(world)
		{
			_eventId = eventId;
			Node = node;
		}

		public override bool IsReversible => true;
		public override bool IsImplicit => true;

        public override IEnumerable<INode> Apply()
		{
			// If a situation with this id is already present, the command becomes a no-op, and
			// _duplicate tells Revert not to remove the one that was there before.
			if(Node.Elements<ScriptedSituation>().Any(ss => ss.EventID == _eventId)) {
				Debug.LogWarning($"Double situation enable, ignoring.");
				_duplicate = true;
				return [];
			}
			var situation = new ScriptedSituation(_eventId);
			Node.AddElement(situation);
			// v--- Allow observers to react to becoming true
			Node.CustomData.Inc("situation_happened:" + _eventId, 1);
			Node.TriggerChange();
			return [Node];
		}

		public override IEnumerable<INode> Revert()
		{
			if(_duplicate) {
				return [];
			}

			// First throws if no situation with this id remains on the node.
			Node.Elements<ScriptedSituation>().First(s => s.EventID == _eventId).Discard();
			Node.CustomData.Dec("situation_happened:" + _eventId, 1);
			Node.TriggerChange();
			return [Node];
		}
    }
}
