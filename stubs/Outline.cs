// Stand-in for the outline effect component the hands and interactables carry (Outline): no
// renderer here, so the outline is shown exactly while the component is enabled.
using UnityEngine;

public class Outline : MonoBehaviour
{
}
