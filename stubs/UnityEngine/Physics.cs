// Stand-in for Unity's physics: box colliders, raycasts, rigidbodies with a plain wheel drive, and
// trigger and collision events. There is no collision response.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
    }

    /// <summary>Its world box is the transform's position and scale; rotation is ignored.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal Vector3 Min => WorldCenter - Half;
        internal Vector3 Max => WorldCenter + Half;
        Vector3 WorldCenter => transform.position + Vector3.Scale(center, transform.lossyScale);
        Vector3 Half
        {
            get
            {
                Vector3 s = Vector3.Scale(size, transform.lossyScale) * 0.5f;
                return new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
            }
        }

        internal bool Contains(Vector3 p) =>
            p.x >= Min.x && p.x <= Max.x && p.y >= Min.y && p.y <= Max.y && p.z >= Min.z && p.z <= Max.z;

        internal bool Overlaps(BoxCollider o) =>
            Min.x < o.Max.x && o.Min.x < Max.x && Min.y < o.Max.y && o.Min.y < Max.y && Min.z < o.Max.z && o.Min.z < Max.z;
    }

    public class Collision
    {
        public GameObject gameObject => collider.gameObject;
        public Collider collider { get; internal set; }
        public Transform transform => collider.transform;
    }

    public enum ForceMode { Force, Impulse }

    /// <summary>
    /// No gravity is applied: Step only moves a body by its velocity, whereas a Unity Rigidbody
    /// falls under gravity by default.
    /// </summary>
    public class Rigidbody : Component
    {
        public float mass = 1;
        public Vector3 velocity;
        public bool isKinematic;
        public Vector3 centerOfMass;
        public float maxAngularVelocity = 7;
        public float angularDrag = 0.05f;

        /// <summary>
        /// The velocity changes at once, even on a kinematic body; Unity applies forces during the
        /// next physics step and ignores them on kinematic bodies.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) =>
            velocity += force / mass * (mode == ForceMode.Impulse ? 1 : Time.fixedDeltaTime);
    }

    public struct WheelFrictionCurve
    {
        public float extremumSlip, extremumValue, asymptoteSlip, asymptoteValue, stiffness;
    }

    public struct WheelHit
    {
        public Vector3 point;
    }

    /// <summary>
    /// This derives from Component, not from Collider as Unity's WheelCollider does.
    /// </summary>
    public class WheelCollider : Component
    {
        public float radius = 0.5f;
        public float suspensionDistance = 0.1f;
        public float motorTorque;
        public float brakeTorque;
        public float steerAngle;
        public WheelFrictionCurve forwardFriction;
        public WheelFrictionCurve sidewaysFriction;

        /// <summary>From its body's forward speed and its radius.</summary>
        public float rpm
        {
            get
            {
                Rigidbody body = Physics.BodyOf(this);
                return body == null ? 0 : Vector3.Dot(body.velocity, body.transform.forward) / (2 * (float)Math.PI * radius) * 60;
            }
        }

        public bool isGrounded => GetGroundHit(out _);

        public bool GetGroundHit(out WheelHit hit)
        {
            bool grounded = Physics.Raycast(transform.position, -transform.up, out RaycastHit ray, radius + suspensionDistance);
            hit = new WheelHit { point = ray.point };
            return grounded;
        }
    }

    public static class Physics
    {
        internal static readonly HashSet<(BoxCollider, BoxCollider)> contacts = new HashSet<(BoxCollider, BoxCollider)>();
        const float Wheelbase = 2.5f;

        static List<BoxCollider> Colliders() =>
            Engine.Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<BoxCollider>()).Where(c => c.enabled).ToList();

        /// <summary>The nearest non-trigger box within the distance and mask, skipping a box that holds the start.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = -1)
        {
            hitInfo = new RaycastHit();
            Vector3 d = direction.normalized;
            float best = float.PositiveInfinity;
            foreach (var box in Colliders())
            {
                // Triggers are always skipped, whereas Unity's raycasts hit triggers by default.
                // The default mask of -1 lets every layer through, whereas Unity's default mask
                // leaves out the Ignore Raycast layer.
                if (box.isTrigger || (layerMask & (1 << box.gameObject.layer)) == 0 || box.Contains(origin)) continue;
                float near = 0, far = maxDistance;
                Vector3 min = box.Min, max = box.Max;
                bool miss = false;
                for (int axis = 0; axis < 3 && !miss; axis++)
                {
                    float o = axis == 0 ? origin.x : axis == 1 ? origin.y : origin.z;
                    float v = axis == 0 ? d.x : axis == 1 ? d.y : d.z;
                    float lo = axis == 0 ? min.x : axis == 1 ? min.y : min.z;
                    float hi = axis == 0 ? max.x : axis == 1 ? max.y : max.z;
                    if (Math.Abs(v) < 1e-7f)
                    {
                        miss = o < lo || o > hi;
                        continue;
                    }
                    float t1 = (lo - o) / v, t2 = (hi - o) / v;
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                    miss = near > far;
                }
                if (miss || near >= best) continue;
                best = near;
                hitInfo = new RaycastHit { point = origin + d * near, distance = near, collider = box };
            }
            return hitInfo.collider != null;
        }

        /// <summary>Drives and moves each body that is not kinematic, then sends the events of boxes that begin to overlap.</summary>
        internal static void Step(float dt)
        {
            foreach (var body in Engine.Objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<Rigidbody>()).Where(b => b != null && !b.isKinematic).ToList())
            {
                Drive(body, dt);
                body.transform.position += body.velocity * dt;
            }

            var colliders = Colliders();
            var now = new HashSet<(BoxCollider, BoxCollider)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    BoxCollider a = colliders[i], b = colliders[j];
                    if (a.transform.Root == b.transform.Root || !(Moving(a) || Moving(b)) || !a.Overlaps(b)) continue;
                    now.Add((a, b));
                    if (contacts.Contains((a, b))) continue;
                    // Only Enter messages are sent; Unity also sends the Stay and Exit messages,
                    // which this stub never sends.
                    if (a.isTrigger || b.isTrigger)
                    {
                        Send(a, "OnTriggerEnter", b);
                        Send(b, "OnTriggerEnter", a);
                    }
                    else
                    {
                        Send(a, "OnCollisionEnter", new Collision { collider = b });
                        Send(b, "OnCollisionEnter", new Collision { collider = a });
                    }
                }
            contacts.Clear();
            contacts.UnionWith(now);
        }

        /// <summary>The body on the component's object or its nearest parent that has one.</summary>
        internal static Rigidbody BodyOf(Component c)
        {
            for (Transform t = c.transform; t != null; t = t.parent)
                if (t.GetComponent<Rigidbody>() is Rigidbody body) return body;
            return null;
        }

        static bool Moving(Collider c) => BodyOf(c) is Rigidbody body && !body.isKinematic;

        static void Send(Collider to, string message, object arg)
        {
            Engine.SendTo(to.gameObject, message, arg);
            Rigidbody body = BodyOf(to);
            if (body != null && body.gameObject != to.gameObject) Engine.SendTo(body.gameObject, message, arg);
        }

        static void Drive(Rigidbody body, float dt)
        {
            var wheels = body.gameObject.transform.children.SelectMany(Tree).Select(t => t.GetComponent<WheelCollider>())
                .Where(w => w != null && w.gameObject.activeInHierarchy && w.isGrounded).ToList();
            if (wheels.Count == 0) return;
            Transform t = body.transform;
            float speed = Vector3.Dot(body.velocity, t.forward);
            speed += wheels.Sum(w => w.motorTorque / w.radius) / body.mass * dt;
            float brake = wheels.Sum(w => Math.Max(0, w.brakeTorque) / w.radius) / body.mass * dt;
            speed = speed > 0 ? Math.Max(0, speed - brake) : Math.Min(0, speed + brake);
            var steering = wheels.Where(w => w.steerAngle != 0).ToList();
            if (steering.Count > 0)
            {
                float steer = steering.Average(w => w.steerAngle) * Mathf.Deg2Rad;
                float yaw = speed * (float)Math.Tan(steer) / Wheelbase * dt * Mathf.Rad2Deg;
                t.rotation = t.rotation * Quaternion.Euler(0, yaw, 0);
            }
            body.velocity = t.forward * speed;
        }

        static IEnumerable<Transform> Tree(Transform t) => new[] { t }.Concat(t.children.SelectMany(Tree));
    }
}
