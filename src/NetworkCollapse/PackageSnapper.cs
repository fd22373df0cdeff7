/*
 * Animates a package between the vacuum gun and a conveyor target. PackagePickup shrinks it to
 * zero scale and then adds it to the grabbing hand's gun. When a conveyor target is clicked with
 * this non-WiFi package as the result, SnapToConveyor removes it from the gun and grows it back at
 * the target. If the conveyor has an end point, it is then passed to Package.MoveEthernetPackage.
 * One stored coroutine is kept at a time through the same stop-then-replace setter Package uses.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Core;

namespace NetworkCollapse
{
    public class PackageSnapper : MonoBehaviour
    {
        [SerializeField] Package package = default;

        Core.HandManager handManager;
        SoundManager soundManager;
        Core.RapidPrototype.RPC_Pickup pickup;
        Transform targetTransform;
        Vector3 originalLoc;
        Quaternion originalRot;
        Vector3 originalScale;
        /// <summary>
        /// True only during SnapToConveyor, so further clicks are ignored until the package has
        /// landed.
        /// </summary>
        bool isSnapping;

        AnimationCurve animCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

        IEnumerator ie_packageCoroutine;
        IEnumerator IE_PackageCoroutine
        {
            get { return ie_packageCoroutine; }
            set
            {
                if (ie_packageCoroutine == null)
                {
                    ie_packageCoroutine = value;
                }
                else 
                {
                    StopCoroutine(ie_packageCoroutine);
                    ie_packageCoroutine = null;
                    ie_packageCoroutine = value;
                }
            }
        }

        private void OnEnable()
        {
            isSnapping = false;
            soundManager = SoundManager.Instance;
            handManager = Core.HandManager.Instance;
            ConveyorPackageTarget.TargetClickedOn += TargetClickedOn;
            pickup = GetComponent<Core.RapidPrototype.RPC_Pickup>();
        }

        private void OnDisable()
        {
            ConveyorPackageTarget.TargetClickedOn -= TargetClickedOn;
        }

        /// <summary>
        /// The scale is stored before shrinking so SnapToConveyor can grow the package back to the
        /// same size.
        /// </summary>
        public void PackagePickup()
        {
            originalScale = transform.localScale;
            IE_PackageCoroutine = SnapToGun();
            StartCoroutine(IE_PackageCoroutine);
        }

        void TargetClickedOn(Transform target, Transform firstPackageResult)
        {
            if (isSnapping)
            {
                return;
            }

            // Only the clicked package reacts, and WiFi packages are left to Package's own
            // shooting logic.
            if (firstPackageResult == transform && !package.IsWifiPackage) 
            {
                targetTransform = target;
                originalLoc = transform.position;
                originalRot = transform.rotation;
                pickup.PublicEndInteraction();
                package.TogglePackagePickup(false);
                IE_PackageCoroutine = SnapToConveyor();
                StartCoroutine(IE_PackageCoroutine);
            }
        }

        /// <summary>
        /// Uses the grabbing hand before the wait, so it must start right after the grab has ended.
        /// Over 0.35 s on an ease-in-out curve it lerps position, rotation and scale from zero up
        /// to the stored size. The random target rotation (0, y, 0, 1) with y between -1 and 1
        /// normalises to a yaw of up to 90 degrees either way. Final values are set exactly after
        /// the loop.
        /// </summary>
        IEnumerator SnapToConveyor()
        {
            pickup.PublicGrabbingHand.VacuumGunRef.PackageRemoved(package);
            pickup.PublicGrabbingHand.VacuumGunRef.PlayGunBlowSound();

            float t = 0.0f;
            isSnapping = true;

            Transform endPoint = targetTransform.GetComponentInParent<ConveyorParent>().OutConveyorBelt.EndPoint;
            Quaternion endRotation = new Quaternion(0, Random.Range(-1f, 1f), 0, 1);

            while (t < 1.0f)
            {
                t += Time.deltaTime / 0.35f;
                transform.position = Vector3.Lerp(originalLoc, targetTransform.position, animCurve.Evaluate(t));
                transform.rotation = Quaternion.Lerp(originalRot, endRotation, animCurve.Evaluate(t));
                transform.localScale = Vector3.Lerp(Vector3.zero, originalScale, animCurve.Evaluate(t));
                yield return null;
            }

            transform.position = targetTransform.position;
            transform.rotation = endRotation;
            transform.localScale = originalScale;
            isSnapping = false;

            if (endPoint != null) // If EP is null, package needs to remain at user's discretion in "Out" Conveyor.
            {
                package.TogglePackageCollider(true);
                package.MoveEthernetPackage(endPoint, Vector3.zero, true);
            }
        }

        IEnumerator SnapToGun()
        {
            pickup.PublicGrabbingHand.VacuumGunRef.PlayGunSuckSound();

            float t = 0.0f;
            // The shrink takes 0.2 s less than the pickup's snap speed, e.g. a snap speed of 0.5
            // gives a 0.3 s shrink.
            float scaleSpeed = pickup.SnapSpeed - 0.2f;
            while (t < 1.0f)
            {
                t += Time.deltaTime / scaleSpeed;
                transform.localScale = Vector3.Lerp(originalScale, Vector3.zero, animCurve.Evaluate(t));
                yield return null;
            }
            // The gun receives the package only after it has fully shrunk.
            pickup.PublicGrabbingHand.VacuumGunRef.PackageAdded(package);
        }
    }
}
