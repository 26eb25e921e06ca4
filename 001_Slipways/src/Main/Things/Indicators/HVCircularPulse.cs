/*
 * Draws an expanding ring pulse as a headless view. A tween grows a target radius from 0 to
 * MaxRadius, while each frame eases the ring's outer and inner edges toward that target at
 * different rates, so the band widens, then closes and fades. The view discards itself 0.8 seconds
 * after the growth tween ends, which is 1.7 seconds in all with the default 0.9-second Duration.
 */
using DG.Tweening;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.Main.Things.Nodes.Markers;
using Slipways.Rendering.Meshes;
using UnityEngine;

namespace Slipways.Main.Things.Indicators;

[NoPrefab]
public class HVCircularPulse : HeadlessView
{
	public class Settings
	{
		public Vector3 Position { get; set; } = Vector3.zero;
		public float MaxRadius { get; set; } = 1;
		public float Duration { get; set; } = 0.9f;
		public float Lerp { get; set; } = 0.17f;
		public Material Material { get; set; }
		public Transform Parent { get; set; }
	}

	private MeshRenderer _ring;
	private MaterialPropertyBlock _props;

	private Settings _settings;
		
	private float _outerScale;
	private float _innerScale;
	private float _currentRadius;

	public static HVCircularPulse Spawn(ViewSystem views, Settings settings)
	{
		var pulse = views.SpawnHeadless<HVCircularPulse>();
		pulse.Setup(settings);
		return pulse;
	}

	private void Setup(Settings settings)
	{
		_settings = settings;
		if (_settings.Parent)
			transform.SetParent(_settings.Parent, false);
		
		transform.localPosition = _settings.Position;
			
		_ring = CreateRing();
		_props = new MaterialPropertyBlock();

		_outerScale = 0;
		// Starting the inner edge at -25 makes it trail far behind the outer edge, which keeps the
		// band wide and fully opaque at first.
		_innerScale = -25;

		var size = 0f;
		var anim = DOTween
			.To(getter: () => size, setter: v =>
			{
				size = v;
				_currentRadius = _settings.MaxRadius * size;
			}, endValue: 1f, duration: _settings.Duration)
			.SetEase(Ease.OutCubic);
			
		DOTween.Sequence()
			.Append(anim)
			.AppendInterval(0.8f)
			.OnComplete(() => Discard());
	}

	private MeshRenderer CreateRing()
	{
		var mainMesh = MeshGeneration.BorrowMesh("PulseRing", this);
		var ring = MeshGeneration.GenerateRing(mainMesh, 1f, 1f, 0.1f / _settings.MaxRadius, 1f, true);
		var span = MeshGeneration.CreateGameObjectForRendering(ring, _settings.Material, transform);
		// Zero scale hides the ring until the first Update sizes it.
		span.transform.localScale = Vector3.zero;
		return span.GetComponent<MeshRenderer>();
	}
		
	private void Update()
	{
		UpdateRing(_currentRadius);
	}
		
	private void UpdateRing(float targetRadius)
	{
		var rf = _settings.Lerp;
		_outerScale = Mathf.Lerp(_outerScale, targetRadius, rf);
		// The inner edge eases at 30% of the outer rate, so it catches up slowly.
		_innerScale = Mathf.Lerp(_innerScale, targetRadius, rf * 0.3f);
		var outerRadius = Mathf.Max(0, _outerScale);
		var innerRadius = Mathf.Max(0, _innerScale);
		// Fade is full while the edges are 4 or more apart and reaches 0 once they are within 2;
		// for example, a gap of 3 gives 0.5.
		var fade = Mathf.Clamp01((_outerScale - _innerScale) * 0.5f - 1);
		_ring.transform.localScale = outerRadius * Vector3.one;
		// While the inner edge is at or below zero, the shader gets 0 from the clamp; otherwise it
		// gets the inner radius as a fraction of the outer.
		_props.SetFloat("_InnerScale", innerRadius > 0 ? innerRadius / outerRadius : innerRadius);
		_props.SetFloat("_Fade", fade);
		_ring.SetPropertyBlock(_props);
	}
}
