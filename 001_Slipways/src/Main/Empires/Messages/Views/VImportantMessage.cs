using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Meve.Async;
using Meve.Extensions;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.UI;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.Audio;
using Slipways.General.Canvases;
using Slipways.General.Cursors;
using static Slipways.General.G;
using Slipways.General;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Hints;
using Slipways.General.Gamepads.Inputs;
using Slipways.General.InputMethods;
using Slipways.General.Timing;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.DumbElements;
using Slipways.Main.Empires.Views;
using Slipways.Main.States;
using Slipways.Main.States.Interactions;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Main.Empires.Messages.Views
{
	[UsesPrefab("UI/VImportantMessage")]
	public class VImportantMessage : View<Message>
	{
		private static readonly Dictionary<Messaging.BannerStyle, TimingsAndOffsets> BannerConfigs =
			new()
			{
				[Messaging.BannerStyle.Standard] = new TimingsAndOffsets
				{
					verticalOffset = 80, initialDelay = 0.3f, lingerTime = 2.1f
				},
				[Messaging.BannerStyle.Big] = new TimingsAndOffsets
				{
					verticalOffset = 145, initialDelay = 0.6f, lingerTime = 2.4f
				}
			};

		public CanvasGroup cGroup;
		public RectTransform positioningTransform;
		public BlkHVAnimButton button;
		public Image glowMask;
		public RectTransform contents;
		public RectTransform buttonHolder;
		public Image[] bars;
		public Image[] glowingImages;

		public Material glowMaterial;
		public AnimationCurve horizontalScaleIn, verticalScaleIn, glowCurve;

		private Material _glowMaterial;
		private float _delay;
		private bool _dismissed;
		private PadNavGroup _png;
		private HVModalBlocker _gamepadOnlyBlocker;

		public override Transform DetermineHost() =>
			Services.Get<CanvasService>().Layer(CanvasLayer.HUD);

		protected override void OnMount()
		{
			SetupPositionAndDelay();
			SetupContents();
			StartCoroutine(CoAnimateInAndDie());

			World.Only<Messaging>().ListenTo<Model>(
				Messaging.Events.BannersDismissed,
				WhenDismissed,
				this
			);
			World.EventSystem.ListenTo<Model>(
				EventSelector.AllThings(),
				GameState.Events.UIDismissed,
				this,
				() => WhenDismissed(),
				0
			);
		}

		private void SetupPositionAndDelay()
		{
			UIPositioning uiPos = new UIPositioning
			{
				Anchor = Vector2.one * .5f,
				Pivot = Vector2.one * .5f
			};
			_delay = 0;

			// Line up under whichever queued banner finishes last. If there is no banner, stay at
			// the screen centre with no extra delay.
			UIMBanner uMsg = World.All<UIMBanner>().MaxByOrDefault(b => b.Banner.Delay + b.QueueingDelay);
			VBanner banner = uMsg?.View<VBanner>();
			if (banner != null)
			{
				uiPos = UIPositioning.From(banner.transform as RectTransform);
				// Throws if a banner style has no entry in BannerConfigs.
				TimingsAndOffsets timing = BannerConfigs[banner.Target.Banner.Style];
				uiPos.Offset += Vector2.down * timing.verticalOffset;
				// The wait covers the banner's queueing delay, the banner's own delay and the
				// style's initial delay. For a Standard banner with 1s queueing and 0.5s delay,
				// that is 1.8s.
				_delay = uMsg.QueueingDelay + uMsg.Banner.Delay + timing.initialDelay;
			}

			// Each important message already on screen, this one included, shifts the banner down
			// by 55 and adds 0.2s of delay. With three on screen, offset is 2: 110 down and 0.4s
			// later. With only this one, offset is 0.
			int offset = World.All<Message>()
				.Select(m => m.View<VImportantMessage>())
				.NotNull()
				.Count() - 1;
			uiPos.Offset += Vector2.down * 55 * offset;

			_delay += .2f * offset;
			uiPos.ApplyTo(positioningTransform);
		}

		private void SetupContents()
		{
			ViewSystem.BindHeadless(button, true);

			button.SetLayer(InteractionLayer.HUD);
			button.SetText("MainText", Target.Content.ShortText);
			Sprite icon = Services.Get<IconResolver>().Resolve(Target.Content.Picture);
			button.SetImage("Icon", icon, size: Vector2.one * 45);

			button.SetCursor(MouseCursor.PointyHand);
			button.OnClick(WhenClicked);
			button.OnRightClick(WhenRightClicked);

			// Each view gets its own material copy so tweening "_Bias" affects only this message's
			// images. The copy is handed to G.Collector on discard.
			_glowMaterial = new Material(glowMaterial);
			foreach (Image glowingImage in glowingImages)
				glowingImage.material = _glowMaterial;
		}

		protected override Pollable OnDiscard()
		{
			// The gamepad blocker exists only when the input method was Gamepad, hence the null
			// check.
			_gamepadOnlyBlocker?.Discard(false);
			G.Collector.Collect(_glowMaterial);
			return AnimateOut().WaitFor();
		}

		private void WhenClicked()
		{
			Target.RespondToClick(0);
		}

		private void WhenRightClicked()
		{
			// The _dismissed guard makes right-click and dismissal events act once. A second call
			// would downgrade and discard twice.
			if (_dismissed)
				return;
			_dismissed = true;

			// Stops the intro coroutine so it cannot re-enable contents or rebuild gamepad
			// handling after the downgrade starts.
			StopAllCoroutines();
			AnimateDowngrade();

			Discard(false);
		}

		private void WhenDismissed()
		{
			if (_dismissed)
				return;
			_dismissed = true;

			// Kill completes this view's tweens so bars and fade reach their end values before the
			// downgrade.
			DOTween.Kill(this, true);
			// The short wait lets other reactions to the same dismissal run first. Each check
			// below skips the downgrade if the view, message or content has already gone or
			// already been downgraded.
			0.03f.After(() =>
			{
				if (ViewState >= ViewState.Discarding)
					return;
				if (Target.WasDiscarded)
					return;
				if (Target.Content.Downgraded)
					return;

				StopAllCoroutines();
				AnimateDowngrade();
				Discard(false);
			});
		}

		private IEnumerator CoAnimateInAndDie()
		{
			// During the delay, gamepad navigation is set up empty so no button acts before the
			// banner is visible.
			SetupGamepad(false);
			contents.gameObject.SetActive(false);

			yield return new WaitForSeconds(_delay);

			contents.gameObject.SetActive(true);

			float multiplier = 1;
			foreach (Image bar in bars)
			{
				RectTransform barRT = (RectTransform)bar.transform;
				// Bars start 2000 units off-screen, alternating right and left, and slide in to x
				// = 0.
				barRT.anchoredPosition += Vector2.right * 2000 * multiplier;
				barRT.DoAnchoredMove(new Vector2(0, barRT.anchoredPosition.y), .3f).SetEase(Ease.OutCubic);
				multiplier = -multiplier;
			}

			buttonHolder.anchoredPosition = Vector3.down * 8;
			float scaleTrans = 0;
			// Scale starts at curve value 0 so the first frame never shows the full-size button.
			ApplyInScale(0);
			DOTween.To(
				() => scaleTrans,
				v =>
				{
					scaleTrans = v;
					ApplyInScale(scaleTrans);
				},
				1,
				.3f
			);
			buttonHolder.DoAnchoredMove(Vector3.zero, .3f).SetEase(Tweening.OutOvershoot(.2f));
			glowMask.DoAlpha(0, .3f).SetDelay(.1f).SetEase(Ease.InCubic);
			glowMask.DoScale(.6f, .35f).SetDelay(.2f);

			_glowMaterial.DOVector(Vector4.zero, "_Bias", .4f).SetDelay(.05f).SetEase(Ease.OutCubic);

			HVPostprocessedGlow.Spawn(ViewSystem, new HVPostprocessedGlow.Settings
			{
				stickTo = button.GetComponent<RectTransform>(),
				brightnessCurve = glowCurve,
				time = .3f,
			});

			SetupGamepad(true);

			yield return new WaitForSeconds(.4f);
		}

		private Tween AnimateOut()
		{
			// The text is hidden at once so it does not linger while bars and the group fade.
			button.ElementText("MainText").color = Color.clear;

			_glowMaterial.SetVector("_Bias", Vector3.one * .6f);

			float multiplier = 1;
			foreach (Image bar in bars)
			{
				RectTransform barRT = (RectTransform)bar.transform;
				barRT.DoAnchoredMove(new Vector2(2000 * multiplier, barRT.anchoredPosition.y), .4f).SetEase(Ease.OutSine);
				bar.DoAlpha(0, .35f).SetId(this);
				multiplier = -multiplier;
			}

			cGroup.DoAlpha(0, .2f).SetId(this);

			// Discarding waits 0.35s regardless of the individual tween lengths.
			return Tweening.Noop(.35f);
		}

		private void AnimateDowngrade()
		{
			// Set here too because WhenDismissed can reach this method through its delayed
			// callback.
			_dismissed = true;
			Target.DowngradeToUnimportant(.25f);
			VMessage messageView = Target.View<VMessage>();
			// If the side-list view does not exist yet, the downgrade still happens, just without
			// the shrinking frame.
			if (messageView == null)
				return;

			HVMinifyingFrame.Spawn(ViewSystem, new HVMinifyingFrame.Settings
			{
				source = (RectTransform)button.transform,
				destination = messageView.bgImage.GetComponent<RectTransform>(),
				updateTargetOnTheFly = true,
			});
		}

		private void ApplyInScale(float transition)
		{
			buttonHolder.localScale = new Vector3(
				horizontalScaleIn.Evaluate(transition),
				verticalScaleIn.Evaluate(transition),
				1
			);
		}

		private bool CanBeDowngraded()
		{
			// Dismissing is allowed only while the button is Neutral, so B does nothing mid-press
			// or while highlighted.
			if (button.CurrentState != BlkHVAnimButton.ButtonState.Normal)
				return false;
			return true;
		}

		private void SetupGamepad(bool active)
		{
			if (GameState.Current.InputMethod == InputMethod.Gamepad)
			{
				RectTransform hud = Services.Get<CanvasService>().Layer(CanvasLayer.HUD);
				// With a gamepad, the rest of the HUD is dimmed and blocked so focus stays on this
				// message. Returning false from whenDismissed keeps the blocker from closing on
				// its own.
				_gamepadOnlyBlocker = HVModalBlocker.Spawn(
					ViewSystem,
					hud,
					new HVModalBlocker.Settings
					{
						moveUnder = (RectTransform)transform,
						blockHover = true,
						dimming = .8f,
						owner = this,
						whenDismissed = _ => false
					}
				);
			}

			// Replaces any earlier group, because this method runs twice: inactive, then active.
			_png?.Discard();
			_png = PadNavGroup.Setup(
				this,
				png =>
				{
					if (!active)
						return;
					png.ScanItemsFrom(buttonHolder, "main");

					png.Button(PadBtn.Accept)
						.Hint("open", HintPriority.Action)
						.Do(WhenClicked);

					png.Button(PadBtn.Cancel)
						.Hint(CanBeDowngraded() ? "dismiss" : null, HintPriority.Cancel)
						.Do(() =>
						{
							if (CanBeDowngraded())
								WhenRightClicked();
						});
				}
			);
		}

		private struct TimingsAndOffsets
		{
			public float initialDelay;
			public float lingerTime;
			public float verticalOffset;
		}
	}
}
