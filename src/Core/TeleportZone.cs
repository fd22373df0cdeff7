/*
 * Controls how a floor teleport zone looks and where it sends the player. Like a hotspot, Start
 * takes the teleport manager's visible material for tethered or mobile platforms and records its
 * _TintColor alpha. Highlight swaps materials and SetAlpha scales the tint up to that alpha, but a
 * release over a zone moves the player to the exact point the arc hit.
 */
using UnityEngine;
using UnityEngine.UI;
using Core.Util;

namespace Core
{
    public class TeleportZone : TeleportAreaBase
    {
        private MeshRenderer mesh;
        private int tintColorID;
        private Color tintColor = Color.clear;
        private float defaultTintAlpha;

        private bool highlighted = false;

        private void Awake()
        {
            teleportAreaType = TeleportAreaType.Zone;
            mesh = gameObject.GetComponent<MeshRenderer>();
        }

        private void Start()
        {
            if (platformManager != null)
            {
                // The material is assigned before the tint is read, so the default alpha comes
                // from the zone's visible material; with no platformManager, SetAlpha always
                // writes alpha zero.
                mesh.material = platformManager.IsTethered ? teleportManager.ZoneVisibleMaterial : teleportManager.ZoneMobileVisibleMaterial;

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
                    mesh.material = platformManager.IsTethered ? teleportManager.ZoneHighlightedMaterial : teleportManager.ZoneMobileHighlightedMaterial;
                }
            }
            else
            {
                highlighted = false;
                if (platformManager != null)
                {
                    mesh.material = platformManager.IsTethered ? teleportManager.ZoneVisibleMaterial : teleportManager.ZoneMobileVisibleMaterial;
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

        public override bool ShouldActivate(Vector3 playerPosition)
        {
            // A zone is shown at any distance from the player, unlike a hotspot.
            return true;
        }

        public override bool ShouldAlwaysBeVisible
        {
            get
            {
                // Returning false keeps zones out of ShowOnlyHotspots and lets the mobile path of
                // ShowAllTeleportAreas show them while aiming.
                return false;
            }
        }
    }
}
