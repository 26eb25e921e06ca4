/*
 * Plays the lensing animation that removes an asteroid view. Setup must run first: it gives every
 * part a private copy of the part material, records each part's starting position and scale, and
 * spawns a billboarded effect object. StartAnimation then runs four tweens of length totalTime
 * side by side. These shrink the view, scatter and shrink the parts, raise the parts' lighting
 * bias and drive the effect shader. It returns the effect tween.
 */
using System.Collections.Generic;
using UnityEngine;
using Meve.Utilities;
using Meve.Worlds;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Views;
using Meve.Randomizing;
using Meve.Async;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Explosions;
using Slipways.General.UI;
using Slipways.Rendering.Holograms;
using Slipways.Main.Things.Nodes.Views.Chromes;
using Slipways.General.Audio;
using Slipways.Closeups.Scenes.PlanetCloseup.Models;
using Slipways.Main.Things.Structures.Views;
using TMPro;
using Slipways.General.Billboards;
using DG.Tweening;
using Slipways.General.Animations;
using static Slipways.General.G;

namespace Slipways.Main.Things.Structures.Views.Individual.Asteroids {
  public class VCAsteroidAnimLens : ViewComponent {
	private static readonly int StarStrengthP = Shader.PropertyToID("_StarStrength");
	private static readonly int TurnStrengthP = Shader.PropertyToID("_TurnStrength");
	private static readonly int LightingBiasP = Shader.PropertyToID("_LightingBias");
	public Vector4 peakGlow = new Vector4(1.1f, 0.7f, 1.3f);
	public Material slurpMaterial;
	public GameObject vfxPrefab;
	public float totalTime = 0.75f;
	public float turnify = 9f;
	public float starify = 4f;
	public Material asteroidPartMaterial;
	public float asteroidDrift = 1f;
	public float asteroidCrumble = 0.6f;
	private VStructureAsteroid _view;
	private MeshRenderer _planetRenderer;
	private MaterialPropertyBlock _props;
	private List<Part> _parts = new List<Part>();
	private MeshRenderer _vfxRenderer;
	private MaterialPropertyBlock _vfxProps;
	private Material _partMaterial;

	private class Part {
	  public Transform transform;
	  public Vector3 initialPos;
	  public Vector3 initialScale;
	}

	public VCAsteroidAnimLens Setup(VStructureAsteroid view){
	  _view = view;
	  _props = new MaterialPropertyBlock();
	  SetupParts(view);
	  SetupVFX();
	  return this;
	}

	private void SetupParts(VStructureAsteroid view) {
	  // The copy lets _LightingBias change on this asteroid's parts without touching the shared
	  // material asset.
	  _partMaterial = new Material(asteroidPartMaterial);
	  Collector.Collect(_partMaterial, 600);
	  foreach (var partT in view.Parts) {
		partT.GetComponentInChildren<MeshRenderer>().sharedMaterial = _partMaterial;
		_parts.Add(new Part {
		  transform = partT,
		  initialPos = partT.localPosition,
		  initialScale = partT.localScale
		});
	  }
	}

	private void SetupVFX() {
	  var obj = Instantiate(vfxPrefab, transform);
	  var t = obj.transform;
	  var renderer = obj.GetComponent<MeshRenderer>();
	  Services.Get<BillboardingService>().Register(t, ParentView);
	  _vfxRenderer = renderer;
	  _vfxRenderer.sharedMaterial = slurpMaterial;
	  _vfxProps = new MaterialPropertyBlock();
	}

	public Tween StartAnimation() {
	  // A delay of 15% plus a duration of 85% makes the shrink end together with the other tweens,
	  // at totalTime.
	  Tweening.DoScale(_view.transform, 0, totalTime * 0.85f).SetDelay(totalTime * 0.15f).SetEase(Ease.InCubic);
	  float partsT = 0;
	  DOTween.To(() => partsT, v => {
		partsT = v;
		// Drift peaks at partsT 5/6, where the sine is 1, doubling positions with asteroidDrift 1.
		// It ends near 1.95 times. Parts end at 1 - asteroidCrumble of their scale, which is 0.4
		// with the default.
		var driftMul = 1f + Mathf.Sin(partsT * Mathf.PI * 0.6f) * asteroidDrift;
		foreach (var part in _parts) {
		  part.transform.localPosition = part.initialPos * driftMul;
		  part.transform.localScale = part.initialScale * (1f - partsT * asteroidCrumble);
		}
	  }, 1f, totalTime).SetEase(Ease.OutCubic);
	  float transition = 0;
	  DOTween.To(() => transition, v => {
		transition = v;
		// The cube-root curve reaches full peakGlow once v hits 1, halfway through the 0–2 range,
		// and holds it after that. peakGlow's w is 0 from the three-argument constructor.
		var mul = peakGlow * Mathf.Clamp01(Mathf.Pow(v, 0.33f));
		_partMaterial.SetVector(LightingBiasP, mul);
	  }, 2f, totalTime).SetEase(Ease.InCubic);
	  float slurpT = 0;
	  return DOTween.To(() => slurpT, v => {
		slurpT = v;
		// starStrength is a triangle: it rises from 0 at slurpT 0 to 1 at 0.6, then falls to 0 at
		// 2. At slurpT 0.5 it is about 0.83.
		var starStrength = Mathf.Min(Mathf.InverseLerp(0, 0.6f, slurpT), Mathf.InverseLerp(2f, 0.6f, slurpT));
		// Positive only while slurpT is below 1. From 1 to 2 the sine is negative and is clamped
		// to 0.
		var turnStrength = Mathf.Max(0, Mathf.Sin(slurpT * Mathf.PI));
		_vfxProps.SetFloat(StarStrengthP, starStrength * starify);
		_vfxProps.SetFloat(TurnStrengthP, turnStrength * turnify);
		_vfxRenderer.SetPropertyBlock(_vfxProps);
	  }, 2f, totalTime).SetEase(Ease.InCubic);
	}
  }

}
