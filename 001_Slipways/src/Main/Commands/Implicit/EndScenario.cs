/*
 * Completes the game with the given result through WinningLosing and adds a GameEndFuse only if
 * the completion took effect. Revert undoes the completion only in that case.
 */
using Meve.Worlds;
using Slipways.Main.Empires.Triggers;
using Slipways.Main.Empires.WinLose;
using Slipways.Main.Endgame;
using Slipways.Main.Things.Nodes;
using System.Collections.Generic;

namespace Slipways.Main.Commands.Implicit
{
    public class EndScenario : Command
	{
        public ScenarioEnd Result { get; set; }

		bool _tookEffect;

        public EndScenario(World world, ScenarioEnd result) : base(world)
		{
			Result = result;
		}

		public override bool IsReversible => true;
		public override bool IsImplicit => true;

		public override IEnumerable<INode> Apply()
		{
			// _tookEffect keeps Revert from reverting a completion that this command did not make.
			_tookEffect = World.Only<WinningLosing>().CompleteGame(Result);
			if(_tookEffect)
				World.Add<GameEndFuse>(new GameEndFuse());

			return [];
		}

		public override IEnumerable<INode> Revert()
		{
			if(_tookEffect)
				World.Only<WinningLosing>().RevertCompletion();
			return [];
		}
    }
}
