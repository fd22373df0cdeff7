/*
 * Animates its object's scale between zero and the scale it had at Awake, timed by
 * UIManager.UIAnimSpeed and shaped by animCurve, and ScaleUIDown deactivates the object when done.
 * Starting either animation stops the one already running, so quick up and down calls never fight
 * over the scale.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Core;

namespace NetworkCollapse {
    public class UIScaler : MonoBehaviour {
        public AnimationCurve animCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
        float t;
        Vector3 OriginalScale;
        UIManager uiManager;

        private IEnumerator ie_scaleCoroutine;
        private IEnumerator IE_ScaleCoroutine { get { return ie_scaleCoroutine; } set { if (ie_scaleCoroutine == null) { ie_scaleCoroutine = value; } else { StopCoroutine(ie_scaleCoroutine); ie_scaleCoroutine = null; ie_scaleCoroutine = value; } } }

        private void Awake() {
            OriginalScale = this.transform.localScale;
        }

        private void OnEnable() {
            uiManager = UIManager.Instance;
        }

        public void ScaleUIUp() {
            IE_ScaleCoroutine = ScaleUp();
            StartCoroutine(IE_ScaleCoroutine);
        }

        public void ScaleUIDown() {
            IE_ScaleCoroutine = ScaleDown();
            StartCoroutine(IE_ScaleCoroutine);
        }

        private IEnumerator ScaleUp() {
            t = 0;
            this.transform.localScale = Vector3.zero;

            while (t < 1) {
                // With UIAnimSpeed at 0.35, t reaches 1 after about 0.35 s of frames, for example
                // 21 frames at 60 fps.
                t += Time.deltaTime / uiManager.UIAnimSpeed;
                t = Mathf.Clamp01(t);
                transform.localScale = Vector3.Lerp(Vector3.zero, OriginalScale, animCurve.Evaluate(t));
                yield return null;
            }
        }

        private IEnumerator ScaleDown() {
            t = 1;
            this.transform.localScale = Vector3.one;

            while (t > 0) {
                t -= Time.deltaTime / uiManager.UIAnimSpeed;
                t = Mathf.Clamp01(t);
                transform.localScale = Vector3.Lerp(Vector3.zero, OriginalScale, animCurve.Evaluate(t));
                yield return null;
            }

            // The caller must reactivate the object before scaling it up again, which UIManager
            // does by activating its text window.
            this.gameObject.SetActive(false);
        }
    }
}
