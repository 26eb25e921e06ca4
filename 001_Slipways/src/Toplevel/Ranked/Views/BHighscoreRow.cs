/*
 * Turns one leaderboard entry into a highscore row block. It writes place, name and score with the
 * invariant culture and tints the row when the entry is the player's own.
 */
using System.Globalization;
using Meve.Worlds.Views;
using Slipways.General;
using Slipways.General.Localizations;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.Toplevel.Ranked.API;

namespace Slipways.Toplevel.Ranked.Views {
	public class BHighscoreRow : IUIBlock {
		private RankedHighscore _score;

		public BHighscoreRow(RankedHighscore score) {
			_score = score;
		}

		public void AddTo(HVBlockList list) {
			var block = list.ViewSystem.SpawnHeadless<BlkHVHighscoreRow>();
			block.SetText("Place", _score.place.ToString(CultureInfo.InvariantCulture) + ".");
			string displayedName = GetDisplayedName(_score);
			block.SetText("Name", displayedName);
			block.SetText("Score", _score.score.ToString(CultureInfo.InvariantCulture));
			if (_score.yours) {
				block.ApplyTint(block.ownScoreTint);
			}
			list.Add(this, block);
			list.DrillDown(block.buttonContainer);
		}

		private string GetDisplayedName(RankedHighscore score) {
			// An entry without a name shows a subdued placeholder: the player's own entry gets a
			// "your score" label, and any other entry gets the unknown-player label.
			if (score.name != null) {
				return score.name;
			}

			string name = Localization.L("ui.ranked.unknown_player");
			if (score.yours) {
				name = Localization.L("ui.ranked.your_score");
			}

			return TextStyle.Subdued.Apply(name);
		}
	}
}
