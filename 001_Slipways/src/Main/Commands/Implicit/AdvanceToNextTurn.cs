/*
 * Ends a turn as a reversible implicit command. Apply credits all income to the empire's stock,
 * refreshes influences, fires the new-turn trigger with the applied changes, and may queue a turn
 * banner. Revert subtracts the recorded changes from the stock again, so it relies on _changes
 * being set by an earlier Apply.
 */
using System.Collections.Generic;
using System.Linq;
using Slipways.Main.Empires;
using Slipways.Main.Empires.Flows;
using Slipways.Main.Empires.Triggers;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Empires.Views;
using Slipways.General;
using Slipways.Main.Things;
using Slipways.Main.Empires.WinLose;
using Slipways.General.Features;
using Slipways.Main.Things.Nodes.Products;

namespace Slipways.Main.Commands.Implicit
{
	public class AdvanceToNextTurn : Command
	{
		/// <summary>
		/// Per-resource deltas applied by ApplyAllIncome. Apply fills this list and Revert replays
		/// it with negated signs.
		/// </summary>
		List<(Resource resource, int delta)> _changes;

		public AdvanceToNextTurn(Meve.Worlds.World world) : base(world) {}

		public override bool IsReversible => true;
		public override bool IsImplicit => true;

		public override IEnumerable<INode> Apply() {
			var empire = World.Only<Empire>();

			var postview = new TurnEndInfo(World);
			postview.GrabPreState();

			var stock = empire.Stock;
			// Visible income is read before any income is applied, and the banner lists these
			// values rather than the full applied changes.
			var visibleIncome = stock.GetVisibleIncome();
			_changes = stock.ApplyAllIncome().ToList();
			stock.UpdateAllInfluences();

			postview.GrabPostState();

			var oldTurn = World.Only<Time>().Date.Turn;
			World.Only<Triggering>().Activate(Trigger.NewTurn, new Dictionary<string, object> {
				["turn"] = World.Only<Time>().NormalizedTurn,
				["changes"] = _changes
			});

			var winning = World.Only<WinningLosing>();
			// No banner is queued once the scenario is complete, when an ending has been tripped,
			// or when banners are disabled by feature flag.
			if(!winning.IsScenarioComplete && !winning.IsEndingTripped && !FeatureFlags.BannersDisabled) {
				var banner = new UIMPassingTurn(oldTurn, postview);
				foreach((var resource, int amount) in visibleIncome) {
					banner.AddChange(resource, amount);
				}
				World.Add<UIMPassingTurn>(banner);
			}
			yield break;
		}

		public override IEnumerable<INode> Revert() {
			var stock = World.Only<Stock>();
			foreach((var resource, int change) in _changes) {
				// Inverse operation to Apply()
				stock.Receive(resource, -change);
			}

			yield break;
		}
	}
}
