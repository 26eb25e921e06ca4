/*
 * Draws an animated ray between two scenario selector views and keeps it attached to them every
 * frame. Setup builds a line quad, takes the ray material's colour as a reference and dims it to
 * 60% when the end scenario is not available. The ray starts black, its width grows, and then it
 * fades to the reference colour. Update places the ray at the origin plus an offset, aims it at
 * the end and stretches it by the distance between them. On discard the ray fades back to black,
 * and the discard waits for that tween to finish.
 */
using DG.Tweening;
using Meve.Worlds.Attributes;
using Meve.Async;
using Meve.Utilities;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.Rendering.Meshes;
using UnityEngine;

namespace Slipways.Toplevel.Preps.Views.Galaxies;

[UsesPrefab("Preparation/HVScenarioConnector")]
public class HVScenarioConnector : HeadlessView {
	private static readonly int FadeP = Shader.PropertyToID("_Fade");
	private static readonly int ColorP = Shader.PropertyToID("_Color");
	
	public class Settings {
		public VSelectorScenario origin = null!;
		public VSelectorScenario end = null!;
	}
	
	public Material rayMaterial = null!;
	public float rayWidth = 0.1f;
	public Vector3 offset = Vector3.up * 0.3f;

	private Settings _settings = null!;
	private Transform _rayTransform = null!;
	private MeshRenderer _rayRenderer = null!;
	private float _rayScale;
	private MaterialPropertyBlock _props = null!;
	private Color _referenceColor;
	
	public static HVScenarioConnector Spawn(ViewSystem views, Settings settings) {
		var v = views.SpawnHeadless<HVScenarioConnector>();
		v.Setup(settings);
		return v;
	}
	
	public void Setup(Settings settings) {
		_settings = settings;
		
		(_rayTransform, _rayRenderer) = SetupRay(rayWidth, rayMaterial);
		_referenceColor = rayMaterial.GetColor(ColorP);
		if (!_settings.end.Scenario.Available) {
			// For a reference of (1, 1, 1, 1) the result is (0.6, 0.6, 0.6, 0.6), so alpha is
			// scaled as well.
			_referenceColor *= 0.6f;
		}
		_props = new MaterialPropertyBlock();
		// Starting from black keeps the ray invisible until the colour fade begins.
		_props.SetColor(ColorP, Color.black);
		_rayRenderer.SetPropertyBlock(_props);
		AnimateIn();
	}

	private (Transform, MeshRenderer) SetupRay(float rayWidth, Material material) {
		var mesh = MeshGeneration.GenerateLineQuad(
			MeshGeneration.BorrowMesh("Ray", this), rayWidth, 1, true);
		var rayHost = MeshGeneration.CreateGameObjectForRendering(mesh, material, transform, 0).transform;
		return (rayHost, rayHost.GetComponent<MeshRenderer>());
	}

	protected override Pollable? OnDiscard() {
		// Returning a pollable for the fade-out delays the discard until the ray has faded.
		return AnimateOut().WaitFor();
	}

	private void Update() {
		// Positioning stops once either endpoint has been destroyed.
		if (_settings.origin.WasDestroyed || _settings.end.WasDestroyed) return;
		
		var p1 = _settings.origin.transform.position + offset;
		var p2 = _settings.end.transform.position + offset;

		_rayTransform.position = p1;
		var dir = p2 - p1;
		// When the two ends coincide and the direction is zero, Vector3.right is used instead so
		// the look rotation stays defined.
		_rayTransform.rotation = Quaternions.SafeLook(
			dir != Vector3.zero ? dir : Vector3.right,
			Vector3.back
		);
		// The x scale carries the animated width factor, and the z scale is the distance between
		// the ends.
		_rayTransform.localScale = new Vector3(_rayScale, 1f, dir.magnitude);
	}
	
	private void AnimateIn() {
		DOTween.To(() => _rayScale, v => _rayScale = v, 1f, 0.4f).SetEase(Ease.OutCubic);
		// The colour fade starts after a 0.4 s delay, so it begins once the 0.4 s width tween has
		// run.
		_rayRenderer.DoPropertyBlock(_props, ColorP, _referenceColor, 0.4f, 0).SetDelay(0.4f);
	}
	
	private DG.Tweening.Tween AnimateOut() {
		return _rayRenderer.DoPropertyBlock(_props, ColorP, Color.black, 0.2f, 0);
	}
}
