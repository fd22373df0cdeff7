// Stand-in for the engine's render state (UnityEngine, UnityEngine.Rendering): materials, shaders, renderers,
// meshes, lines, text, cameras, canvases, animators and curves keep what the code sets so it can be read back.
// Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> registered = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        private Shader() { }

        // Host-facing: makes a shader known to Find (the project's "build" contains it).
        public static Shader Register(string name)
        {
            if (!registered.TryGetValue(name, out Shader s))
                registered[name] = s = new Shader { name = name };
            return s;
        }

        public static Shader Find(string name)
        {
            return registered.TryGetValue(name, out Shader s) ? s : null;
        }

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id))
                ids[name] = id = ids.Count + 1;
            return id;
        }
    }

    public class Texture : Object { }

    public class Material : Object
    {
        public Shader shader;
        internal Renderer owner;
        private Dictionary<int, object> props = new Dictionary<int, object>();

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            props = new Dictionary<int, object>(source.props);
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public Color GetColor(int id) { return props.TryGetValue(id, out object v) ? (Color)v : default(Color); }
        public void SetColor(string name, Color value) { props[Shader.PropertyToID(name)] = value; }
        public void SetColor(int id, Color value) { props[id] = value; }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        public float GetFloat(int id) { return props.TryGetValue(id, out object v) ? (float)v : 0f; }
        public void SetFloat(string name, float value) { props[Shader.PropertyToID(name)] = value; }
        public void SetFloat(int id, float value) { props[id] = value; }
        public Texture GetTexture(string name) { return props.TryGetValue(Shader.PropertyToID(name), out object v) ? (Texture)v : null; }
        public void SetTexture(string name, Texture value) { props[Shader.PropertyToID(name)] = value; }
    }

    public class Mesh : Object { }

    public class MeshFilter : Component
    {
        // No per-object mesh copy is made: reading mesh gives the shared one.
        public Mesh sharedMesh;
        public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public bool receiveShadows = true;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        [SerializeField] private Material[] mats = new Material[0];

        public Material sharedMaterial
        {
            get { return mats.Length > 0 ? mats[0] : null; }
            set { mats = new[] { value }; }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])mats.Clone(); }
            set { mats = (Material[])value.Clone(); }
        }

        // The first read gives this renderer its own copy of the first material; later reads return that copy.
        public Material material
        {
            get
            {
                if (mats.Length > 0 && mats[0] != null && mats[0].owner != this)
                    mats[0] = new Material(mats[0]) { name = mats[0].name + " (Instance)", owner = this };
                return sharedMaterial;
            }
            set { sharedMaterial = value; }
        }

        /// <summary>
        /// Unlike Unity, reading materials makes no per-renderer instances and gives copies of the
        /// array of shared materials, so changing one changes every renderer that uses it; only
        /// material instances the first slot.
        /// </summary>
        public Material[] materials { get { return sharedMaterials; } set { sharedMaterials = value; } }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        public float startWidth = 1f, endWidth = 1f;
        [SerializeField] private Vector3[] positions = new Vector3[2];

        public int positionCount
        {
            get { return positions.Length; }
            set { Array.Resize(ref positions, value); }
        }

        public void SetPosition(int index, Vector3 position) { positions[index] = position; }

        public Vector3 GetPosition(int index) { return positions[index]; }
    }

    public class TextMesh : Component
    {
        public string text = "";
    }

    public class Camera : Behaviour
    {
        // The first enabled camera, on an object active in the hierarchy, tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Camera c in Engine.AllComponents<Camera>())
                    if (c.enabled && c.gameObject.CompareTag("MainCamera"))
                        return c;
                return null;
            }
        }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public Camera worldCamera;
        public float planeDistance = 100f;
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100f, 100f);
    }

    public class Animator : Behaviour
    {
        // Observable: the state last asked for.
        public string CurrentState { get; private set; }

        public void Play(string stateName)
        {
            CurrentState = stateName;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] private float startTime, startValue, endTime, endValue;

        // Flat tangents at both keys: a smooth step between them, held constant outside.
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve { startTime = timeStart, startValue = valueStart, endTime = timeEnd, endValue = valueEnd };
        }

        public float Evaluate(float time)
        {
            float s = endTime > startTime ? Mathf.Clamp01((time - startTime) / (endTime - startTime)) : 1f;
            return startValue + (endValue - startValue) * s * s * (3f - 2f * s);
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
