/*
 * Draws a ring marker for one sector on the seed map, placed according to that sector's seed.
 * Setup caches the world's seed selection and map models, positions the marker, creates the ring
 * mesh and then listens for map changes. On each change it checks whether this sector is the
 * selected one. The ring's material and scale come from the RingState entry whose key matches
 * "idle" or "selected", and entering "selected" also sends a pulse. The marker scales and moves in
 * after a per-marker delay, and it discards itself before its owner view is discarded.
 */
using System.Linq;
using DG.Tweening;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Meve.Utilities;
using Slipways.General.Animations;
using Slipways.General.GameData.Seeds;
using Slipways.Main.Things.Indicators;
using Slipways.Main.Things.Planets;
using Slipways.Rendering.Meshes;
using UnityEngine;

namespace Slipways.Toplevel.Preps.Views.Galaxies;

[UsesPrefab("Preparation/HVLockedSeed")]
public class HVLockedSeed : HeadlessView {
  public Material pulseMaterial = null!;
  /// <summary>
  /// Entries keyed "idle" and "selected" must exist, because FindState uses First, which throws
  /// when no key matches.
  /// </summary>
  public RingState[] ringStates = null!;
  private MeshRenderer _ringRenderer = null!;
  private Transform _ringT = null!;
  
  public float ringScale = 1f;

  private float _inDelay;
  
  public float zAdjust = -0.08f;
  
  /// <summary>
  /// The latch starts at "idle", so an idle sector causes no change during the first immediate
  /// UpdateState call.
  /// </summary>
  private Latch<string> _state = "idle";

  private UIMSeedMap _map = null!;
  private UIMSeedSelection _selection = null!;
  
  private SectorSpec _sector = null!;
  private Vector2 _normalizedPos;
  
  public void Setup(VSeedMap owner, SectorSpec sector, float inDelay) {
    _sector = sector;
    _inDelay = inDelay;
    _selection = World.Only<UIMSeedSelection>();
    _map = World.Only<UIMSeedMap>();
    
    _normalizedPos = Seeding.SeedToNormalizedPosition(_sector.GameSeed);
    transform.localPosition = BasePos;
    
    var ringMesh = MeshGeneration.CreateGameObjectForRendering(
      World.Only<Slipways.Rendering.Meshes.CommonMeshes>().NormalizedFullRing,
      FindState("idle").material,
      transform,
      0
    );
    // This is the idle size until UpdateState applies a state's sizeMultiplier.
    ringMesh.transform.localScale = Vector3.one * ringScale;
    
    _ringT = ringMesh.transform;
    _ringRenderer = ringMesh.GetComponent<MeshRenderer>();
    // Immediate mode applies the initial state without a tween.
    UpdateState(true);
    
    _map.ListenTo(Meve.Worlds.Models.Model.Events.AfterChanged, () => UpdateState(), this);
    owner.ListenTo(Meve.Worlds.Views.View.Events.BeforeViewDiscarded, () => Discard(), this);
    AnimateIn();
  }

  private void UpdateState(bool immediate = false) {
    // The code acts only when the latch reports a different state from the one it holds; after
    // that, _state.Value is read as the new state.
    if (_state.WasNot(CurrentState())) {
      var newState = FindState(_state.Value);
      _ringRenderer.sharedMaterial = newState.material;
      if (immediate) {
        _ringT.localScale = Vector3.one * (newState.sizeMultiplier * ringScale);
      } else {
        // A change that is not immediate tweens the ring to its new size over 0.12 s.
        _ringT.DoScale(newState.sizeMultiplier * ringScale, 0.12f).SetEase(Ease.OutCirc).SetId(this);
      }
      // The pulse fires only when a sector changes into the selected state, not on every update.
      if (_state.Value == "selected") {
        SendPulse();
      }
    }
  }

  private string CurrentState() {
    if (_selection?.CurrentSector?.Seed == _sector.Seed) {
      return "selected";
    } else {
      return "idle";
    }
  }

  private void SendPulse() {
    HVCircularPulse.Spawn(ViewSystem, new HVCircularPulse.Settings {
      Material = pulseMaterial,
      Parent = transform,
      Duration = 0.4f,
      MaxRadius = 0.7f,
      Lerp = 0.4f
    });
  }

  private void AnimateIn() {
    // The marker starts one unit back and at zero scale; after _inDelay it scales up over 0.1 s
    // and moves to BasePos over 0.2 s.
    transform.localPosition = BasePos + Vector3.back;
    transform.localScale = Vector3.zero;
    transform.DoScale(1f, 0.1f).SetDelay(_inDelay);
    transform.DOLocalMove(BasePos, 0.2f).SetDelay(_inDelay);
  }

  private RingState FindState(string key) {
    return ringStates.First(s => s.key == key);
  }

  /// <summary>
  /// With a normalized position of (0.5, -0.25), a map Size of 10 and the default zAdjust, the
  /// position is (12, -6, -0.08).
  /// </summary>
  private Vector3 BasePos => (Vector3)(_normalizedPos * (_map.Size * 2.4f)) + zAdjust * Vector3.forward;
  
  [System.Serializable]
  public struct RingState {
    public string key;
    public Material material;
    public float sizeMultiplier;
  }
}
