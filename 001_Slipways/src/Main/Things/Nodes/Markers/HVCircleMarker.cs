/*
 * Draws a ring-shaped disc at a given point and radius and fades it in and out through the
 * shader's _InOut value. Setup builds the renderer and starts the in-animation, so it must run
 * before the view is discarded. OnDiscard plays the out-animation and returns a pollable that
 * waits for it, which holds the discard until the fade ends.
 */
using DG.Tweening;
using Meve.Async;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.Data;
using Slipways.Main.Things.Nodes.Views.Chromes;
using Slipways.Rendering.Meshes;
using System.Linq;
using UnityEngine;

namespace Slipways.Main.Things.Nodes.Markers
{
	[UsesPrefab("Chrome/HVCircleMarker")]
	public class HVCircleMarker : HeadlessView
	{
		private static readonly int InOutP = Shader.PropertyToID("_InOut");

		/// <summary>
		/// Candidate materials; Settings.Material selects one by its key.
		/// </summary>
		public KeyedMaterial[] materials;

		private Settings _settings;
		private MeshRenderer _discRenderer;
		private MaterialPropertyBlock _props;

		public void Setup(Settings settings)
		{
			_settings = settings;
			var mesh = World.Only<Slipways.Rendering.Meshes.CommonMeshes>().NormalizedFullRing;
			// First throws InvalidOperationException when no entry has the requested key.
			var mtl = materials.First(m => m.key == _settings.Material).material;

			_props = new MaterialPropertyBlock();
			_props.SetFloat("_Radius", _settings.Radius);
			// -1 is the hidden starting state; AnimateIn tweens it to 0 (shown) and AnimateOut to
			// 1.
			_props.SetFloat(InOutP, -1f);
			var goDisc = MeshGeneration.CreateGameObjectForRendering(mesh, mtl, transform, 0);
			goDisc.transform.position = _settings.At;
			// The shared normalized ring is sized by scaling it with Radius; the same radius also
			// goes to the shader as _Radius.
			goDisc.transform.localScale = _settings.Radius * Vector3.one;
			_discRenderer = goDisc.GetComponent<MeshRenderer>();
			_discRenderer.SetPropertyBlock(_props);

			AnimateIn();
		}

		protected override Pollable OnDiscard()
		{
			return AnimateOut().WaitFor();
		}

		private Tween AnimateIn()
		{
			return _discRenderer.DoPropertyBlock(_props, InOutP, 0f, _settings.TransitionTime);
		}

		private Tween AnimateOut()
		{
			return _discRenderer.DoPropertyBlock(_props, InOutP, 1f, _settings.TransitionTime);
		}

		public class Settings
		{
			public string Material { get; set; }
			public Vector2 At { get; set; }
			public float Radius { get; set; } = 1f;
			public float TransitionTime { get; set; } = 0.2f;
		}
	}
}
