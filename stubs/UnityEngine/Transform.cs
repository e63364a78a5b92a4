// Stand-in for UnityEngine's Transform and RectTransform: parent and children, sibling order,
// Find by path, local and world position/rotation/scale, and a simple rect model (anchors,
// sizeDelta, pivot) enough for the game's layout code. Every GameObject carries a RectTransform.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();
        [SerializeField] Vector3 m_LocalPosition;
        [SerializeField] Quaternion m_LocalRotation = Quaternion.identity;
        [SerializeField] Vector3 m_LocalScale = Vector3.one;

        public Transform parent { get => _parent; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t._parent != null) t = t._parent; return t; } }
        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];
        public IEnumerator GetEnumerator() => _children.ToList().GetEnumerator();

        public virtual Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
        public Vector3 localEulerAngles { get => m_LocalRotation.eulerAngles; set => m_LocalRotation = Quaternion.Euler(value.x, value.y, value.z); }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var m = Matrix4x4.TRS(localPosition, m_LocalRotation, m_LocalScale);
                return _parent == null ? m : _parent.localToWorldMatrix * m;
            }
        }
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;
        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.localToWorldMatrix.MultiplyPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.worldToLocalMatrix.MultiplyPoint(value);
        }
        public Quaternion rotation
        {
            get => _parent == null ? m_LocalRotation : _parent.rotation * m_LocalRotation;
            set => m_LocalRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value.x, value.y, value.z); }
        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint(p);
        public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint(p);

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == this || _parent == p && p != null) return;
            Vector3 wp = position; Quaternion wr = rotation;
            bool wasLive = gameObject.Live;
            if (_parent != null) _parent._children.Remove(this);
            else Engine.Roots.Remove(gameObject);
            _parent = p;
            if (p != null) p._children.Add(this);
            else Engine.Roots.Add(gameObject);
            if (worldPositionStays) { position = wp; rotation = wr; }
            if (wasLive != gameObject.Live) Engine.RefreshLifecycle(gameObject);
        }
        /// <summary>
        /// For a root object these do nothing and give 0, while Unity also orders root objects
        /// within their scene.
        /// </summary>
        public void SetAsLastSibling() { if (_parent != null) { _parent._children.Remove(this); _parent._children.Add(this); } }
        public int GetSiblingIndex() => _parent == null ? 0 : _parent._children.IndexOf(this);

        /// <summary>Finds a descendant by relative path: names split by '/', "#N" for the N-th child.</summary>
        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                if (part.Length == 0) continue;
                // ".." and "#N" are extras of this stub; Unity's Find matches child names only, so
                // here a child really named "#2" is never reached by name once the index form
                // matches.
                if (part == "..") { t = t._parent; }
                else if (part.StartsWith("#") && int.TryParse(part.Substring(1), out var i)) t = i < t._children.Count ? t._children[i] : null;
                else t = t._children.FirstOrDefault(c => !c._destroyed && c.name == part);
                if (t == null) return null;
            }
            return t;
        }
    }

    public class RectTransform : Transform
    {
        [SerializeField] Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_SizeDelta = new Vector2(100, 100);
        [SerializeField] Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMin { get => m_AnchorMin; set => m_AnchorMin = value; }
        public Vector2 anchorMax { get => m_AnchorMax; set => m_AnchorMax = value; }
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
        public Vector2 pivot { get => m_Pivot; set => m_Pivot = value; }
        public Vector2 anchoredPosition
        {
            // anchoredPosition is taken as the x and y of localPosition, ignoring the anchors; in
            // Unity the two match only when the anchor reference point sits on the parent's pivot.
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
        Vector2 ParentSize => _parent is RectTransform p ? p.rect.size : Vector2.zero;
        public Rect rect
        {
            get
            {
                var ps = ParentSize;
                float w = (m_AnchorMax.x - m_AnchorMin.x) * ps.x + m_SizeDelta.x;
                float h = (m_AnchorMax.y - m_AnchorMin.y) * ps.y + m_SizeDelta.y;
                return new Rect(-m_Pivot.x * w, -m_Pivot.y * h, w, h);
            }
        }
        public Vector2 offsetMin
        {
            // Both offsets are worked out from anchoredPosition, sizeDelta and pivot alone, so
            // they match Unity's only under the same anchor condition as anchoredPosition above.
            get => anchoredPosition - new Vector2(m_SizeDelta.x * m_Pivot.x, m_SizeDelta.y * m_Pivot.y);
            set
            {
                var d = value - offsetMin;
                m_SizeDelta -= d;
                anchoredPosition += new Vector2(d.x * (1 - m_Pivot.x), d.y * (1 - m_Pivot.y));
            }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + new Vector2(m_SizeDelta.x * (1 - m_Pivot.x), m_SizeDelta.y * (1 - m_Pivot.y));
            set
            {
                var d = value - offsetMax;
                m_SizeDelta += d;
                anchoredPosition += new Vector2(d.x * m_Pivot.x, d.y * m_Pivot.y);
            }
        }
    }
}
