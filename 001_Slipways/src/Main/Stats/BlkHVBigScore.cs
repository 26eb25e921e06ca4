/*
 * Builds the large score block of the scoring screen. BBigScore puts the uppercased score and
 * difficulty text into a spawned BlkHVBigScore, then fills that view's star container with icons
 * for the rank. BlkHVBigScore takes pointer-over events and supplies a rank tooltip that opens
 * above it. DrillDown and EscapeUp have to stay paired, or blocks added later would end up inside
 * the star container.
 */
using Meve.Utilities;
using Microsoft.Scripting.Runtime;
using Slipways.General.Localizations;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.Tooltips;
using Slipways.Main.Empires;
using Slipways.Main.Empires.Conds;
using Slipways.Main.Empires.Scores;
using Slipways.Main.Scripts;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Extensions.Hovers;
using Slipways.General.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.Views;
using UnityEngine;
using static Slipways.Main.Scripts.ScriptHelpers;
using static Meve.Utilities.RichText;
using static Slipways.General.Localizations.Localization;
using static Slipways.General.G;

namespace Slipways.Main.Stats {
	public class BlkHVBigScore : HeadlessView, IHoverableView, ITooltipped, Meve.Worlds.Events.IEventSource {
		public TMPro.TMP_Text scoreText;
		public TMPro.TMP_Text difficultyText;
		public RectTransform starContainer;

		/// <summary>
		/// Only pointer-over events are handled here; every other event is returned as ignored.
		/// </summary>
		public UIResult Handle(UIEvent evt) => evt switch 
		{
			UIEPointTo _ => UIResult.Handled,
			_ => UIResult.Ignored,
		};

		public Tooltip GenerateTooltip() {
			return Tooltip.With(ScoringViews.GenerateRankTooltip(this.World), 300, Tooltip.Direction.Up, Vector2.up * 15f, TextStyle.TooltipLight);
		}
	}
	public class BBigScore : IUIBlock {
		public int ScoreValue { get; }
		public int Rank { get; }
		public DifficultyLevel Difficulty { get; }
		public string GameMode { get; }

		public BBigScore(int scoreValue, int rank, DifficultyLevel difficulty, string gameMode) {
			ScoreValue = scoreValue;
			Rank = rank;
			Difficulty = difficulty;
			GameMode = gameMode;
		}

		public void AddTo(HVBlockList list) {
			// The spawned view holds the three serialized text and container fields that are
			// filled below.
			var score = list.ViewSystem.SpawnHeadless<BlkHVBigScore>() as BlkHVBigScore;

			var baseString = "menus.scoring.total_score".LS();
			var scoreString = $"{baseString}".ToUpperInvariant();
			scoreString += "\n";
			scoreString += ScoreValue.ToString().WithSize(2f);

			// Only the "campaign" mode appends this mission tag, and it is added before templating
			// runs on the whole score string.
			if(GameMode == "campaign") {
				scoreString += "<voffset=0.2em>:^mission:";
			}

			var difficultyString = $"{"menus.scoring.difficulty".LS(null, Difficulty.LName)}";
			difficultyString = difficultyString.Uppercase();

			score.scoreText.text = Templating.ProcessString(scoreString);
			score.difficultyText.text = difficultyString;

			var starsList = ScoreRanks.IconString(Rank, GameMode);

			// The score view has to be in the list first, so DrillDown can target its star
			// container and each star from IconString is added inside it, one per entry.
			list.Add(this, score);
			list.DrillDown(score.starContainer);
			foreach(var (icon, scale) in starsList) {
				var star = Block.SpawnUI<BlkBigStar>();
				star.SetIcon(icon, scale);
				list.Add(this, star);
			}

			// Returns to the outer list after the stars.
			list.EscapeUp();

		}
	}
}
