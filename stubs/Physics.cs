// Stand-in for Unity's physics (UnityEngine: Physics, Rigidbody, BoxCollider, ConfigurableJoint,
// raycasts, triggers, collisions). Plain: colliders are axis-aligned boxes at their object's
// position, with no friction and no bounce. Joined bodies move as one; a body that ends a step
// inside static ground is lifted onto it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public enum ConfigurableJointMotion { Locked, Limited, Free }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezeRotation = FreezeRotationX | FreezeRotationY | FreezeRotationZ,
    }

    [Serializable]
    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
    }

    public class Collision
    {
        public Vector3 relativeVelocity;
    }

    public class Collider : Component
    {
        public bool isTrigger;
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        public override Bounds bounds => new Bounds(transform.position + center, size);
    }

    /// <summary>
    /// Position and rotation are its transform's. Forces gather until the next physics step.
    /// </summary>
    public class Rigidbody : Component
    {
        internal Vector3 pendingVelocity;
        internal Vector3 pendingAngular;

        public float mass = 1f;
        public bool isKinematic;
        public float linearDamping;
        public float angularDamping = 0.05f;
        public RigidbodyConstraints constraints;
        public Vector3 linearVelocity { get; set; }
        public Vector3 angularVelocity { get; set; }

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        static Vector3 Change(Vector3 value, ForceMode mode, float mass) => mode switch
        {
            ForceMode.Force => value / mass * Time.fixedDeltaTime,
            ForceMode.Acceleration => value * Time.fixedDeltaTime,
            ForceMode.Impulse => value / mass,
            _ => value,
        };

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) => pendingVelocity += Change(force, mode, mass);

        /// <summary>
        /// The inertia is taken as the mass about every axis.
        /// </summary>
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => pendingAngular += Change(torque, mode, mass);

        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => AddTorque(rotation * torque, mode);
    }

    public class Joint : Component
    {
        Rigidbody connected;
        internal Vector3 offsetPosition;
        internal Quaternion offsetRotation;

        /// <summary>
        /// Connecting a body keeps this body at the offset and relative rotation it has now.
        /// </summary>
        public Rigidbody connectedBody
        {
            get => connected;
            set
            {
                if (value == connected) return;
                connected = value;
                if (value != null)
                {
                    var inverse = Quaternion.Inverse(value.rotation);
                    offsetPosition = inverse * (transform.position - value.position);
                    offsetRotation = inverse * transform.rotation;
                }
            }
        }
    }

    public class ConfigurableJoint : Joint
    {
        /// <summary>
        /// xMotion is stored but never read, so the joint holds this body locked to its connected
        /// body whatever motion is set, unlike Unity, where Free or Limited lets it slide along
        /// that axis.
        /// </summary>
        public ConfigurableJointMotion xMotion;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        static readonly HashSet<(Collider, Collider)> triggerPairs = new HashSet<(Collider, Collider)>();
        static readonly HashSet<Rigidbody> touching = new HashSet<Rigidbody>();

        /// <summary>
        /// Gravity is fixed and has no setter in this stub, unlike Unity, where Physics.gravity can
        /// be set.
        /// </summary>
        public static Vector3 gravity => new Vector3(0f, -9.81f, 0f);

        static IEnumerable<T> Active<T>() where T : Component =>
            EngineLoop.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).Where(c => !c.destroyed).ToList();

        static IEnumerable<Collider> Colliders() => Active<Collider>();

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            // UseGlobal always hits triggers here, whereas Unity follows
            // Physics.queriesHitTriggers for it.
            bool hitTriggers = queryTriggerInteraction != QueryTriggerInteraction.Ignore;
            var dir = direction.normalized;
            bool found = false;
            foreach (var collider in Colliders())
            {
                if ((layerMask & (1 << collider.gameObject.layer)) == 0 || (collider.isTrigger && !hitTriggers)) continue;
                if (RayBox(origin, dir, collider.bounds, out float distance, out var normal) && distance <= maxDistance && (!found || distance < hitInfo.distance))
                {
                    found = true;
                    hitInfo = new RaycastHit { point = origin + dir * distance, normal = normal, distance = distance };
                }
            }
            return found;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) =>
            Raycast(origin, direction, out _, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);

        /// <summary>
        /// Slab test; a ray that starts inside the box does not hit it, as in Unity.
        /// </summary>
        static bool RayBox(Vector3 origin, Vector3 dir, Bounds box, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            var min = box.min;
            var max = box.max;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = axis == 0 ? origin.x : axis == 1 ? origin.y : origin.z;
                float d = axis == 0 ? dir.x : axis == 1 ? dir.y : dir.z;
                float lo = axis == 0 ? min.x : axis == 1 ? min.y : min.z;
                float hi = axis == 0 ? max.x : axis == 1 ? max.y : max.z;
                if (Math.Abs(d) < 1e-9f)
                {
                    if (o < lo || o > hi) return false;
                    continue;
                }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                if (Math.Min(t1, t2) > enter)
                {
                    enter = Math.Min(t1, t2);
                    normal = axis == 0 ? new Vector3(-Math.Sign(d), 0f, 0f) : axis == 1 ? new Vector3(0f, -Math.Sign(d), 0f) : new Vector3(0f, 0f, -Math.Sign(d));
                }
                exit = Math.Min(exit, Math.Max(t1, t2));
            }
            distance = enter;
            return enter >= 0f && enter <= exit;
        }

        /// <summary>
        /// One fixed step: velocities, joined bodies, motion, ground contact, then triggers.
        /// </summary>
        internal static void Simulate(float dt)
        {
            var bodies = Active<Rigidbody>().ToList();
            foreach (var body in bodies)
            {
                if (!body.isKinematic)
                {
                    var v = body.linearVelocity + body.pendingVelocity + gravity * dt;
                    var w = body.angularVelocity + body.pendingAngular;
                    body.linearVelocity = v * Math.Max(0f, 1f - dt * body.linearDamping);
                    body.angularVelocity = Freeze(body, w * Math.Max(0f, 1f - dt * body.angularDamping));
                }
                body.pendingVelocity = Vector3.zero;
                body.pendingAngular = Vector3.zero;
            }

            // Bodies joined to another share its step: one velocity, weighted by mass.
            var joined = new Dictionary<Rigidbody, Joint>();
            foreach (var joint in Active<Joint>())
            {
                var own = joint.GetComponent<Rigidbody>();
                var root = joint.connectedBody;
                if (own != null && root && !own.isKinematic && !root.isKinematic && bodies.Contains(root)) joined[own] = joint;
            }
            foreach (var group in joined.GroupBy(j => j.Value.connectedBody))
            {
                var members = group.Select(j => j.Key).Append(group.Key).ToList();
                var shared = members.Aggregate(Vector3.zero, (sum, b) => sum + b.linearVelocity * b.mass) / members.Sum(b => b.mass);
                foreach (var body in members)
                {
                    body.linearVelocity = shared;
                    body.angularVelocity = group.Key.angularVelocity;
                }
            }

            foreach (var body in bodies)
            {
                if (body.isKinematic || joined.ContainsKey(body)) continue;
                body.position += body.linearVelocity * dt;
                var w = body.angularVelocity;
                if (w.sqrMagnitude > 0f) body.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w) * body.rotation;
            }
            foreach (var pair in joined) Follow(pair.Key, pair.Value);

            Ground(bodies, joined, dt);
            Triggers();
        }

        static Vector3 Freeze(Rigidbody body, Vector3 w)
        {
            if (body.constraints == RigidbodyConstraints.None) return w;
            var local = Quaternion.Inverse(body.rotation) * w;
            if ((body.constraints & RigidbodyConstraints.FreezeRotationX) != 0) local.x = 0f;
            if ((body.constraints & RigidbodyConstraints.FreezeRotationY) != 0) local.y = 0f;
            if ((body.constraints & RigidbodyConstraints.FreezeRotationZ) != 0) local.z = 0f;
            return body.rotation * local;
        }

        static void Follow(Rigidbody body, Joint joint)
        {
            var root = joint.connectedBody;
            body.position = root.position + root.rotation * joint.offsetPosition;
            body.rotation = root.rotation * joint.offsetRotation;
        }

        /// <summary>
        /// A moving body inside a static collider is lifted onto it with the bodies joined to it and
        /// loses its downward velocity; the first step of a contact sends OnCollisionEnter.
        /// </summary>
        static void Ground(List<Rigidbody> bodies, Dictionary<Rigidbody, Joint> joined, float dt)
        {
            // Only colliders without a body count as ground, so two moving bodies pass through
            // each other in this stub, unlike Unity, which resolves collisions between them.
            var ground = Colliders().Where(c => !c.isTrigger && c.GetComponent<Rigidbody>() == null).ToList();
            var nowTouching = new HashSet<Rigidbody>();
            foreach (var root in bodies.Where(b => !b.isKinematic && !joined.ContainsKey(b)))
            {
                var group = joined.Where(j => j.Value.connectedBody == root).Select(j => j.Key).Prepend(root).ToList();
                float lift = 0f;
                foreach (var body in group)
                {
                    foreach (var own in body.gameObject.components.OfType<Collider>().Where(c => !c.isTrigger))
                    {
                        foreach (var other in ground.Where(g => g.bounds.Intersects(own.bounds)))
                        {
                            lift = Math.Max(lift, other.bounds.max.y - own.bounds.min.y);
                            nowTouching.Add(body);
                        }
                    }
                }
                if (lift <= 0f) continue;
                var lost = new Vector3(0f, -Math.Min(0f, root.linearVelocity.y), 0f);
                foreach (var body in group)
                {
                    body.position += new Vector3(0f, lift, 0f);
                    body.linearVelocity += lost;
                    if (nowTouching.Contains(body) && !touching.Contains(body))
                    {
                        // Only the moving body gets OnCollisionEnter, its relativeVelocity is just
                        // the removed downward speed, and no OnCollisionStay or OnCollisionExit is
                        // sent, unlike Unity, which messages both objects and sends all three.
                        EngineLoop.SendToObject(body.gameObject, "OnCollisionEnter", new Collision { relativeVelocity = lost });
                    }
                }
            }
            touching.Clear();
            touching.UnionWith(nowTouching);
        }

        /// <summary>
        /// A solid collider beginning to overlap a trigger tells both objects, when either has a
        /// body.
        /// </summary>
        static void Triggers()
        {
            var colliders = Colliders().ToList();
            var now = new HashSet<(Collider, Collider)>();
            foreach (var trigger in colliders.Where(c => c.isTrigger))
            {
                foreach (var solid in colliders.Where(c => !c.isTrigger && c.bounds.Intersects(trigger.bounds)))
                {
                    if (solid.GetComponent<Rigidbody>() == null && trigger.GetComponent<Rigidbody>() == null) continue;
                    now.Add((solid, trigger));
                    if (triggerPairs.Contains((solid, trigger))) continue;
                    // Only OnTriggerEnter is sent; a pair that stops overlapping is dropped
                    // silently, unlike Unity, which also sends OnTriggerStay and OnTriggerExit.
                    EngineLoop.SendToObject(trigger.gameObject, "OnTriggerEnter", solid);
                    EngineLoop.SendToObject(solid.gameObject, "OnTriggerEnter", trigger);
                }
            }
            triggerPairs.Clear();
            triggerPairs.UnionWith(now);
        }

        internal static void Reset()
        {
            triggerPairs.Clear();
            touching.Clear();
        }
    }
}
