/*
 * Shows one queued banner message on the HUD canvas layer: initialization fills in the texts,
 * optionally spawns an alien portrait, gives all grunge images one shared material and hides
 * everything. A coroutine then waits for the queueing delay, when it may raise the in-game music
 * level, and for the banner's own delay, after which it marks the banner shown and starts the
 * entrance animation. Bars, texts, portrait and grunge run parallel DOTween sequences whose hold
 * times all stretch by lingerTime. A final sequence discards the target after 4.25 seconds plus
 * lingerTime, and OnDiscard kills the tweens tagged with this view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Meve.Worlds.Events;
using Meve.Async;
using Meve.Utilities;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using DG.Tweening;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.Video;
using Slipways.General;
using Slipways.General.Animations;
using Slipways.General.Audio;
using Slipways.General.Audio.Highlights;
using Slipways.General.Canvases;
using Slipways.General.UI;
using Slipways.General.UI.Views;
using Slipways.Main.Empires.Races.Views;
using static UnityEngine.Object;
using static Slipways.General.G;

namespace Slipways.Main.Empires.Views {
	public class VBanner : View<UIMBanner> {
		/// <summary>
		/// Extra seconds added to every hold interval and to the grunge duration, so all elements
		/// stay on screen longer together.
		/// </summary>
		public float lingerTime;

		public RectTransform backgroundBar;
		public RectTransform lowerBar;
		public RectTransform eventBar;
		public RectTransform portraitHost;
		public TextMeshProUGUI mainText;
		public TextMeshProUGUI additionalText;
		public TextMeshProUGUI eventText;
		public Image[] grunges;
		public AnimationCurve grungeCurve;

		/// <summary>
		/// Per-view copy of the grunge material, shared by every grunge image so one SetFloat
		/// drives them all; it is destroyed in OnDiscard.
		/// </summary>
		private Material _grungeMaterial;
		private RectTransform _portrait;
		
		/// <summary>
		/// Shader property IDs are cached once so per-frame SetFloat calls avoid string lookups.
		/// </summary>
		public static readonly int FadeP = Shader.PropertyToID("_Fade");
		public static readonly int TransitionP = Shader.PropertyToID("_Transition");
		
		public override Transform DetermineHost() {
			var canvasService = Services.Get<CanvasService>();
			return canvasService.Layer(CanvasLayer.HUD);
		}

		protected override void OnInitialize() {
			var message = Target.Banner;
			
			mainText.text = Templating.ProcessString(message.MainText).Uppercase();
			additionalText.text = (Templating.ProcessString(message.AdditionalText) ?? "").Uppercase();

			if (eventText != null) {
				if (!message.EventText.IsEmpty()) {
					eventText.text = Templating.ProcessString(message.EventText);
				} else {
					// Components in this set stay hidden even when ShowOrHideEverything(true)
					// runs, so a banner without event text never shows the event bar.
					_disabledComponents.UnionWith(new Component[] { eventText, eventBar });
				}
			}

			if (message.Portrait != null && portraitHost != null) {
				var portraitView = HVAlienPortrait.Spawn(ViewSystem, message.Portrait, portraitHost, new HVAlienPortrait.Settings {
					backdropScale = new Vector2(1, .3f)
				});
				_portrait = portraitView.GetComponent<RectTransform>();
			}

			SetupGrunge();
			ShowOrHideEverything(false);
			StartCoroutine(CoWatchDelays());
		}

		private void SetupGrunge() {
			if (grunges.Length == 0) {
				return;
			}
			
			_grungeMaterial = new Material(grunges[0].material);
			foreach (var grunge in grunges) {
				grunge.material = _grungeMaterial;
			}
			// Starts the transition at 0 so the grunge is at its first state before
			// CoAnimateGrunge runs.
			_grungeMaterial.SetFloat(TransitionP, 0);
		}

		protected override Pollable OnDiscard() {
			DOTween.Kill(this);
			if (_grungeMaterial != null) {
				Destroy(_grungeMaterial);
			}

			return null;
		}

		private IEnumerator CoWatchDelays() {
			var musicTransitioned = false;
			while (true) {
				var now = UnityEngine.Time.time;
				// The music change happens only once, after the queueing delay alone, so it can
				// come before the banner itself appears.
				if (Target.Banner.MusicTransition is { } targetLevel) {
					if (!musicTransitioned && now - Target.CreationTime >= Target.QueueingDelay) {
						var music = World.Only<IngameMusic>();
						// The music level is never lowered: a target of 1 while the music is at 2
						// keeps 2.
						targetLevel = Mathf.Max(targetLevel, music.Level);
						if (music.MusicID == "MusicMain") {
							music.TransitionToLevel(targetLevel, null, false, true, true);
						}

						musicTransitioned = true;
					}
				}

				// With Delay 0.5 and QueueingDelay 1, the banner appears 1.5 seconds after the
				// target's creation time.
				if (now - Target.CreationTime >= Target.Banner.Delay + Target.QueueingDelay) {
					Target.MarkShown();
					AnimateIn();
					break;
				}

				yield return null;
			}
		}

		private void ShowOrHideEverything(bool active) {
			var list = new List<Component>() { backgroundBar, lowerBar, eventBar, mainText, additionalText, portraitHost, eventText };
			list.AddRange(grunges);
			foreach (var component in list) {
				if (component == null) continue;
				// A component is shown only when active is true and it was not disabled during
				// initialization; null slots are skipped above.
				var disabled = !active || _disabledComponents.Contains(component);
				component.gameObject.SetActive(!disabled);
			}
		}
		
		private void AnimateIn() {
			ShowOrHideEverything(true);
			
			var message = Target.Banner;
			if (message.Sound != null) {
				SoundRequest.For(message.Sound).Exclude("ui", 0).Play();
			}

			BarScroll(backgroundBar, 1);
			BarScroll(lowerBar, -1);
			if (!Target.Banner.EventText.IsEmpty()) {
				BarScroll(eventBar, 1, .5f);
			}

			if (grunges.Length != 0) {
				StartCoroutine(CoAnimateGrunge());
			}

			if (_portrait != null) {
				_portrait.DoAnchoredMove(Vector2.zero, .5f, Vector2.down * 400).SetEase(Tweening.OutOvershoot()).SetId(this);
				var portraitCanvas = portraitHost.GetComponent<CanvasGroup>();
				portraitCanvas.alpha = 0;
				DOTween.Sequence().SetId(this)
					.AppendInterval(.1f)
					.Append(portraitCanvas.DoAlpha(1, .5f))
					.AppendInterval(1f)
					.Append(portraitCanvas.DoAlpha(0,  .5f));
			}
			
			// This is a line count: "A\nB" gives 2, placing the additional text at y 80, the lower
			// bar at height 55 and the second grunge at y -79.
			var isMultiline = additionalText.text.Count(c => c == '\n') + 1;
			additionalText.rectTransform.anchoredPosition = new Vector2(0f, 30) + new Vector2(0, 25) * isMultiline;
			lowerBar.sizeDelta = new Vector2(lowerBar.sizeDelta.x, 30 * isMultiline - 5);
			if (grunges.Length >= 2) {
				grunges[1].GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -54 - 25 * (isMultiline - 1));
			}

			DOTween.Sequence().SetId(this)
				.Append(mainText.DoScaleIn(.2f, 0).SetEase(Ease.OutCirc))
				.Append(mainText.DoScale( 1.1f, 2.2f));

			DOTween.Sequence().SetId(this)
				.Append(mainText.DoAlpha(1, .2f, 0))
				.AppendInterval( 1.2f + lingerTime)
				.Append(mainText.DoAlpha(0, 1));

			DOTween.Sequence().SetId(this)
				.AppendInterval(.1f)
				.Append(additionalText.DoAnchoredMove(Vector2.zero, .35f).SetEase(Tweening.OutOvershoot(.15f)))
				.AppendInterval(1.65f + lingerTime)
				.Append(additionalText.DoAlpha(0, .3f));
			
			if (eventText != null && eventText.text.Length > 0) {
				eventText.DoAlpha(1, .3f, 0).SetDelay(.1f).SetId(this);
				DOTween.Sequence().SetId(this)
					.AppendInterval(.1f)
					.Append(eventText.DoAnchoredMove(Vector2.zero, .35f, Vector2.down * 30).SetEase(Tweening.OutOvershoot(.15f)))
					.AppendInterval(2.25f + lingerTime)
					.Append(eventText.DoAlpha(0, .5f));
			}
			
			// This sequence has no id, so DOTween.Kill(this) leaves it running; the WasDiscarded
			// check stops a second discard if the target is already gone.
			DOTween.Sequence()
				.AppendInterval(4.25f + lingerTime)
				.AppendCallback(() => {
					if (!Target.WasDiscarded) {
						Target.Discard();
					}
				});
		}

		/// <summary>
		/// curveTime runs from 0 to 1 over the duration; the fade stays 0 until the curve passes
		/// 66% of its highest key, then reaches 1 at that key. With a max of 1, a progress of 0.83
		/// gives a fade of 0.5.
		/// </summary>
		private IEnumerator CoAnimateGrunge() {
			var duration = 2.5f + lingerTime;
			var curveTime = 0f;
			var max = grungeCurve.keys.Max(k => k.value);
			var fadeStart = max * .66f;
			while (curveTime < 1) {
				curveTime += UnityEngine.Time.deltaTime / duration;
				var progress = grungeCurve.Evaluate(curveTime);
				var fade = Mathf.InverseLerp(fadeStart, max, progress);
				_grungeMaterial.SetFloat(TransitionP, progress);
				_grungeMaterial.SetFloat(FadeP, fade);
				yield return null;
			}
		}

		/// <summary>
		/// The bar slides from 1920 units to the right (sign 1) or left (sign -1) to x 0 at its
		/// current y, holds, then fades its image out over 0.7 seconds.
		/// </summary>
		private void BarScroll(RectTransform bar, float sign, float additionalLinger = 0) {
			if (bar == null) {
				return;
			}

			var y = bar.anchoredPosition.y;
			var barBG = bar.GetComponent<Image>();
			barBG.DoAlpha(barBG.color.a, .2f, 0).SetId(this);

			DOTween.Sequence().SetId(this)
				.Append(bar.DoAnchoredMove(new Vector3(0, y), .4f, new Vector2(1920 * sign, y)))
				.AppendInterval(1.6f + additionalLinger + lingerTime)
				.Append(barBG.DoAlpha(0, .7f));
		}

		private HashSet<Component> _disabledComponents = new HashSet<Component>();
	}
}
