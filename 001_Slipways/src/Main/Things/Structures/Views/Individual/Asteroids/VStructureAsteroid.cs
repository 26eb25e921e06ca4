/*
 * Shows an asteroid structure as a cluster of six parts spinning about a seeded axis. On mount it
 * builds the parts and listens for node actions, so the exploit action can set off explosions,
 * debris and ships. Once the model is fully initialized, it also listens for hover changes to
 * preview the exploit's influences. AnimateLensing hands the view over to VCAsteroidAnimLens, and
 * OnDiscard waits on the tween that comes back.
 */
using System.Collections;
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
using Slipways.Main.Things.Nodes.Views;
using Slipways.Main.GameActions;
using System.IO;
using Slipways.General.Maths;
using Slipways.General.GameData;
using Slipways.General.Animations;
using DG.Tweening;
using Meve.Worlds.Events;
using static Slipways.General.G;
using Meve.Worlds.UI.Extensions.Hovers;

namespace Slipways.Main.Things.Structures.Views.Individual.Asteroids {
  public class VStructureAsteroid : View<Structure> {
	public Transform partsHost;
	private Vector3 _rotationAxis;
	private List<Transform> _parts;
	private Tween _waitForTween;
	private static readonly int LightingBiasP = Shader.PropertyToID("_LightingBias");
	public int explosionCount = 4;
	public Gradient explosionColors;
	public float explosionSpeed = 2f;
	public float explosionSize = 0.5f;
	public float explosionDisplacement = 0.1f;
	public float explosionSpread = 2f;
	public float explosionDrag = 0.95f;
	private VNodeInfluences _influencesView;
	public IEnumerable<Transform> Parts => _parts;

	protected override void OnMount() {
	  // The axis and the part layout both come from one RNG seeded by Target.Seed. The same
	  // asteroid therefore looks the same on every mount, as long as the draws keep this order.
	  var rng = new RNG(Target.Seed);
	  _rotationAxis = rng.PointOnUnitSphere();
	  _parts = GenerateMeshes(rng);
	  Target.ListenTo<NodeAction>(NodeAction.Events.ActionExecuted, AnimateExplode, this);
	  // Hover listeners attach only after AfterFullyInitialized. The cast assumes the main view is
	  // a VStructure.
	  Target.ListenTo<Model>(Model.Events.AfterFullyInitialized, () => {
		Target.MainView.ListenTo<bool>(Hovering.Events.HoverChanged, ShowHideInfluence, this);
		((VStructure)Target.MainView).PadLogic.ListenTo<bool>(Hovering.Events.HoverChanged, ShowHideInfluence, this);
	  }, this);
	  AnimateIn();
	}

	protected override Pollable OnDiscard() {
	  // Null when lensing never started; otherwise, Tweening.WaitFor on the lensing tween.
	  if (_waitForTween == null) {
		return null;
	  }
	  return Tweening.WaitFor(_waitForTween);
	}

	private List<Transform> GenerateMeshes(IRNG rng) {
	  var prefab = Resources.Load<GameObject>("Main/Asteroids/AsteroidPart");
	  Vector3 avg = Vector3.zero;
	  float count = 0;
	  var parts = new List<Transform>();
	  for (int i = 0; i < 6; i++) {
		var part = Instantiate(prefab, partsHost, false).transform;
		part.localPosition = Vector3.Scale(rng.PointOnUnitSphere(), new Vector3(1, 1, 0.5f)) * 0.125f;
		part.localRotation = Quaternion.Euler(rng.Float(-20f, 20f), rng.Float(-20f, 20f), rng.Float(-20f, 20f));
		var scaleF = Mathf.Pow(0.8f, i) * 1.15f;
		var scale = new Vector3(
		  rng.Float(0.7f, 1.1f),
		  rng.Float(0.7f, 1.1f),
		  rng.Float(0.5f, 1.1f));
		part.localScale = scale * scaleF;
		parts.Add(part);
		// Positions are averaged with weights from 1.15 down to about 0.38, which sum to about
		// 4.24. Subtracting that average puts the weighted center at partsHost's origin, so the
		// cluster spins about its bulk.
		avg += part.localPosition * scaleF;
		count += scaleF;
	  }
	  avg /= count;
	  foreach (var part in parts) {
		part.localPosition -= avg;
	  }
	  return parts;
	}

	private void Update() {
	  // 50 degrees per second about a world-space axis.
	  partsHost.Rotate(_rotationAxis, Time.deltaTime * 50, Space.World);
	  if (_influencesView != null && World.Only<CommonControls>().PreviewKeyPressed()) {
		ShowHideInfluence(false);
	  }
	}

	private void AnimateExplode(NodeAction action) {
	  if (action.ID != "exploit_asteroid") {
		return;
	  }
	  SoundCue.ActionExploit.Play();
	  for (int i = 0; i < explosionCount; i++) {
		var displacement = UnityEngine.Random.insideUnitSphere * explosionDisplacement;
		var position = transform.position + displacement;
		// Explosion colors spread evenly over the gradient: four explosions sample 0, 1/3, 2/3 and
		// 1. A single explosion uses 0, which avoids dividing by zero.
		var proportion = (explosionCount > 1) ? ((float)i / (explosionCount - 1)) : 0f;
		// The move vector equals explosionSpread times displacement / explosionDisplacement. An
		// explosion at the edge of the displacement sphere travels explosionSpread, while one near
		// the center barely moves.
		HVExplosion.Spawn(
		  ViewSystem,
		  position,
		  explosionColors.Evaluate(proportion),
		  explosionSize,
		  explosionSpeed).Move(explosionSpread * displacement.normalized * displacement.magnitude / explosionDisplacement, explosionDrag);
	  }
	  // Five copies of each of the six parts make 30 debris pieces.
	  DVAsteroidDebris.Create(this, _parts, 5);
	  foreach (var influence in action.Influences) {
		// Each influence with a non-default Type sends a ship from this asteroid to the influenced
		// node.
		if (influence.Type != default) {
		  World.Add<AsteroidShip>(new AsteroidShip(Target, influence.InfluencingNode));
		}
	  }
	}

	private void AnimateIn() {
	  Tweening.DoScaleIn(transform, 0.2f, 0f);
	}

	private void ShowHideInfluence(bool shown) {
	  // The preview is forced off when the level is 0 or above, or while the preview key is held.
	  // Update also hides it when that key is pressed.
	  if (Target.Level >= 0) {
		shown = false;
	  }
	  if (World.Only<CommonControls>().PreviewKeyPressed()) {
		shown = false;
	  }
	  if (shown) {
		// Spawns only when no VNodeInfluences exists on the target. The influences come from a
		// NodeAction built from the exploit_asteroid spec, used here only to read its Influences.
		if (_influencesView == null && Target.View<VNodeInfluences>() == null) {
		  _influencesView = ViewSystem.SpawnView<VNodeInfluences>(Target);
		  var forceAction = new NodeAction(Target, StackedDataDriven<ScriptedActionSpec>.All["exploit_asteroid"]);
		  _influencesView.Show(forceAction.Influences);
		}
	  } else {
		if (_influencesView != null) {
		  _influencesView?.Discard();
		}
	  }
	}

	public Tween AnimateLensing(bool withSound){
	  var parent = Services.Get<ViewSystem>().DefaultViewContainer;
	  transform.SetParent(parent, true);
	  _waitForTween = GetComponent<VCAsteroidAnimLens>().Setup(this).StartAnimation();
	  if (withSound){
		SoundCue.ActionLensifyAsteroid.Play();
	  }
	  return _waitForTween;
	}
  }
}
