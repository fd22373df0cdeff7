/*
 * Controls how one fixed teleport spot looks and when it counts. Start gives it the teleport
 * manager's visible material for tethered or mobile platforms and records that material's
 * _TintColor alpha. Highlight swaps between the visible and highlighted materials, and SetAlpha
 * scales the tint between zero and the recorded alpha. The teleport manager makes these calls
 * while the arc is shown, and a release over a hotspot moves the player to the hotspot's own
 * position, not to the exact point the arc hit.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Core.Util;

namespace Core
{
    public class TeleportHotspot : TeleportAreaBase
    {
        private MeshRenderer mesh;
        private int tintColorID;
        private Color tintColor = Color.clear;
        private float defaultTintAlpha;

        private bool highlighted = false;

        private void Awake()
        {
            teleportAreaType = TeleportAreaType.Hotspot;
            mesh = gameObject.GetComponent<MeshRenderer>();
        }

        private void Start()
        {
            if (platformManager != null)
            {
                // The material is assigned before _TintColor is read, so defaultTintAlpha comes
                // from the manager's visible material; when platformManager is null, the ID and
                // the default alpha stay zero and SetAlpha always writes alpha zero.
                mesh.material = platformManager.IsTethered ? teleportManager.HotspotVisibleMaterial : teleportManager.HotspotMobileVisibleMaterial;

                tintColorID = Shader.PropertyToID("_TintColor");
                tintColor = mesh.material.GetColor(tintColorID);

                defaultTintAlpha = tintColor.a;
            }
        }

        public override void Highlight(bool highlight)
        {
            if (highlight)
            {
                highlighted = true;
                if (platformManager != null)
                {
                    mesh.material = platformManager.IsTethered ? teleportManager.HotspotHighlightedMaterial : teleportManager.HotspotMobileHighlightedMaterial;
                }
            }
            else
            {
                highlighted = false;
                if (platformManager != null)
                {
                    mesh.material = platformManager.IsTethered ? teleportManager.HotspotVisibleMaterial : teleportManager.HotspotMobileVisibleMaterial;
                }
            }
        }

        //
        // SetAlpha handles fading in and out the hotspots whenever the player activates the left trigger.
        // When the player is fading in, the color of the hotspot will go from Clear to the default tint alpha value,
        // When the player is fading out, the color of the hotspot will go from default tint alpha value to clear.
        //
        // If a hotspot is highlighted (basically we cursor over it), the hotspot won't perform alpha changes so that
        // the hotspot will always show itself with its highlighted color/material.
        //
        public override void SetAlpha(float tintAlpha)
        {
            if (highlighted == false)
            {
                tintColor.a = GARTEZA_Util.RemapRangeClamped(tintAlpha, 0f, 1f, 0f, defaultTintAlpha);
                mesh.material.SetColor(tintColorID, tintColor);
            }
        }

        //
        // A Hotspot should only activate (i.e. only be seen in world) when the player is at least 1m away from
        // the hotspot
        //
        public override bool ShouldActivate(Vector3 playerPosition)
        {
            // The test is strictly greater than 1 m, so a hotspot exactly 1 m away or nearer, for
            // example 0.8 m from the camera feet the manager passes in, stays inactive.
            return Vector3.Distance(transform.position, playerPosition) > 1f;
        }

        public override bool ShowMarkerOnHighlight
        {
            get
            {
                // The manager sets the destination marker's visibility to this value, so aiming at
                // a hotspot never shows the marker.
                return false;
            }
        }

        public override bool ShouldHideForMobile
        {
            get
            {
                // On mobile, HideTeleportAreas skips areas that return false here, so hotspots
                // stay shown after the arc closes.
                return false;
            }
        }

    }
}
