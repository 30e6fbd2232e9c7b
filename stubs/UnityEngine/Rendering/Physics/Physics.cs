// Stand-in for UnityEngine.Physics, the colliders, Rigidbody and RaycastHit: ray casts against box and sphere colliders, no simulation.
namespace UnityEngine
{
    /// <summary>
    /// Scene queries. Raycast tests the ray against every enabled box and sphere collider on an
    /// active object, each in its own local space (so rotated and scaled boxes are exact), and
    /// reports the nearest hit. Bodies are not simulated.
    /// </summary>
    public class Physics
    {
        private const int IgnoreRaycastLayer = 2;

        public static bool autoSyncTransforms { get; set; }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = default(RaycastHit);
            float nearest = float.PositiveInfinity;
            foreach (Collider collider in Object.FindObjectsOfType<Collider>())
            {
                if (!collider.enabled || collider.gameObject.layer == IgnoreRaycastLayer)
                {
                    continue;
                }
                Transform t = collider.transform;
                Vector3 origin = t.InverseTransformPoint(ray.origin);
                Vector3 direction = t.InverseTransformPoint(ray.origin + ray.direction) - origin;
                float distance;
                if (collider.IntersectLocal(origin, direction, out distance) && distance < nearest)
                {
                    nearest = distance;
                    hitInfo = new RaycastHit(collider, ray.GetPoint(distance));
                }
            }
            return hitInfo.collider != null;
        }
    }

    /// <summary>
    /// The nearest collider a ray met, and where.
    /// </summary>
    public struct RaycastHit
    {
        internal RaycastHit(Collider collider, Vector3 point)
        {
            this.collider = collider;
            this.point = point;
        }

        public Collider collider { get; }

        public Vector3 point { get; }
    }

    /// <summary>
    /// Base of the 3D colliders: enabled, and world bounds from the local shape and the transform.
    /// </summary>
    public class Collider : Component
    {
        [SerializeField] private bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public Bounds bounds
        {
            get { return Renderer.TransformBounds(transform, LocalBounds); }
        }

        internal virtual Bounds LocalBounds
        {
            get { return new Bounds(); }
        }

        /// <summary>
        /// The first distance t >= 0 at which origin + t * direction, in local space, meets the
        /// shape; with direction the local image of a unit world step, t is in world units.
        /// </summary>
        internal virtual bool IntersectLocal(Vector3 origin, Vector3 direction, out float distance)
        {
            distance = 0f;
            return false;
        }
    }

    /// <summary>
    /// A box around a local centre.
    /// </summary>
    public class BoxCollider : Collider
    {
        [SerializeField] private Vector3 _center;
        [SerializeField] private Vector3 _size = Vector3.one;

        public Vector3 center
        {
            get { return _center; }
            set { _center = value; }
        }

        public Vector3 size
        {
            get { return _size; }
            set { _size = value; }
        }

        internal override Bounds LocalBounds
        {
            get { return new Bounds(_center, _size); }
        }

        /// <summary>
        /// Slab test: the ray's entry and exit over the three pairs of box faces.
        /// </summary>
        internal override bool IntersectLocal(Vector3 origin, Vector3 direction, out float distance)
        {
            Vector3 min = _center - _size * 0.5f, max = _center + _size * 0.5f;
            float enter = 0f, exit = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = axis == 0 ? origin.x : axis == 1 ? origin.y : origin.z;
                float d = axis == 0 ? direction.x : axis == 1 ? direction.y : direction.z;
                float lo = axis == 0 ? min.x : axis == 1 ? min.y : min.z;
                float hi = axis == 0 ? max.x : axis == 1 ? max.y : max.z;
                if (System.Math.Abs(d) < 1e-9f)
                {
                    if (o < lo || o > hi)
                    {
                        distance = 0f;
                        return false;
                    }
                    continue;
                }
                float t0 = (lo - o) / d, t1 = (hi - o) / d;
                enter = System.Math.Max(enter, System.Math.Min(t0, t1));
                exit = System.Math.Min(exit, System.Math.Max(t0, t1));
            }
            distance = enter;
            return enter <= exit;
        }
    }

    /// <summary>
    /// A sphere of radius 0.5 around the local origin, as the engine adds it.
    /// </summary>
    public class SphereCollider : Collider
    {
        private const float Radius = 0.5f;

        internal override Bounds LocalBounds
        {
            get { return new Bounds(Vector3.zero, Vector3.one * (Radius * 2f)); }
        }

        internal override bool IntersectLocal(Vector3 origin, Vector3 direction, out float distance)
        {
            float a = Vector3.Dot(direction, direction);
            float b = 2f * Vector3.Dot(origin, direction);
            float c = Vector3.Dot(origin, origin) - Radius * Radius;
            float discriminant = b * b - 4f * a * c;
            distance = 0f;
            if (discriminant < 0f || a == 0f)
            {
                return false;
            }
            float root = (float)System.Math.Sqrt(discriminant);
            float near = (-b - root) / (2f * a), far = (-b + root) / (2f * a);
            distance = near >= 0f ? near : 0f;
            return far >= 0f;
        }
    }

    /// <summary>
    /// A physics body; it keeps its settings and is not simulated.
    /// </summary>
    public class Rigidbody : Component
    {
        [SerializeField] private bool _isKinematic;
        [SerializeField] private bool _useGravity = true;

        public bool isKinematic
        {
            get { return _isKinematic; }
            set { _isKinematic = value; }
        }

        public bool useGravity
        {
            get { return _useGravity; }
            set { _useGravity = value; }
        }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
        {
        }

        public void AddTorque(Vector3 torque, ForceMode mode)
        {
        }
    }

    public enum ForceMode { Impulse = 1 }

    /// <summary>
    /// Base of the 2D colliders: world bounds from the local shape and the transform.
    /// </summary>
    public class Collider2D : Behaviour
    {
        public Bounds bounds
        {
            get { return Renderer.TransformBounds(transform, LocalBounds); }
        }

        internal virtual Bounds LocalBounds
        {
            get { return new Bounds(); }
        }
    }

    /// <summary>
    /// A 2D box around the local origin.
    /// </summary>
    public class BoxCollider2D : Collider2D
    {
        [SerializeField] private Vector2 _size = Vector2.one;

        public Vector2 size
        {
            get { return _size; }
            set { _size = value; }
        }

        internal override Bounds LocalBounds
        {
            get { return new Bounds(Vector3.zero, new Vector3(_size.x, _size.y, 0f)); }
        }
    }

    /// <summary>
    /// A 2D contact; no 2D bodies are simulated, so none is ever reported.
    /// </summary>
    public class Collision2D
    {
    }
}
