/*
 * Fades a shared logo material in from EmptyColor to FullColor, holds it for DisplayLength
 * seconds, then fades it back out. ShowLogo activates the Logos object and starts that cycle.
 * OnDisable and OnDestroy both reset the material to FullColor, so it is left fully visible
 * however the cycle ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NetworkCollapse {
    public class LogoControl : MonoBehaviour
    {
        public float FadeInLength;
        public float DisplayLength;
        public float FadeOutLength;
        public GameObject Logos;
        public Material LogoMat;

        public Color FullColor;
        public Color EmptyColor;

        //Used to show and hide the logos GameObject, then starts the logo cycle
        public void ShowLogo() {
            Logos.SetActive(true);
            StartCoroutine(LogoCoroutine());
        }
        public void HideLogo() {
            Logos.SetActive(false);
        }

        private void OnDisable()
        {
            LogoMat.color = FullColor;
        }

        private void OnDestroy()
        {
            LogoMat.color = FullColor;
        }

        //Controls the fade in, display and fade out of the company logos
        IEnumerator LogoCoroutine() {
            float t = 0;

            while (t < 1) {
                // Dividing by FadeInLength makes t reach 1 after that many seconds: a 2-second
                // fade at 60 frames per second adds about 0.0083 per frame. Lerp clamps t, so the
                // last frame lands exactly on FullColor.
                t += Time.deltaTime / FadeInLength;

                LogoMat.color = Color.Lerp(EmptyColor, FullColor, t);

                yield return null;
            }

            yield return new WaitForSeconds(DisplayLength);

            t = 0;

            while (t < 1) {
                t += Time.deltaTime / FadeOutLength;

                LogoMat.color = Color.Lerp(FullColor, EmptyColor, t);

                yield return null;
            }
        }
    }
}
