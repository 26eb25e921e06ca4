/*
 * A view for a pad cursor. It builds a ring mesh under its own transform, follows the model's
 * position, and shows or hides mainGob as the pad control becomes active or inactive. When the
 * selection changes, it tweens the ring's depth offset, scale, colour, thickness and spin speed
 * between the unselected and selected parameter sets, and sizes the ring to the selected object's
 * radius. The position, scale and shader tweens carry this view as their ID, so starting a new
 * transition kills them.
 */
using System;
using DG.Tweening;
using DG.Tweening.Core;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Views;
using Slipways.Rendering.Meshes;
using UnityEngine;

namespace Slipways.General.Gamepads.Emulation
{
	[UsesPrefab("Gamepad/VMapCursor")]
	public class VMapCursor : View<IPad3DCursor>
	{
		/// <summary>
		/// Length in seconds of each selection transition.
		/// </summary>
		private const float DURATION = 0.2f;

		public GameObject mainGob;
		
		public Material cursorMaterial;
		
		public CursorParams whenUnselected;
		public CursorParams whenSelected;
		
		public float defaultRadius = 0.5f;
		public float selectedRadius = 1.4f;

		private float _turnSpeed;

		/// <summary>
		/// A single property block is reused for colour and thickness, so per-instance values do
		/// not modify the shared material.
		/// </summary>
		private MaterialPropertyBlock _props;

		private Transform _cursorTransform;
		private MeshRenderer _cursorRenderer;
		
		public static readonly int PColor = Shader.PropertyToID("_Color");
		public static readonly int PThickness = Shader.PropertyToID("_Thickness");

		[Serializable]
		public struct CursorParams
		{
			public float turnSpeed;
			public float thickness;
			[ColorUsage(true, true)]
			public Color color;
			public float pushDown;
		}
		
		protected override void OnMount()
		{
			_props = new MaterialPropertyBlock();
			
			var go = MeshGeneration.CreateGameObjectForRendering(
				World.Only<CommonMeshes>().NormalizedFullRing,
				cursorMaterial,
				transform);
			_cursorTransform = go.transform;
			_cursorRenderer = go.GetComponent<MeshRenderer>();

			Target.ListenTo<IPositionedModel>(Positioned.Events.Moved, WhenMoved, this);
			
			Target.PadAware.ListenTo<Model>(Model.Events.AfterChanged, WhenPAChanged, this);
			// Called once directly so the initial active state and selection are applied without
			// waiting for a change event.
			WhenPAChanged();

			WhenMoved();
			
			// Runs after the calls above, so it kills any tweens they started and applies the
			// unselected look instantly at the default radius.
			SnapTo(null);
		}

		private void Update()
		{
			// Spin rate is in degrees per second, taken from the current parameters or from a
			// running tween.
			_cursorTransform.Rotate(Vector3.forward, Time.deltaTime * _turnSpeed);
		}

		private void WhenPAChanged()
		{
			var now = Target.PadAware.IsActive;
			
			mainGob.SetActive(now);
			
			if (Target.SelectedView != null)
			{
				AnimateToSelection(Target.SelectedView);
			}
			else
			{
				AnimateToSelection(null);
			}
		}

		private void WhenMoved()
		{
			transform.localPosition = Target.Position;
		}
		
		private void SnapTo(IViewWithRadius selectedView)
		{
			DOTween.Kill(this);
			
			var to = selectedView != null ? whenSelected : whenUnselected;
			
			// SnapTo always uses defaultRadius, even when given a selection, whereas
			// AnimateToSelection scales to the selected object.
			_cursorTransform.localScale = Vector3.one * defaultRadius; 
			_cursorTransform.localPosition = Vector3.forward * to.pushDown;
			
			_props.SetVector(PColor, to.color);
			_props.SetFloat(PThickness, to.thickness);

			_cursorRenderer.SetPropertyBlock(_props);
			
			_turnSpeed = to.turnSpeed;
		}

		private void AnimateToSelection(IViewWithRadius selectedView)
		{
			DOTween.Kill(this);

			var to = selectedView != null ? whenSelected : whenUnselected;
			
			var sc = defaultRadius;

			if (selectedView != null)
			{
				// The ring scales with the object; for example, a radius of 0.5 times a
				// selectedRadius of 1.4 gives a scale of 0.7.
				sc = selectedView.ObjectRadius * selectedRadius;
			}
			
			_cursorTransform.DOLocalMove(Vector3.forward * to.pushDown, DURATION)
				.SetEase(Ease.OutCirc)
				.SetId(this);
			
			_cursorTransform.DoScale(sc, DURATION)
				.SetEase(Ease.OutCirc)
				.SetId(this);
			
			// Colour is tweened as a Vector4 through the shared property block.
			_cursorRenderer.DoPropertyBlock(_props, PColor, (Vector4) to.color, DURATION)
				.SetEase(Ease.OutCirc)
				.SetId(this);
			
			_cursorRenderer.DoPropertyBlock(_props, PThickness, to.thickness, DURATION)
				.SetEase(Ease.OutCirc)
				.SetId(this);
			
			DOTween.To(() => _turnSpeed, v => _turnSpeed = v, to.turnSpeed, DURATION);
		}
	}
}
