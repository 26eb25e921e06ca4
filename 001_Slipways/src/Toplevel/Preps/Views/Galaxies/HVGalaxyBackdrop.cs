/*
 * Places a galaxy mesh under an owner view and controls how bright it looks through a per-renderer
 * material property block. Setup reads the material's own _Intensity as a reference, so
 * SetBrightness, AnimateBlink and AnimateDim all take multipliers of that reference and never
 * change the shared material. The backdrop discards itself once its owner has been discarded.
 * GetWorldPlane gives the world-space plane of the galaxy for use by other code.
 */
using System;
using DG.Tweening;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.Main.Empires.Races.Views;
using Slipways.Main.Scripts;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Slipways.Toplevel.Preps.Views.Galaxies;

[UsesPrefab("Preparation/HVGalaxyBackdrop")]
public class HVGalaxyBackdrop : HeadlessView {
  private static readonly int IntensityP = Shader.PropertyToID("_Intensity");
  
	public Transform baseMesh;
	public MeshRenderer meshRenderer;
	public AnimationCurve blinkCurve;
	public Transform galaxyPlane;
	
	private MaterialPropertyBlock _props;
	private float _referenceBrightness;
	private Settings _settings;

	public Settings CurrentSettings => _settings;
	
	public class Settings {
    public IView Owner { get; set; } = null!;
    public Vector3 Position { get; set; } = Vector3.zero;
		public float Size { get; set; } = 1f;
	}
	
	public static HVGalaxyBackdrop Spawn(ViewSystem views, Settings settings) {
		var v = views.SpawnHeadless<HVGalaxyBackdrop>();
		v.Setup(settings);
		return v;
	}

	private void Setup(Settings settings) {
		_settings = settings;
		transform.SetParent(_settings.Owner.transform, false);
		transform.localPosition = _settings.Position;
		// The mesh is scaled to half of Size; the default Size of 1 gives a local scale of 0.5.
		baseMesh.localScale = Vector3.one * (_settings.Size * 0.5f);
		// With a reference of 2, SetBrightness(0.5) writes an intensity of 1.
		_referenceBrightness = meshRenderer.sharedMaterial.GetFloat(IntensityP);
		_props = new MaterialPropertyBlock();
		_settings.Owner.ListenTo(Meve.Worlds.Views.View.Events.AfterViewDiscarded, () => Discard(), this);
	}
	
	public Transform GalaxyPlaneTransform => galaxyPlane;
	
	/// <summary>
	/// The plane's normal is the backdrop's local back direction in world space, and the plane
	/// passes through the galaxy plane's position.
	/// </summary>
	public Plane GetWorldPlane() {
		return new Plane(
			transform.TransformDirection(Vector3.back).normalized,
			galaxyPlane.position
		);
	}

	public void SetBrightness(float brightness) {
		_props.SetFloat(IntensityP, brightness * _referenceBrightness);
		meshRenderer.SetPropertyBlock(_props);
	}
	
	public void AnimateBlink(float strength, float length) {
		// Any running tween with this id is killed first, so a new blink replaces an earlier one.
		DOTween.Kill(this);
		var source = 0f;
		DOTween.To(
			() => source,
			v => {
				source = v;
				// As source goes from 0 to 1, the value blends from reference*source toward
				// strength*reference by the curve's weight; with reference 1, strength 2 and a
				// curve weight of 0.5 at source 0.5, the result is 1.25.
				var val = Mathf.Lerp(_referenceBrightness * source, strength * _referenceBrightness, blinkCurve.Evaluate(source));
				_props.SetFloat(IntensityP, val);
				// On the last step the intensity snaps back to exactly the reference, whatever the
				// curve returns.
				if (source >= 1f) {
					_props.SetFloat(IntensityP, _referenceBrightness);
				}
				meshRenderer.SetPropertyBlock(_props);
			},
			1f, length
		).SetEase(Ease.OutCirc).SetId(this);
	}
	
	public void AnimateDim(float targetValue, float length) {
		meshRenderer.DoPropertyBlock(_props, IntensityP, _referenceBrightness * targetValue, length);
	}
}
