// Stand-in for Unity written for this project (not Unity's code): ray and sphere casts against the box, sphere
// and mesh colliders of active objects (nearest hit, layer masks), RaycastHit and Mesh.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Transform transform => collider?.transform;
        public float distance { get; set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        internal static readonly List<Collider> colisores = new List<Collider>();

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
            => Lancar(origin, 0f, direction, out hitInfo, maxDistance, layerMask);

        // The sphere's radius widens boxes and spheres; against meshes the cast is taken as a ray.
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
            => Lancar(origin, radius, direction, out hitInfo, maxDistance, layerMask);

        static bool Lancar(Vector3 origem, float raio, Vector3 direcao, out RaycastHit hit, float max, int mascara)
        {
            hit = default;
            Vector3 d = direcao.normalized;
            if (d == Vector3.zero) return false;
            float melhor = max;
            bool achou = false;
            foreach (Collider c in colisores)
            {
                if (!c.enabled || c.destruido || (mascara & (1 << c.gameObject.layer)) == 0 || !c.gameObject.activeInHierarchy) continue;
                if (c.Intersectar(origem, d, raio, out float t, out Vector3 n) && t <= melhor)
                {
                    melhor = t; achou = true;
                    hit = new RaycastHit { collider = c, distance = t, normal = n, point = origem + d * t - n * raio };
                }
            }
            return achou;
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        // Distance t along the unit direction d to the first hit from outside (a ray starting inside misses, as in Unity).
        internal virtual bool Intersectar(Vector3 o, Vector3 d, float raio, out float t, out Vector3 normal) { t = 0; normal = Vector3.zero; return false; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override bool Intersectar(Vector3 origem, Vector3 d, float raio, out float t, out Vector3 normal)
        {
            t = 0; normal = Vector3.zero;
            // In local space the parameter along the ray stays the world distance (the map is affine).
            Vector3 o = transform.InverseTransformPoint(origem) - center, ld = transform.InverseTransformVector(d), s = transform.lossyScale;
            float[] po = { o.x, o.y, o.z }, pd = { ld.x, ld.y, ld.z };
            // The box grows by the radius along each axis, so its corners are square. Unity sweeps
            // a true sphere, whose rounded edges let some rays just past a corner miss that this
            // stub still counts as hits.
            float[] meio = { size.x / 2 + raio / Math.Abs(s.x), size.y / 2 + raio / Math.Abs(s.y), size.z / 2 + raio / Math.Abs(s.z) };
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int eixo = 0;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(pd[i]) < 1e-12f) { if (Math.Abs(po[i]) > meio[i]) return false; continue; }
                float t1 = (-meio[i] - po[i]) / pd[i], t2 = (meio[i] - po[i]) / pd[i];
                if (t1 > t2) { float x = t1; t1 = t2; t2 = x; }
                if (t1 > tmin) { tmin = t1; eixo = i; }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax) return false;
            }
            if (tmin < 0) return false;
            t = tmin;
            Vector3 n = eixo == 0 ? Vector3.right : eixo == 1 ? Vector3.up : Vector3.forward;
            if (pd[eixo] > 0) n = -n;
            normal = transform.TransformDirection(n);
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override bool Intersectar(Vector3 origem, Vector3 d, float raio, out float t, out Vector3 normal)
        {
            t = 0; normal = Vector3.zero;
            Vector3 s = transform.lossyScale, c = transform.TransformPoint(center);
            float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))) + raio;
            Vector3 oc = origem - c;
            float b = Vector3.Dot(oc, d), cc = oc.sqrMagnitude - r * r;
            if (cc < 0) return false;
            float disc = b * b - cc;
            if (disc < 0) return false;
            t = -b - (float)Math.Sqrt(disc);
            if (t < 0) return false;
            normal = (origem + d * t - c) / r;
            return true;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;

        // Triangles of sharedMesh in the object's transform, hit from either side.
        internal override bool Intersectar(Vector3 origem, Vector3 d, float raio, out float t, out Vector3 normal)
        {
            t = float.MaxValue; normal = Vector3.zero;
            if (sharedMesh == null || sharedMesh.vertices == null || sharedMesh.triangles == null) return false;
            Vector3 o = transform.InverseTransformPoint(origem), ld = transform.InverseTransformVector(d);
            Vector3[] v = sharedMesh.vertices;
            int[] tri = sharedMesh.triangles;
            Vector3 melhorN = Vector3.zero;
            for (int i = 0; i + 2 < tri.Length; i += 3)
            {
                Vector3 a = v[tri[i]], e1 = v[tri[i + 1]] - a, e2 = v[tri[i + 2]] - a;
                Vector3 p = Vector3.Cross(ld, e2);
                float det = Vector3.Dot(e1, p);
                if (Math.Abs(det) < 1e-12f) continue;
                Vector3 s = o - a;
                float u = Vector3.Dot(s, p) / det;
                if (u < 0 || u > 1) continue;
                Vector3 q = Vector3.Cross(s, e1);
                float w = Vector3.Dot(ld, q) / det;
                if (w < 0 || u + w > 1) continue;
                float tt = Vector3.Dot(e2, q) / det;
                // Back faces count as hits here. In Unity, a mesh raycast skips back faces unless
                // Physics.queriesHitBackfaces is set.
                if (tt >= 0 && tt < t) { t = tt; melhorN = Vector3.Cross(e1, e2); }
            }
            if (t == float.MaxValue) return false;
            normal = transform.TransformDirection(melhorN).normalized;
            if (Vector3.Dot(normal, d) > 0) normal = -normal;
            return true;
        }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];
        public void Clear() { vertices = new Vector3[0]; triangles = new int[0]; }
    }
}
