/*
 * Describes a joint where several rips meet. It is built by chaining Start and End calls, each
 * recording one end of one rip, and then calling Commit to hand the joint to the manager for
 * indexing. Each leg also flags its rip's end as jointed, which trims that rip's sampled range.
 * Legs should therefore be added before the rip itself is committed. Key points are read lazily
 * from the manager's stored endpoints, so every leg's rip must already be committed before they
 * are enumerated.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Slipways.Main.Things.Rips.N {
    public class JointDefinition {
        public struct Leg {
            public RipDefinition rip;
            public RipEnd whichEnd;
        }

        private RipManager _owner;
        private List<Leg> _legs = new List<Leg>();

        public JointDefinition(RipManager owner) {
            _owner = owner;
        }

        public JointDefinition Start(RipDefinition rip) => AddLeg(rip, RipEnd.Start);
        public JointDefinition End(RipDefinition rip) => AddLeg(rip, RipEnd.End);

        private JointDefinition AddLeg(RipDefinition rip, RipEnd end) {
            // The flag shortens the rip's adjusted range by JointSize, but only points generated
            // after this call see it.
            rip.AddJoint(end);
            _legs.Add(new Leg() { rip = rip, whichEnd = end });
            return this;
        }

        public JointDefinition Commit() {
            _owner.IndexJoint(this);
            return this;
        }

        public IEnumerable<RipPoint> GetKeyPoints() {
            var legIndex = 0;
            foreach (var leg in _legs) {
                var legPoint = _owner.Endpoint(leg.rip, leg.whichEnd);
                var keyPoint = new RipPoint() {
                    position = legPoint.position,
                    direction = legPoint.direction,
                    index = legIndex++,
                    joint = this,
                    t = legPoint.t,
                    depth = legPoint.depth,
                    width = leg.whichEnd == RipEnd.Start ? -legPoint.width : legPoint.width
                };
                yield return keyPoint;
            }
        }

        /// <summary>
        /// With no legs this divides by a zero count.
        /// </summary>
        public Vector2 Center => GetKeyPoints().Aggregate(Vector2.zero, (p, rp) => p + rp.position) / _legs.Count;

        public float Radius {
            get {
                var center = Center;
                // The radius is the distance to the farthest key point. For example, key points
                // (0,0) and (2,0) give center (1,0) and radius 1. Max throws when there are no
                // legs.
                return Mathf.Sqrt(
                    GetKeyPoints().Select(rp => (rp.position - center).sqrMagnitude).Max()
                );
            }
        }
    }
}
