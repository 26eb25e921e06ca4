/*
 * Animates a relay: gate modules sway along their local z around their starting positions, and
 * ring axes spin about their local forward axis at per-ring speeds.
 */
using System.Linq;
using Meve.Randomizing;
using Slipways.Closeups.Gates;
using UnityEngine;

namespace Slipways.Main.Things.Structures.Specific {
  public class DVRelayAnimation : MonoBehaviour {
    public DVGateNexus nexus;
    public float sway = 0.1f;
    public float swaySpeed = 1;
    public float ringRotationSpeed = 45;
    public Transform[] gateModules;
    public Transform[] ringAxes;
    public float[] ringSpeeds;

    private float[] _sineOffsets;
    private Vector3[] _anchors;


    private void Awake() {
      var sine = Randomness.Float(0, 2 * Mathf.PI);
      // One random phase is shared by all modules, and each module is shifted a further quarter
      // cycle, so modules 0 and 2 sway half a cycle apart.
      _sineOffsets = gateModules.Select((m, i) => sine + Mathf.PI / 2 * i).ToArray();
      _anchors = gateModules.Select(m => m.localPosition).ToArray();
    }

    private void Update() {
      for (var i = 0; i < gateModules.Length; i++) {
        var offset = _sineOffsets[i];
        var anchor = _anchors[i];
        // 6.28 approximates 2π, so swaySpeed counts full cycles per second.
        anchor.z += sway * Mathf.Sin(Time.time * 6.28f * swaySpeed + offset);
        gateModules[i].localPosition = anchor;
      }

      for (int i = 0; i < ringAxes.Length; i++) {
        // ringSpeeds needs at least as many entries as ringAxes.
        ringAxes[i].Rotate(Vector3.forward, Time.deltaTime * ringRotationSpeed * ringSpeeds[i], Space.Self);
      }
    }
  }
}
