// Stand-in for the engine's physics and camera: axis-aligned scaled box colliders, ray and capsule
// casts against the masked layers, and a perspective camera's ScreenPointToRay.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal void bounds(float grow, out Vector3 min, out Vector3 max)
        {
            var c = transform.TransformPoint(center);
            var s = Vector3.Scale(transform.lossyScale, size);
            var half = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)) / 2 + Vector3.one * grow;
            min = c - half;
            max = c + half;
        }
    }

    public struct Ray
    {
        public Vector3 origin { get; private set; }
        public Vector3 direction { get; private set; }
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
    }

    public static class Physics
    {
        /// <summary>
        /// A ray that starts inside a box hits it at distance 0 here, while Unity's Raycast and
        /// CapsuleCast do not report colliders that contain the starting point.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
        {
            return cast(ray.origin, ray.direction, 0, maxDistance, layerMask, out hit);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask)
        {
            return cast(origin, direction.normalized, 0, maxDistance, layerMask, out hit);
        }

        /// <summary>The capsule is taken as rays from its two ends against boxes grown by its radius.</summary>
        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask)
        {
            RaycastHit first, second;
            bool a = cast(point1, direction.normalized, radius, maxDistance, layerMask, out first);
            bool b = cast(point2, direction.normalized, radius, maxDistance, layerMask, out second);
            hit = a && (!b || first.distance <= second.distance) ? first : second;
            return a || b;
        }

        static bool cast(Vector3 origin, Vector3 direction, float grow, float maxDistance, int layerMask, out RaycastHit hit)
        {
            hit = new RaycastHit();
            bool found = false;
            foreach (var box in GameObject.all.Where(g => g.activeInHierarchy && (layerMask & (1 << g.layer)) != 0).SelectMany(g => g.components.OfType<BoxCollider>()))
            {
                if (!box.enabled) continue;
                Vector3 min, max;
                box.bounds(grow, out min, out max);
                float distance;
                if (intersect(origin, direction, min, max, out distance) && distance <= maxDistance && (!found || distance < hit.distance))
                {
                    found = true;
                    hit = new RaycastHit { point = origin + direction * distance, distance = distance, collider = box };
                }
            }
            return found;
        }

        /// <summary>Slab test; a ray starting inside a box hits it at distance 0.</summary>
        static bool intersect(Vector3 origin, Vector3 direction, Vector3 min, Vector3 max, out float distance)
        {
            float near = 0, far = float.PositiveInfinity;
            float[] o = { origin.x, origin.y, origin.z }, d = { direction.x, direction.y, direction.z };
            float[] lo = { min.x, min.y, min.z }, hi = { max.x, max.y, max.z };
            distance = 0;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) return false;
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
                if (near > far) return false;
            }
            distance = near;
            return true;
        }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60;

        /// <summary>The active camera tagged MainCamera.</summary>
        public static Camera main
        {
            // Whether the camera is enabled is not checked here, unlike Unity, which returns only
            // an enabled camera tagged MainCamera.
            get { return GameObject.all.Where(g => g.activeInHierarchy && g.tag == "MainCamera").Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null); }
        }

        public Ray ScreenPointToRay(Vector3 screenPoint)
        {
            var tan = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
            var aspect = (float)Screen.width / Screen.height;
            var local = new Vector3((screenPoint.x / Screen.width * 2 - 1) * tan * aspect, (screenPoint.y / Screen.height * 2 - 1) * tan, 1);
            return new Ray(transform.position, transform.rotation * local);
        }
    }
}
