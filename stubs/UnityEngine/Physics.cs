// Unity engine stand-in: Physics queries against the enabled colliders of the scene (layer masks honoured),
// the colliders (box, sphere, capsule as shapes; MeshCollider by its triangles), Rigidbody keeping its values, LayerMask.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Vector2 textureCoord { get; set; }
        public int triangleIndex { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
    }

    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;

        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);

        public static bool queriesHitTriggers { get; set; } = true;

        private static IEnumerable<Collider> Colliders(int layerMask, QueryTriggerInteraction q)
        {
            foreach (var go in Engine.AllGameObjects())
            {
                if (!go.activeInHierarchy || ((1 << go.layer) & layerMask) == 0) continue;
                foreach (var c in go.GetComponents<Collider>())
                {
                    if (!c.enabled) continue;
                    if (c.isTrigger && (q == QueryTriggerInteraction.Ignore || (q == QueryTriggerInteraction.UseGlobal && !queriesHitTriggers))) continue;
                    yield return c;
                }
            }
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in Colliders(layerMask, queryTriggerInteraction))
            {
                if (c.Raycast(ray, out var hit, maxDistance)) hits.Add(hit);
            }
            // Hits are sorted nearest first. Unity's RaycastAll returns its hits in no guaranteed
            // order.
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
            => RaycastAll(new Ray(origin, direction), maxDistance, layerMask);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = RaycastAll(ray, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.FirstOrDefault();
            return hits.Length > 0;
        }

        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
            => Raycast(ray, out _, maxDistance, layerMask);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
            => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
            => Raycast(new Ray(origin, direction), out _, maxDistance, layerMask);

        /// <summary>Colliders whose shape comes within radius of the segment point0-point1.</summary>
        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var result = new List<Collider>();
            foreach (var c in Colliders(layerMask, queryTriggerInteraction))
            {
                // Tests only nine evenly spaced points on the segment against each collider's
                // local box. A collider reached only between two samples is missed, while Unity
                // tests the exact swept shape.
                for (int i = 0; i <= 8; i++)
                {
                    var p = Vector3.Lerp(point0, point1, i / 8f);
                    if ((c.ClosestPoint(p) - p).sqrMagnitude <= radius * radius) { result.Add(c); break; }
                }
            }
            return result.ToArray();
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
            => OverlapCapsule(position, position, radius, layerMask);
    }

    public class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private bool m_IsTrigger;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }

        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        public PhysicMaterial sharedMaterial { get; set; }

        /// <summary>
        /// An independent value here, with no link to sharedMaterial. In Unity this property
        /// returns the collider's own copy of the shared material.
        /// </summary>
        public PhysicMaterial material { get; set; }

        /// <summary>World bounds of the shape.</summary>
        public Bounds bounds
        {
            get
            {
                var local = LocalBounds();
                var m = transform.localToWorldMatrix;
                var b = new Bounds(m.MultiplyPoint3x4(local.center), Vector3.zero);
                var e = local.extents;
                for (int i = 0; i < 8; i++)
                {
                    b.Encapsulate(m.MultiplyPoint3x4(local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
                }
                return b;
            }
        }

        internal virtual Bounds LocalBounds() => new Bounds(Vector3.zero, Vector3.zero);

        /// <summary>Hit test in the collider's local space; shapes other than meshes test their local box.</summary>
        internal virtual bool LocalRaycast(Ray localRay, out float distance, out Vector3 localNormal)
        {
            localNormal = Vector3.up;
            var b = LocalBounds();
            if (!b.IntersectRay(localRay, out distance)) return false;
            var p = localRay.GetPoint(distance) - b.center;
            var e = b.extents;
            var n = new Vector3(e.x > 0 ? p.x / e.x : 0, e.y > 0 ? p.y / e.y : 0, e.z > 0 ? p.z / e.z : 0);
            float ax = Mathf.Abs(n.x), ay = Mathf.Abs(n.y), az = Mathf.Abs(n.z);
            localNormal = ax >= ay && ax >= az ? new Vector3(Mathf.Sign(n.x), 0, 0) : ay >= az ? new Vector3(0, Mathf.Sign(n.y), 0) : new Vector3(0, 0, Mathf.Sign(n.z));
            return true;
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            var m = transform.localToWorldMatrix;
            var inv = m.inverse;
            var localOrigin = inv.MultiplyPoint3x4(ray.origin);
            var localDir = inv.MultiplyVector(ray.direction);
            if (localDir == Vector3.zero) return false;
            if (!LocalRaycast(new Ray(localOrigin, localDir), out float ld, out var ln)) return false;
            var localPoint = localOrigin + localDir.normalized * ld;
            var world = m.MultiplyPoint3x4(localPoint);
            float d = Vector3.Distance(ray.origin, world);
            if (d > maxDistance) return false;
            hitInfo = new RaycastHit { point = world, distance = d, collider = this, normal = inv.transpose.MultiplyVector(ln).normalized };
            return true;
        }

        public Vector3 ClosestPoint(Vector3 position)
        {
            var m = transform.localToWorldMatrix;
            var local = m.inverse.MultiplyPoint3x4(position);
            // Every shape, meshes included, is reduced to its local bounding box. Unity follows
            // the actual shape.
            return m.MultiplyPoint3x4(LocalBounds().ClosestPoint(local));
        }

        public Vector3 ClosestPointOnBounds(Vector3 position) => bounds.ClosestPoint(position);
    }

    public class PhysicMaterial : Object { }

    public class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private Vector3 m_Size = Vector3.one;

        public Vector3 center { get => m_Center; set => m_Center = value; }

        public Vector3 size { get => m_Size; set => m_Size = value; }

        internal override Bounds LocalBounds() => new Bounds(m_Center, m_Size);
    }

    public class SphereCollider : Collider
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private float m_Radius = 0.5f;

        public Vector3 center { get => m_Center; set => m_Center = value; }

        public float radius { get => m_Radius; set => m_Radius = value; }

        /// <summary>
        /// The sphere is treated as a cube of side 2 × radius for raycasts and closest points,
        /// unlike Unity, which uses the round shape.
        /// </summary>
        internal override Bounds LocalBounds() => new Bounds(m_Center, Vector3.one * m_Radius * 2f);
    }

    public class CapsuleCollider : Collider
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private float m_Radius = 0.5f;
        [SerializeField] private float m_Height = 2f;
        [SerializeField] private int m_Direction = 1;

        public Vector3 center { get => m_Center; set => m_Center = value; }

        public float radius { get => m_Radius; set => m_Radius = value; }

        public float height { get => m_Height; set => m_Height = value; }

        public int direction { get => m_Direction; set => m_Direction = value; }

        internal override Bounds LocalBounds()
        {
            var size = Vector3.one * m_Radius * 2f;
            // The capsule is a box with no rounded ends here, so its corners can take hits that
            // Unity's capsule would not.
            size[m_Direction] = Mathf.Max(m_Height, m_Radius * 2f);
            return new Bounds(m_Center, size);
        }
    }

    public class MeshCollider : Collider
    {
        [SerializeField] private Mesh m_SharedMesh;
        [SerializeField] private bool m_Convex;

        public Mesh sharedMesh { get => m_SharedMesh; set => m_SharedMesh = value; }

        public bool convex { get => m_Convex; set => m_Convex = value; }

        public MeshColliderCookingOptions cookingOptions { get; set; }

        internal override void OnAdded() => m_SharedMesh = GetComponent<MeshFilter>()?.sharedMesh;

        internal override Bounds LocalBounds() => m_SharedMesh != null ? m_SharedMesh.bounds : base.LocalBounds();

        internal override bool LocalRaycast(Ray localRay, out float distance, out Vector3 localNormal)
        {
            distance = float.MaxValue;
            localNormal = Vector3.up;
            if (m_SharedMesh == null) return false;
            if (!m_SharedMesh.bounds.IntersectRay(localRay, out _) && !m_SharedMesh.bounds.Contains(localRay.origin)) return false;
            var v = m_SharedMesh.vertices;
            var t = m_SharedMesh.triangles;
            bool hit = false;
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                if (RayTriangle(localRay, v[t[i]], v[t[i + 1]], v[t[i + 2]], out float d) && d < distance)
                {
                    distance = d;
                    localNormal = Vector3.Cross(v[t[i + 1]] - v[t[i]], v[t[i + 2]] - v[t[i]]).normalized;
                    hit = true;
                }
            }
            return hit;
        }

        /// <summary>Möller–Trumbore, both faces.</summary>
        private static bool RayTriangle(Ray r, Vector3 a, Vector3 b, Vector3 c, out float d)
        {
            d = 0;
            var e1 = b - a;
            var e2 = c - a;
            var p = Vector3.Cross(r.direction, e2);
            float det = Vector3.Dot(e1, p);
            // A determinant of either sign is accepted, so back faces are hit. Unity's raycasts
            // skip mesh back faces unless Physics.queriesHitBackfaces is set.
            if (Mathf.Abs(det) < 1e-9f) return false;
            float inv = 1f / det;
            var s = r.origin - a;
            float u = Vector3.Dot(s, p) * inv;
            if (u < 0 || u > 1) return false;
            var q = Vector3.Cross(s, e1);
            float w = Vector3.Dot(r.direction, q) * inv;
            if (w < 0 || u + w > 1) return false;
            d = Vector3.Dot(e2, q) * inv;
            return d >= 0;
        }
    }

    [Flags]
    public enum MeshColliderCookingOptions
    {
        None = 0,
        CookForFasterSimulation = 2,
        EnableMeshCleaning = 4,
        WeldColocatedVertices = 8,
        UseFastMidphase = 16
    }

    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionY = 4,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezeRotation = 112,
        FreezeAll = 126
    }

    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5
    }

    /// <summary>Keeps its values; no simulation runs.</summary>
    public class Rigidbody : Component
    {
        [SerializeField] private bool m_IsKinematic;
        [SerializeField] private bool m_UseGravity = true;
        [SerializeField] private float m_Mass = 1f;

        public bool isKinematic { get => m_IsKinematic; set => m_IsKinematic = value; }

        public bool useGravity { get => m_UseGravity; set => m_UseGravity = value; }

        public float mass { get => m_Mass; set => m_Mass = value; }

        public Vector3 velocity { get; set; }

        public Vector3 angularVelocity { get; set; }

        public RigidbodyConstraints constraints { get; set; }

        public Vector3 position { get => transform.position; set => transform.position = value; }

        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        /// <summary>
        /// Moves the transform at once. Unity applies MovePosition during the next physics step.
        /// </summary>
        public void MovePosition(Vector3 p) => transform.position = p;

        public void MoveRotation(Quaternion r) => transform.rotation = r;

        /// <summary>
        /// The force is dropped and velocity keeps its value. In Unity, every mode changes the
        /// body's velocity at the next physics step.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { }

        public void Sleep() { }

        public void WakeUp() { }
    }

    [Serializable]
    public struct LayerMask
    {
        [SerializeField] private int m_Mask;

        private static readonly string[] s_Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;

        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        /// <summary>
        /// Only the six built-in names are known, so a user layer's name gives -1 here. Unity reads
        /// user layer names from the project settings.
        /// </summary>
        public static int NameToLayer(string layerName) => Array.IndexOf(s_Names, layerName);

        public static string LayerToName(int layer) => layer >= 0 && layer < s_Names.Length ? s_Names[layer] : "";

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames)
            {
                int l = NameToLayer(n);
                if (l >= 0) mask |= 1 << l;
            }
            return mask;
        }
    }
}
