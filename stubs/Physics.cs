// Заглушка Unity (не сам движок): физика по мировым AABB без решателя вращений — коллайдеры,
// CharacterController.Move, запросы сферой и сообщения триггеров.
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        public bool isTrigger;
        public bool enabled { get; set; } = true;
        public abstract Bounds bounds { get; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        /// <summary>AABB повёрнутого ящика.</summary>
        public override Bounds bounds => Physics.WorldBox(transform, center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.one * (radius * 2f));
    }

    public class CharacterController : Collider
    {
        public float radius = 0.5f;
        public float height = 2f;
        public Vector3 center;
        public float skinWidth = 0.08f;
        public float stepOffset = 0.3f;
        public float slopeLimit = 45f;

        public bool isGrounded { get; private set; }

        public override Bounds bounds =>
            new Bounds(transform.TransformPoint(center), new Vector3(radius * 2f, Mathf.Max(height, radius * 2f), radius * 2f));

        /// <summary>Сдвигает, затем выталкивает из твёрдых коллайдеров по оси наименьшего перекрытия.</summary>
        public void Move(Vector3 motion)
        {
            // Moves in one jump and ignores skinWidth, stepOffset and slopeLimit, unlike Unity,
            // which sweeps a capsule, climbs steps and slopes, and returns CollisionFlags.
            isGrounded = false;
            transform.position += motion;
            foreach (var other in Physics.Colliders(~0, QueryTriggerInteraction.Ignore))
            {
                if (other.gameObject == gameObject) continue;
                Bounds a = bounds, b = other.bounds;
                if (!a.Intersects(b)) continue;
                int axis = 0;
                float least = float.MaxValue;
                for (int i = 0; i < 3; i++)
                {
                    float overlap = Mathf.Min(a.max[i], b.max[i]) - Mathf.Max(a.min[i], b.min[i]);
                    if (overlap < least) { least = overlap; axis = i; }
                }
                if (least <= 0f) continue;
                Vector3 push = Vector3.zero;
                push[axis] = a.center[axis] >= b.center[axis] ? least : -least;
                transform.position += push;
                if (axis == 1 && push.y > 0f) isGrounded = true;
            }
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; internal set; }
        public Vector3 point { get; internal set; }
    }

    public static class Physics
    {
        static HashSet<(Collider, Collider)> _touching = new HashSet<(Collider, Collider)>();

        internal static Bounds WorldBox(Transform t, Vector3 center, Vector3 size)
        {
            Quaternion q = t.rotation;
            Vector3 r = q * Vector3.right, u = q * Vector3.up, f = q * Vector3.forward, h = size * 0.5f;
            var e = new Vector3(
                Mathf.Abs(r.x) * h.x + Mathf.Abs(u.x) * h.y + Mathf.Abs(f.x) * h.z,
                Mathf.Abs(r.y) * h.x + Mathf.Abs(u.y) * h.y + Mathf.Abs(f.y) * h.z,
                Mathf.Abs(r.z) * h.x + Mathf.Abs(u.z) * h.y + Mathf.Abs(f.z) * h.z);
            return new Bounds(t.TransformPoint(center), e * 2f);
        }

        /// <summary>Включённые коллайдеры активных объектов на слоях маски.</summary>
        internal static List<Collider> Colliders(int layerMask, QueryTriggerInteraction query)
        {
            var list = new List<Collider>();
            foreach (var go in Engine.Objects)
            {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                foreach (var c in go._components)
                    if (c is Collider col && col.enabled && !(col.isTrigger && query == QueryTriggerInteraction.Ignore))
                        list.Add(col);
            }
            return list;
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction)
        {
            int count = 0;
            foreach (var c in Colliders(layerMask, queryTriggerInteraction))
            {
                if (count >= results.Length) break;
                // Tests the collider's axis-aligned box rather than its exact shape, as Unity
                // does, so the corners of a sphere or rotated box count as overlap.
                Bounds b = c.bounds;
                Vector3 lo = b.min, hi = b.max, closest = position;
                for (int i = 0; i < 3; i++) closest[i] = Mathf.Clamp(position[i], lo[i], hi[i]);
                if ((closest - position).sqrMagnitude <= radius * radius) results[count++] = c;
            }
            return count;
        }

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance,
            int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var hits = new List<RaycastHit>();
            Vector3 dir = direction.normalized;
            foreach (var c in Colliders(layerMask, queryTriggerInteraction))
            {
                Bounds b = c.bounds;
                // Growing the box by the radius sweeps a cube rather than a sphere, so edges and
                // corners are hit earlier than in Unity's exact sphere cast.
                b.extents += Vector3.one * radius;
                if (RayHits(origin, dir, b, maxDistance, out float t))
                    hits.Add(new RaycastHit { collider = c, distance = t, point = origin + dir * t });
            }
            return hits.ToArray();
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo,
            float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            bool any = false;
            // A collider that already overlaps the start is reported at distance 0 here, unlike
            // Unity's SphereCast, which does not detect such colliders.
            foreach (var h in SphereCastAll(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction))
            {
                if (any && h.distance >= hitInfo.distance) continue;
                hitInfo = h;
                any = true;
            }
            return any;
        }

        static bool RayHits(Vector3 o, Vector3 d, Bounds b, float maxDistance, out float tEnter)
        {
            tEnter = 0f;
            float tExit = maxDistance;
            Vector3 lo = b.min, hi = b.max;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) return false;
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                tEnter = Mathf.Max(tEnter, t1);
                tExit = Mathf.Min(tExit, t2);
                if (tEnter > tExit) return false;
            }
            return true;
        }

        /// <summary>Каждый CharacterController против каждого триггера: вход и выход по перекрытию границ.</summary>
        internal static void SendTriggerMessages()
        {
            // Only pairs of a CharacterController and a trigger are reported, unlike Unity, which
            // also reports triggers touching Rigidbody colliders.
            var all = Colliders(~0, QueryTriggerInteraction.Collide);
            var now = new HashSet<(Collider, Collider)>();
            foreach (var c in all)
            {
                if (!(c is CharacterController cc)) continue;
                foreach (var t in all)
                    if (t.isTrigger && t.gameObject != cc.gameObject && cc.bounds.Intersects(t.bounds)) now.Add((cc, t));
            }
            foreach (var pair in now)
                if (!_touching.Contains(pair)) Send(pair, "OnTriggerEnter");
            foreach (var pair in _touching)
                if (!now.Contains(pair) && pair.Item1 && pair.Item2) Send(pair, "OnTriggerExit");
            _touching = now;
        }

        static void Send((Collider a, Collider b) pair, string message)
        {
            Message(pair.a.gameObject, message, pair.b);
            Message(pair.b.gameObject, message, pair.a);
        }

        static void Message(GameObject go, string message, Collider other)
        {
            foreach (var c in go._components.ToArray())
                if (c is MonoBehaviour m && m._awoken && !m._queued) m.Call(message, other);
        }

        internal static void Forget() => _touching.Clear();
    }
}
