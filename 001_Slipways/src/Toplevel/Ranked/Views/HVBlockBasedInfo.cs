using System.Collections.Generic;
using DG.Tweening;
using Meve.Worlds.Views;
using Slipways.General;
using Slipways.General.Animations;
using Slipways.General.Canvases;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.Paged;
using Slipways.Main.States.Interactions;
using Slipways.Main.Scripts;
using UnityEngine;

namespace Slipways.Toplevel.Ranked.Views {
	/// <summary>
	/// Base for info panels built from a block list; subclasses decide the content and when it is
	/// visible.
	/// </summary>
	public abstract class HVBlockBasedInfo : HeadlessView, IPageView, IInteractionLayerMember {
		public RectTransform mainTransform;
		public RectTransform container;

		public HVBlockList List { get; private set; }
		public CanvasGroup canvasGroup;

		private Meve.Utilities.Latch<bool> _wasVisible;
		protected Settings _settings;


		public override Transform DetermineHost() {
			return Services.Get<CanvasService>().Layer(CanvasLayer.Dialogs);
		}

		public InteractionLayer InteractionLayer => InteractionLayer.Dialogs;

		protected void BaseSetup(Settings settings) {
			_settings = settings;
			_settings.Positioning.ApplyTo(mainTransform);
		}

		protected void Refresh() {
			bool shouldBeVisible = ShouldBeVisible();
			// The latch makes fading happen only when visibility changes; the list is rebuilt on
			// every visible refresh.
			if (_wasVisible.WasNot(shouldBeVisible)) {
				if (shouldBeVisible) {
					AnimateIn();
				} else {
					AnimateOut();
				}
			}

			if (shouldBeVisible) {
				RefreshList();
			}
		}

		protected void RefreshList() {
			List?.Discard();
			List = HVBlockList.Spawn(this, container, GenerateBlocks());
			List.ListenToActivations(React, this);
			WhenRefreshed();
		}

		protected virtual void WhenRefreshed() {
		}

		protected abstract IEnumerable<IUIBlock> GenerateBlocks();
		protected abstract bool ShouldBeVisible();

		public class Settings {
			public UIPositioning Positioning { get; set; }

			public static Settings From(IDictionary<object, object> dict) {
				return ScriptHelpers.FillFieldsFromPythonDict(new Settings(), dict,
					customFills: new() {{
						"positioning", o => UIPositioning.From((IDictionary<object, object>) o)
					}});
			}
		}

		protected virtual void React(object action) {
		}

		/// <summary>
		/// Fades out without blocking the page change, so it reports zero wait time.
		/// </summary>
		public float AnimateClosing(PagingDirection direction) {
			AnimateOut();
			return 0f;
		}

		private Tween AnimateOut() {
			// Any running fade for this view is killed first so fading in and out never run
			// against each other.
			DOTween.Kill(this);
			return canvasGroup.DoAlpha(0f, 0.15f).SetId(this);
		}

		private Tween AnimateIn() {
			DOTween.Kill(this);
			canvasGroup.alpha = 0f;
			return canvasGroup.DoAlpha(1f, 0.15f).SetId(this);
		}
	}
}
