// Stand-in for the Unity engine's 2D physics, plain: a dynamic Rigidbody2D moves by gravity,
// velocity and drag each frame; colliders (box, circle, edge, polygon) give bounds and overlap
// tests; a dynamic body sweeps its step (no tunnelling), and one that presses into a solid
// collider stops there, or climbs a low step when moving sideways; both sides get
// OnCollisionEnter2D, and OnCollisionExit2D when they part. Raycast with a zero direction is a
// point test. No rotation dynamics, friction or bounce.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }
    public enum ForceMode2D { Force, Impulse }
    public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4, FreezePosition = 3, FreezeAll = 7 }

    public sealed class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float angularVelocity;
        public float drag;
        public float angularDrag = 0.05f;
        public float gravityScale = 1f;
        public float mass = 1f;
        public bool simulated = true;
        public bool freezeRotation;
        public RigidbodyType2D bodyType = RigidbodyType2D.Dynamic;
        /// <summary>
        /// constraints and freezeRotation are only stored, like angularVelocity and angularDrag.
        /// Step never reads them, whereas Unity freezes the named axes and applies rotation.
        /// </summary>
        public RigidbodyConstraints2D constraints;

        public bool isKinematic { get { return bodyType == RigidbodyType2D.Kinematic; } set { bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; } }
        public Vector2 position { get { return transform.position; } set { transform.position = new Vector3(value.x, value.y, transform.position.z); } }
        public float rotation { get { return transform.eulerAngles.z; } set { transform.rotation = Quaternion.Euler(0, 0, value); } }
        /// <summary>
        /// The body jumps to target at once, with no sweep and no collision test. Unity moves it
        /// there during the next physics step.
        /// </summary>
        public void MovePosition(Vector2 target) { position = target; }
        public void AddForce(Vector2 force) { AddForce(force, ForceMode2D.Force); }
        public void AddForce(Vector2 force, ForceMode2D mode) { velocity += force / mass * (mode == ForceMode2D.Force ? Time.deltaTime : 1f); }
        /// <summary>
        /// A body counts as asleep whenever its velocity is exactly zero, and WakeUp does nothing.
        /// In Unity a body falls asleep only after resting for a while, and WakeUp wakes it.
        /// </summary>
        public bool IsSleeping() { return velocity == Vector2.zero; }
        public void WakeUp() { }
        public void Sleep() { velocity = Vector2.zero; }
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        public Rigidbody2D attachedRigidbody { get { return gameObject.GetComponentInParent<Rigidbody2D>(); } }

        /// <summary>The shape in world space: a circle (radius &gt;= 0) or a chain of points (closed for areas).</summary>
        internal abstract void Shape(out Vector2[] points, out bool closed, out Vector2 center, out float radius);

        public Bounds bounds
        {
            get
            {
                Shape(out Vector2[] points, out bool closed, out Vector2 center, out float radius);
                if (radius >= 0f) return new Bounds(center, new Vector3(radius * 2f, radius * 2f, 0f));
                var b = new Bounds(points[0], Vector3.zero);
                foreach (Vector2 p in points) b.Encapsulate(p);
                return b;
            }
        }

        public bool OverlapPoint(Vector2 point) { return Physics2D.Overlaps(this, point, 0f); }
        public bool IsTouching(Collider2D other) { return Physics2D.Overlaps(this, other); }

        internal Vector2 World(Vector2 local) { return transform.TransformPoint(local + offset); }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        internal override void Shape(out Vector2[] points, out bool closed, out Vector2 center, out float radius)
        {
            Vector2 h = Vector2.Max(size * 0.5f - Vector2.one * Physics2D.skin, Vector2.zero);
            points = new[] { World(new Vector2(-h.x, -h.y)), World(new Vector2(-h.x, h.y)), World(new Vector2(h.x, h.y)), World(new Vector2(h.x, -h.y)) };
            closed = true; center = World(Vector2.zero); radius = -1f;
        }
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        internal override void Shape(out Vector2[] points, out bool closed, out Vector2 center, out float r)
        {
            points = null; closed = true; center = World(Vector2.zero);
            Vector3 s = transform.lossyScale;
            r = Math.Max(radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)) - Physics2D.skin, 0f);
        }
    }

    public sealed class EdgeCollider2D : Collider2D
    {
        public Vector2[] points = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };
        public float edgeRadius;
        public int pointCount { get { return points.Length; } }
        internal override void Shape(out Vector2[] world, out bool closed, out Vector2 center, out float radius)
        {
            world = points.Select(World).ToArray();
            closed = false; center = World(Vector2.zero); radius = -1f;
        }
    }

    public sealed class PolygonCollider2D : Collider2D
    {
        public Vector2[] points = { new Vector2(-0.5f, -0.5f), new Vector2(-0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, -0.5f) };
        public int pathCount { get { return 1; } }
        /// <summary>
        /// Only one path exists here: index is ignored and pathCount is always 1. Unity keeps
        /// several paths and replaces the one at index.
        /// </summary>
        public void SetPath(int index, Vector2[] path) { points = path; }
        internal override void Shape(out Vector2[] world, out bool closed, out Vector2 center, out float radius)
        {
            world = points.Select(World).ToArray();
            closed = true; center = World(Vector2.zero); radius = -1f;
        }
    }

    public struct ContactPoint2D
    {
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
    }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
        public Rigidbody2D rigidbody { get { return collider.attachedRigidbody; } }
        public Rigidbody2D otherRigidbody { get { return otherCollider.attachedRigidbody; } }
        public GameObject gameObject { get { return collider.gameObject; } }
        public Transform transform { get { return collider.transform; } }
        public Vector2 relativeVelocity { get; internal set; }
        public ContactPoint2D[] contacts { get; internal set; }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public float distance { get; internal set; }
        public float fraction { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public Rigidbody2D rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    public static class Physics2D
    {
        public static Vector2 gravity = new Vector2(0f, -9.81f);
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;
        private static readonly HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();
        internal static float skin; // boxes and circles shrink by it while Solid tests them

        internal static IEnumerable<Collider2D> Colliders()
        {
            return UnityEngine.Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled);
        }
        private static bool InMask(Collider2D c, int layerMask) { return (layerMask & (1 << c.gameObject.layer)) != 0; }

        // ---------------------------------------------------------------- queries
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) { return Raycast(origin, direction, float.PositiveInfinity, DefaultRaycastLayers); }
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance) { return Raycast(origin, direction, distance, DefaultRaycastLayers); }
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            return RaycastAll(origin, direction, distance, layerMask).FirstOrDefault();
        }
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction) { return RaycastAll(origin, direction, float.PositiveInfinity, DefaultRaycastLayers); }
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit2D>();
            Vector2 dir = direction.normalized;
            foreach (Collider2D c in Colliders().Where(c => InMask(c, layerMask)))
            {
                if (Overlaps(c, origin, 0f)) { hits.Add(new RaycastHit2D { collider = c, point = origin, distance = 0f }); continue; }
                if (dir == Vector2.zero) continue;
                float t = RayDistance(c, origin, dir);
                if (t <= distance)
                    hits.Add(new RaycastHit2D { collider = c, point = origin + dir * t, distance = t, fraction = float.IsInfinity(distance) ? 0f : t / distance });
            }
            // equally near hits: the one nearest the camera (lowest z) first, as the engine's point queries
            return hits.OrderBy(h => h.distance).ThenBy(h => h.collider.transform.position.z).ToArray();
        }

        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers)
        {
            return Colliders().FirstOrDefault(c => InMask(c, layerMask) && Overlaps(c, point, 0f));
        }
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            return Colliders().Where(c => InMask(c, layerMask) && Overlaps(c, point, radius)).ToArray();
        }
        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            return OverlapCircleAll(point, radius, layerMask).FirstOrDefault();
        }

        // ---------------------------------------------------------------- geometry
        private static IEnumerable<(Vector2, Vector2)> Segments(Vector2[] points, bool closed)
        {
            for (int i = 0; i + 1 < points.Length; i++) yield return (points[i], points[i + 1]);
            if (closed && points.Length > 2) yield return (points[points.Length - 1], points[0]);
        }
        private static float DistanceToSegment(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 ab = b - a;
            float t = ab.sqrMagnitude == 0f ? 0f : Mathf.Clamp01(Vector2.Dot(p - a, ab) / ab.sqrMagnitude);
            return Vector2.Distance(p, a + ab * t);
        }
        private static bool Near(Bounds b, (Vector2, Vector2) s)
        {
            return Math.Max(s.Item1.x, s.Item2.x) >= b.min.x && Math.Min(s.Item1.x, s.Item2.x) <= b.max.x
                && Math.Max(s.Item1.y, s.Item2.y) >= b.min.y && Math.Min(s.Item1.y, s.Item2.y) <= b.max.y;
        }
        private static bool Inside(Vector2[] polygon, Vector2 p)
        {
            bool inside = false;
            for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
                if ((polygon[i].y > p.y) != (polygon[j].y > p.y) &&
                    p.x < (polygon[j].x - polygon[i].x) * (p.y - polygon[i].y) / (polygon[j].y - polygon[i].y) + polygon[i].x)
                    inside = !inside;
            return inside;
        }
        private static bool SegmentsCross(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
        {
            float Cross(Vector2 o, Vector2 p, Vector2 q) { return (p.x - o.x) * (q.y - o.y) - (p.y - o.y) * (q.x - o.x); }
            float d1 = Cross(c, d, a), d2 = Cross(c, d, b), d3 = Cross(a, b, c), d4 = Cross(a, b, d);
            if (((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) && ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0))) return true;
            return DistanceToSegment(a, c, d) < 1e-4f || DistanceToSegment(b, c, d) < 1e-4f
                || DistanceToSegment(c, a, b) < 1e-4f || DistanceToSegment(d, a, b) < 1e-4f;
        }

        /// <summary>Whether a circle (a point when radius is 0) overlaps the collider.</summary>
        internal static bool Overlaps(Collider2D c, Vector2 point, float radius)
        {
            c.Shape(out Vector2[] pts, out bool closed, out Vector2 center, out float r);
            if (r >= 0f) return Vector2.Distance(center, point) <= r + radius;
            if (closed && Inside(pts, point)) return true;
            float edge = c is EdgeCollider2D e ? Math.Max(e.edgeRadius, 0.01f) : 0f;
            return Segments(pts, closed).Any(s => DistanceToSegment(point, s.Item1, s.Item2) <= radius + edge);
        }

        internal static bool Overlaps(Collider2D a, Collider2D b)
        {
            a.Shape(out Vector2[] pa, out bool ca, out Vector2 centerA, out float ra);
            b.Shape(out Vector2[] pb, out bool cb, out Vector2 centerB, out float rb);
            if (ra >= 0f) return Overlaps(b, centerA, ra);
            if (rb >= 0f) return Overlaps(a, centerB, rb);
            Bounds ba = a.bounds, bb = b.bounds;
            if (!ba.Intersects(bb)) return false;
            ba.Expand(0.01f);
            bb.Expand(0.01f);
            foreach (var s in Segments(pa, ca).Where(s => Near(bb, s)))
                foreach (var t in Segments(pb, cb).Where(t => Near(ba, t)))
                    if (SegmentsCross(s.Item1, s.Item2, t.Item1, t.Item2)) return true;
            return (cb && pa.Any(p => Inside(pb, p))) || (ca && pb.Any(p => Inside(pa, p)));
        }

        private static float RayDistance(Collider2D c, Vector2 origin, Vector2 dir)
        {
            c.Shape(out Vector2[] pts, out bool closed, out Vector2 center, out float r);
            float best = float.PositiveInfinity;
            if (r >= 0f)
            {
                Vector2 oc = origin - center;
                float b = Vector2.Dot(oc, dir), disc = b * b - (oc.sqrMagnitude - r * r);
                if (disc >= 0f) { float t = -b - Mathf.Sqrt(disc); if (t >= 0f) best = t; }
                return best;
            }
            foreach (var s in Segments(pts, closed))
            {
                Vector2 e = s.Item2 - s.Item1;
                float denom = dir.x * e.y - dir.y * e.x;
                if (Math.Abs(denom) < 1e-9f) continue;
                Vector2 w = s.Item1 - origin;
                float t = (w.x * e.y - w.y * e.x) / denom, u = (w.x * dir.y - w.y * dir.x) / denom;
                if (t >= 0f && u >= 0f && u <= 1f) best = Math.Min(best, t);
            }
            return best;
        }

        // ---------------------------------------------------------------- simulation
        internal static void Step(float dt)
        {
            Collider2D[] colliders = Colliders().ToArray();
            foreach (Rigidbody2D body in UnityEngine.Object.FindObjectsOfType<Rigidbody2D>())
            {
                if (!body.simulated || body.bodyType == RigidbodyType2D.Static) continue;
                if (body.bodyType == RigidbodyType2D.Dynamic)
                {
                    body.velocity += gravity * body.gravityScale * dt;
                    body.velocity *= 1f / (1f + body.drag * dt);
                }
                Vector3 before = body.transform.position;
                Vector2 step = body.velocity * dt;
                Collider2D[] own = body.GetComponentsInChildren<Collider2D>().Where(c => c.enabled).ToArray();
                Collider2D[] solid = colliders.Where(o => !o.isTrigger && !own.Contains(o) && (o.attachedRigidbody == null || o.attachedRigidbody.simulated)).ToArray();
                // a dynamic body sweeps its step in pieces no longer than half its size, so a fast
                // one stops at what it meets instead of passing through it
                Vector3 free = before;
                int pieces = body.bodyType == RigidbodyType2D.Dynamic ? Math.Max(1, (int)Math.Ceiling(step.magnitude / SweepPiece(own))) : 1;
                for (int i = 1; i <= pieces; i++)
                {
                    body.transform.position = before + (Vector3)(step * ((float)i / pieces));
                    if (i < pieces && Touches(own, solid)) break;
                    if (i < pieces) free = body.transform.position;
                }

                bool blocked = false;
                foreach (Collider2D mine in own)
                    foreach (Collider2D other in colliders)
                    {
                        if (other.destroyed || !other.enabled || own.Contains(other)) continue;
                        if (!body.simulated || !body.gameObject.activeInHierarchy) break;
                        Rigidbody2D otherBody = other.attachedRigidbody;
                        if (otherBody != null && !otherBody.simulated) continue;
                        bool overlap = Overlaps(mine, other);
                        bool blocks = overlap && !mine.isTrigger && !other.isTrigger && body.bodyType == RigidbodyType2D.Dynamic && Solid(mine, other);
                        var key = (mine, other);
                        if (overlap && touching.Add(key))
                        {
                            blocked |= blocks;
                            Raise(mine, other, body.velocity, "OnCollisionEnter2D", "OnTriggerEnter2D");
                        }
                        else if (overlap)
                            blocked |= blocks;
                        else if (!overlap && touching.Remove(key))
                            Raise(mine, other, body.velocity, "OnCollisionExit2D", "OnTriggerExit2D");
                    }
                if (blocked && !body.destroyed && body.simulated)
                {
                    // pushed back out of what it met; moving sideways it climbs a low step (a
                    // slope) and slides on, otherwise it stops there
                    Vector3 target = before + (Vector3)step;
                    float rise = Math.Abs(target.x - free.x) * 2f;
                    body.transform.position = free;
                    body.velocity = Vector2.zero;
                    for (float lift = 0f; lift <= rise; lift += 0.5f)
                    {
                        body.transform.position = new Vector3(target.x, free.y + lift, free.z);
                        if (!Touches(own, solid)) { body.velocity = new Vector2(step.x / dt, 0f); break; }
                        body.transform.position = free;
                    }
                }
            }
            touching.RemoveWhere(k => k.Item1.destroyed || k.Item2.destroyed || !k.Item1.isActiveAndEnabled || !k.Item2.isActiveAndEnabled);
        }

        private static float SweepPiece(Collider2D[] own)
        {
            float piece = float.PositiveInfinity;
            foreach (Collider2D c in own) { Bounds b = c.bounds; piece = Math.Min(piece, Math.Min(b.size.x, b.size.y) / 2f); }
            return Math.Max(piece, 0.5f);
        }

        private static bool Touches(Collider2D[] own, Collider2D[] solid)
        {
            return own.Any(mine => !mine.isTrigger && solid.Any(other => Solid(mine, other)));
        }

        /// <summary>Whether two colliders press into each other: ones that only touch (side by side,
        /// or resting on each other) do not block a move.</summary>
        private static bool Solid(Collider2D mine, Collider2D other)
        {
            skin = 0.05f;
            try { return Overlaps(mine, other); }
            finally { skin = 0f; }
        }

        private static void Raise(Collider2D mine, Collider2D other, Vector2 velocity, string message, string trigger)
        {
            bool isTrigger = mine.isTrigger || other.isTrigger;
            // The contact point is the collider's own transform position and its normal stays
            // zero, not the surface point and normal Unity reports. relativeVelocity is only the
            // moving body's velocity, negated for the other side, not the difference of both
            // bodies' velocities.
            var contact = new ContactPoint2D { point = mine.transform.position, collider = other, otherCollider = mine };
            var toMine = new Collision2D { collider = other, otherCollider = mine, relativeVelocity = velocity, contacts = new[] { contact } };
            var toOther = new Collision2D { collider = mine, otherCollider = other, relativeVelocity = -velocity, contacts = new[] { contact } };
            foreach (MonoBehaviour mb in mine.GetComponents<MonoBehaviour>().Where(m => m.isActiveAndEnabled))
                Engine.CallMessage(mb, isTrigger ? trigger : message, isTrigger ? (object)other : toMine);
            foreach (MonoBehaviour mb in other.GetComponents<MonoBehaviour>().Where(m => m.isActiveAndEnabled))
                Engine.CallMessage(mb, isTrigger ? trigger : message, isTrigger ? (object)mine : toOther);
        }
    }
}
