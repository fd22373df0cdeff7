// Stand-in for the engine's Transform (UnityEngine): the hierarchy and local/world position, rotation and scale.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component
    {
        private Transform parentRaw;
        private readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        internal List<Transform> Children { get { return new List<Transform>(children); } }

        internal void CopyLocal(Transform other)
        {
            localPosition = other.localPosition;
            localRotation = other.localRotation;
            localScale = other.localScale;
        }

        /// <summary>Takes the place of another transform on the same object (a RectTransform replacing it).</summary>
        internal void TakeOver(Transform old)
        {
            CopyLocal(old);
            foreach (Transform child in old.children)
                child.parentRaw = this;
            children.AddRange(old.children);
            old.children.Clear();
            if (old.parentRaw != null)
            {
                int i = old.parentRaw.children.IndexOf(old);
                old.parentRaw.children[i] = this;
                parentRaw = old.parentRaw;
            }
        }

        public Transform parent
        {
            get { return parentRaw; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            // Nothing stops p from being this transform or one of its descendants; Unity refuses
            // such a parent, while here it forms a loop in which root, position and lossyScale
            // recurse without end.
            parentRaw?.children.Remove(this);
            parentRaw = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            Engine.RefreshTree(gameObject);
        }

        internal void DetachFromParent()
        {
            parentRaw?.children.Remove(this);
            parentRaw = null;
        }

        public Transform root { get { return parentRaw == null ? this : parentRaw.root; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.children.Find(c => c.name == part);
                if (t == null)
                    return null;
            }
            return t;
        }
        public Vector3 position
        {
            get { return parentRaw == null ? localPosition : parentRaw.TransformPoint(localPosition); }
            set { localPosition = parentRaw == null ? value : parentRaw.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentRaw == null ? localRotation : parentRaw.rotation * localRotation; }
            set { localRotation = parentRaw == null ? value : Quaternion.Inverse(parentRaw.rotation) * value; }
        }

        public Vector3 lossyScale { get { return parentRaw == null ? localScale : Vector3.Scale(parentRaw.lossyScale, localScale); } }

        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 inParent = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parentRaw == null ? inParent : parentRaw.TransformPoint(inParent);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 inParent = parentRaw == null ? p : parentRaw.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(localRotation) * (inParent - localPosition);
            return new Vector3(Div(v.x, localScale.x), Div(v.y, localScale.y), Div(v.z, localScale.z));
        }

        private static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self)
                localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
            else
                rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }

        public void LookAt(Transform target, Vector3 worldUp) { LookAt(target.position, worldUp); }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 dir = worldPosition - position;
            if (dir != Vector3.zero)
                rotation = Quaternion.LookRotation(dir, worldUp);
        }
    }
}
