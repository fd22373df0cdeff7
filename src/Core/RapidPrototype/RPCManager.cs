/*
 * Holds scene-wide settings for the prototyping kit in public inspector fields and has no behavior
 * of its own. It defines no methods, so every value is acted on by other components, and because
 * the fields are public they can also be changed at runtime. Code reaches the single scene copy
 * through RPCManager.Instance, which searches the scene on first use and returns null if no
 * RPCManager exists. The values set in the inspector are what Unity serializes into the scene, and
 * the field initializers only supply defaults for a newly added component.
 */
using UnityEngine;

namespace Core.RapidPrototype
{
    /// <summary>
    /// RapidPrototype manager settings for the entire scene.
    /// </summary>
    public class RPCManager : Singleton<RPCManager>
    {
        #region Global Serialized Fields

        #region Pickup

        /// <summary>
        /// Header only labels the inspector and has no effect at runtime. It groups
        /// ReParentOnRelease, SelfHighlight, GrabMotion and SelfHighlightMaterial. The material
        /// defaults to null, so no highlight material is set until one is assigned. Unity
        /// serializes public fields even without SerializeField, so every field in this class is
        /// saved with the scene either way.
        /// </summary>
        [Header("Global - Pickup")]

        /// <summary>
        /// When we release an object, does it reparent under it's original parent, or get parented under the world (no parent).
        /// </summary>
        [Tooltip("When we release an object, does it reparent under it's original parent, or get parented under the world (no parent).")]
        [SerializeField]
        public bool ReParentOnRelease;

        /// <summary>
        /// When an Interactable is grabbed/hovered over, does it self-highlight.
        /// </summary>
        [Tooltip("When the controller is highlighted, the affecting object should highlight itself as well.")]
        [SerializeField]
        public bool SelfHighlight;

        /// <summary>
        /// How an Interactable interpolates when grabbed.
        /// </summary>
        [Tooltip("When picked up, should the object attach to the hand instantly, or smoothly snap to the hand via interpolation.")]
        [SerializeField]
        public GrabMotion GrabMotion;

        /// <summary>
        /// The material to use when self-highlighting an RPC_Interactable.
        /// </summary>
        [Tooltip("Material to use when self-highlighting.")]
        [SerializeField]
        public Material SelfHighlightMaterial = null;

        #endregion

        #region Physics

        /// <summary>
        /// Groups SimulateOnPlay, which defaults to false, and SimulateOnCollision. The Force
        /// Feedback Durations region below has no header of its own, and regions are editor folding
        /// markers only, so GrabDuration, ReleaseDuration, HighlightDuration and
        /// UnHighlightDuration also appear under this Physics label in the inspector. The durations
        /// are plain floats with no Range attribute, so the inspector accepts any value, negatives
        /// included.
        /// </summary>
        [Header("Global - Physics")]

        /// <summary>
        /// Whether or not to simulate physics as soon as play begins.
        /// </summary>
        [Tooltip("Set to true to begin simulating RPC_Physics components as soon as play begins.")]
        [SerializeField]
        public bool SimulateOnPlay = false;

        /// <summary>
        /// Whether or not physics objects in the scene with physics applied should respond to collisions from non-simulated objects.
        /// </summary>
        [Tooltip("If a stationary physics object which has not been simulated yet, is hit by a moving physics object, turn on physics and respond to the collision.")]
        [SerializeField]
        public bool SimulateOnCollision;

        #endregion

        #region Force Feedback Durations

        /// <summary>
        /// Duration of the force feedback on grab.
        /// </summary>
        [Tooltip("Feedback duration. Leave at 0 for quick pulse")]
        [SerializeField]
        public float GrabDuration;

        /// <summary>
        /// Duration of the force feedback on release.
        /// </summary>
        [Tooltip("Feedback duration. Leave at 0 for quick pulse")]
        [SerializeField]
        public float ReleaseDuration;

        /// <summary>
        /// Duration of the force feedback on highlight.
        /// </summary>
        [Tooltip("Feedback duration. Leave at 0 for quick pulse")]
        [SerializeField]
        public float HighlightDuration;

        /// <summary>
        /// Duration of the force feedback on un-highlight.
        /// </summary>
        [Tooltip("Feedback duration. Leave at 0 for quick pulse")]
        [SerializeField]
        public float UnHighlightDuration;

        #endregion

        #region SFX

        /// <summary>
        /// Groups IgnoreInteractions, which defaults to false, the select and unselect flags with
        /// their clips, and the highlight and unhighlight clips. PlayHighlightSFX,
        /// PlayUnHighlightSFX and all four volume fields are declared further down, after the Force
        /// Feedback header. They therefore show there in the inspector, away from the clips they
        /// belong to. The AudioClip fields stay null until a clip is assigned.
        /// </summary>
        [Header("Global - SFX")]

        /// <summary>
        /// Ignore all interaction sounds
        /// </summary>
        [Tooltip("If set to true, interactions will not fire any SFX.")]
        [SerializeField]
        public bool IgnoreInteractions = false;

        /// <summary>
        /// Play SFX on Interactable Selection/Grab
        /// </summary>
        [Tooltip("Play SFX on Interactable Selection/Grab")]
        [SerializeField]
        public bool PlaySelectSFX;

        /// <summary>
        /// The SFX to play on Select/Grab.
        /// </summary>
        [Tooltip("SFX to play")]
        [SerializeField]
        public AudioClip SelectSFX;

        /// <summary>
        /// Play SFX on Interactable unSelect/Release
        /// </summary>
        [Tooltip("Play SFX on Interactable Unselection/Release")]
        [SerializeField]
        public bool PlayUnSelectSFX;

        /// <summary>
        /// The SFX to play on Unselect/Release
        /// </summary>
        [Tooltip("SFX to play")]
        [SerializeField]
        public AudioClip UnSelectSFX;

        /// <summary>
        /// The SFX to play on Highlight
        /// </summary>
        [Tooltip("SFX to play")]
        [SerializeField]
        public AudioClip HighlightSFX;

        /// <summary>
        /// The SFX to play on Un-Highlight
        /// </summary>
        [Tooltip("SFX to play")]
        [SerializeField]
        public AudioClip UnHighlightSFX;

        #endregion

        #region Camera Tracking

        /// <summary>
        /// Groups FaceCamera, FaceCameraInterpolate, ConstrainY and KeepInView. The RPC Specific
        /// Fields region adds no header, so ReleaseType through AngularVelocityAverageFrames also
        /// fall under this label in the inspector. Of those, VelocityAverageFrames and
        /// AngularVelocityAverageFrames carry Range(2, 20), which only clamps the inspector slider
        /// and does not limit assignments from code. Their defaults are 5 and 11 frames, next to
        /// DistanceThreshold 0.3 and SnapSpeed 0.75.
        /// </summary>
        [Header("Global - Camera Tracking")]

        /// <summary>
        /// Whether or not to face the camera at all.
        /// </summary>
        [Tooltip("Set to true and this object will always face the camera.")]
        [SerializeField]
        public bool FaceCamera = false;

        /// <summary>
        /// Whether or not to interpolate when facing the camera.
        /// </summary>
        [Tooltip("Set to true for an interpolation effect on the camera follow. Set to false for 1:1 camera follow.")]
        [SerializeField]
        public bool FaceCameraInterpolate;

        /// <summary>
        /// Whether or not to constrain the Y axis of rotation.
        /// </summary>
        [Tooltip("Constrain Y axis of rotation (no up/down rotation, only side to side). Unaffected by global values.")]
        [SerializeField]
        public bool ConstrainY = false;

        /// <summary>
        /// Whether or not to keep the object in view at all times.
        /// </summary>
        [Tooltip("Set to true and this object will always stay in view of the camera.")]
        [SerializeField]
        public bool KeepInView = false;

        #endregion

        #endregion

        #region RPC Specific Fields

        /// <summary>
        /// How an object responds after being grabbed and dropped, either staying put, or snapping back to where it originated from.
        /// </summary>
        [Tooltip("When released, should the object stay where it is, or snap back to it's original position.")]
        [SerializeField]
        public ReleaseType ReleaseType = ReleaseType.SnapBack;

        /// <summary>
        /// Whether this object highlights the controllers when it can be grabbed.
        /// </summary>
        [Tooltip("This object should highlight the controllers, indicating it can be grabbed, when the grab condition is met.")]
        [SerializeField]
        public bool ShouldHighlight = true;

        /// <summary>
        /// How this grab works, using the hand overlaps, sphering pointing (point at a handle), or distance.
        /// </summary>
        [Tooltip("Method to use to pickup objects. In order of fastest to slowest performance: Overlap, PointAt, Distance.")]
        [SerializeField]
        public GrabType GrabType = GrabType.Overlap;

        /// <summary>
        /// How far away the player can be from the collider, using Distance grabs.
        /// </summary>
        [Tooltip("Maximum distance that distance-activated grab will work.")]
        [SerializeField]
        public float DistanceThreshold = 0.3f;

        /// <summary>
        /// How quickly to interpolate to the target position or rotation when snapping back or parenting.
        /// </summary>
        [Tooltip("How quickly should any interpolating/snapping happen (in seconds).")]
        [SerializeField]
        public float SnapSpeed = 0.75f;

        /// <summary>
        /// How to attach to the user's hand when grabbing.
        /// </summary>
        [Tooltip("When picked up, should the object keep it's offset from the hand, or take the position of the hand. When the Grab Motion is set to Interpolate, this setting is ignored.")]
        [SerializeField]
        public GrabAttachment GrabAttachment = GrabAttachment.KeepOffset;

        /// <summary>
        /// Whether or not to simulate physics when the object is released.
        /// </summary>
        [Tooltip("Simulate physics on release, regardless of whether release type is Stay Put or Snap Back. Will typically always be true. If set to false, will act as if no physics exist.")]
        [SerializeField]
        public bool SimulateOnRelease = true;

        /// <summary>
        /// How many frames to average for computing velocity
        /// </summary>
        [SerializeField]
        [Tooltip("How many frames to average over for computing average velocity")]
        [Range(2, 20)]
        public int VelocityAverageFrames = 5;

        /// <summary>
        /// How many frames to average for computing angular velocity
        /// </summary>
        [SerializeField]
        [Tooltip("How many frames to average over for computing average angular velocity")]
        [Range(2, 20)]
        public int AngularVelocityAverageFrames = 11;

        #endregion

        #region Force Feedback

        /// <summary>
        /// Groups OnGrab, OnRelease, OnHighlight and OnUnHighlight, each true by default, with
        /// GrabForce 75, ReleaseForce 50, HighlightForce 75 and UnHighlightForce 50. Range keeps
        /// those strengths between 1 and 100 in the inspector only. No later header follows, so
        /// everything after it also shows under this label: PlaybackBuffer at 0.25 seconds, the
        /// sound volumes and highlight sound flags, and the second Camera Tracking region with
        /// FaceCameraInterpolationTime, InViewInterpolate, InViewInterpolationTime,
        /// DistanceFromCamera and OffsetFromCenter.
        /// </summary>
        [Header("Global - Force Feedback")]

        /// <summary>
        /// Determines whether or not the interactable should play a force feedback effect when an object is first picked up.
        /// </summary>
        [Tooltip("Play Force Feedback on Grab of pickup object")]
        [SerializeField]
        public bool OnGrab = true;

        /// <summary>
        /// Amount of Force Feedback to give the user.
        /// </summary>
        [Tooltip("Feedback force amount")]
        [SerializeField]
        [Range(1, 100)]
        public int GrabForce = 75;

        /// <summary>
        /// Determines whether or not to play a force feedback effect when an object is released.
        /// </summary>
        [Tooltip("Play Force Feedback on Release of pickup object")]
        [SerializeField]
        public bool OnRelease = true;

        /// <summary>
        /// Amount of Force Feedback to give the user.
        /// </summary>
        [Tooltip("Feedback force amount")]
        [SerializeField]
        [Range(1, 100)]
        public int ReleaseForce = 50;

        /// <summary>
        /// Determines whether or not to play a force feedback effect when an object is highlighted.
        /// </summary>
        [Tooltip("Play Force Feedback on Highlight of pickup object")]
        [SerializeField]
        public bool OnHighlight = true;

        /// <summary>
        /// Amount of Force Feedback to give the user.
        /// </summary>
        [Tooltip("Feedback force amount")]
        [SerializeField]
        [Range(1, 100)]
        public int HighlightForce = 75;

        /// <summary>
        /// Determines whether or not to play a force feedback effect when an object is unhighlighted.
        /// </summary>
        [Tooltip("Play Force Feedback on Un-Highlight of pickup object")]
        [SerializeField]
        public bool OnUnHighlight = true;

        /// <summary>
        /// Amount of Force Feedback to give the user.
        /// </summary>
        [Tooltip("Feedback force amount")]
        [SerializeField]
        [Range(1, 100)]
        public int UnHighlightForce = 50;

        /// <summary>
        /// Determines how much time should be left before another SFX is 
        /// allowed to play, in seconds.
        /// </summary>
        [Tooltip("The playback buffer determines how much time in seconds must pass before another sfx can play. This helps keep sfx from playing wildly under rapid interaction.")]
        [SerializeField]
        public float PlaybackBuffer = 0.25f;

        /// <summary>
        /// How loud to play the Select/Grab sound.
        /// </summary>
        [Tooltip("Volume")]
        [SerializeField]
        public float SelectVolume = 1;

        /// <summary>
        /// How loud to play the Release SFX
        /// </summary>
        [Tooltip("Volume")]
        [SerializeField]
        public float UnSelectVolume = 1;

        /// <summary>
        /// Play SFX on Interactable highlight
        /// </summary>
        [Tooltip("Play SFX on Interactable highlight")]
        [SerializeField]
        public bool PlayHighlightSFX = true;

        /// <summary>
        /// How loud to play the highlight sound.
        /// </summary>
        [Tooltip("Volume")]
        [SerializeField]
        public float HighlightVolume = 1;

        /// <summary>
        /// Play SFX on Interactable unhighlight
        /// </summary>
        [Tooltip("Play SFX on Interactable Unhighlight")]
        [SerializeField]
        public bool PlayUnHighlightSFX = true;

        /// <summary>
        /// How loud to play the un-highlight SFX
        /// </summary>
        [Tooltip("Volume")]
        [SerializeField]
        public float UnHighlightVolume = 1;
        #endregion

        #region Camera Tracking

        /// <summary>
        /// How fast to interpolate to the target.
        /// </summary>
        [Tooltip("The time it takes to interpolate to the target. Lower is faster.")]
        [SerializeField]
        public float FaceCameraInterpolationTime = 0.25f;     

        /// <summary>
        /// Whether or not to interpolate when keeping the object in view.
        /// </summary>
        [Tooltip("Set to true for an interpolation effect on keeping the object in view. Set to false for 1:1 camera tracking.")]
        [SerializeField]
        public bool InViewInterpolate = true;

        /// <summary>
        /// How fast to interpolate to the target.
        /// </summary>
        [Tooltip("The time it takes to interpolate to the target. Lower is faster.")]
        [SerializeField]
        public float InViewInterpolationTime = 0.25f;

        /// <summary>
        /// How far the camera should be from the object it tracks.
        /// </summary>
        [Tooltip("The distance to keep the object from the camera, in meters.")]
        [SerializeField]
        public float DistanceFromCamera = 1f;

        /// <summary>
        /// Offset from the center of the camera to apply to the element.
        /// </summary>
        [Tooltip("Offset from center of the camera to apply to the object - Up/Down/Left/Right")]
        [SerializeField]
        public Vector2 OffsetFromCenter = Vector2.zero;

        #endregion
    }
}
