/*
 * A built slipway that also acts as an obstruction. Its shape is a segment between the two end
 * positions, rebuilt whenever either end fires Moved. It blocks other connections only on its own
 * channel, and that channel is fixed at construction as the higher slipwayChannel of the two
 * nodes' connectivity. Its kind depends on the "everted" custom data that EvertedConnection.Build
 * sets.
 */
using System.Collections.Generic;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Relations;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Connections.Views;
using Slipways.Main.Indexing;
using UnityEngine;
using Slipways.Main.Things.Nodes.Markers;
using Slipways.Main.Things.Obstructions;

namespace Slipways.Main.Things.Connections.Kinds
{
    /// <summary>
    ///     A type of connection between a source and destination node, aka an actual, usable slipway, as opposed to a planned
    /// hypothetical one.
    /// </summary>
    [SpawnsView(typeof(VSlipway))]
    public class Slipway : Connection, IObstruction
    {
        [Saved]
        public int Channel { get; private set; }

        /// <summary>
        /// Reads the tag on every call, so setting "everted" after Build switches the reported
        /// kind.
        /// </summary>
        public override IConnectionKind Kind =>
            CustomData.Has("everted") ? World.Only<ConnectionKinds>().EvertedSlipway : World.Only<ConnectionKinds>().Slipway;

        private Slipway(){}

        public Slipway(INode source, INode destination) : base(source, destination)
        {
            // Computed once and saved, so later changes in connectivity do not alter this
            // slipway's channel.
            Channel = ImpliedChannel(source, destination);
        }

        protected override void OnInitialize()
        {
            // The initial pass sets Shape without firing ShapeChanged; later moves of either end
            // do fire it.
            RecalculateShape(true);
            From.ListenTo(Positioned.Events.Moved, RecalculateShape, this);
            To.ListenTo(Positioned.Events.Moved, RecalculateShape, this);
        }

        void RecalculateShape()
        {
            RecalculateShape(false);
        }

        void RecalculateShape(bool initial)
        {
            Shape = new CollidingSegment(
                From.Position,
                To.Position);
            if (!initial)
                Trigger(CollidingShape.Events.ShapeChanged, this);
        }

        public CollidingShape Shape { get; private set; }

        public bool ObstructsConnections(int otherChannel) => Channel == otherChannel;

        public bool ObstructsObjects() => true;

        /// <summary>
        /// Projects the centre onto the infinite line through both ends and pushes it out along the
        /// perpendicular. Example: a centre 1 unit off the line with radius 3 gives a vector of
        /// length 2.001 pointing away from the line.
        /// </summary>
        public Vector2 SeparationVector(Vector2 objectCenter, float radius)
        {
            var start = From.Position;
            var normDist = (To.Position - start).normalized;
            var dot = Vector2.Dot(objectCenter - start, normDist);
            var closest = start + dot * normDist;
            var dist = (objectCenter - closest).magnitude;
            return (objectCenter - closest) / dist * (radius - dist + 0.001f);
        }

        /// <summary>
        /// Yields points every 0.25 units starting at From, then To itself. Example: a length of 1
        /// yields 0, 0.25, 0.5, 0.75 and the end.
        /// </summary>
        public IEnumerable<Vector2> FOWCheckPoints()
        {
            var from = From.Position;
            var vec = To.Position - From.Position;
            var mag = vec.magnitude;
            var normVec = vec / mag;
            for (float dist = 0; dist < mag; dist += 0.25f)
                yield return from + normVec * dist;
            yield return To.Position;
        }

        IModel IObstruction.Owner => this;

        /// <summary>
        /// A missing node contributes 0; example: channels 0 and 2 give 2.
        /// </summary>
        public static int ImpliedChannel(INode from, INode to) => Mathf.Max(
            from?.GetConnectivity(to).slipwayChannel ?? 0,
            to?.GetConnectivity(from).slipwayChannel ?? 0
        );

        public override IModel MakeMarker(IDictionary<object, object> props) => AddElement(new SlipwayMarker());
    }
}
