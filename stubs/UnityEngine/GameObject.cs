// Stand-in for the engine's GameObject (UnityEngine): components, active state through the hierarchy, tags, layers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfRaw = true;
        internal bool keepOnLoad;

        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public Transform transform { get; private set; }
        public GameObject gameObject { get { return this; } }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Engine.BeginDefer();
            try
            {
                transform = (Transform)AddComponentRaw(typeof(Transform));
                Engine.Register(this);
                foreach (Type t in components)
                    AddComponent(t);
            }
            finally
            {
                Engine.EndDefer();
            }
        }

        public bool activeSelf { get { return activeSelfRaw; } }

        public bool activeInHierarchy
        {
            get { return !destroyed && activeSelfRaw && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (activeSelfRaw == value)
                return;
            activeSelfRaw = value;
            Engine.RefreshTree(this);
        }

        /// <summary>
        /// Any string is compared here; the engine reports an error for a tag that is not defined.
        /// </summary>
        public bool CompareTag(string tag) { return this.tag == tag; }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            Engine.BeginDefer();
            try
            {
                // Only RequireComponent is honoured: a DisallowMultipleComponent type can be added
                // twice here, which the engine refuses.
                foreach (RequireComponent r in type.GetCustomAttributes<RequireComponent>(true))
                    foreach (Type req in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                        if (req != null && GetComponent(req) == null)
                            AddComponent(req);
                Component c = AddComponentRaw(type);
                foreach (FieldInfo f in SerializedFields(type))
                    if (f.GetValue(c) == null)
                        f.SetValue(c, NewSerializedValue(f.FieldType));
                return c;
            }
            finally
            {
                Engine.EndDefer();
            }
        }

        /// <summary>A null serialized field of a list, array or serializable class gets an empty instance, as the
        /// engine's loader gives it.</summary>
        private static object NewSerializedValue(Type t)
        {
            if (t.IsArray)
                return Array.CreateInstance(t.GetElementType(), 0);
            if (t == typeof(string))
                return "";
            if (typeof(Object).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t))
                return null;
            if ((t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) || (t.IsSerializable && t.IsClass && t.GetConstructor(Type.EmptyTypes) != null))
                return Activator.CreateInstance(t);
            return null;
        }

        internal Component AddComponentRaw(Type type)
        {
            // Any Transform type takes this path, so adding a plain Transform replaces the
            // existing one here, while the engine refuses a second Transform.
            if (typeof(Transform).IsAssignableFrom(type) && transform != null)
            {
                // A RectTransform takes the place of the plain Transform.
                var rect = (Transform)Activator.CreateInstance(type, true);
                rect.gameObject = this;
                rect.TakeOver(transform);
                components[0] = rect;
                transform.destroyed = true;
                transform = rect;
                return rect;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour mb)
                Engine.Refresh(mb);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type) { return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c)); }

        public T[] GetComponents<T>() { return components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray(); }

        public T GetComponentInChildren<T>(bool includeInactive = false) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>(GetComponents<T>());
            foreach (Transform child in transform.Children)
                if (includeInactive || child.gameObject.activeInHierarchy)
                    found.AddRange(child.gameObject.GetComponentsInChildren<T>(includeInactive));
            return found.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null)
                    return c;
            }
            return default(T);
        }

        /// <summary>
        /// The whole name must match; the engine also reads a name containing '/' as a path through
        /// the hierarchy.
        /// </summary>
        public static GameObject Find(string name) { return Engine.Objects.FirstOrDefault(g => g.activeInHierarchy && g.name == name); }
    }
}
