/*
 * Draws the expanding pulse for a DiscoveryRing. A ring mesh is placed at the model's position,
 * and each frame its outer scale moves quickly toward the model's CurrentRadius while the inner
 * edge follows more slowly. The gap between the two edges forms the visible band and sets how
 * bright it is.
 */
using System;
using DG.Tweening;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.Rendering.Meshes;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Slipways.Main.Things.Fogs
{
		/// <summary>
		/// Represents a visual pulse ring that expands over time. Used for visualizing a probe discovering fog.
		/// </summary>
		[ViewImplementsModel(typeof(DiscoveryRing))]
		public class VDiscoveryRing : View<DiscoveryRing>
		{
				public float lerp = 0.17f;
				
				public Material ringMaterial;

				private MeshRenderer _ring;
				private MaterialPropertyBlock _props;
				
				private float _outerScale;
				private float _innerScale;
		
				protected override void OnInitialize()
				{
						transform.localPosition = Target!.Position;
						_ring = CreateRing();
						_props = new MaterialPropertyBlock();
						_outerScale = 0f;
						// The inner edge starts 25 units behind the outer edge so a band opens at
						// once. Negative values are clamped to 0 when drawn.
						_innerScale = -25f;
				}

				private MeshRenderer CreateRing()
				{
						var circleRing = MeshGeneration.CreateGameObjectForRendering(
								MeshGeneration.GenerateRing(MeshGeneration.BorrowMesh("PulseRing", this), 1f, 1f, 0.1f / Target.MaxRadius, 1f, true), 
								ringMaterial, transform, 0);
						circleRing.transform.localScale = Vector3.zero;

						return circleRing.GetComponent<MeshRenderer>();
				}
				
				private void Update()
				{
						UpdateRing(Target!.CurrentRadius);
				}

				private void UpdateRing(float targetRadius)
				{
						_outerScale = Mathf.Lerp(_outerScale, targetRadius, lerp);
						// The inner edge closes in at 0.3 times the outer rate, so the band
						// narrows once the radius stops growing.
						_innerScale = Mathf.Lerp(_innerScale, targetRadius, lerp * 0.3f);
						
						var renderOuter = Mathf.Max(0f, _outerScale);
						var renderInner = Mathf.Max(0f, _innerScale);
						
						// A gap of 2 or less gives brightness 0 and a gap of 4 or more gives 1.
						// For example, a gap of 3 gives 0.5.
						var ringBrightness = Mathf.Clamp01((_outerScale - _innerScale) * 0.5f - 1f);

						_ring.transform.localScale = renderOuter * Vector3.one;
						// The inner edge is sent as a fraction of the outer scale. When the inner
						// edge is 0, 0 is sent directly, which avoids dividing by a zero outer
						// scale.
						_props.SetFloat("_InnerScale", renderInner > 0f ? renderInner / renderOuter : renderInner);
						_props.SetFloat("_Fade", ringBrightness);
						_ring.SetPropertyBlock(_props);
				}
		}
}
