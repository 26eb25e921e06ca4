/*
 * Describes one rip as a parametric curve posEq over [tStart, tEnd], configured by chaining calls
 * for joints, base width and tapers, then committed to the manager, which samples and stores its
 * base points once. Point generation steps t evenly, takes each direction from the neighbouring
 * samples, and passes every point through the manager's noise and then this rip's taper. All
 * configuration must be done before Commit, because the stored points are not regenerated
 * afterwards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Slipways.Main.Things.Rips.N {
    public class RipDefinition {
        /// <summary>
        /// This much t is trimmed from each jointed end, so the sampled rip stops short of the
        /// joint.
        /// </summary>
        private const float JointSize = 0.0075f;

        private RipManager _owner;
        private Func<float, Vector2> _posEq;

        private float _tStart;
        private float _tEnd;

        private int _basePointCount;
        private float _baseWidth = 0.5f;

        private bool _jointAtStart;
        private bool _jointAtEnd;
        private bool _taperAtStart;
        private bool _taperAtEnd;

        public string Name { get; }

        public RipDefinition(RipManager owner, string name, Func<float, Vector2> posEq,
            float tStart, float tEnd, int basePointCount) {
            Name = name;
            _owner = owner;
            _posEq = posEq;
            _tStart = tStart;
            _tEnd = tEnd;
            _basePointCount = basePointCount;
        }

        public RipDefinition AddJoint(RipEnd end) {
            if (end == RipEnd.End) {
                _jointAtEnd = true;
            } else {
                _jointAtStart = true;
            }

            return this;
        }

        public RipDefinition SetBaseWidth(float width) {
            _baseWidth = width;
            return this;
        }

        public RipDefinition TaperStart() {
            _taperAtStart = true;
            return this;
        }

        public RipDefinition TaperEnd() {
            _taperAtEnd = true;
            return this;
        }

        public RipDefinition TaperBothEnds() {
            TaperStart();
            TaperEnd();
            return this;
        }

        public RipDefinition Commit() {
            _owner.IndexRip(this);
            return this;
        }

        public bool HasJointAtStart => _jointAtStart;
        public bool HasJointAtEnd => _jointAtEnd;
        public float AdjustedStart => _tStart + (_jointAtStart ? JointSize : 0);
        public float AdjustedEnd => _tEnd - (_jointAtEnd ? JointSize : 0);

        /// <summary>
        /// Multiplying by the sign of the range makes the test work whether t rises or falls along
        /// the rip. A tolerance of 0.0001 absorbs float drift from repeated stepping.
        /// </summary>
        public bool IsFirst(RipPoint point) =>
            (point.t - AdjustedStart) * Mathf.Sign(AdjustedEnd - AdjustedStart) <= 0.0001f;

        public bool IsLast(RipPoint point) =>
            (AdjustedEnd - point.t) * Mathf.Sign(AdjustedEnd - AdjustedStart) <= 0.0001f;

        public IEnumerable<RipPoint> GenerateBasePoints() => GeneratePoints(AdjustedStart, AdjustedEnd, _basePointCount);

        public IEnumerable<RipPoint> GenerateSubdividedPoints(int densityIncrease) =>
            GeneratePoints(AdjustedStart, AdjustedEnd, _basePointCount * densityIncrease);

        public IEnumerable<RipPoint> GeneratePoints(float tStart, float tEnd, int segmentCount) {
            var t = tStart;
            // segmentCount intervals yield segmentCount + 1 points, with both ends included. For
            // example, 0 to 1 with a count of 4 gives t = 0, 0.25, 0.5, 0.75, 1. A count of zero
            // divides by zero.
            var tStep = (tEnd - tStart) / segmentCount;

            // Sampling one step before the start lets the first point also get a
            // central-difference direction.
            var pos = _posEq(t - tStep);
            var nextPos = _posEq(t);

            for (var i = 0; i <= segmentCount; i++) {
                var prevPos = pos;
                pos = nextPos;
                nextPos = _posEq(t + tStep);

                var direction = (nextPos - prevPos).normalized;
                
                var p = new RipPoint() {
                    position = pos,
                    direction = direction,
                    t = t,
                    width = _baseWidth,
                    depth = 1f,
                    rip = this,
                    index = i
                };
                // Noise is applied first, then the taper scales the noisy point's width and depth.
                p = _owner.AddNoise(p);
                p = ApplyTaper(p);

                yield return p;

                t += tStep;
            }
        }

        public RipPoint ApplyTaper(RipPoint point) {
            // Progress is measured against the untrimmed _tStart/_tEnd, and InverseLerp clamps it
            // to [0,1].
            var progress = Mathf.InverseLerp(_tStart, _tEnd, point.t);
            var multiplier = 1.0f;
            // The start taper covers the first 40% of the range and the end taper the last 40%.
            // The middle 20% is never tapered.
            if (_taperAtStart && progress < 0.4f) {
                multiplier = Mathf.InverseLerp(0.0f, 0.4f, progress);
            } else if (_taperAtEnd && progress >= 0.6f) {
                multiplier = Mathf.InverseLerp(1.0f, 0.6f, progress);
            }

            if (multiplier < 1.0f) {
                // Example: a start taper at progress 0.1 gives multiplier 0.25, whose square root
                // is 0.5. That makes the width factor Lerp(0.1, 1, 0.5) = 0.55 and the depth 0.5.
                // A multiplier of exactly 1 leaves the point untouched.
                multiplier = Mathf.Pow(multiplier, 0.5f);
                var wf = Mathf.Lerp(0.1f, 1f, multiplier);
                point.width *= wf;
                point.depth = multiplier;
            }

            return point;
        }

        /// <summary>
        /// Builds a single point outside the base sampling. Its direction uses a fixed ±0.01 step,
        /// its width is fixed at 0.3, its index is -1, and no taper is applied.
        /// </summary>
        public RipPoint PointAt(float t) {
            var prevPos = _posEq(t - 0.01f);
            var pos = _posEq(t);
            var nextPos = _posEq(t + 0.01f);
            var direction = (nextPos - prevPos).normalized;
            var p = new RipPoint() {
                position = pos,
                direction = direction,
                t = t,
                width = 0.3f,
                depth = 1f,
                rip = this,
                index = -1
            };
            return p = _owner.AddNoise(p);
        }
    }
}
