/*
 * Wraps a script object as a player-visible command whose Apply passes that object to the command
 * issuer as a scripted consequence. Revert changes nothing and reports no nodes. The command
 * string and the undo description each come from calling a script method, "reproduce" or
 * "undo_description", through the scripting host's guarded runner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Worlds;
using Slipways.General;
using Slipways.General.Localizations;
using Slipways.Main.Things.Nodes;

namespace Slipways.Main.Commands.Explicit
{
    public class ExplicitScripted : Command
    {
        private object _scriptedConsequence;

        public ExplicitScripted(World world, object scriptedConsequence)
            : base(world)
        {
            _scriptedConsequence = scriptedConsequence;
        }

        public override bool IsReversible => true;
        public override bool IsImplicit => false;

        public override IEnumerable<INode> Apply()
        {
            World.Only<CommandIssuer>().IssueScriptedConsequence(_scriptedConsequence);
            // No nodes are reported here; any node changes come from the consequence the issuer
            // runs.
            return Enumerable.Empty<INode>();
        }

        public override IEnumerable<INode> Revert()
        {
            return Enumerable.Empty<INode>();
        }

        public override string CommandString
        {
            get
            {
                var fnc = G.Scripting.GetMethodOf<Func<string>>(_scriptedConsequence, "reproduce");
                var ident = G.Scripting.RunGuarded(fnc);
                // Whatever "reproduce" returns is prefixed with "scripted/".
                return "scripted/" + ident;
            }
        }

        public override LocalizedString UndoDescription
        {
            get
            {
                var fnc = G.Scripting.GetMethodOf<Func<LocalizedString>>(_scriptedConsequence, "undo_description");
                return G.Scripting.RunGuarded(fnc);
            }
        }
    }
}
