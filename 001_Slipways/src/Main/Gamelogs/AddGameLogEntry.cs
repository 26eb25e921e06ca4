/*
 * Records a game log entry as a reversible command: Apply builds an entry from the stored type and
 * data and appends it to the GameLog returned by World.Only, and Revert pops the last entry off
 * that log.
 */
using System.Collections.Generic;
using System.Linq;
using Meve.Worlds;
using Slipways.Main.Commands;
using Slipways.Main.Things.Nodes;

namespace Slipways.Main.Gamelogs
{
    public class AddGameLogEntry : Command
    {
        public string EntryType { get; }
        public Dictionary<string,object> Data { get; }

        public AddGameLogEntry(World world, string entryType, Dictionary<string,object> data) : base(world)
        {
            EntryType = entryType;
            Data = data;
        }
        
        public override bool IsReversible => true;
        public override bool IsImplicit => true;

        public override IEnumerable<INode> Apply()
        {
            var entry = new GameLogEntry(EntryType, Data);
            World.Only<GameLog>().AppendEntry(entry);
            return Enumerable.Empty<INode>();
        }

        public override IEnumerable<INode> Revert()
        {
            // This removes whatever entry is last, so it only undoes this command's own entry when
            // commands are reverted in reverse order of application.
            World.Only<GameLog>().PopEntry();
            return Enumerable.Empty<INode>();
        }
    }
}
