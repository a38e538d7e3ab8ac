// Stand-in for the Unity engine: plain physics. Bodies of mass 1 under gravity, axis-aligned boxes
// and spheres, and a MeshCollider that acts as a flat one-sided plane (a body rises through it from
// below and is held above it). No friction, no spin.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionY = 4,
        FreezeRotationX = 16,
        FreezeRotationZ = 64,
        FreezeRotation = 112
    }

    public enum CollisionDetectionMode
    {
        Discrete,
        ContinuousDynamic = 2
    }

    public enum ForceMode
    {
        Impulse = 1
    }

    public class Rigidbody : Component
    {
        public Vector3 linearVelocity;
        public bool useGravity = true;
        public bool isKinematic;
        /// <summary>
        /// Only FreezePositionY acts in this stub. The rotation flags change nothing here, while
        /// Unity honours them.
        /// </summary>
        public RigidbodyConstraints constraints;
        /// <summary>
        /// This value is stored only. Stepping never reads it, so fast bodies are not swept as they
        /// are in Unity's continuous modes.
        /// </summary>
        public CollisionDetectionMode collisionDetectionMode;

        // An impulse on a mass of 1 changes the velocity by the force itself.
        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (!isKinematic) linearVelocity += force;
        }

        internal bool frozenY => (constraints & RigidbodyConstraints.FreezePositionY) != 0;

        internal void Move(Vector3 delta)
        {
            if (frozenY) delta.y = 0;
            transform.position += delta;
        }
    }

    public class Collider : Component
    {
        bool isEnabled = true;

        // As in Unity, turning a collider off forgets every IgnoreCollision pair it was part of.
        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (!value) Physics.ignored.RemoveWhere(k => k.Item1 == id || k.Item2 == id);
                isEnabled = value;
            }
        }

        public bool isTrigger;
        public Vector3 center;

        internal Vector3 worldCenter => transform.position + transform.rotation * center;
        internal virtual Shape shape => new Shape { center = worldCenter };

        internal Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t is not null; t = t.parent)
                {
                    Rigidbody rb = t.gameObject.GetComponent<Rigidbody>();
                    if (rb is not null) return rb;
                }
                return null;
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = new Vector3(1, 1, 1);
        internal override Shape shape => new Shape { center = worldCenter, extents = size / 2f };
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        internal override Shape shape => new Shape { center = worldCenter, radius = radius, sphere = true, extents = new Vector3(radius, radius, radius) };
    }

    // The ground: a flat plane at the collider's height, facing up.
    public class MeshCollider : Collider
    {
        internal override Shape shape => new Shape { center = worldCenter, plane = true };
    }

    internal struct Shape
    {
        public Vector3 center;
        public Vector3 extents;
        public float radius;
        public bool sphere;
        public bool plane;
    }

    public struct ContactPoint
    {
        public Vector3 normal;
    }

    public class Collision
    {
        public Collider collider { get; }
        public ContactPoint[] contacts { get; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;

        internal Collision(Collider other, Vector3 normal)
        {
            collider = other;
            contacts = new[] { new ContactPoint { normal = normal } };
        }
    }

    public static class Physics
    {
        const float Gravity = -9.81f;
        const float Skin = 0.01f;
        internal static readonly HashSet<(int, int)> ignored = new HashSet<(int, int)>();
        internal static HashSet<(int, int)> contacts = new HashSet<(int, int)>();

        static (int, int) Key(Collider a, Collider b)
        {
            return a.id < b.id ? (a.id, b.id) : (b.id, a.id);
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore) ignored.Add(Key(collider1, collider2));
            else ignored.Remove(Key(collider1, collider2));
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            var probe = new Shape { center = position, radius = radius, sphere = true, extents = new Vector3(radius, radius, radius) };
            return Colliders().Where(c => Touch(probe, c.shape, out _, out _)).ToArray();
        }

        static IEnumerable<Collider> Colliders()
        {
            return EngineHost.objects.Where(o => o.activeInHierarchy)
                .SelectMany(o => o.components.OfType<Collider>()).Where(c => c.enabled).ToList();
        }

        internal static void Step(float dt)
        {
            foreach (GameObject o in EngineHost.objects.Where(o => o.activeInHierarchy).ToList())
            {
                Rigidbody rb = o.GetComponent<Rigidbody>();
                if (rb is null || rb.isKinematic) continue;
                if (rb.useGravity) rb.linearVelocity.y += Gravity * dt;
                if (rb.frozenY) rb.linearVelocity.y = 0;
                rb.Move(rb.linearVelocity * dt);
            }

            var all = Colliders().Select(c => (c, rb: c.attachedRigidbody)).ToList();
            var touching = new List<(Collider a, Collider b, Vector3 n, float depth, bool trigger)>();
            for (int i = 0; i < all.Count; i++)
            {
                for (int j = i + 1; j < all.Count; j++)
                {
                    var (a, ra) = all[i];
                    var (b, rb) = all[j];
                    if ((ra is null && rb is null) || ra == rb || ignored.Contains(Key(a, b))) continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    bool dynamic = (ra is not null && !ra.isKinematic) || (rb is not null && !rb.isKinematic);
                    if (!trigger && !dynamic) continue;
                    if (Touch(a.shape, b.shape, out Vector3 n, out float depth)) touching.Add((a, b, n, depth, trigger));
                }
            }

            var before = contacts;
            contacts = new HashSet<(int, int)>(touching.Select(t => Key(t.a, t.b)));
            // Only enter and stay messages for triggers and enter messages for collisions are
            // sent. Unlike Unity, this stub sends no OnCollisionStay, OnCollisionExit or
            // OnTriggerExit.
            foreach (var (a, b, n, depth, trigger) in touching)
            {
                bool entered = !before.Contains(Key(a, b));
                if (trigger)
                {
                    if (entered)
                    {
                        EngineHost.Send(a.gameObject, "OnTriggerEnter", b);
                        EngineHost.Send(b.gameObject, "OnTriggerEnter", a);
                    }
                    EngineHost.Send(a.gameObject, "OnTriggerStay", b);
                    EngineHost.Send(b.gameObject, "OnTriggerStay", a);
                    continue;
                }
                if (entered)
                {
                    EngineHost.Send(a.gameObject, "OnCollisionEnter", new Collision(b, n));
                    EngineHost.Send(b.gameObject, "OnCollisionEnter", new Collision(a, -n));
                }
                // What the messages turned off or set to ignore is not pushed.
                if (!ignored.Contains(Key(a, b)) && a.enabled && b.enabled) PushOut(a.attachedRigidbody, b.attachedRigidbody, n, depth);
            }
        }

        // The non-kinematic side moves out of the other and loses its velocity into the surface.
        static void PushOut(Rigidbody ra, Rigidbody rb, Vector3 n, float depth)
        {
            bool moveA = ra is not null && !ra.isKinematic;
            bool moveB = rb is not null && !rb.isKinematic;
            float share = moveA && moveB ? depth / 2f : depth;
            if (moveA) Push(ra, n, share);
            if (moveB) Push(rb, -n, share);
        }

        static void Push(Rigidbody body, Vector3 n, float depth)
        {
            if (depth > 0) body.Move(n * depth);
            float into = Vector3.Dot(body.linearVelocity, n);
            if (into < 0) body.linearVelocity -= n * into;
        }

        // True when the shapes overlap or touch; n points from b towards a.
        static bool Touch(Shape a, Shape b, out Vector3 n, out float depth)
        {
            n = Vector3.up;
            depth = 0;
            if (a.plane && b.plane) return false;
            if (b.plane || a.plane)
            {
                Shape body = b.plane ? a : b;
                float level = (b.plane ? b : a).center.y;
                depth = level - (body.center.y - body.extents.y);
                if (!b.plane) n = -n;
                return body.center.y >= level && depth >= -Skin;
            }
            Vector3 d = a.center - b.center;
            if (a.sphere && b.sphere)
            {
                float dist = d.magnitude;
                depth = a.radius + b.radius - dist;
                if (dist > 0) n = d / dist;
                return depth >= -Skin;
            }
            if (a.sphere || b.sphere)
            {
                Shape s = a.sphere ? a : b;
                Shape box = a.sphere ? b : a;
                var closest = new Vector3(
                    Mathf.Clamp(s.center.x, box.center.x - box.extents.x, box.center.x + box.extents.x),
                    Mathf.Clamp(s.center.y, box.center.y - box.extents.y, box.center.y + box.extents.y),
                    Mathf.Clamp(s.center.z, box.center.z - box.extents.z, box.center.z + box.extents.z));
                Vector3 offset = s.center - closest;
                float dist = offset.magnitude;
                if (dist > 0)
                {
                    depth = s.radius - dist;
                    n = a.sphere ? offset / dist : -offset / dist;
                    return depth >= -Skin;
                }
            }
            // Boxes, and a sphere whose centre is inside a box: the axis of least overlap.
            float best = float.MaxValue;
            for (int axis = 0; axis < 3; axis++)
            {
                float da = axis == 0 ? d.x : axis == 1 ? d.y : d.z;
                float ea = axis == 0 ? a.extents.x + b.extents.x : axis == 1 ? a.extents.y + b.extents.y : a.extents.z + b.extents.z;
                float overlap = ea - Math.Abs(da);
                if (overlap < -Skin) return false;
                if (overlap < best)
                {
                    best = overlap;
                    float sign = da < 0 ? -1f : 1f;
                    n = axis == 0 ? new Vector3(sign, 0, 0) : axis == 1 ? new Vector3(0, sign, 0) : new Vector3(0, 0, sign);
                }
            }
            depth = best;
            return true;
        }
    }
}
