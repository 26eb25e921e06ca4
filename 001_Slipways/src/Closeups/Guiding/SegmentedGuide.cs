/*
 * Runs a chain of guides one after another, with the first array element as the current one. Each
 * Update takes the current guide's output. Once its goal value enters the blend zone, the next
 * guide also runs with the remaining weight and the two outputs are mixed. At goal 1 the current
 * guide is dropped. The chain reports a goal only from its last guide, so it finishes when that
 * one does.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Slipways.Closeups.Guiding
{
  public class SegmentedGuide : IShipGuide
  {
    public IShipGuide CurrentSegment => _segments.Length == 0 ? null : _segments[0];
    public IShipGuide NextSegment => _segments.Length <= 1 ? null : _segments[1];

    public SegmentedGuide(
      IEnumerable<IShipGuide> segments, float blendingStrength = 1f,
      float thrustLimit = 1f, float oppositionPrevention = 1f)
    {
      _segments = segments.ToArray();
      _currentBlend = 1f;
      _blendStrength = blendingStrength;
      _thrustLimit = thrustLimit;
      _oppositionPrevention = oppositionPrevention;
    }

    public ShipGuidance Update(Rigidbody ship, float weight)
    {
      var current = CurrentSegment;
      var next = NextSegment;

      if (current == null)
      {
        return ShipGuidance.NullGuidance(ship);
      }

      var result = current.Update(ship, weight * _currentBlend);
      // Each guide's thrust is capped by its share of the blend times the thrust limit, unless it
      // sets ignoreLimits.
      result = LimitThrust(result, _currentBlend * _thrustLimit);
      var real = result;

      if (_currentBlend < 1f && next != null)
      {
        ShipGuidance r2 = next.Update(ship, weight * (1f - _currentBlend));
        r2 = LimitThrust(r2, (1f - _currentBlend) * _thrustLimit);
        float dot = Vector3.Dot(r2.idealThrust.normalized, result.idealThrust.normalized);
        // Opposing thrusts (dot -1) give 0, so with full prevention the blend stays entirely on
        // the current guide; aligned thrusts give 1 and the normal blend applies.
        float opposition = Mathf.Lerp(1f, Mathf.Clamp01(1f + dot), _oppositionPrevention);
        float blendStrength = Mathf.Lerp(1f, _currentBlend, opposition);

        Debug.DrawLine(ship.position, ship.position + Vector3.up * blendStrength, Color.blue);

        real = ShipGuidance.Lerp(r2, result, blendStrength);
      }

      // Computed from this step's goal and used on the next step: blend strength 0.4 keeps 1 up to
      // goal 0.6 and gives 0.5 at goal 0.8.
      _currentBlend = Mathf.Clamp01(1f - Mathf.InverseLerp(1f - _blendStrength, 1f, result.goalValue));

      if (result.goalValue >= 1f)
      {
        SwitchToNextSegment();
        _currentBlend = 1f;
      }

      real.goalValue = (next == null) ? result.goalValue : 0f;

      Debug.DrawLine(ship.position, ship.position + real.idealThrust * 0.5f, Color.red);

      return real;
    }

    private void SwitchToNextSegment()
    {
      _segments = _segments.Skip(1).ToArray();
      _currentBlend = 1f;
    }

    private ShipGuidance LimitThrust(ShipGuidance input, float limit)
    {
      if (input.ignoreLimits)
        return input;

      float mag = input.idealThrust.magnitude;
      if (mag > limit)
      {
        input.idealThrust /= mag;
        input.idealThrust *= limit;
      }

      return input;
    }

    private IShipGuide[] _segments;
    private float _blendStrength;
    private float _currentBlend;
    private float _thrustLimit;
    private float _oppositionPrevention;
  }
}
