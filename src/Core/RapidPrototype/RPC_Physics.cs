/*
 * Switches an object's Rigidbody between kinematic while held or idle and simulated, and on
 * release gives it the throw velocity measured while it was held. OnEnable applies rpcManager's
 * settings unless OverrideGlobal is set and decides whether the body starts simulating; Start
 * finds the sibling RPC_Interactable and CalculateVelocity. ObjectGrabbed starts velocity
 * recording, and ObjectReleased must follow it to read the averages. canSimOnCollision is a
 * one-shot flag that lets a resting body wake when hit, and every grab, release or toggle clears
 * it.
 */
namespace Core.RapidPrototype
{
    using UnityEngine;
    using Core.Util;

    [RequireComponent(typeof(Rigidbody))]
    [RequireComponent(typeof(CalculateVelocity))]
    public class RPC_Physics : RPC_Base
    {
        [Tooltip("Override global values set by RPCManager.")]
        [SerializeField]
        public bool OverrideGlobal;

        [Tooltip("Set to true to begin simulating this physics component as soon as play begins.")]
        [SerializeField]
        public bool SimulateOnPlay;

        [Tooltip("If a stationary physics object which has not been simulated yet, is hit by a moving physics object, turn on physics and respond to the collision.")]
        [SerializeField]
        public bool SimulateOnCollision;

        /// <summary>
        /// Set only in OnEnable; cleared by the first qualifying hit or by any grab, release or
        /// toggle.
        /// </summary>
        private bool canSimOnCollision;

        [Tooltip("Simulate physics on release, regardless of whether release type is Stay Put or Snap Back. Will typically always be true. If set to false, will act as if no physics exist.")]
        [SerializeField]
        public bool SimulateOnRelease = true;

        private Rigidbody rbd;

        private Rigidbody otherRBD;

        private CalculateVelocity velocityCalc;

        private Vector3 position = Vector3.zero;

        private Vector3 velocity = Vector3.zero;

        private Vector3 angularVelocity = Vector3.zero;

        private RPC_Interactable parentInteractable;
        
        // Property getters/setters
        public bool IsSimulatingPhysics
        {
            get;
            private set;
        }

        private void OnEnable()
        {
            if (rbd == null)
            {
                rbd = GetComponent<Rigidbody>();
            }

            if (!OverrideGlobal && rpcManager != null)
            {
                SimulateOnPlay = rpcManager.SimulateOnPlay;

                SimulateOnRelease = rpcManager.SimulateOnRelease;

                SimulateOnCollision = rpcManager.SimulateOnCollision;
            }
            
            // A body that simulates from the start has nothing to wake, so collision wake-up is
            // armed only when SimulateOnPlay is off.
            canSimOnCollision = SimulateOnPlay ? false : SimulateOnCollision;

            if (rbd != null)
            {
                // Clears motion left over from an earlier enable before choosing kinematic or
                // simulated.
                rbd.angularVelocity = Vector3.zero;
                rbd.velocity = Vector3.zero;

                rbd.collisionDetectionMode = CollisionDetectionMode.Continuous;

                rbd.interpolation = RigidbodyInterpolation.None;
                rbd.isKinematic = false;

                if (!SimulateOnPlay)
                {
                    rbd.isKinematic = true;
                    IsSimulatingPhysics = false;
                }
                else
                {
                    IsSimulatingPhysics = true;
                }
            }
        }

        private void Start()
        {
            parentInteractable = GetComponent<RPC_Interactable>();
            velocityCalc = GetComponent<CalculateVelocity>();
        }

        // Component methods
        private void OnCollisionEnter(Collision other)
        {
            if (canSimOnCollision && SimulateOnCollision)
            {
                canSimOnCollision = false;

                if (rbd != null)
                {
                    rbd.interpolation = RigidbodyInterpolation.Interpolate;

                    rbd.isKinematic = false;

                    // Takes the first Rigidbody on the other object or its children and copies its
                    // motion; the body turns non-kinematic either way, but IsSimulatingPhysics
                    // becomes true only when such a Rigidbody is found.
                    otherRBD = other.transform.GetComponentInChildren<Rigidbody>();

                    if (otherRBD != null)
                    {
                        rbd.velocity = otherRBD.velocity;
                        rbd.angularVelocity = otherRBD.angularVelocity;

                        IsSimulatingPhysics = true;
                    }
                }
            }
        }

        public void QuickTogglePhysics(bool enabled, RigidbodyInterpolation interpolation)
        {
            if (rbd == null)
            {
                rbd = GetComponent<Rigidbody>();
            }

            if (rbd != null)
            {
                if (enabled == true)
                {
                    rbd.interpolation = interpolation;

                    rbd.isKinematic = false;

                    canSimOnCollision = false;

                    IsSimulatingPhysics = true;
                }
                else
                {
                    rbd.isKinematic = true;

                    rbd.interpolation = interpolation;

                    canSimOnCollision = false;

                    IsSimulatingPhysics = false;
                }
            }
        }

        public void ObjectGrabbed()
        {
            if (rbd != null)
            {
                rbd.isKinematic = true;

                rbd.interpolation = RigidbodyInterpolation.None;

                canSimOnCollision = false;

                IsSimulatingPhysics = false;
            }

            velocityCalc.BeginRecordingVelocity();
        }

        public void ObjectReleased()
        {
            if (rbd != null)
            {
                rbd.interpolation = RigidbodyInterpolation.Interpolate;

                rbd.isKinematic = false;

                canSimOnCollision = false;
                
                IsSimulatingPhysics = true;
            }

            position = Vector3.zero;
            velocity = Vector3.zero;
            angularVelocity = Vector3.zero;

            velocityCalc.FinishRecordingVelocity();
            // These averages cover the motion recorded between ObjectGrabbed and this call.
            velocity = velocityCalc.GetVelocityAverage();
            angularVelocity = velocityCalc.GetAngularVelocityAverage();

            position = transform.position;

            // The averaged velocity belongs to the transform's pivot; adding ω × r gives the
            // velocity at the centre of mass, e.g. ω (0, 2, 0) rad/s with r (0.5, 0, 0) adds (0,
            // 0, -1) m/s.
            Vector3 toCenter = transform.TransformPoint(rbd.centerOfMass) - position;

            rbd.velocity = velocity + Vector3.Cross(angularVelocity, toCenter);
            rbd.angularVelocity = angularVelocity;

            if (parentInteractable != null && parentInteractable.GrabType == GrabType.Overlap)
            {
                // For overlap grabs, a release speed of at least 10.5 also removes the
                // interactable from the releasing hand.
                if (velocity.magnitude >= 10.5f)
                {
                    parentInteractable.PublicReleasingHand.RemoveInteractable(parentInteractable);
                }
            }

            float angle;
            Vector3 axis;
            // Time left until the current fixed step ends: with fixedDeltaTime 0.02, fixedTime
            // 1.00 and time 1.013 this is 0.007 s; when called inside FixedUpdate it is a full
            // 0.02 s.
            float timeDelta = Time.fixedDeltaTime + Time.fixedTime - Time.time;

            // Moves the object ahead by the distance it would cover in that time, e.g. 3 m/s for
            // 0.007 s is 0.021 m.
            transform.position += timeDelta * velocity;

            angle = Mathf.Rad2Deg * angularVelocity.magnitude;
            axis = angularVelocity.normalized;
            // Angular velocity is in radians per second, so it is converted to degrees before
            // scaling by the same time, and multiplying on the left applies the turn in world
            // space.
            transform.rotation = Quaternion.AngleAxis(angle * timeDelta, axis) * transform.rotation;
        }
    }
}
