// Stand-in for the game engine's physics (UnityEngine): colliders hold what is set on them; forces
// change a body's velocity, and each fixed step moves a body by its velocity and turns it by its
// angular velocity (no collisions). Rays hit the live sphere and box colliders (a box as its
// axis-aligned bounds).
namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public class Rigidbody : Component
    {
        private const float mass = 1f;
        private static readonly System.Collections.Generic.List<Rigidbody> s_bodies = new System.Collections.Generic.List<Rigidbody>();
        private Vector3 _angularVelocity;

        internal Rigidbody()
        {
            s_bodies.Add(this);
        }

        /// <summary>One fixed step: the bodies of the scene's active objects move, none collide.</summary>
        internal static void Simulate(float step)
        {
            s_bodies.RemoveAll(b => b.m_destroyed);
            foreach (var body in s_bodies.ToArray())
            {
                var go = body.gameObject;
                if (go == null || go.m_isAsset || !go.activeInHierarchy) continue;
                body.transform.position += body.velocity * step;
                var turn = body._angularVelocity.magnitude * step * Mathf.Rad2Deg;
                if (turn > 0f) body.transform.rotation = Quaternion.AngleAxis(turn, body._angularVelocity) * body.transform.rotation;
            }
        }

        public Vector3 velocity { get; set; }

        /// <summary>The body's pose is its transform's.</summary>
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        private Vector3 Change(Vector3 force, ForceMode mode) => mode switch
        {
            ForceMode.Force => force * (Time.fixedDeltaTime / mass),
            ForceMode.Acceleration => force * Time.fixedDeltaTime,
            ForceMode.Impulse => force * (1f / mass),
            _ => force,
        };

        public void Sleep()
        {
            velocity = Vector3.zero;
            _angularVelocity = Vector3.zero;
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) => velocity += Change(force, mode);
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => _angularVelocity += Change(torque, mode);
        /// <summary>Torque given in the body's own axes.</summary>
        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) =>
            AddTorque(transform.TransformDirection(torque), mode);
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        /// <summary>The collider's centre stands for its shape.</summary>
        public virtual Vector3 ClosestPoint(Vector3 position) => transform.position;
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        /// <summary>The nearest point on or in the sphere (scale ignored).</summary>
        public override Vector3 ClosestPoint(Vector3 position)
        {
            var c = transform.TransformPoint(center);
            var d = position - c;
            return d.magnitude <= radius ? position : c + d.normalized * radius;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class Physics
    {
        /// <summary>Every enabled collider of the live objects on the masked layers that the ray meets
        /// within the distance (unordered, as the engine gives them).</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            var hits = new System.Collections.Generic.List<RaycastHit>();
            foreach (var collider in Object.FindObjectsOfType<Collider>())
            {
                if (!collider.enabled || !collider.gameObject.activeInHierarchy || (layerMask & (1 << collider.gameObject.layer)) == 0) continue;
                var distance = collider switch
                {
                    SphereCollider sphere => SphereDistance(ray, sphere.transform.TransformPoint(sphere.center), sphere.radius),
                    BoxCollider box => BoxDistance(ray, box.transform.TransformPoint(box.center), Vector3.Scale(box.size, box.transform.lossyScale) * 0.5f),
                    _ => null,
                };
                if (distance is float at && at <= maxDistance) hits.Add(new RaycastHit { collider = collider, distance = at });
            }
            return hits.ToArray();
        }

        // The slab test: where the ray enters the box (a ray starting inside meets nothing, as in the engine).
        private static float? BoxDistance(Ray ray, Vector3 center, Vector3 extents)
        {
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            for (var axis = 0; axis < 3; axis++)
            {
                float origin = ray.origin[axis] - center[axis], direction = ray.direction[axis], half = Mathf.Abs(extents[axis]);
                if (direction == 0)
                {
                    if (Mathf.Abs(origin) > half) return null;
                    continue;
                }
                float t1 = (-half - origin) / direction, t2 = (half - origin) / direction;
                enter = Mathf.Max(enter, Mathf.Min(t1, t2));
                exit = Mathf.Min(exit, Mathf.Max(t1, t2));
            }
            return enter <= exit && enter >= 0 ? enter : null;
        }

        private static float? SphereDistance(Ray ray, Vector3 center, float radius)
        {
            var toCenter = center - ray.origin;
            var along = Vector3.Dot(toCenter, ray.direction);
            var offSquared = toCenter.sqrMagnitude - along * along;
            if (offSquared > radius * radius) return null;
            var distance = along - Mathf.Sqrt(radius * radius - offSquared);
            return distance >= 0 ? distance : null;
        }
    }

    /// <summary>Layers by name: the engine's built-in ones, and each other name given the next free user layer.</summary>
    public static class LayerMask
    {
        private static readonly System.Collections.Generic.List<string> s_names = new System.Collections.Generic.List<string>
        {
            "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
        };

        public static int NameToLayer(string layerName)
        {
            lock (s_names)
            {
                var index = s_names.IndexOf(layerName);
                if (index >= 0) return index;
                if (s_names.Count >= 32) return -1;
                s_names.Add(layerName);
                return s_names.Count - 1;
            }
        }
    }
}
