/*
 * Runs a scripted event, optionally tied to a node. Apply adds a ScriptedEventOp carrying the
 * event and this command. Revert changes no state itself, and both methods report the event's node
 * when there is one. MakeImplicit can switch the command to implicit after construction.
 */
using System.Collections.Generic;
using Meve.Worlds;
using Slipways.General.Localizations;
using Slipways.Main.Empires.Dates;
using Slipways.Main.Events;
using Slipways.Main.Things.Nodes;
using UnityEngine;

namespace Slipways.Main.Commands.Explicit
{
    public class RunEvent : Command
    {
        private ScriptedEvent _event;
        private bool _implicit;
        
        // not taking the eventID here since it would be deriveable from the event
        // and it would create another place where we would have to specify the exact
        // same thing
        public RunEvent(World world, ScriptedEvent evt) : base(world)
        {
            _event = evt;
        }

        public override bool IsReversible => true;
        /// <summary>
        /// _implicit starts false, and only MakeImplicit sets it.
        /// </summary>
        public override bool IsImplicit => _implicit;

        public override IEnumerable<INode> Apply()
        {
            // An event without a node leaves RelevantLocation unchanged and reports no nodes.
            if (_event.Node != null) {
                RelevantLocation = _event.Node.Position;
            }

            World.Add(new ScriptedEventOp(_event, this));
            if (_event.Node == null) {
                return new INode[0];
            }
            return new[] {_event.Node};
        }

        public override IEnumerable<INode> Revert()
        {
            if (_event.Node == null) {
                return new INode[0];
            }
            return new[] {_event.Node};
        }
        
        public void MakeImplicit() {
            _implicit = true;
        }

        public override string CommandString => "run_event/" + _event.EventID;

        public override General.Localizations.LocalizedString UndoDescription 
            => Localization.LS("ui.command.run_event", null, _event.Node?.LDisplayName ?? "");
    }
}
