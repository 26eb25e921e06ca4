/*
 * Headless view that shows a row of link buttons, picked by id from availableButtons and laid out
 * in an HVBlockList. Activating a button passes its id to React, which opens that button's url
 * through IStoreIntegration. With standalonePosition set, the view places itself, fades and slides
 * in, and fades out on discard; without it the ContentSizeFitter is turned off and no animation
 * runs. Spawn is the entry point, because Setup builds everything.
 */
using Meve.Utilities;
using Meve.Worlds.Views;
using UnityEngine;
using UnityEngine.UI;
using Slipways.General.UI.BlockLists;
using System;
using System.Collections.Generic;
using System.Linq;
using Slipways.General.UI;
using Slipways.General.Cursors;
using Slipways.General.Integrations;
using UnityEngine.EventSystems;
using Slipways.General.Animations;
using Meve.Worlds.Services;
using Meve.Worlds.Attributes;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.Canvases;
using DG.Tweening;
using Slipways.General.UI.Tooltips;
using Meve.Worlds;
using Meve.Async;

namespace Slipways.General.Betatesting
{
	[UsesPrefab("UI/HVEngagementButtons")]
	public class HVEngagementButtons : HeadlessView
	{
		public RectTransform mainTransform = default!;
		public RectTransform container = default!;
		public ContentSizeFitter fitter = default!;
		public CanvasGroup canvasGroup = default!;
		public Image background = default!;

		public ButtonData[] availableButtons = default!;

		Settings _settings = default!;
		HVBlockList _list = default!;

		public override Transform DetermineHost()
			=> Services.Get<CanvasService>().Layer(CanvasLayer.Dialogs);

		public static HVEngagementButtons Spawn(ViewSystem views, Settings settings)
		{
			var v = views.SpawnHeadless<HVEngagementButtons>();
			v.Setup(settings);
			return v;
		}

		void Setup(Settings settings)
		{
			_settings = settings;

			// Without a standalone position, the size fitter is disabled and no positioning is
			// applied.
			if (_settings.standalonePosition == null) fitter.enabled = false;
			else _settings.standalonePosition.ApplyTo(mainTransform);

			background.gameObject.SetActive(_settings.showBackground);

			_list = HVBlockList.Spawn(this, container, GenerateBlocks());
			_list.ListenToActivations(React, this);

			AnimateIn();
		}

		protected override Pollable? OnDiscard()
		{
			var tween = AnimateOut()!;
			// A null tween means discard completes immediately, with no pollable to wait on.
			return tween == null ? null : Animations.Tweening.WaitFor(tween);
		}

		IEnumerable<IUIBlock> GenerateBlocks()
		{
			// Opens a centred row, free in width only when flexibleWidth is off; Block.End closes
			// it.
			yield return new BHorizontal("freeWidth", !_settings.flexibleWidth, "alignment", TextAnchor.MiddleCenter);
			foreach (var btnId in _settings.includedButtons)
			{
				// Button order follows includedButtons, and ids with no matching ButtonData are
				// skipped without error.
				var bd = availableButtons.FirstOrDefault(b => b.id == btnId);
				if (bd != null)
					yield return new BEngagementButton(bd, _settings.scale);
			}
			yield return Block.End();
		}

		void React(object action)
		{
			if (action is string id)
			{
				// Activations come only from generated buttons, whose ids all matched an entry, so
				// First finds one.
				var bd = availableButtons.First(b => b.id == id);
				OpenURL(bd.url);
			}
		}

		void OpenURL(string url)
			=> Services.Get<IStoreIntegration>().OpenURL(url);

		void AnimateIn()
		{
			if (_settings.standalonePosition == null) return;

			canvasGroup.alpha = 0;
			canvasGroup.DoAlpha(1, 0.15f);

			// Starts 30 units below its anchor and rises into place over 0.3 s while fading in
			// over 0.15 s.
			mainTransform.anchoredPosition = Vector2.down * 30;
			mainTransform.DoAnchoredMove(Vector2.zero, 0.3f).SetEase(Ease.OutCirc);
		}

		Tween? AnimateOut()
		{
			if (_settings.standalonePosition == null) return null;

			return canvasGroup.DoAlpha(0, 0.1f);
		}

		[Serializable] public class ButtonData
		{
			public string id = default!;
			public string url = default!;
			public string? text;
			public Sprite? image;
			public string? tooltip;
		}

		public class Settings
		{
			public UIPositioning? standalonePosition;
			public List<string> includedButtons = new List<string>() { "steam" };
			public bool showBackground;
			public float scale = 1;
			public bool flexibleWidth;
		}

		class BEngagementButton : IUIBlock
		{
			ButtonData _bd;
			float _scale;

			public BEngagementButton(ButtonData bd, float scale)
			{
				_bd = bd;
				_scale = scale;
			}

			public void AddTo(HVBlockList list)
			{
				var btn = list.ViewSystem.SpawnHeadless<BlkHVAnimButton>(null, "BlkHVEngagementButton");

				// The image is a square of 55 × scale; at a scale of 0.8 that is 44.
				btn.SetImage("MainImage", _bd.image, Vector2.one * 55 * _scale);

				if (!string.IsNullOrEmpty(_bd.text))
					btn.SetText("MainText", _bd.text.WithSize(_scale));
				else
					btn.Hide("MainText");

				// Only buttons that have text get the extra padding.
				if (!string.IsNullOrEmpty(_bd.text))
					btn.SetPadding(new Vector4(0, 12, 0, 8));

				if (_scale != 1)
				{
					// Obtain the padding
					var rOffset = btn.optionalLayoutGroup!.padding;
					var padding = new Vector4(rOffset.top, rOffset.right, rOffset.bottom, rOffset.left);
					btn.SetPadding(padding);

					// Set the target size
					btn.SetSize(null, 70 * _scale);
				}

				// The action value is the button id, which React receives.
				btn.SetAction(list, _bd.id);
				btn.SetCursor(MouseCursor.PointyHand);
				if (!string.IsNullOrEmpty(_bd.tooltip))
					btn.SetTooltip(() => Tooltip.With(_bd.tooltip!));

				list.Add(this, btn);
			}
		}

	}
}
