/*
 * Unity view for ModalUI, hosted on the dialogs canvas layer. It shows the explanation, wires the
 * cancel button and the Escape key to the model's Cancel, and slides the panel in and out. It is
 * shown only while an explanation exists and the input method is mouse and keyboard, and it checks
 * this again each time the input method switches.
 */
using UnityEngine;
using DG.Tweening;
using Meve.Worlds;
using Meve.Worlds.Attributes;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Extensions.Hovers;
using Meve.Worlds.UI.Sources;
using Meve.Worlds.Views;
using Slipways.General;
using Slipways.General.Animations;
using Slipways.General.Canvases;
using Slipways.General.Cursors;
using Slipways.General.InputMethods;
using Slipways.General.UI;
using Slipways.Main.States;
using Slipways.Main.States.Interactions;

namespace Slipways.Main.Things.ModalOps.Views
{
	[UsesPrefab ("UI/VModalUI")]
	public class VModalUI:
		View <ModalUI>, IGlobalKeyHandler, IUIAware, IInteractionLayerMember, IHoverableView, ICursorOnHover
	{
		public RectTransform container;
		public TMPro.TMP_Text text;
		public CanvasGroup canvasGroup;
		public ExposedButton cancelButton;

		public override Transform DetermineHost ()
			=> Services.Get <CanvasService> ().Layer (CanvasLayer.Dialogs);

		protected override void OnMount () {
			// Without a callback the button stays visible but cannot be clicked.
			if (Target.IsCancellable)
				cancelButton.onClick.AddListener (() => Target.Cancel ());
			else
				cancelButton.interactable = false;

			text.text = G.Templating.ProcessString (TextStyle.UIExplanation.Apply (Target.Explanation != null ? (string) Target.Explanation : ""));

			World.Only <UIInputMethodSwitching> ().ListenTo <InputMethod> (UIInputMethodSwitching.Events.InputMethodSwitched, UpdateActive, this);
			UpdateActive ();

			AnimateIn ();
		}

		protected override Meve.Async.Pollable OnDiscard () {
			// Returns null when the view is inactive, so discarding does not wait; otherwise
			// discarding waits for the exit tween.
			return AnimateOut () == null ? null : AnimateOut ().WaitFor ();
		}

		Tween AnimateIn () => Animate (true);
		Tween AnimateOut () => Animate (false);

		Tween Animate (bool entering) {
			if (!gameObject.activeSelf) {
				return null;
			}

			// Stops any running slide tagged with this view without jumping it to its end, so the
			// new animation starts from the current position. The exit target is minus the
			// container height; for example, a 120-unit panel ends at y -120.
			DOTween.Kill (this, complete: false);

			var targetY = entering ? 0 : -container.rect.height;
			var targetAlpha = entering ? 1 : 0;

			canvasGroup.DoAlpha (targetAlpha, 0.2f);

			return container.DoAnchoredMove (new Vector2 (0, targetY), 0.2f).SetEase (Ease.OutCirc).SetId (this);
		}

		public InteractionLayer InteractionLayer => InteractionLayer.Dialogs;
		public MouseCursor Cursor => MouseCursor.DefaultArrow;

		public UIResult Handle (UIEvent evt) {
			if (evt is UIEKeyDown keyDown && keyDown.Key == KeyCode.Escape) {
				// A refused cancel reports the key as Ignored instead of Handled.
				return Target.Cancel () ? UIResult.Handled : UIResult.Ignored;
			}

			return UIResult.Ignored;
		}

		void UpdateActive () {
			if (Target.Explanation == null) {
				gameObject.SetActive (false);
				return;
			}

			gameObject.SetActive (GameState.Current.InputMethod == InputMethod.MouseKeyboard);
			if (gameObject.activeSelf) {
				AnimateIn ();
			}
		}
	}
}
