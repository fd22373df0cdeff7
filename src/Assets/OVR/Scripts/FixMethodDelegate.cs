/*
 * Declares a callback signature taking an object, a last-in-set flag and a selected index.
 */
using UnityEngine;

namespace Assets.OVR.Scripts
{
    public delegate void FixMethodDelegate(UnityEngine.Object obj, bool isLastInSet, int selectedIndex);
}
