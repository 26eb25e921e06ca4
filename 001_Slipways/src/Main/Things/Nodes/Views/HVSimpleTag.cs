/*
 * A text label on the labels canvas layer that sticks to a view, or to a model's main view, at a
 * fixed offset. Setup resolves the target and hooks its discard events: the text fades out before
 * the target goes and the tag is discarded after it. Setup then binds the tag's position to the
 * target, fills in the text and background, and fades in.
 */
using System;
using DG.Tweening;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.General;
using Slipways.General.Animations;
using Slipways.General.Canvases;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Main.Things.Nodes.Views
{
	[UsesPrefab("UI/HVSimpleTag")]
	public class HVSimpleTag : HeadlessView
	{
		public class Settings
		{
			public IEventSource Target { get; set; }
			public string Text { get; set; }
			public Vector2 Offset { get; set; }
			public float Size { get; set; } = 1;

			/// <summary>
			/// A null Background hides the background image entirely.
			/// </summary>
			public Color? Background { get; set; } = Color.black;
		}

		public TextMeshProUGUI text;
		public Image bg;

		private Settings _settings;

		public static HVSimpleTag Spawn(ViewSystem views, Settings settings)
		{
			var view = views.SpawnHeadless<HVSimpleTag>();
			view.Setup(settings);
			return view;
		}

		public override Transform DetermineHost()
		{
			return Services.Get<CanvasService>().Layer(CanvasLayer.Labels);
		}

		private void Setup(Settings settings)
		{
			_settings = settings;

			IView target;
			// Model targets are followed through their main view. Any other target type throws,
			// naming the type.
			if (_settings.Target is IView view)
			{
				target = view;
			}
			else if (_settings.Target is IModel model)
			{
				target = model.MainView;
			}
			else
			{
				throw new ArgumentException(
					$"Target needs to be a view or model, not {_settings.Target.GetType()}."
				);
			}

			target.ListenTo(View.Events.BeforeViewDiscarded, AnimateOut, this);
			target.ListenTo(View.Events.AfterViewDiscarded, () => Discard(), this);

			var canvasService = Services.Get<CanvasService>();
			canvasService.StickTogether(GetComponent<RectTransform>(),
				target.transform, _settings.Offset);

			UpdateView();
			AnimateIn();
		}

		private void UpdateView()
		{
			// Scales the prefab's font size, so a Size of 1 leaves it unchanged. Setup runs once
			// per tag, so the multiplier applies only once.
			text.fontSize *=  _settings.Size;
			// The text is passed through templating before it is shown.
			text.text = G.Templating.ProcessString(_settings.Text);

			bg.enabled = _settings.Background.HasValue;
			bg.color = _settings.Background ?? Color.black;
		}

		private void AnimateIn()
		{
			text.DoAlpha(1, 0.1f, 0);
		}

		private void AnimateOut()
		{
			// Only the text fades. The background stays until the tag is discarded after the
			// target's own discard.
			text.DoAlpha(0, 0.1f);
		}
	}
}
