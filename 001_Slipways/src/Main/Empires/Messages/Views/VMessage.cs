using Meve.Async;
using DG.Tweening;
using Meve.Utilities;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Extensions.Hovers;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.Audio;
using Slipways.General.Cursors;
using static Slipways.General.G;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Hints;
using Slipways.General.Gamepads.Inputs;
using Slipways.General.Timing;
using Slipways.General.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Main.Empires.Messages.Views
{
	[UsesPrefab("UI/VMessage")]
	public class VMessage : View<Message>, IHoverableView, ICursorOnHover, ISupportsPad
	{
		public TMP_Text messageText;
		public Image iconImage;
		public RectTransform mainTransform, masterContainer;
		public RectTransform textHolder;
		public Image bgImage;
		public Image glowImage;
		public Color normalBG;
		public Color highlightBG;
		public RectTransform glowTransform;

		protected override void OnMount()
		{
			// Hover changes shift the entry right by 10 and tint the background.
			ListenTo<bool>(Hovering.Events.HoverChanged, WhenHovered, this);
			Target.ListenTo<Model>(Model.Events.AfterChanged, ShowMessage, this);

			ShowMessage();
			SetupGamepad();
		}

		protected override Pollable OnDiscard()
		{
			return AnimateOut().WaitFor();
		}

		public float DesiredHeight => mainTransform.rect.height;

		private void ShowMessage()
		{
			// Content can be null when the model changes, so nothing is updated then.
			if (Target.Content == null)
				return;

			messageText.text = Templating.ProcessString(Target.Content.ShortText, null)
				.WithColor(UIColors.Text);
			Services.Get<IconResolver>().SetOnImage(iconImage, Target.Content.Picture, referenceSize: 45f);
		}

		public UIResult Handle(UIEvent evt)
		{
			if (evt is UIEMouseDown me)
			{
				// A left press counts as 0 and a right press as 1; both consume the event. Other
				// buttons are used without a response.
				if (me.IsLeft)
					Target.RespondToClick(0);
				else if (me.IsRight)
					Target.RespondToClick(1);
				return UIResult.Handled;
			}

			return UIResult.Ignored;
		}

		public MouseCursor Cursor => MouseCursor.PointyHand;

		private void WhenHovered(bool hovered)
		{
			if (hovered)
				SoundCue.ButtonHover.Play();
			AnimatePosition(hovered ? 10 : 0);
			DOTween.To(
				() => bgImage.color,
				v => bgImage.color = v,
				hovered ? highlightBG : normalBG,
				.15f
			);
		}

		public void AnimateIn()
		{
			if (!Target.Content.Downgraded)
				SoundCue.MessagePopup.Trigger().PlayDelayed(.05f);

			// Starts 200 left and at zero height, and stays there until the content's delay has
			// passed.
			masterContainer.anchoredPosition = Vector2.left * 200;
			masterContainer.localScale = new Vector3(1, 0, 1);
			Target.Content.Delay.After(() =>
			{
				// The view may be destroyed before the delayed callback runs.
				if (masterContainer == null)
					return;
				// The same id as AnimatePosition, so a hover can kill the entry slide.
				int mainMove = GetHashCode() ^ "pos".GetHashCode();
				masterContainer.DoAnchoredMove(Vector2.zero, .25f)
					.SetEase(Tweening.OutOvershoot(.25f))
					.SetId(mainMove);
				AnimateHeight(1);
				AnimateBlink(800);
			});
		}

		public Tween AnimateOut()
		{
			SoundCue.PopupClosed.Play();
			return AnimateHeight(0);
		}

		public Tween AnimateMove(float newY)
		{
			return mainTransform.DoAnchoredMove(Vector2.up * newY, .2f)
				.SetEase(Ease.InOutCubic);
		}

		public Tween AnimatePosition(float x)
		{
			int mainMove = GetHashCode() ^ "pos".GetHashCode();
			DOTween.Kill(mainMove);
			return masterContainer.DoAnchoredMove(new Vector2(x, 0), .15f)
				.SetEase(Ease.OutCirc)
				.SetId(mainMove);
		}

		public Tween AnimateHeight(float height)
		{
			// The height id is never set on the tween, so this Kill does not stop an earlier
			// height tween.
			int mainMove = GetHashCode() ^ "height".GetHashCode();
			DOTween.Kill(mainMove);
			return masterContainer.DOScale(new Vector3(1, height, 1), .15f)
				.SetEase(Ease.OutCirc);
		}

		public Tween AnimateBlink(float size)
		{
			// Flashes white, then fades to normalBG. The size argument is not used.
			bgImage.color = Color.white;
			return DOTween.To(
				() => bgImage.color,
				v => bgImage.color = v,
				normalBG,
				.3f
			);
		}

		public PadAware PadLogic { get; private set; }

		private void SetupGamepad()
		{
			MessageContent c = Target.Content;
			PadLogic = PadAware.Setup(
				this,
				pa =>
				{
					pa.SupportsHover();
					pa.Transform(textHolder);

					pa.Button(PadBtn.Accept)
						.Hint(c?.WhenClicked != null ? "open" : null, HintPriority.Action)
						.Do(() => Target.RespondToClick(0));
					pa.Button(PadBtn.Cancel)
						.Hint(c?.WhenDismissed != null ? "dismiss" : null, HintPriority.Cancel)
						.Do(() => Target.RespondToClick(1));
				}
			);
		}
	}
}
