// Stand-in for Unity's 2D physics, plain: a dynamic Rigidbody2D moves by its velocity and gravity x
// gravityScale each fixed step; colliders are boxes (Box/Circle/Polygon by their bounds). When two
// colliders first touch, both get OnCollisionEnter2D (OnTriggerEnter2D for triggers), and a dynamic
// body stops against a non-trigger collider that isn't another dynamic body's. Raycast tests the
// rays against the same boxes. 3D box colliders only report triggers (OnTriggerEnter).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Each fixed step in Simulate moves every simulated body and tests every pair of enabled
    /// colliders. There is no layer collision matrix, so colliders on any layers can touch.
    /// </summary>
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }
    public enum ForceMode2D { Force, Impulse }
    [Flags]
    public enum RigidbodyConstraints2D { FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4 }

    public class Rigidbody2D : Component
    {
        internal Vector2 m_force;
        internal Vector2? m_moveTo;
        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public float gravityScale { get; set; } = 1f;
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public bool simulated { get; set; } = true;
        public bool freezeRotation { get; set; }
        public RigidbodyType2D bodyType { get; set; }
        public RigidbodyConstraints2D constraints { get; set; }
        public bool isKinematic { get => bodyType == RigidbodyType2D.Kinematic; set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        public Vector2 position { get => transform.position; set => transform.position = new Vector3(value.x, value.y, transform.position.z); }
        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (mode == ForceMode2D.Impulse) velocity += force / mass; else m_force += force;
        }
        public void MovePosition(Vector2 p) { m_moveTo = p; }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
        /// <summary>Local size before the transform's scale.</summary>
        internal virtual Vector2 LocalSize => Vector2.one;
        /// <summary>
        /// The box keeps its local width and height whatever the transform's rotation. Unity's
        /// bounds instead grow to enclose a rotated shape.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                Vector3 c = transform.TransformPoint(offset);
                return new Bounds(new Vector3(c.x, c.y, 0), new Vector3(Mathf.Abs(LocalSize.x * s.x), Mathf.Abs(LocalSize.y * s.y), 0));
            }
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        internal override Vector2 LocalSize => size;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
        internal override Vector2 LocalSize => new Vector2(radius * 2, radius * 2);
    }

    public class PolygonCollider2D : Collider2D
    {
        public Vector2[] points { get; set; } = { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) };
        internal override Vector2 LocalSize => new Vector2(points.Max(p => p.x) - points.Min(p => p.x), points.Max(p => p.y) - points.Min(p => p.y));
    }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Vector2 relativeVelocity { get; internal set; }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class Physics2D
    {
        const float Contact = 0.02f;
        static readonly HashSet<(Collider2D, Collider2D)> s_ignored = new HashSet<(Collider2D, Collider2D)>();
        static HashSet<(Collider2D, Collider2D)> s_touching = new HashSet<(Collider2D, Collider2D)>();

        public static Vector2 gravity { get; set; } = new Vector2(0, -9.81f);

        public static void IgnoreCollision(Collider2D a, Collider2D b, bool ignore = true)
        {
            if (a == null || b == null) throw new ArgumentNullException(a == null ? "collider1" : "collider2");
            if (ignore) { s_ignored.Add((a, b)); s_ignored.Add((b, a)); } else { s_ignored.Remove((a, b)); s_ignored.Remove((b, a)); }
        }

        /// <summary>
        /// layerMask is ignored, so the ray hits colliders on every layer. Unity skips layers
        /// outside the mask.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = -1)
        {
            RaycastHit2D best = default;
            float bestT = float.PositiveInfinity;
            foreach (Collider2D c in Player.Live<Collider2D>().Where(c => c.enabled))
            {
                if (!Slab(c.bounds, origin, direction.normalized, out float t) || t > distance || t >= bestT) continue;
                bestT = t;
                best = new RaycastHit2D { collider = c, distance = t, point = origin + direction.normalized * t };
            }
            return best;
        }

        static bool Slab(Bounds b, Vector2 o, Vector2 d, out float t)
        {
            float tmin = 0, tmax = float.PositiveInfinity;
            t = 0;
            for (int i = 0; i < 2; i++)
            {
                float oi = i == 0 ? o.x : o.y, di = i == 0 ? d.x : d.y, lo = i == 0 ? b.min.x : b.min.y, hi = i == 0 ? b.max.x : b.max.y;
                if (Mathf.Abs(di) < 1e-9f) { if (oi < lo || oi > hi) return false; continue; }
                float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
                tmin = Mathf.Max(tmin, Mathf.Min(t1, t2)); tmax = Mathf.Min(tmax, Mathf.Max(t1, t2));
            }
            t = tmin;
            return tmin <= tmax;
        }

        /// <summary>One fixed step: moves the bodies, then reports new contacts.</summary>
        internal static void Simulate(float dt)
        {
            var bodies = Player.Live<Rigidbody2D>().Where(b => b.simulated).ToList();
            var before = new Dictionary<Rigidbody2D, Vector3>();
            var speed = new Dictionary<Rigidbody2D, Vector2>();
            foreach (Rigidbody2D b in bodies)
            {
                before[b] = b.transform.position;
                if (b.m_moveTo.HasValue) { b.position = b.m_moveTo.Value; b.m_moveTo = null; }
                if (b.bodyType != RigidbodyType2D.Dynamic) { b.m_force = Vector2.zero; continue; }
                Vector2 v = b.velocity + (gravity * b.gravityScale + b.m_force / b.mass) * dt;
                v *= Mathf.Clamp01(1f - b.drag * dt);
                if ((b.constraints & RigidbodyConstraints2D.FreezePositionX) != 0) v.x = 0;
                if ((b.constraints & RigidbodyConstraints2D.FreezePositionY) != 0) v.y = 0;
                b.m_force = Vector2.zero;
                b.velocity = v;
                speed[b] = v;
                b.position += v * dt;
                if (!b.freezeRotation && (b.constraints & RigidbodyConstraints2D.FreezeRotation) == 0)
                    b.transform.Rotate(0, 0, b.angularVelocity * dt);
            }

            var colliders = Player.Live<Collider2D>().Where(c => c.enabled).ToList();
            var touching = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], c = colliders[j];
                    Rigidbody2D ra = a.attachedRigidbody, rc = c.attachedRigidbody;
                    if (ra == rc || s_ignored.Contains((a, c))) continue;
                    bool trigger = a.isTrigger || c.isTrigger;
                    bool moving = trigger ? Moves(ra) || Moves(rc) : Dynamic(ra) || Dynamic(rc);
                    if (!moving || !Touch(a.bounds, c.bounds, trigger ? 0 : Contact)) continue;
                    touching.Add((a, c));
                    // Only entry is reported here. Unity also sends OnCollisionStay2D,
                    // OnCollisionExit2D, OnTriggerStay2D and OnTriggerExit2D, and none of these
                    // are ever sent.
                    if (s_touching.Contains((a, c))) continue;
                    if (trigger)
                    {
                        Send(a, "OnTriggerEnter2D", c); Send(c, "OnTriggerEnter2D", a);
                        continue;
                    }
                    Vector2 va = ra != null ? ra.velocity : Vector2.zero, vc = rc != null ? rc.velocity : Vector2.zero;
                    foreach (Rigidbody2D r in new[] { ra, rc })
                        if (Dynamic(r) && Stops(ra, rc) && Overlap(a.bounds, c.bounds)) { r.transform.position = before[r]; r.velocity = Vector2.zero; r.angularVelocity = 0; }
                    Send(a, "OnCollisionEnter2D", new Collision2D { collider = c, otherCollider = a, relativeVelocity = vc - va });
                    Send(c, "OnCollisionEnter2D", new Collision2D { collider = a, otherCollider = c, relativeVelocity = va - vc });
                }
            // a body resting on a collider stays against it
            foreach ((Collider2D a, Collider2D c) in touching.Where(p => !p.Item1.isTrigger && !p.Item2.isTrigger))
                foreach (Rigidbody2D r in new[] { a.attachedRigidbody, c.attachedRigidbody })
                    if (Dynamic(r) && Stops(a.attachedRigidbody, c.attachedRigidbody) && before.ContainsKey(r) && Overlap(a.bounds, c.bounds)) { r.transform.position = before[r]; r.velocity = Vector2.zero; }
            s_touching = touching;
        }

        /// <summary>Two dynamic bodies only report their contact: with no pushing apart, stopping both would stack them for good.</summary>
        static bool Stops(Rigidbody2D a, Rigidbody2D b) => !(Dynamic(a) && Dynamic(b));
        static bool Dynamic(Rigidbody2D r) => r != null && r.simulated && r.bodyType == RigidbodyType2D.Dynamic;
        static bool Moves(Rigidbody2D r) => r != null && r.simulated && r.bodyType != RigidbodyType2D.Static;
        static bool Overlap(Bounds a, Bounds b) => Touch(a, b, 0);
        static bool Touch(Bounds a, Bounds b, float margin) =>
            a.min.x - margin <= b.max.x && a.max.x + margin >= b.min.x && a.min.y - margin <= b.max.y && a.max.y + margin >= b.min.y;

        static void Send(Collider2D to, string message, object arg)
        {
            if (to.m_destroyed) return;
            var targets = new List<GameObject> { to.gameObject };
            Rigidbody2D r = to.attachedRigidbody;
            if (r != null && r.gameObject != to.gameObject) targets.Add(r.gameObject);
            foreach (GameObject go in targets)
                foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
                    if (mb.isActiveAndEnabled) Messages.Call(mb, message, arg);
        }
    }

    // 3D colliders, plain: boxes at their transforms; when one of two is a trigger and they first
    // overlap, both get OnTriggerEnter(Collider).
    public class Collider : Component
    {
        static HashSet<(Collider, Collider)> s_touching = new HashSet<(Collider, Collider)>();
        public bool isTrigger { get; set; }
        internal virtual Vector3 LocalSize => Vector3.one;
        public Bounds bounds => new Bounds(transform.position, Vector3.Scale(LocalSize, transform.lossyScale));

        internal static void Simulate()
        {
            var colliders = Player.Live<Collider>().ToList();
            var touching = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], c = colliders[j];
                    // No Rigidbody is needed on either collider for trigger entry, unlike Unity,
                    // which needs one on at least one of the pair; these boxes also ignore
                    // rotation.
                    if (!(a.isTrigger || c.isTrigger) || !a.bounds.Intersects(c.bounds)) continue;
                    touching.Add((a, c));
                    if (s_touching.Contains((a, c))) continue;
                    foreach ((Collider to, Collider other) in new[] { (a, c), (c, a) })
                        foreach (MonoBehaviour mb in to.GetComponents<MonoBehaviour>())
                            if (!to.m_destroyed && mb.isActiveAndEnabled) Messages.Call(mb, "OnTriggerEnter", other);
                }
            s_touching = touching;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
        internal override Vector3 LocalSize => size;
    }
}
