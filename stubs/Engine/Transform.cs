// Stand-in for Unity's UnityEngine.Transform and RectTransform: hierarchy, local/world placement, sibling order (engine not rebuilt).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space
    {
        World,
        Self
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized]
        internal Transform m_parent;
        [NonSerialized]
        internal readonly List<Transform> m_children = new List<Transform>();
        internal Vector3 m_localPosition;
        internal Quaternion m_localRotation = Quaternion.identity;
        internal Vector3 m_localScale = Vector3.one;

        protected Transform()
        {
        }

        public bool hasChanged { get; set; }

        public Vector3 localPosition
        {
            get { return m_localPosition; }
            set { m_localPosition = value; hasChanged = true; }
        }

        public Quaternion localRotation
        {
            get { return m_localRotation; }
            set { m_localRotation = Quaternion.Normalize(value); hasChanged = true; }
        }

        public Vector3 localScale
        {
            get { return m_localScale; }
            set { m_localScale = value; hasChanged = true; }
        }

        public Vector3 position
        {
            get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
            set { localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
            set { localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 localEulerAngles
        {
            get { return m_localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        /// <summary>
        /// Multiplies the scales axis by axis and ignores rotation, unlike Unity, which derives
        /// lossyScale from the world matrix. The two differ under a rotated parent with non-uniform
        /// scale.
        /// </summary>
        public Vector3 lossyScale
        {
            get { return m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public Vector3 TransformPoint(Vector3 position)
        {
            var p = m_localPosition + m_localRotation * Vector3.Scale(m_localScale, position);
            return m_parent == null ? p : m_parent.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            var p = m_parent == null ? position : m_parent.InverseTransformPoint(position);
            p = Quaternion.Inverse(m_localRotation) * (p - m_localPosition);
            return new Vector3(Div(p.x, m_localScale.x), Div(p.y, m_localScale.y), Div(p.z, m_localScale.z));
        }

        private static float Div(float a, float b)
        {
            return b == 0f ? 0f : a / b;
        }

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self)
                localRotation = m_localRotation * q;
            else
                rotation = q * rotation;
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self);
        }

        // ---- hierarchy ----

        public Transform parent
        {
            get { return m_parent; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get
            {
                var t = this;
                while (t.m_parent != null)
                    t = t.m_parent;
                return t;
            }
        }

        public int childCount
        {
            get { return m_children.Count; }
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            EngineHost.SetParent(this, parent, worldPositionStays);
        }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= m_children.Count)
                throw new UnityException("Transform child out of bounds");
            return m_children[index];
        }

        public Transform Find(string n)
        {
            if (n == null)
                return null;
            var t = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0)
                    continue;
                if (part == "..")
                {
                    t = t.m_parent;
                    if (t == null)
                        return null;
                    continue;
                }
                Transform found = null;
                foreach (var c in t.m_children)
                {
                    if (c.name == part)
                    {
                        found = c;
                        break;
                    }
                }
                if (found == null)
                    return null;
                t = found;
            }
            return t;
        }

        public bool IsChildOf(Transform parent)
        {
            for (var t = this; t != null; t = t.m_parent)
            {
                if (ReferenceEquals(t, parent))
                    return true;
            }
            return false;
        }

        public void SetSiblingIndex(int index)
        {
            if (m_parent != null)
            {
                var list = m_parent.m_children;
                list.Remove(this);
                list.Insert(Mathf.Clamp(index, 0, list.Count), this);
            }
            else if (m_gameObject.m_scene != null)
            {
                var list = m_gameObject.m_scene.roots;
                list.Remove(m_gameObject);
                list.Insert(Mathf.Clamp(index, 0, list.Count), m_gameObject);
            }
        }

        public void SetAsFirstSibling()
        {
            SetSiblingIndex(0);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        public IEnumerator GetEnumerator()
        {
            // Unity's enumerator walks the live list by index.
            for (var i = 0; i < m_children.Count; i++)
                yield return m_children[i];
        }
    }

    public sealed class RectTransform : Transform
    {
        internal Vector2 m_anchorMin = new Vector2(0.5f, 0.5f);
        internal Vector2 m_anchorMax = new Vector2(0.5f, 0.5f);
        internal Vector2 m_anchoredPosition;
        internal Vector2 m_sizeDelta = new Vector2(100f, 100f);
        internal Vector2 m_pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMin
        {
            get { return m_anchorMin; }
            set { m_anchorMin = value; }
        }

        public Vector2 anchorMax
        {
            get { return m_anchorMax; }
            set { m_anchorMax = value; }
        }

        public Vector2 pivot
        {
            get { return m_pivot; }
            set { m_pivot = value; }
        }

        public Vector2 sizeDelta
        {
            get { return m_sizeDelta; }
            set { m_sizeDelta = value; }
        }

        /// <summary>Kept as the local x/y position (the anchors are not laid out by a stand-in).</summary>
        public Vector2 anchoredPosition
        {
            get { return new Vector2(m_localPosition.x, m_localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, m_localPosition.z); }
        }

        public Vector3 anchoredPosition3D
        {
            get { return m_localPosition; }
            set { localPosition = value; }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(m_sizeDelta, m_pivot); }
            set
            {
                var offset = value - offsetMin;
                m_sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - m_pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(m_sizeDelta, Vector2.one - m_pivot); }
            set
            {
                var offset = value - offsetMax;
                m_sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, m_pivot);
            }
        }

        /// <summary>The rectangle in local space: the parent's size between the anchors plus sizeDelta (a root canvas: the screen).</summary>
        public Rect rect
        {
            get
            {
                if (m_parent == null && m_gameObject != null)
                {
                    var canvas = m_gameObject.FindComponent(typeof(Canvas)) as Canvas;
                    if (canvas != null)
                    {
                        var factor = canvas.scaleFactor > 0f ? canvas.scaleFactor : 1f;
                        var screen = new Vector2(Screen.width / factor, Screen.height / factor);
                        return new Rect(-m_pivot.x * screen.x, -m_pivot.y * screen.y, screen.x, screen.y);
                    }
                }
                var size = m_sizeDelta;
                var parentRect = m_parent as RectTransform;
                if (parentRect != null)
                {
                    var p = parentRect.rect.size;
                    size += Vector2.Scale(p, m_anchorMax - m_anchorMin);
                }
                return new Rect(-m_pivot.x * size.x, -m_pivot.y * size.y, size.x, size.y);
            }
        }
    }
}
