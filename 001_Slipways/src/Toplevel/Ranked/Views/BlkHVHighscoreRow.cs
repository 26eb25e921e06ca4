/*
 * Prefab-backed highscore row whose listed images can be tinted.
 */
using Slipways.General.UI.BlockLists.Blocks;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Toplevel.Ranked.Views {
	[Meve.Worlds.Attributes.UsesPrefab("Ranked/BlkHVHighscoreRow")]
	public class BlkHVHighscoreRow : BlkHVModular {
		public RectTransform buttonContainer;
		public Image[] tinted;
		public Color ownScoreTint;

		public void ApplyTint(Color color) {
			foreach (var image in tinted) {
				var initial = image.color;
				// The tint's alpha sets how far each image moves toward the tint, 0.3 meaning 30
				// percent, while each image keeps its own alpha.
				Color tinted = Color.Lerp(initial, color, color.a);
				tinted.a = initial.a;
				image.color = tinted;
			}
		}
	}
}
