// Stand-in for the engine's physics (UnityEngine): box colliders, rigidbodies integrated each fixed step,
// trigger/collision enter messages from oriented-box overlaps (no contact response) and raycasts against boxes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;
    }

    // A type the code checks for; it takes no part in overlaps or raycasts here.
    public class MeshCollider : Collider
    {
    }

    public class Rigidbody : Component
    {
        public float mass = 1f;
        public bool useGravity = true;
        private bool kinematic;
        // A body made kinematic stops: it keeps no velocity to resume with when it is made dynamic again.
        public bool isKinematic
        {
            get { return kinematic; }
            set
            {
                kinematic = value;
                if (value)
                    velocity = angularVelocity = Vector3.zero;
            }
        }
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public float maxAngularVelocity = 7f;
        /// <summary>
        /// centerOfMass, interpolation and collisionDetectionMode are only stored here, and
        /// Integrate and the overlap tests never read them, whereas in Unity they change how the
        /// body is simulated.
        /// </summary>
        public Vector3 centerOfMass;
        public RigidbodyInterpolation interpolation;
        public CollisionDetectionMode collisionDetectionMode;

        // Accumulated since the last step: velocity change per second (forces) and immediate change (impulses).
        Vector3 accel, dv, angAccel, dw;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            Add(force, mode, ref accel, ref dv);
        }

        // Torque is applied about a unit inertia scaled by mass.
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            Add(torque, mode, ref angAccel, ref dw);
        }

        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            AddTorque(transform.rotation * torque, mode);
        }

        void Add(Vector3 v, ForceMode mode, ref Vector3 perSecond, ref Vector3 now)
        {
            switch (mode)
            {
                case ForceMode.Force: perSecond += v / mass; break;
                case ForceMode.Acceleration: perSecond += v; break;
                case ForceMode.Impulse: now += v / mass; break;
                default: now += v; break;
            }
        }

        internal void Integrate(float dt)
        {
            if (!isKinematic)
            {
                velocity += (useGravity ? Physics.gravity : Vector3.zero) * dt + accel * dt + dv;
                // No linear or angular drag is applied, so a spin set once never decays; Unity
                // damps angular velocity by default, with angularDrag starting at 0.05.
                angularVelocity += angAccel * dt + dw;
                if (angularVelocity.magnitude > maxAngularVelocity)
                    angularVelocity = angularVelocity.normalized * maxAngularVelocity;
                transform.position += velocity * dt;
                float w = angularVelocity.magnitude;
                if (w > 0f)
                    transform.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angularVelocity / w) * transform.rotation;
            }
            accel = dv = angAccel = dw = Vector3.zero;
        }
    }

    public struct RaycastHit
    {
        internal Collider hitCollider;
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider => hitCollider;
        public Rigidbody rigidbody => hitCollider != null ? hitCollider.attachedRigidbody : null;

        // The rigidbody's transform if there is one, else the collider's.
        public Transform transform
        {
            get
            {
                Rigidbody rb = rigidbody;
                return rb != null ? rb.transform : hitCollider != null ? hitCollider.transform : null;
            }
        }
    }

    public class Collision
    {
        /// <summary>
        /// Only the other collider is recorded; the contact points, impulse and relativeVelocity
        /// that Unity's Collision carries are not computed.
        /// </summary>
        internal Collision(Collider c)
        {
            collider = c;
        }

        public Collider collider { get; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
        public Rigidbody rigidbody => collider.attachedRigidbody;
    }

    public struct LayerMask
    {
        public int value { get; set; }
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2); // every layer but "Ignore Raycast"
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        // Pairs overlapping after the last step, with whether the pair is a trigger pair.
        static readonly Dictionary<(BoxCollider, BoxCollider), bool> touching = new Dictionary<(BoxCollider, BoxCollider), bool>();

        // Called by Engine.Reset: forgets overlaps and restores gravity.
        internal static void ResetState()
        {
            touching.Clear();
            gravity = new Vector3(0f, -9.81f, 0f);
        }

        // A box in world space: center, unit axes, half extents.
        struct Box
        {
            public BoxCollider col;
            public Vector3 c;
            public Vector3[] u;
            public float[] e;
        }

        static bool TryBox(BoxCollider col, out Box b)
        {
            b = default;
            if (col == null || !col.enabled || !col.gameObject.activeInHierarchy)
                return false;
            Transform t = col.transform;
            Vector3 s = t.lossyScale;
            b.col = col;
            b.c = t.TransformPoint(col.center);
            b.u = new[] { t.rotation * Vector3.right, t.rotation * Vector3.up, t.rotation * Vector3.forward };
            b.e = new[] { Mathf.Abs(col.size.x * s.x) / 2f, Mathf.Abs(col.size.y * s.y) / 2f, Mathf.Abs(col.size.z * s.z) / 2f };
            return b.e[0] > 1e-6f && b.e[1] > 1e-6f && b.e[2] > 1e-6f;
        }

        static List<Box> Boxes()
        {
            var list = new List<Box>();
            foreach (BoxCollider col in Engine.AllComponents<BoxCollider>())
                if (TryBox(col, out Box b))
                    list.Add(b);
            return list;
        }

        // Separating-axis test for two oriented boxes (touching counts as overlapping).
        static bool Overlap(Box a, Box b)
        {
            var r = new float[3, 3];
            var ar = new float[3, 3];
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                {
                    r[i, j] = Vector3.Dot(a.u[i], b.u[j]);
                    ar[i, j] = Mathf.Abs(r[i, j]) + 1e-6f;
                }
            Vector3 d = b.c - a.c;
            var t = new[] { Vector3.Dot(d, a.u[0]), Vector3.Dot(d, a.u[1]), Vector3.Dot(d, a.u[2]) };
            for (int i = 0; i < 3; i++)
                if (Mathf.Abs(t[i]) > a.e[i] + b.e[0] * ar[i, 0] + b.e[1] * ar[i, 1] + b.e[2] * ar[i, 2])
                    return false;
            for (int j = 0; j < 3; j++)
                if (Mathf.Abs(t[0] * r[0, j] + t[1] * r[1, j] + t[2] * r[2, j]) > b.e[j] + a.e[0] * ar[0, j] + a.e[1] * ar[1, j] + a.e[2] * ar[2, j])
                    return false;
            for (int i = 0; i < 3; i++)
            {
                int i1 = (i + 1) % 3, i2 = (i + 2) % 3;
                for (int j = 0; j < 3; j++)
                {
                    int j1 = (j + 1) % 3, j2 = (j + 2) % 3;
                    float ra = a.e[i1] * ar[i2, j] + a.e[i2] * ar[i1, j];
                    float rb = b.e[j1] * ar[i, j2] + b.e[j2] * ar[i, j1];
                    if (Mathf.Abs(t[i2] * r[i1, j] - t[i1] * r[i2, j]) > ra + rb)
                        return false;
                }
            }
            return true;
        }

        // Called by the engine once per fixed step, after FixedUpdate.
        internal static void Step(float dt)
        {
            foreach (Rigidbody rb in new List<Rigidbody>(Engine.AllComponents<Rigidbody>()))
                rb.Integrate(dt);

            List<Box> boxes = Boxes();
            var now = new Dictionary<(BoxCollider, BoxCollider), bool>();
            for (int i = 0; i < boxes.Count; i++)
                for (int j = i + 1; j < boxes.Count; j++)
                {
                    // Layers play no part in which pairs touch: every eligible pair of boxes is
                    // tested, while Unity skips pairs whose layers are turned off in its layer
                    // collision matrix.
                    BoxCollider a = boxes[i].col, b = boxes[j].col;
                    Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                    bool trigger = a.isTrigger || b.isTrigger;
                    // Triggers need a rigidbody on one side, solid contacts a non-kinematic one; never within one body.
                    bool eligible = trigger ? (ra != null || rb != null)
                        : ((ra != null && !ra.isKinematic) || (rb != null && !rb.isKinematic));
                    if (!eligible || (ra != null && ra == rb) || !Overlap(boxes[i], boxes[j]))
                        continue;
                    if (touching.TryGetValue((b, a), out bool was))
                        now[(b, a)] = was;
                    else
                        now[(a, b)] = touching.TryGetValue((a, b), out was) ? was : trigger;
                }

            var ended = new List<KeyValuePair<(BoxCollider, BoxCollider), bool>>();
            foreach (var kv in touching)
                if (!now.ContainsKey(kv.Key))
                    ended.Add(kv);
            var started = new List<KeyValuePair<(BoxCollider, BoxCollider), bool>>();
            foreach (var kv in now)
                if (!touching.ContainsKey(kv.Key))
                    started.Add(kv);
            touching.Clear();
            foreach (var kv in now)
                touching.Add(kv.Key, kv.Value);

            // Only trigger pairs get an exit message; solid contacts never get OnCollisionExit,
            // and no OnTriggerStay or OnCollisionStay is sent on later steps, unlike Unity.
            foreach (var kv in ended)
                if (kv.Value)
                {
                    Send(kv.Key.Item1, "OnTriggerExit", kv.Key.Item2);
                    Send(kv.Key.Item2, "OnTriggerExit", kv.Key.Item1);
                }
            foreach (var kv in started)
            {
                (BoxCollider a, BoxCollider b) = kv.Key;
                if (kv.Value)
                {
                    Send(a, "OnTriggerEnter", b);
                    Send(b, "OnTriggerEnter", a);
                }
                else
                {
                    Send(a, "OnCollisionEnter", new Collision(b));
                    Send(b, "OnCollisionEnter", new Collision(a));
                }
            }
        }

        // Delivered only to a live object that is active in the hierarchy.
        static void Send(Collider to, string method, object arg)
        {
            if (to != null && to.gameObject.activeInHierarchy)
                Engine.SendMessage(to.gameObject, method, arg);
        }

        // Nearest hit against enabled boxes (triggers included) whose layer is in layerMask; a box holding the origin is not hit.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo,
            float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            float best = maxDistance;
            bool found = false;
            foreach (Box b in Boxes())
            {
                if ((layerMask & (1 << b.col.gameObject.layer)) == 0)
                    continue;
                float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
                Vector3 n = Vector3.zero;
                Vector3 d = b.c - origin;
                bool miss = false;
                for (int i = 0; i < 3 && !miss; i++)
                {
                    float e = Vector3.Dot(b.u[i], d), f = Vector3.Dot(b.u[i], dir);
                    if (Mathf.Abs(f) < 1e-9f)
                    {
                        miss = Mathf.Abs(e) > b.e[i];
                        continue;
                    }
                    float t1 = (e - b.e[i]) / f, t2 = (e + b.e[i]) / f;
                    if (t1 > t2)
                        (t1, t2) = (t2, t1);
                    if (t1 > tmin)
                    {
                        tmin = t1;
                        n = f > 0f ? -b.u[i] : b.u[i];
                    }
                    tmax = Mathf.Min(tmax, t2);
                    miss = tmin > tmax;
                }
                if (miss || tmin < 0f || tmin > best)
                    continue;
                best = tmin;
                found = true;
                hitInfo = new RaycastHit { hitCollider = b.col, point = origin + dir * tmin, normal = n, distance = tmin };
            }
            return found;
        }
    }
}
