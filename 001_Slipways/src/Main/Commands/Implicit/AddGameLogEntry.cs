/*
 * Adds a game log entry as a reversible implicit command, so an undo removes the entry again.
 * Apply builds the entry from the stored type and data and appends it. Revert pops the last entry,
 * which matches this command because history is reverted newest first. It reports no changed
 * nodes, but because it is not quiet its batch still ends in an empire reaction.
 */
using System;
using System.Collections.Generic;
using Meve.Worlds;
using Slipways.Main.Gamelogs;

namespace Slipways.Main.Commands.Implicit
{
    public class AddGameLogEntry : Command
    {
        public string EntryType { get; }
        public Dictionary<string, object> Data { get; }

        public AddGameLogEntry(World world, string entryType, Dictionary<string, object> data) : base(world)
        {
            EntryType = entryType;
            Data = data;
        }

        public override bool IsReversible => true;
        public override bool IsImplicit => true;
        public override bool IsQuiet => false;

        public override IEnumerable<Things.Nodes.INode> Apply()
        {
            var entry = new GameLogEntry(EntryType, Data);

            World.Only<GameLog>().AppendEntry(entry);
            
            return Array.Empty<Things.Nodes.INode>();
        }

        public override IEnumerable<Things.Nodes.INode> Revert()
        {
            World.Only<GameLog>().PopEntry();
            return Array.Empty<Things.Nodes.INode>();
        }
    }
}
