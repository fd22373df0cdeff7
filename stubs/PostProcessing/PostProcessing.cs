// Stand-in for the engine's post-processing stack (UnityEngine.PostProcessing): no renderer here,
// so a profile is a named asset and the camera behaviour only holds the profile it was given.
namespace UnityEngine.PostProcessing
{
    public class PostProcessingProfile : Object
    {
    }

    public class PostProcessingBehaviour : MonoBehaviour
    {
        public PostProcessingProfile profile;
    }

    public static class GraphicsUtils
    {
        public static void Destroy(Object obj)
        {
            if (obj != null)
            {
                Object.Destroy(obj);
            }
        }
    }
}
