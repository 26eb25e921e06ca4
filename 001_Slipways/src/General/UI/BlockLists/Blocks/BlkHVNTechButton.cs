/*
 * BlkHVNTechButton restyles a base button from inspector-configured ButtonState presets chosen by
 * key. ShowState copies one preset's sprites, colours, highlight material, text sprite asset and
 * flags onto the images and texts. In an invented state, the cost text gives way to a checkmark, a
 * cover is shown and the highlight cover is scaled to 92%.
 */
using DG.Tweening;
using Slipways.General.Animations;
using Slipways.General.UI.Views;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.General.UI.BlockLists.Blocks {
	public class BlkHVNTechButton : BlkHVBaseButton {

		/// <summary>
		/// Serializable so that the presets can be edited as an inspector array.
		/// </summary>
		[System.Serializable]
		public class ButtonState {
			public string key;
			public Sprite backgroundSprite;
			public Sprite costFrameSprite;
			public Color bevelColor = Color.black;
			public Color bgColor = Color.white;
			public Color highlightColor;
			public Material highlightMaterial;
			public bool invented;
			public bool hideCost;
			public TMP_SpriteAsset textSprites;
			public Color textColor = Color.white;
			public Color iconColor;
		}

		public ButtonState[] techStates;
		public Image bgImage;
		public Image costFrameImage;
		public Image hlCoverImage;
		public Image bevelImage;
		public Image iconImage;
		public Image inventedCoverImage;
		public RectTransform costFrame;
		public TMP_Text costText;
		public TMP_Text mainText;
		public Image costCheckmark;

		public void ShowState(string key) {
			var state = FindState(key);

			bgImage.sprite = state.backgroundSprite;
			bgImage.color = state.bgColor;
			costFrameImage.sprite = state.costFrameSprite;
			inventedCoverImage?.gameObject.SetActive(state.invented);
			bevelImage.color = state.bevelColor;
			costText.gameObject.SetActive(!state.invented);
			costCheckmark.gameObject.SetActive(state.invented);
			hlCoverImage.color = state.highlightColor;
			hlCoverImage.material = state.highlightMaterial;
			hlCoverImage.GetComponent<RectTransform>().localScale = Vector3.one * (state.invented ? 0.92f : 1f);
			costText.color = state.textColor;
			// The main text and icon share iconColor through a chained assignment. The override
			// below checks the literal key "invented", not the state's invented flag, so a
			// differently named invented preset keeps iconColor.
			mainText.color = iconImage.color = state.iconColor;
			if(key == "invented") {
				mainText.color = Color.black;
			}

			// hideCost hides the whole cost frame, whichever of the cost text or checkmark is
			// active inside it.
			costFrame.gameObject.SetActive(!state.hideCost);
			costText.spriteAsset = state.textSprites;
		}

		/// <summary>
		/// First throws InvalidOperationException when no preset has the key; with duplicate keys,
		/// the earliest one is used.
		/// </summary>
		private ButtonState FindState(string key) => techStates.First(ts => ts.key == key);
	}
}
