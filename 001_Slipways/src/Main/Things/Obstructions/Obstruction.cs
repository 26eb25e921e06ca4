/*
 * Tracks which models are blocked by which obstructions through a many-to-many relation, and
 * supplies a polygon obstruction that follows its parent. UpdateObstructions asks the world's
 * CollisionIndexer which obstructions collide with a shape and rewrites the model's IsObstructedBy
 * list to match. CheckForObstructionsNow runs the same query without changing any relation.
 * ObstructionEventsPropagator re-raises every Obstructs change as an event on the obstruction's
 * owner. TransientPolygonObstruction rebuilds its world-space polygon whenever its parent moves.
 */
using System.Collections.Generic;
using System.Linq;
using Meve.Extensions;
using Meve.Worlds.Elements;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Relations;
using Slipways.Main.Empires.Indexing;
using Slipways.Main.Indexing;
using Slipways.Main.Things.Obstructions.Views;
using Slipways.Main.Things.Nodes;
using Slipways.General.Maths;
using Slipways.Rendering.Meshes;
using Meve.Worlds;
using Meve.Worlds.Views;
using UnityEngine;
using System;

namespace Slipways.Main.Things.Obstructions {
	
	public static class Obstruction {
		public static class Relations {
			/// <summary>
			/// Both sides are Arity.Many, so one obstruction can block many models and one model
			/// can be blocked by many obstructions; Obstructs and IsObstructedBy are the two
			/// directions of this one pair.
			/// </summary>
			public static readonly RelationPair<IObstruction, Model> Obstructing = new RelationPair<IObstruction, Model>(typeof(Relations), Arity.Many, "Obstructs", Arity.Many, "IsObstructedBy");
			public static readonly Relation<IObstruction, Model> Obstructs = Obstructing.LeftToRight;
			public static readonly Relation<Model, IObstruction> IsObstructedBy = Obstructing.RightToLeft;
		}
		
		public static class Events {
			public static readonly Event<IModel> OwnedObstructionsChangedStatus = new Event<IModel>("OwnedObstructionsChangedStatus");
		}
		
		public static bool IsObstructingAnything(this IObstruction obstruction) {
			return obstruction.RelatedList(Relations.Obstructs).Any();
		}
		
		public static bool IsObstructedByAnything(this IModel model) {
			return model.RelatedList(Relations.IsObstructedBy).Any();
		}
		
		public static void ClearObstructions(IModel obstructable) {
			obstructable.RelatedList(Relations.IsObstructedBy).Clear();
		}
		
		/// <summary>
		/// Unlike CheckForObstructionsNow, this does not skip obstructions owned by obstructable
		/// itself.
		/// </summary>
		public static void UpdateObstructions(IModel obstructable, CollidingShape shape, Func<IObstruction, bool> obstructsFn = null) {
			CollisionIndexer collisionIndexer = obstructable.World.Only<CollisionIndexer>();
			
			var obstructedBy = obstructable.RelatedList(Relations.IsObstructedBy);
			
			var foundObstructions = collisionIndexer
				.FindCollidingObstructions(shape, obstructsFn)
				.ToSet();
			
			// Iterates over a ToArray snapshot because the loop removes entries from the live
			// relation list it reads.
			foreach (var obstruction in obstructedBy.ToArray()) {
				if (foundObstructions.Contains(obstruction)) continue;
				obstructedBy.Remove(obstruction);
			}
			
			obstructedBy.AddRange(foundObstructions);
		}
		
		/// <summary>
		/// This is a lazy iterator: the collision query runs only when the result is enumerated,
		/// and no relation is recorded.
		/// </summary>
		public static IEnumerable<IObstruction> CheckForObstructionsNow(
			World world, IModel obstructable, CollidingShape shape, Func<IObstruction, bool> obstructsFn = null
		) {
			foreach (var obstruction in world
				.Only<CollisionIndexer>()
				.FindCollidingObstructions(shape, obstructsFn)
			) {
				if (obstruction.Owner == obstructable) continue;
				yield return obstruction;
			}
		}
		
	}
	
	[Transient]
	public class ObstructionEventsPropagator : Model {
		protected override void OnInitialize() {
			World.EventSystem
				.ListenTo<RelationEventData>(EventSelector.AllThings(), Obstruction.Relations.Obstructs.Events.Changed, this, PropagateChange, 0);
		}
		
		private void PropagateChange(RelationEventData evt) {
			// The cast holds because Obstructs is typed with IObstruction on its left side.
			var owner = ((IObstruction) evt.from).Owner;
			owner.Trigger(Obstruction.Events.OwnedObstructionsChangedStatus, owner);
		}
	}
	
	[Transient]
	public class TransientLinearObstruction : LinearObstruction {
		public TransientLinearObstruction(Vector2 start, Vector2 end) : base(start, end) {}
	}
	
	[Transient]
	public class TransientPolygonObstruction : Element<IPositionedModel>, IObstruction {
		private Vector2[] _objectSpaceVertices;
		private bool       _spawnView;
		
		public IReadOnlyList<Vector2> Vertices => _objectSpaceVertices;
		
		public TransientPolygonObstruction(IEnumerable<Vector2> vertices, bool spawnView = false) {
			_objectSpaceVertices = vertices.ToArray();
			_spawnView = spawnView;
		}
		
		/// <summary>
		/// Cast needs every element to be a boxed Vector2; any other element makes ToArray throw
		/// InvalidCastException.
		/// </summary>
		public TransientPolygonObstruction(IList<object> pythonVertices, bool spawnView = false) {
			_objectSpaceVertices = pythonVertices.Cast<Vector2>().ToArray();
			_spawnView = spawnView;
		}
		
		protected override void OnInitialize() {
			RecreateShape(true);
			// Builds the shape before listening, and with initial true it raises no ShapeChanged;
			// each later rebuild on a parent move does raise it.
			ParentModel.ListenTo<IPositionedModel>(Positioned.Events.Moved, RecreateShape, this);
		}
		
		protected override void OnFullyInitialized() {
			if (_spawnView) Services.Get<ViewSystem>().SpawnView<VPolygonObstruction>(this, false);
		}
		
		private void RecreateShape() => RecreateShape(false);
		
		private void RecreateShape(bool initial) {
			Shape = new CollidingPolygon(TransformAllToWorldSpace(_objectSpaceVertices));
			if (!initial) {
				Trigger(CollidingShape.Events.ShapeChanged, (IObstruction) this);
			}
		}
		
		public IModel Owner => ParentModel;
		
		public CollidingShape Shape { get; private set; }
		
		public bool ObstructsConnections(int channel) => true;
		
		public bool ObstructsObjects() => true;
		
		/// <summary>
		/// Returns the offset that moves a circle of this radius at objectCenter out of the
		/// polygon, worked out from where the circle crosses the polygon edges.
		/// </summary>
		public Vector2 SeparationVector(Vector2 objectCenter, float radius) {
			List<Vector2> intersections = new List<Vector2>();
			
			var collidingPolygon = (CollidingPolygon) Shape;
			
			for (int i = 0; i < _objectSpaceVertices.Length; i++) {
				
				var a = collidingPolygon.Vertices[i];
				// The modulo closes the loop from the last vertex to the first; the object-space
				// array gives the count because both vertex arrays have the same length.
				var b = collidingPolygon.Vertices[(i + 1) % _objectSpaceVertices.Length];
				
				intersections.AddRange(Intersecting.SegmentCircleIntersectionPoints(a, b, objectCenter, radius));
			}
			
			// With fewer than two crossings, which includes a circle wholly inside or wholly
			// outside the polygon, no push is returned.
			if (intersections.Count < 2) return Vector2.zero;
			
			// When several edges are crossed, only the two crossings nearest the center define the
			// chord to push away from.
			if (intersections.Count > 2)
				intersections = intersections.OrderBy(p => (p - objectCenter).sqrMagnitude).Take(2).ToList();
				
			var unadjustedSeparation = LinearObstruction.SeparationVector(
				intersections[0], intersections[1],
				objectCenter, radius
			);
			
			
			// The chord-based push ignores the rest of the polygon, so if the circle still
			// collides after it, the distance is refined along the same direction.
			if (Shape.CollidesWith(new CollidingCircle(objectCenter + unadjustedSeparation, radius))) {
				
				// do binary search
				
				Vector2 normDirection = unadjustedSeparation.normalized;
				
				float minDistance = unadjustedSeparation.magnitude;
				float maxDistance = radius * 2;
				
				// Each step halves the interval: with radius 1 and a first push of 0.5, the
				// interval [0.5, 2] narrows to about 0.003 wide after nine steps.
				const int iterations = 9;
				
				for (int i = 0; i < iterations; ++i) {
					var mid = (minDistance + maxDistance) * 0.5f;
					var midVector = normDirection * mid;
					if (Shape.CollidesWith(new CollidingCircle(objectCenter + midVector, radius))) {
						minDistance = mid;
					} else {
						maxDistance = mid;
					}
				}
				
				// maxDistance is the nearest distance found clear, or the untested 2r, and the
				// extra 0.1% keeps the circle just outside contact.
				return normDirection * maxDistance * 1.001f;
			}
			
			return unadjustedSeparation;
		}
		
		public IEnumerable<Vector2> TransformAllToWorldSpace(IEnumerable<Vector2> objectSpacePoints) {
			var parentPos = (Vector3) ParentModel.Position;
			
			float rotationDeg = 0.0f;
			// Parents that are not IRotatedModel count as unrotated; the Z rotation is applied
			// before translating by the parent position.
			if (ParentModel is IRotatedModel irm) rotationDeg = irm.Rotation;
			
			var rot = Quaternion.Euler(0,0, rotationDeg);
			
			foreach (var objectSpacePoint in objectSpacePoints) {
				yield return rot * (Vector3) objectSpacePoint + parentPos;
			}
		}
		
		public IEnumerable<Vector2> FOWCheckPoints() {
			var collidingPolygon = (CollidingPolygon) Shape;
			// Shape stays null until OnInitialize builds it, so no points are returned before
			// then.
			if (collidingPolygon == null) return Enumerable.Empty<Vector2>();
			return collidingPolygon.Vertices;
		}
	}
}
