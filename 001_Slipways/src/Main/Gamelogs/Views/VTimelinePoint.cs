/*
 * This view shows a timeline point. On mount it sets the main and mini icons, starts the highlight
 * fully transparent, listens for hover to fade the highlight in and out, and registers gamepad
 * hover support. Tooltips are delegated to the model point.
 */
using DG.Tweening;
using Meve.Extensions;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Extensions.Hovers;
using Meve.Worlds.Views;
using Slipways.General;
using Slipways.General.Animations;
using Slipways.General.Gamepads;
using Slipways.General.UI.Tooltips;
using Slipways.Main.States.Interactions;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Main.Gamelogs.Views {
	public class VTimelinePoint : View<TimelinePoint>, IHoverableView, ITooltipped, IInteractionLayerMember, ISupportsPad {
		public Image iconImage;
		public float iconSize;

		public Image miniImage;
		public float miniSize;

		public Image highlight;
		public float highlightAlpha = 1f;

		public InteractionLayer InteractionLayer { get; set; } = InteractionLayer.Dialogs;

		public PadAware PadLogic { get; private set; }

		protected override void OnMount() {
			SetIcon(iconImage, iconSize, Target.MainIcon);
			SetIcon(miniImage, miniSize, Target.MiniIcon);

			if (highlight != null) {
				highlight.color = Target.HighlightColor.WithAlpha(0f);
			}

			ListenTo(Hovering.Events.HoverChanged, WhenHoverChanges);
			
			SetupGamepad();
		}

		/// <summary>
		/// A missing image is skipped, and a missing icon disables the image. The size falls back
		/// to refSize, and any offset is added to the image's current anchored position.
		/// </summary>
		void SetIcon(Image image, float refSize, TimelinePoint.Icon icon) {
			if (image == null) {
				return;
			}

			if (icon == null) {
				image.enabled = false;
				return;
			}

			G.IconResolver.SetOnImage(image, icon.icon, icon.size ?? refSize);
			if (icon.offset.HasValue) {
				var offset = icon.offset.GetValueOrDefault();
				image.GetComponent<RectTransform>().anchoredPosition += offset;
			}
		}

		public UIResult Handle(UIEvent evt) {
			// This returns the default UIResult for every event.
			return default(UIResult);
		}

		void WhenHoverChanges(bool hovered) {
			// Tweens targeted at this view are killed before the new fade starts.
			DOTween.Kill(this);
			var targetAlpha = hovered ? highlightAlpha : 0f;
			// Like OnMount, this skips a missing highlight.
			if (highlight != null) {
				// Fades to highlightAlpha when hovered and to 0 otherwise, over 0.1 seconds.
				highlight.DoAlpha(targetAlpha, 0.1f);
			}
		}

		public Tooltip GenerateTooltip() {
			return Target.GenerateTooltip();
		}

		void SetupGamepad() {
			// This view's own transform is registered for gamepad navigation, with hover support
			// enabled.
			PadLogic = PadAware.Setup(this, pa => {
				pa.Transform(transform, null);
				pa.SupportsHover();
			});
		}
	}
}
