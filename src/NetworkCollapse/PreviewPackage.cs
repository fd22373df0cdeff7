/*
 * Drives a preview package fired by a vacuum gun. SetPreviewAttributes colors it, picks a symbol
 * and resets its scale and motion; ShootPackage records its local position and lets physics launch
 * it; ReleasePackage animates it back to that spot while shrinking it to nothing, then detaches
 * and hides it. The rigidbody is kinematic except between a shot and the next release.
 */
using Core.RapidPrototype;
using System.Collections;
using UnityEngine;

namespace NetworkCollapse
{
    public class PreviewPackage : MonoBehaviour
    {
        #region Variables
        [SerializeField] private MeshRenderer meshRenderer;
        [SerializeField] private Rigidbody rbd;
        /// <summary>
        /// Slots 0 and 1 match the small request colors, 2 and 3 the medium ones, and 4 the first
        /// large one; every slot must be assigned, because each update deactivates all of them.
        /// </summary>
        [SerializeField] private GameObject[] symbols = new GameObject[5];

        /// <summary>
        /// Use for movement animations
        /// </summary>
        AnimationCurve animCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

        #region Coroutines
        private IEnumerator ie_moveCoroutine;
        private Vector3 originalScale;
        private IEnumerator IE_MoveCoroutine
        {
            get
            {
                return ie_moveCoroutine;
            }
            set
            {
                // Assigning through the property stops a running move, so a second ReleasePackage
                // restarts the exit from the current pose.
                if (ie_moveCoroutine == null)
                    ie_moveCoroutine = value;
                else
                {
                    StopCoroutine(this.ie_moveCoroutine);
                    this.ie_moveCoroutine = null;
                    this.ie_moveCoroutine = value;
                }
            }
        }
        private Vector3 originalPosition;
        #endregion

        #region Properties
        public Color PreviewColor { get; private set; }
        public int PreviewIndex { get; set; }
        #endregion
        #endregion

        #region Functions
        public void Awake()
        {
            originalScale = transform.localScale;
            rbd.isKinematic = true;
        }

        /// <summary>
        /// Sets the package preview attributes to the added packages values
        /// </summary>
        /// <param name="addedPackage"></param>
        /// <param name="levManager"></param>
        public void SetPreviewAttributes(Package addedPackage, LevelManager levManager)
        {
            PreviewColor = addedPackage.PackageColor;

            meshRenderer.material.color = PreviewColor;
            SetPreviewSymbol(levManager);

            // Undoes the zero scale left by a previous exit animation.
            transform.localScale = originalScale;
            
            // Clears motion from a previous shot so it does not carry into the next one.
            rbd.velocity = Vector3.zero;
            rbd.angularVelocity = Vector3.zero;
        }

        public void ShootPackage(VacuumGun vacuumGun)
        {
            // Recorded before the rigidbody is released, so that ExitChamber can bring the package
            // back to this spot.
            originalPosition = transform.localPosition;

            rbd.isKinematic = false;
            rbd.AddForce(vacuumGun.transform.right * 20f);
            // Adds a random torque of up to 1 on each axis, so the package tumbles as it flies
            // along the gun's right axis.
            rbd.AddTorque(new Vector3(Random.Range(-1f, 1), Random.Range(-1f, 1), Random.Range(-1f, 1)));
        }

        /// <summary>
        /// Returns the package to its parent holder slot
        /// </summary>
        public void ReleasePackage()
        {
            IE_MoveCoroutine = ExitChamber();
            StartCoroutine(IE_MoveCoroutine);
        }

        /// <summary>
        /// Sets the symbol on the preview package
        /// </summary>
        /// <param name="levelManager"></param>
        void SetPreviewSymbol(LevelManager levelManager)
        {
            //hides old symbols
            foreach(GameObject obj in symbols)
            {
                obj.SetActive(false);
            }

            // Colors are compared in order and the first match wins; a color that matches none of
            // the five leaves every symbol hidden.
            if (PreviewColor == levelManager.SmallRequestColors[0])
            {
                symbols[0].SetActive(true);
            }
            else if(PreviewColor == levelManager.SmallRequestColors[1])
            {
                symbols[1].SetActive(true);
            }
            else if (PreviewColor == levelManager.MediumRequestColors[0])
            {
                symbols[2].SetActive(true);
            }
            else if (PreviewColor == levelManager.MediumRequestColors[1])
            {
                symbols[3].SetActive(true);
            }
            else if (PreviewColor == levelManager.LargeRequestColors[0])
            {
                symbols[4].SetActive(true);
            }

        }
        #endregion

        #region Coroutines
        IEnumerator ExitChamber()
        {
            // Making it kinematic again stops gravity and collisions from moving it during the
            // scripted return.
            rbd.isKinematic = true;

            float t = 0f;

            Vector3 startPos = transform.localPosition;
            Quaternion startRot = transform.localRotation;
            Vector3 startScale = transform.localScale;

            while (t < 1)
            {
                // Dividing by 0.15 makes t reach 1 after about 0.15 seconds; at 60 fps each frame
                // adds about 0.11, so the return takes about nine frames.
                t += Time.deltaTime / 0.15f;

                // Lerp clamps t, so a final step past 1 still ends exactly at the recorded
                // position, identity rotation and zero scale.
                transform.localPosition = Vector3.Lerp(startPos, originalPosition, animCurve.Evaluate(t));
                transform.localRotation = Quaternion.Lerp(startRot, Quaternion.identity, animCurve.Evaluate(t));
                transform.localScale = Vector3.Lerp(startScale, Vector3.zero, animCurve.Evaluate(t));

                yield return null;
            }

            transform.parent = null;
            this.gameObject.SetActive(false);
        }
        #endregion
    }
}
