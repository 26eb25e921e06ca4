/*
 * Component placed on each canvas layer object. Setup stretches it over its parent, and on each
 * game state it fades in or out and blocks or passes input through a CanvasGroup.
 */
using DG.Tweening;
using Meve.Utilities;
using Slipways.Main.States;
using Slipways.Main.States.Interactions;
using UnityEngine;

namespace Slipways.General.Canvases {
	public class DVCanvasLayer : MonoBehaviour {
		private Latch<bool> _visible = true;

		public CanvasLayer Layer { get; private set; }
		public InteractionLayer InteractionLayer { get; private set; }

		public RectTransform Transform => _transform;
		private RectTransform _transform;
		private CanvasGroup _group;
		
		public void Setup(CanvasLayer layer) {
			Layer = layer;
			InteractionLayer = CanvasToInteractionLayer(layer);
			_transform = gameObject.AddComponent<RectTransform>();
			_transform.anchorMin = Vector3.zero;
			_transform.anchorMax = Vector3.one;
			_transform.offsetMin = _transform.offsetMax = Vector3.zero;
			
			_transform.localScale = Vector3.one;
			_group = gameObject.AddComponent<CanvasGroup>();
			_group.interactable = true;
			_group.alpha = 1f;
		}

		public void ReactTo(GameState newState) {
			var visible = newState.LayerVisible(Layer);
			// Every layer except HUD maps to no interaction layer, so those layers are
			// interactable whenever visible. HUD also needs the state to enable it.
			var interactable = InteractionLayer == InteractionLayer.None || newState.LayerEnabled(InteractionLayer);
			// The latch gates the fade. Killing any tween with the same id first keeps two fades
			// from competing over the alpha.
			if (_visible.WasNot(visible)) {
				var id = $"CanvasLayer:{Layer}:Hiding";
				DOTween.Kill(id);
				DOTween.To(() => _group.alpha, v => _group.alpha = v, visible ? 1f : 0f, 0.2f).SetId(id);
				_group.blocksRaycasts = visible;
			}
			_group.interactable = interactable && visible;
		}

		private static InteractionLayer CanvasToInteractionLayer(CanvasLayer l) {
			if (l == CanvasLayer.HUD) {
				return InteractionLayer.HUD;
			}

			return InteractionLayer.None;
		}
	}
}
