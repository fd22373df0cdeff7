// Stand-in for the engine's UI images (UnityEngine.UI): an Image keeps its colour; nothing is drawn.
namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color = Color.white;
    }
}
