using DG.Tweening;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Extensions.Hovers;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.InputMethods;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Tooltips;
using Slipways.General.UI.Views;
using Slipways.Main.States;
using Slipways.Main.Tutorials;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.General.UI.BlockLists.Blocks {
	// An icon that can have a tooltip. No other interactive elements.
	public class BlkHVIcon : HeadlessView, ITooltipped, IHoverableView {

		public LayoutElement layoutElement;
		public Image image;
		public RectTransform imageTransform;

		/// <summary>
		/// Null means no tooltip; GenerateTooltip then falls back to an empty tooltip.
		/// </summary>
		public Tooltip? ProvidedTooltip { get; set; }


		public UIResult Handle(UIEvent evt) {
			// Only hovering for the tooltip matters here; every UI event is passed on.
			return UIResult.Ignored;
		}
		public Tooltip GenerateTooltip() => ProvidedTooltip ?? Tooltip.Empty;
	}

	public class BIcon : IUIBlock {

		private string _iconName;
		private BlockOptions _options;

		public BIcon(string iconName, params object[] options) {
			this._iconName = iconName;
			this._options = new BlockOptions(options);
		}

		public void AddTo(HVBlockList list) {
			var blk = list.ViewSystem.SpawnHeadless<BlkHVIcon>((Transform)null, null);

			// Sizes are applied first so the reference icon size can default to the preferred
			// width they set.
			_options.ApplySizes(blk.layoutElement);
			G.IconResolver.SetOnImage(blk.image, _iconName, _options.GetOr("referenceIconSize", blk.layoutElement.preferredWidth));

			// An explicit icon size overrides the image's own size after the icon is set.
			_options.IfSet<Vector2>("iconSize", iconSize => {
				blk.imageTransform.sizeDelta = iconSize;
			});

			_options.IfSet<Tooltip>("tooltip", tt => blk.ProvidedTooltip = tt);


			list.Add(this, blk: blk);
		}
	}



}
