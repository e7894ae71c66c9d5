// Stand-in for the Unity engine's 2D physics: box and circle colliders, Rigidbody2D motion, layer masks, overlap queries and
// the trigger/collision messages, all computed from shape overlaps each fixed step (no real physics engine: dynamic bodies are only
// pushed out of solid colliders, as boxes), the layer collision matrix and raycasts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }
    public enum ForceMode2D { Force = 0, Impulse = 1 }
    /// <summary>Only how the drawn pose is smoothed between steps; nothing is drawn, so it changes nothing.</summary>
    public enum RigidbodyInterpolation2D { None = 0, Interpolate = 1, Extrapolate = 2 }

    public struct LayerMask
    {
        private static readonly string[] names =
            { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "Player", "Enemy", "EnemyBullet", "PlayerBullet", "Wall", "Credit", "PlayerTrapped" };
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(names, layerName);
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
            return mask;
        }
    }

    public struct ContactFilter2D
    {
        public bool useLayerMask, useTriggers;
        public LayerMask layerMask;
        /// <summary>Sets this filter to accept everything and returns it.</summary>
        public ContactFilter2D NoFilter() { useLayerMask = false; layerMask = -1; useTriggers = true; return this; }
        internal bool Accepts(Collider2D c) => (useTriggers || !c.isTrigger) && (!useLayerMask || (layerMask.value & (1 << c.gameObject.layer)) != 0);
    }

    /// <summary>Not a Unity API: a world-space box (r &lt; 0, half size h) or circle (radius r) around c.</summary>
    internal struct Shape2D
    {
        public Vector2 c, h;
        public float r;
        public static Shape2D Box(Vector2 c, Vector2 size) => new Shape2D { c = c, h = new Vector2(Mathf.Abs(size.x), Mathf.Abs(size.y)) * 0.5f, r = -1f };
        public static Shape2D Circle(Vector2 c, float r) => new Shape2D { c = c, h = new Vector2(r, r), r = r };

        public static bool Overlap(Shape2D a, Shape2D b)
        {
            if (a.r >= 0f && b.r >= 0f) return (a.c - b.c).sqrMagnitude <= (a.r + b.r) * (a.r + b.r);
            if (a.r >= 0f) return Overlap(b, a);
            if (b.r < 0f) return Mathf.Abs(a.c.x - b.c.x) <= a.h.x + b.h.x && Mathf.Abs(a.c.y - b.c.y) <= a.h.y + b.h.y;
            var p = new Vector2(Mathf.Clamp(b.c.x, a.c.x - a.h.x, a.c.x + a.h.x), Mathf.Clamp(b.c.y, a.c.y - a.h.y, a.c.y + a.h.y));
            return (p - b.c).sqrMagnitude <= b.r * b.r;
        }

        /// <summary>Distance along the unit direction d from o to the shape (0 if o is inside), or -1 if the ray misses it.</summary>
        public static float Ray(Shape2D s, Vector2 o, Vector2 d)
        {
            if (s.r >= 0f)
            {
                Vector2 m = o - s.c;
                float b = Vector2.Dot(m, d), c = m.sqrMagnitude - s.r * s.r;
                if (c <= 0f) return 0f;
                float disc = b * b - c;
                return b > 0f || disc < 0f ? -1f : -b - Mathf.Sqrt(disc);
            }
            float near = 0f, far = float.MaxValue;
            for (int axis = 0; axis < 2; axis++)
            {
                float oa = axis == 0 ? o.x : o.y, da = axis == 0 ? d.x : d.y, lo = (axis == 0 ? s.c.x - s.h.x : s.c.y - s.h.y), hi = (axis == 0 ? s.c.x + s.h.x : s.c.y + s.h.y);
                if (Mathf.Abs(da) < 1e-8f) { if (oa < lo || oa > hi) return -1f; continue; }
                float t1 = (lo - oa) / da, t2 = (hi - oa) / da;
                near = Mathf.Max(near, Mathf.Min(t1, t2)); far = Mathf.Min(far, Mathf.Max(t1, t2));
                if (near > far) return -1f;
            }
            return near;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public float distance { get; internal set; }
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public abstract class Collider2D : Behaviour
    {
        static Collider2D() { Physics2D.Hook(); }
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
        public Rigidbody2D attachedRigidbody => gameObject.GetComponentInParent<Rigidbody2D>();
        public Bounds bounds { get { Shape2D s = shape; return new Bounds(new Vector3(s.c.x, s.c.y, transform.position.z), s.h * 2f); } }
        public bool IsTouching(Collider2D other) => other != null && other != this && live && other.live && Shape2D.Overlap(shape, other.shape);
        /// <summary>Touching any live collider on the layers whose contacts the layer matrix lets through.</summary>
        public bool IsTouchingLayers(int layerMask = -1) =>
            live && Physics2D.LiveColliders().Any(c => c != this && (layerMask & (1 << c.gameObject.layer)) != 0
                && !Physics2D.GetIgnoreLayerCollision(gameObject.layer, c.gameObject.layer) && Shape2D.Overlap(shape, c.shape));
        public int OverlapCollider(ContactFilter2D contactFilter, Collider2D[] results) => Physics2D.OverlapCollider(this, contactFilter, results);

        internal Vector2 worldCenter => transform.TransformPoint(offset);
        internal abstract Shape2D shape { get; }
        /// <summary>Enabled on an active object, and not on a Rigidbody2D that is switched out of the simulation.</summary>
        internal bool live
        {
            get
            {
                if (!isActiveAndEnabled || gameObject.destroyed) return false;
                Rigidbody2D rb = attachedRigidbody;
                return rb == null || rb.simulated;
            }
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        internal override Shape2D shape { get { Vector3 s = transform.lossyScale; return Shape2D.Box(worldCenter, new Vector2(size.x * s.x, size.y * s.y)); } }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
        internal override Shape2D shape { get { Vector3 s = transform.lossyScale; return Shape2D.Circle(worldCenter, radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y))); } }
    }

    /// <summary>A polygon collider, tested as the box that bounds its points.</summary>
    public class PolygonCollider2D : Collider2D
    {
        public Vector2[] points { get; set; } = { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0f, 0.5f) };
        internal override Shape2D shape
        {
            get
            {
                float x0 = points[0].x, y0 = points[0].y, x1 = x0, y1 = y0;
                foreach (Vector2 p in points) { x0 = Mathf.Min(x0, p.x); y0 = Mathf.Min(y0, p.y); x1 = Mathf.Max(x1, p.x); y1 = Mathf.Max(y1, p.y); }
                Vector3 s = transform.lossyScale;
                return Shape2D.Box(worldCenter + new Vector2((x0 + x1) * 0.5f * s.x, (y0 + y1) * 0.5f * s.y), new Vector2((x1 - x0) * s.x, (y1 - y0) * s.y));
            }
        }
    }

    public class Rigidbody2D : Component
    {
        static Rigidbody2D() { Physics2D.Hook(); }
        [NonSerialized] private bool hasMove;
        [NonSerialized] private Vector2 moveTarget;

        public bool simulated { get; set; } = true;
        public Vector2 velocity { get; set; }
        public float gravityScale { get; set; } = 1f;
        public float mass { get; set; } = 1f;
        /// <summary>Linear damping: each step the velocity is multiplied by 1 / (1 + dt * drag).</summary>
        public float drag { get; set; }
        public RigidbodyInterpolation2D interpolation { get; set; }
        public RigidbodyType2D bodyType { get; set; } = RigidbodyType2D.Dynamic;
        public bool isKinematic { get => bodyType == RigidbodyType2D.Kinematic; set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        /// <summary>Bodies never sleep here, so waking one changes nothing.</summary>
        public void WakeUp() { }

        /// <summary>Moves the body to the position during the next fixed step.</summary>
        public void MovePosition(Vector2 target) { hasMove = true; moveTarget = target; }

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (bodyType != RigidbodyType2D.Dynamic || mass <= 0f) return;
            velocity += force / mass * (mode == ForceMode2D.Impulse ? 1f : Time.fixedDeltaTime);
        }

        internal void Step(float dt)
        {
            if (destroyed || !simulated || !gameObject.activeInHierarchy || bodyType == RigidbodyType2D.Static) return;
            if (hasMove) { hasMove = false; position = moveTarget; return; }
            if (bodyType == RigidbodyType2D.Dynamic) velocity = (velocity + Physics2D.gravity * gravityScale * dt) * (1f / (1f + dt * drag));
            position += velocity * dt;
        }
    }

    /// <summary>What OnCollision*2D receives: the other collider and its body.</summary>
    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public Rigidbody2D rigidbody { get; internal set; }
        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider.gameObject;
        public Transform transform => gameObject.transform;
    }

    public static class Physics2D
    {
        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

        /// <summary>Pairs that overlapped at the last fixed step, with whether they were a trigger contact.</summary>
        private static Dictionary<(Collider2D, Collider2D), bool> contacts = new Dictionary<(Collider2D, Collider2D), bool>(new PairComparer());

        static Physics2D()
        {
            Engine.FixedStep += Simulate;
            Engine.Resetting += () => { contacts.Clear(); gravity = new Vector2(0f, -9.81f); Array.Clear(ignored, 0, ignored.Length); };
        }
        internal static void Hook() { }

        internal static List<Collider2D> LiveColliders() => Engine.allObjects.OfType<Collider2D>().Where(c => !c.destroyed && c.live).ToList();

        private static Collider2D[] Query(Shape2D s, int layerMask) =>
            LiveColliders().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0 && Shape2D.Overlap(s, c.shape)).ToArray();

        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask = -1) => Query(Shape2D.Box(point, size), layerMask);
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = -1) => Query(Shape2D.Circle(point, radius), layerMask);
        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = -1) => OverlapCircleAll(point, radius, layerMask).FirstOrDefault();
        public static Collider2D OverlapBox(Vector2 point, Vector2 size, float angle, int layerMask = -1) => OverlapBoxAll(point, size, angle, layerMask).FirstOrDefault();

        /// <summary>Bit b of ignored[a]: layers a and b neither collide nor send trigger messages.</summary>
        private static readonly int[] ignored = new int[32];
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31) throw new ArgumentOutOfRangeException(layer1 < 0 || layer1 > 31 ? nameof(layer1) : nameof(layer2), "Layer numbers must be between 0 and 31.");
            if (ignore) { ignored[layer1] |= 1 << layer2; ignored[layer2] |= 1 << layer1; }
            else { ignored[layer1] &= ~(1 << layer2); ignored[layer2] &= ~(1 << layer1); }
        }
        internal static bool GetIgnoreLayerCollision(int layer1, int layer2) => (ignored[layer1 & 31] & (1 << (layer2 & 31))) != 0;

        /// <summary>The nearest collider on the layers that the ray from origin along direction meets within distance; one the origin is
        /// inside is met at distance 0. Triggers count.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = -5)
        {
            Vector2 d = direction.normalized;
            var best = new RaycastHit2D();
            foreach (Collider2D c in LiveColliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                float t = Shape2D.Ray(c.shape, origin, d);
                if (t < 0f || t > distance || (best.collider != null && t >= best.distance)) continue;
                best = new RaycastHit2D { collider = c, distance = t, point = origin + d * t };
            }
            return best;
        }

        /// <summary>Writes the colliders that overlap the given one and pass the filter; returns how many were written.</summary>
        public static int OverlapCollider(Collider2D collider, ContactFilter2D contactFilter, Collider2D[] results)
        {
            if (collider == null || !collider.live || results == null) return 0;
            Shape2D s = collider.shape;
            int n = 0;
            foreach (Collider2D c in LiveColliders())
            {
                if (n >= results.Length) break;
                if (c != collider && contactFilter.Accepts(c) && Shape2D.Overlap(s, c.shape)) results[n++] = c;
            }
            return n;
        }

        // ---------- the fixed step ----------

        private static void Simulate()
        {
            foreach (Rigidbody2D rb in Engine.allObjects.OfType<Rigidbody2D>().ToList()) rb.Step(Time.fixedDeltaTime);
            Block();

            List<Collider2D> cols = LiveColliders();
            var rbs = cols.Select(c => c.attachedRigidbody).ToList();
            var shapes = cols.Select(c => c.shape).ToList();
            var now = new Dictionary<(Collider2D, Collider2D), bool>(new PairComparer());
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    Rigidbody2D ra = rbs[i], rb = rbs[j];
                    if (ra == null && rb == null || ra == rb) continue;
                    bool trigger = cols[i].isTrigger || cols[j].isTrigger;
                    // As Unity: static bodies never meet each other; without a trigger, one side must be dynamic.
                    if (trigger ? !Moves(ra) && !Moves(rb) : !IsDynamic(ra) && !IsDynamic(rb)) continue;
                    if (GetIgnoreLayerCollision(cols[i].gameObject.layer, cols[j].gameObject.layer)) continue;
                    if (Shape2D.Overlap(shapes[i], shapes[j])) now[(cols[i], cols[j])] = trigger;
                }

            Dictionary<(Collider2D, Collider2D), bool> before = contacts;
            contacts = now;
            foreach (KeyValuePair<(Collider2D a, Collider2D b), bool> p in now.ToList())
                SendPair(p.Key.a, p.Key.b, p.Value, before.ContainsKey(p.Key) ? "Stay" : "Enter");
            foreach (KeyValuePair<(Collider2D a, Collider2D b), bool> p in before.ToList())
                if (!now.ContainsKey(p.Key)) SendPair(p.Key.a, p.Key.b, p.Value, "Exit");
        }

        /// <summary>Each solid collider of a dynamic body is pushed out of the other solid colliders it may meet, along the axis of
        /// least overlap (both taken as boxes), to just touching; its body's speed into them is stopped.</summary>
        private static void Block()
        {
            List<Collider2D> solids = LiveColliders().Where(c => !c.isTrigger).ToList();
            foreach (Collider2D a in solids)
            {
                Rigidbody2D body = a.attachedRigidbody;
                if (!IsDynamic(body)) continue;
                foreach (Collider2D b in solids)
                {
                    if (b.attachedRigidbody == body || GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer)) continue;
                    Shape2D sa = a.shape, sb = b.shape;
                    float dx = sa.c.x - sb.c.x, dy = sa.c.y - sb.c.y;
                    float ox = sa.h.x + sb.h.x - Mathf.Abs(dx) - ContactSkin, oy = sa.h.y + sb.h.y - Mathf.Abs(dy) - ContactSkin;
                    if (ox <= 0f || oy <= 0f) continue;
                    Vector2 v = body.velocity;
                    if (ox < oy) { body.position += new Vector2(dx >= 0f ? ox : -ox, 0f); if (v.x * dx < 0f) v.x = 0f; }
                    else { body.position += new Vector2(0f, dy >= 0f ? oy : -oy); if (v.y * dy < 0f) v.y = 0f; }
                    body.velocity = v;
                }
            }
        }

        /// <summary>How far a pushed-out collider is left inside the other one, so that the two still touch.</summary>
        private const float ContactSkin = 0.001f;

        private static bool Moves(Rigidbody2D rb) => rb != null && rb.bodyType != RigidbodyType2D.Static;
        private static bool IsDynamic(Rigidbody2D rb) => rb != null && rb.bodyType == RigidbodyType2D.Dynamic;

        private static void SendPair(Collider2D a, Collider2D b, bool trigger, string phase)
        {
            string message = (trigger ? "OnTrigger" : "OnCollision") + phase + "2D";
            Send(a, message, trigger ? b : (object)new Collision2D { collider = b, rigidbody = b.attachedRigidbody });
            Send(b, message, trigger ? a : (object)new Collision2D { collider = a, rigidbody = a.attachedRigidbody });
        }

        /// <summary>To every MonoBehaviour (enabled or not) on the collider's object, then on its body's object if that is another one.</summary>
        private static void Send(Collider2D self, string message, object arg)
        {
            if (self.destroyed || self.gameObject.destroyed) return;
            GameObject go = self.gameObject;
            Rigidbody2D rb = self.attachedRigidbody;
            SendTo(go, message, arg);
            if (rb != null && rb.gameObject != go) SendTo(rb.gameObject, message, arg);
        }

        private static void SendTo(GameObject go, string message, object arg)
        {
            if (go.destroyed || !go.activeInHierarchy) return;
            foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
                if (!mb.destroyed) Engine.CallMessage(mb, message, arg);
        }

        /// <summary>Unordered pairs compared by reference (a destroyed Object equals null, so Equals cannot be used).</summary>
        private sealed class PairComparer : IEqualityComparer<(Collider2D, Collider2D)>
        {
            public bool Equals((Collider2D, Collider2D) x, (Collider2D, Collider2D) y) =>
                ReferenceEquals(x.Item1, y.Item1) && ReferenceEquals(x.Item2, y.Item2) || ReferenceEquals(x.Item1, y.Item2) && ReferenceEquals(x.Item2, y.Item1);
            public int GetHashCode((Collider2D, Collider2D) p) => RuntimeHelpers.GetHashCode(p.Item1) ^ RuntimeHelpers.GetHashCode(p.Item2);
        }
    }
}
