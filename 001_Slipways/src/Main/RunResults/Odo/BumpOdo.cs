/*
 * Wraps a single odometer change in a reversible command, so undo can roll back a game-local stat.
 * Apply records the value that the world's only Odometer held before the bump, and Revert writes
 * exactly that value back.
 */
using System.Collections.Generic;
using System.Linq;
using Meve.Worlds;
using Slipways.Main.Commands;
using Slipways.Main.Things.Nodes;

namespace Slipways.Main.RunResults.Odo
{
/// <summary>
///   Increases an odometer value (except when bigger).
/// </summary>
public class BumpOdo : Command
{
    public BumpOdo(World world, OdoKey key, int incomingValue) : base(world)
    {
        _key = key;
        _incomingValue = incomingValue;
    }
    
    public override bool IsReversible => true;

    public override bool IsImplicit => true;
    
    public override bool IsQuiet => true;

    public override IEnumerable<INode> Apply()
    {
        // DoBump returns the game-local value from before accumulation. Revert depends on it, so
        // Revert restores 0 if Apply has not run first.
        _previousValue = World.Only<Odometer>().DoBump(_key, _incomingValue);
        return Enumerable.Empty<INode>();
    }
    
    public override IEnumerable<INode> Revert()
    {
        World.Only<Odometer>().DoRestore(_key, _previousValue);
        return Enumerable.Empty<INode>();
    }

    private OdoKey _key;
    private int _incomingValue;
    private int _previousValue;
}
}
