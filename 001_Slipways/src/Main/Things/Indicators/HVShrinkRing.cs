/*
 * Plays a ring that contracts and thins as it fades, as a headless view that discards itself when
 * the shrink tween completes. A single tween drives size from 1 to 0 and maps it onto radius, band
 * width and fade through the Settings ranges.
 */
using DG.Tweening;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using UnityEngine;
using Slipways.Rendering.Meshes;

namespace Slipways.Main.Things.Indicators;

[NoPrefab]
public class HVShrinkRing : HeadlessView
{
	public class Settings
	{
		public Vector3 Position { get; set; } = Vector3.zero;
		public float MaxRadius { get; set; } = 2f;
		public float MinRadius { get; set; } = 1f;
		public float MaxWidth { get;  set; } = 0.2f;
		public float MinWidth { get;  set; } = 0.05f;
		public float Duration { get;  set; } = 0.9f;
		public float Fade { get;  set; } = 1;
		public Material Material { get; set; }
		public Transform Parent { get; set; }
	}

	private MeshRenderer _ring;
	private MaterialPropertyBlock _props;
	
	private Settings _settings;
	
	public static HVShrinkRing Spawn(ViewSystem views, Settings settings)
	{
		var view = views.SpawnHeadless<HVShrinkRing>();
		view.Setup(settings);
		return view;
	}

	private void Setup(Settings settings)
	{
		_settings = settings;
		if (_settings.Parent)
			transform.SetParent(_settings.Parent, false);
		
		transform.localPosition = _settings.Position;
		
		_ring = CreateRing();
		_props = new MaterialPropertyBlock();
		
		AnimateShrink().OnComplete(() => Discard());
	}
	
	private MeshRenderer CreateRing()
	{
		var mainMesh = MeshGeneration.BorrowMesh("PulseRing", this);
		var ring = MeshGeneration.GenerateRing(mainMesh, 1f, 1f, 0.1f / _settings.MaxRadius, 1f, true);
		var span = MeshGeneration.CreateGameObjectForRendering(ring, _settings.Material, transform);
		// Zero scale keeps the ring invisible until the tween's first update.
		span.transform.localScale = Vector3.zero;
		return span.GetComponent<MeshRenderer>();
	}
	
	private Tween AnimateShrink()
	{
		var size = 1f;
		return DOTween
			.To(getter: () => size, setter: v => {
				size = v;
				// Radius runs from MaxRadius down to MinRadius; at size 0.5 with the defaults it
				// is 1.5.
				_ring.transform.localScale = Vector3.one * Mathf.Lerp(_settings.MinRadius, _settings.MaxRadius, size);
				// The shader's inner scale is one minus the band width, so width 0.2 gives 0.8; at
				// size 0.5 it is 0.875.
				_props.SetFloat("_InnerScale", 1 - Mathf.Lerp(_settings.MinWidth, _settings.MaxWidth, size));
				// The square root keeps the ring bright longer before it fades; size 0.5 gives
				// about 0.71 of Fade.
				_props.SetFloat("_Fade", Mathf.Pow(size, 0.5f) * _settings.Fade);
				_ring.SetPropertyBlock(_props);
			}, endValue: 0f, duration: _settings.Duration)
			.SetEase(Ease.OutSine);
	}
}
