// Stand-in for UnityEngine.UI: Graphic and MaskableGraphic (with the virtuals HoleImage, CustomImage
// and CircleImage override, and BuildMesh() to read a graphic's mesh), Image, Text, Selectable,
// Button, Slider, InputField, ScrollRect, Mask, CanvasScaler, VertexHelper, MaskUtilities,
// StencilMaterial (records the stencil values it is asked for) and LayoutRebuilder. Nothing is
// drawn; meshes, materials and values are kept so that they can be read. Written from the game's
// calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.Sprites;

namespace UnityEngine.UI
{
    public interface IMaterialModifier { Material GetModifiedMaterial(Material baseMaterial); }

    /// <summary>Base of the UI graphics: colour, material, raycast target and the mesh built by OnPopulateMesh.</summary>
    public abstract class Graphic : UIBehaviour
    {
        static Material s_DefaultMaterial;

        [SerializeField] protected Material m_Material;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;
        [NonSerialized] UnityAction m_OnDirtyVerts;

        public virtual Color color { get => m_Color; set { if (m_Color.Equals(value)) return; m_Color = value; SetVerticesDirty(); } }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public virtual Material defaultMaterial => s_DefaultMaterial ??= new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };
        public virtual Material material => m_Material != null ? m_Material : defaultMaterial;
        /// <summary>The material after every IMaterialModifier on this object (the graphic itself, a Mask) has changed it.</summary>
        public virtual Material materialForRendering
        {
            get
            {
                var m = material;
                foreach (var mod in GetComponents<IMaterialModifier>()) m = mod.GetModifiedMaterial(m);
                return m;
            }
        }
        public RectTransform rectTransform => (RectTransform)transform;
        /// <summary>The nearest enabled Canvas on this object or above it.</summary>
        public Canvas canvas => Canvas.Nearest(transform);

        public virtual void SetVerticesDirty() => m_OnDirtyVerts?.Invoke();
        public void RegisterDirtyVerticesCallback(UnityAction action) => m_OnDirtyVerts += action;
        public virtual void SetNativeSize() { }

        protected override void OnEnable() => SetVerticesDirty();

        /// <summary>Fills the mesh: by default one quad over the rect in the graphic's colour.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            AddQuad(vh, rectTransform.rect, color, new Vector4(0, 0, 1, 1));
        }

        /// <summary>Runs OnPopulateMesh on a new VertexHelper and returns it (its Vertices and Indices are the mesh).</summary>
        public VertexHelper BuildMesh()
        {
            var vh = new VertexHelper();
            OnPopulateMesh(vh);
            return vh;
        }

        protected static void AddQuad(VertexHelper vh, Rect r, Color c, Vector4 uv)
        {
            int s = vh.currentVertCount;
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(uv.x, uv.y));
            vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(uv.x, uv.w));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(uv.z, uv.w));
            vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(uv.z, uv.y));
            vh.AddTriangle(s, s + 1, s + 2);
            vh.AddTriangle(s + 2, s + 3, s);
        }

        /// <summary>
        /// Whether a raycast at sp hits this graphic once the filters have had their say: every
        /// enabled ICanvasRaycastFilter on this object and its parents.
        /// </summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled) return false;
            for (var t = transform; t != null; t = t.parent)
                foreach (var c in t.GetComponents<Component>())
                {
                    if (!(c is ICanvasRaycastFilter f) || c is Behaviour b && !b.enabled) continue;
                    if (!f.IsRaycastLocationValid(sp, eventCamera)) return false;
                }
            return true;
        }
    }

    /// <summary>A Graphic that Masks above it clip, through a stencil material.</summary>
    public abstract class MaskableGraphic : Graphic, IMaterialModifier
    {
        [NonSerialized] protected bool m_ShouldRecalculateStencil = true;
        [NonSerialized] protected Material m_MaskMaterial;
        [NonSerialized] protected int m_StencilValue;
        [SerializeField] bool m_Maskable = true;

        public bool maskable
        {
            get => m_Maskable;
            set { if (m_Maskable == value) return; m_Maskable = value; m_ShouldRecalculateStencil = true; }
        }

        /// <summary>Inside n masks, draws only where all n mask bits are set (stencil Equal, ref and read mask (1&lt;&lt;n)-1).</summary>
        public virtual Material GetModifiedMaterial(Material baseMaterial)
        {
            var toUse = baseMaterial;
            if (m_ShouldRecalculateStencil)
            {
                var root = MaskUtilities.FindRootSortOverrideCanvas(transform);
                m_StencilValue = maskable ? MaskUtilities.GetStencilDepth(transform, root) : 0;
                m_ShouldRecalculateStencil = false;
            }
            var mask = GetComponent<Mask>();
            if (m_StencilValue > 0 && (mask == null || !mask.IsActive()))
            {
                int bits = (1 << m_StencilValue) - 1;
                var m = StencilMaterial.Add(toUse, bits, StencilOp.Keep, CompareFunction.Equal, ColorWriteMask.All, bits, 0);
                StencilMaterial.Remove(m_MaskMaterial);
                m_MaskMaterial = m;
                toUse = m;
            }
            return toUse;
        }

        public virtual void RecalculateMasking()
        {
            StencilMaterial.Remove(m_MaskMaterial);
            m_MaskMaterial = null;
            m_ShouldRecalculateStencil = true;
        }

        protected override void OnEnable() { base.OnEnable(); m_ShouldRecalculateStencil = true; }
        protected override void OnDisable()
        {
            base.OnDisable();
            m_ShouldRecalculateStencil = true;
            StencilMaterial.Remove(m_MaskMaterial);
            m_MaskMaterial = null;
        }
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        [SerializeField] Sprite m_Sprite;
        [NonSerialized] Sprite m_OverrideSprite;
        [SerializeField] Type m_Type = Type.Simple;
        [SerializeField] float m_FillAmount = 1f;

        public Sprite sprite { get => m_Sprite; set { if (m_Sprite == value && ReferenceEquals(m_Sprite, value)) return; m_Sprite = value; SetVerticesDirty(); } }
        public Sprite overrideSprite
        {
            get => m_OverrideSprite != null ? m_OverrideSprite : sprite;
            set { if (ReferenceEquals(m_OverrideSprite, value)) return; m_OverrideSprite = value; SetVerticesDirty(); }
        }
        public Type type { get => m_Type; set { if (m_Type == value) return; m_Type = value; SetVerticesDirty(); } }
        public float fillAmount { get => m_FillAmount; set { var v = Mathf.Clamp01(value); if (m_FillAmount == v) return; m_FillAmount = v; SetVerticesDirty(); } }

        /// <summary>Sizes the rect to the sprite's pixel size (anchors joined).</summary>
        public override void SetNativeSize()
        {
            var s = overrideSprite;
            if (s == null) return;
            var rt = rectTransform;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(s.rect.width, s.rect.height);
            SetVerticesDirty();
        }

        /// <summary>One quad over the rect with the sprite's UVs; a Filled image (a radial fill) draws nothing at fillAmount 0.</summary>
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            if (m_Type == Type.Filled && m_FillAmount <= 0f) return;
            AddQuad(vh, rectTransform.rect, color, DataUtility.GetOuterUV(overrideSprite));
        }
    }

    /// <summary>
    /// Keeps its text; glyphs are not drawn. Its preferred height is measured plainly: a CJK or
    /// full-width character is fontSize wide, any other half that; lines are fontSize * lineSpacing
    /// high and wrap at the rect's width. Rich-text tags do not count.
    /// </summary>
    public class Text : MaskableGraphic
    {
        static readonly Regex Tags = new Regex(@"</?(b|i|color|size|material|quad)(=[^>]*)?>", RegexOptions.IgnoreCase);

        [SerializeField] protected string m_Text = "";
        [SerializeField] int m_FontSize = 14;
        [SerializeField] float m_LineSpacing = 1f;

        public virtual string text
        {
            get => m_Text;
            set
            {
                value ??= "";
                if (m_Text == value) return;
                m_Text = value;
                SetVerticesDirty();
            }
        }

        string Visible => Tags.Replace(m_Text, "");
        float CharWidth(char c) => c >= 0x2E80 && c < 0xFF61 || c >= 0xAC00 && c < 0xD7A4 ? m_FontSize : m_FontSize * 0.5f;
        float LineHeight => m_FontSize * m_LineSpacing;

        public virtual float preferredHeight
        {
            get
            {
                if (Visible.Length == 0) return 0;
                float wrap = rectTransform.rect.width;
                int lines = 0;
                foreach (var para in Visible.Split('\n'))
                {
                    lines++;
                    if (wrap <= 0) continue;
                    float x = 0;
                    foreach (var c in para)
                    {
                        float w = CharWidth(c);
                        if (x > 0 && x + w > wrap + 0.01f) { lines++; x = 0; }
                        x += w;
                    }
                }
                return lines * LineHeight;
            }
        }

        protected override void OnPopulateMesh(VertexHelper vh) => vh.Clear();
    }

    /// <summary>Takes the pointer down and up, so that a press on it stays with it (Button, Slider and InputField).</summary>
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public virtual void OnPointerDown(PointerEventData eventData) { }
        public virtual void OnPointerUp(PointerEventData eventData) { }
    }

    /// <summary>Invokes onClick on a left click (or submit) while active.</summary>
    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        [NonSerialized] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick => m_OnClick;

        void Press() { if (IsActive()) m_OnClick.Invoke(); }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) Press(); }
        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    /// <summary>A value between 0 and maxValue (default 1), clamped.</summary>
    public class Slider : Selectable
    {
        [SerializeField] float m_MaxValue = 1f, m_Value;

        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value); } }
        public virtual float value { get => m_Value; set => Set(value); }

        protected virtual void Set(float input) { m_Value = Mathf.Clamp(input, Mathf.Min(0, m_MaxValue), Mathf.Max(0, m_MaxValue)); }
        protected override void OnEnable() { base.OnEnable(); Set(m_Value); }
    }

    /// <summary>A single-line text field: text keeps what is typed, without line breaks; a click lands on it.</summary>
    public class InputField : Selectable, IPointerClickHandler
    {
        [SerializeField] string m_Text = "";

        public string text { get => m_Text; set => m_Text = new string((value ?? "").Where(c => c != '\0' && c != '\n' && c != '\r').ToArray()); }
        public virtual void OnPointerClick(PointerEventData eventData) { }
    }

    /// <summary>
    /// Moves content inside the viewport (itself when none) by drags, with elastic movement at the
    /// ends and inertia on game time. Normalized positions: 0 is the left/bottom end, 1 the
    /// right/top end. onValueChanged fires (in LateUpdate) when the content's position or size in
    /// the viewport changes.
    /// </summary>
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] RectTransform m_Content, m_Viewport;
        [SerializeField] bool m_Horizontal = true, m_Vertical = true, m_Inertia = true;
        [SerializeField] float m_Elasticity = 0.1f, m_DecelerationRate = 0.135f;
        [NonSerialized] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        [NonSerialized] Vector2 m_Velocity, m_PointerStartLocalCursor, m_ContentStartPosition;
        [NonSerialized] Rect m_PrevContentBounds;
        [NonSerialized] protected bool m_Dragging;

        public RectTransform content => m_Content;
        public ScrollRectEvent onValueChanged => m_OnValueChanged;

        protected RectTransform viewRect => m_Viewport != null ? m_Viewport : (RectTransform)transform;
        static float G(Vector2 v, int a) => a == 0 ? v.x : v.y;
        static Vector2 S(Vector2 v, int a, float f) { if (a == 0) v.x = f; else v.y = f; return v; }
        bool AxisOn(int a) => a == 0 ? m_Horizontal : m_Vertical;

        /// <summary>The content's rect in the viewport's local space.</summary>
        protected Rect ContentBounds
        {
            get
            {
                if (m_Content == null) return new Rect();
                var r = m_Content.rect; var v = viewRect;
                Vector3 a = v.InverseTransformPoint(m_Content.TransformPoint(new Vector3(r.xMin, r.yMin)));
                Vector3 b = v.InverseTransformPoint(m_Content.TransformPoint(new Vector3(r.xMax, r.yMax)));
                return Rect.MinMaxRect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y));
            }
        }
        protected Rect ViewBounds => viewRect.rect;

        /// <summary>A move in viewport space as a change of the content's anchoredPosition.</summary>
        protected Vector2 ViewToContentSpace(Vector2 d)
        {
            var p = m_Content.parent;
            if (p == null || p == viewRect) return d;
            var o = p.InverseTransformPoint(viewRect.TransformPoint(Vector3.zero));
            return (Vector2)(p.InverseTransformPoint(viewRect.TransformPoint(d)) - o);
        }

        public Vector2 normalizedPosition => new Vector2(GetNormalizedPosition(0), verticalNormalizedPosition);
        public float verticalNormalizedPosition => GetNormalizedPosition(1);

        float GetNormalizedPosition(int axis)
        {
            var v = ViewBounds; var c = ContentBounds;
            float hidden = G(c.size, axis) - G(v.size, axis);
            if (hidden <= 0) return G(v.min, axis) > G(c.min, axis) ? 1 : 0;
            return (G(v.min, axis) - G(c.min, axis)) / hidden;
        }

        /// <summary>How far the content must move (in viewport space) to be back within bounds after moving by delta.</summary>
        protected Vector2 CalculateOffset(Vector2 delta)
        {
            var off = Vector2.zero;
            if (m_Content == null) return off;
            var v = ViewBounds; var c = ContentBounds;
            for (int a = 0; a < 2; a++)
            {
                if (!AxisOn(a)) continue;
                float cMin = G(c.min, a) + G(delta, a), cMax = G(c.max, a) + G(delta, a), vMin = G(v.min, a), vMax = G(v.max, a);
                float excess = (vMax - vMin) - (cMax - cMin);
                if (excess > 0) { float pv = G(m_Content.pivot, a); cMin -= excess * pv; cMax += excess * (1 - pv); }
                if (cMin > vMin) off = S(off, a, vMin - cMin);
                else if (cMax < vMax) off = S(off, a, vMax - cMax);
            }
            return off;
        }

        protected virtual void SetContentAnchoredPosition(Vector2 position)
        {
            var cur = m_Content.anchoredPosition;
            if (!m_Horizontal) position.x = cur.x;
            if (!m_Vertical) position.y = cur.y;
            if (position != cur) m_Content.anchoredPosition = position;
        }

        /// <summary>Brings the content back towards its bounds, with a give.</summary>
        void Restrict()
        {
            var off = CalculateOffset(Vector2.zero);
            if (off == Vector2.zero) return;
            var v = ViewBounds;
            for (int a = 0; a < 2; a++)
            {
                float o = -G(off, a), size = Mathf.Max(G(v.size, a), 1f);
                off = S(off, a, G(off, a) + o / (1f + Mathf.Abs(o) / size));
            }
            SetContentAnchoredPosition(m_Content.anchoredPosition + ViewToContentSpace(off));
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) m_Velocity = Vector2.zero;
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, null, out m_PointerStartLocalCursor);
            m_ContentStartPosition = m_Content.anchoredPosition;
            m_Dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, null, out var local)) return;
            SetContentAnchoredPosition(m_ContentStartPosition + ViewToContentSpace(local - m_PointerStartLocalCursor));
            Restrict();
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) m_Dragging = false;
        }

        protected override void OnEnable() { base.OnEnable(); m_PrevContentBounds = ContentBounds; }
        protected override void OnDisable() { m_Dragging = false; m_Velocity = Vector2.zero; base.OnDisable(); }

        protected virtual void LateUpdate()
        {
            if (m_Content == null) return;
            float dt = Time.unscaledDeltaTime;
            var before = ContentBounds.min;
            var off = CalculateOffset(Vector2.zero);
            if (!m_Dragging && (off != Vector2.zero || m_Velocity != Vector2.zero))
            {
                var move = Vector2.zero;
                for (int a = 0; a < 2; a++)
                {
                    float o = G(off, a), vel = G(m_Velocity, a), m = 0;
                    if (o != 0)
                    {
                        m = m_Elasticity <= 0 ? o : o * Mathf.Min(1f, dt / m_Elasticity * 1.5f);
                        if (Mathf.Abs(o - m) < 0.5f) m = o;
                        vel = 0;
                    }
                    else if (m_Inertia)
                    {
                        vel *= Mathf.Pow(m_DecelerationRate, dt);
                        if (Mathf.Abs(vel) < 1) vel = 0;
                        m = vel * dt;
                    }
                    else vel = 0;
                    move = S(move, a, m);
                    m_Velocity = S(m_Velocity, a, vel);
                }
                if (move != Vector2.zero) SetContentAnchoredPosition(m_Content.anchoredPosition + ViewToContentSpace(move));
            }
            if (m_Dragging && m_Inertia && dt > 0)
                m_Velocity = Vector2.Lerp(m_Velocity, (ContentBounds.min - before) / dt, dt * 10);
            var bounds = ContentBounds;
            if (bounds != m_PrevContentBounds)
            {
                m_PrevContentBounds = bounds;
                m_OnValueChanged.Invoke(normalizedPosition);
            }
        }
    }

    /// <summary>Clips the graphics below it (through stencil materials) and their raycasts to its rect.</summary>
    public class Mask : UIBehaviour, ICanvasRaycastFilter, IMaterialModifier
    {
        [NonSerialized] Material m_MaskMaterial;

        public RectTransform rectTransform => (RectTransform)transform;
        public Graphic graphic => GetComponent<Graphic>();
        public virtual bool MaskEnabled() => IsActive() && graphic != null;

        protected override void OnEnable()
        {
            base.OnEnable();
            MaskUtilities.NotifyStencilStateChanged(this);
        }
        protected override void OnDisable()
        {
            base.OnDisable();
            StencilMaterial.Remove(m_MaskMaterial);
            m_MaskMaterial = null;
            MaskUtilities.NotifyStencilStateChanged(this);
        }

        /// <summary>Points inside the rect are valid; every point is while the mask is inactive.</summary>
        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) =>
            !isActiveAndEnabled || RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera);

        /// <summary>The n-th mask down (n = masks above it) writes bit n of the stencil where the bits above are set.</summary>
        public virtual Material GetModifiedMaterial(Material baseMaterial)
        {
            if (!MaskEnabled()) return baseMaterial;
            var root = MaskUtilities.FindRootSortOverrideCanvas(transform);
            int depth = MaskUtilities.GetStencilDepth(transform, root);
            if (depth >= 8) { Debug.LogWarning("Attempting to use a stencil mask with depth > 8"); return baseMaterial; }
            int bit = 1 << depth, below = bit - 1;
            var m = depth == 0
                ? StencilMaterial.Add(baseMaterial, 1, StencilOp.Replace, CompareFunction.Always, ColorWriteMask.All)
                : StencilMaterial.Add(baseMaterial, bit | below, StencilOp.Replace, CompareFunction.Equal, ColorWriteMask.All, below, bit | below);
            StencilMaterial.Remove(m_MaskMaterial);
            m_MaskMaterial = m;
            return m;
        }
    }

    public static class MaskUtilities
    {
        /// <summary>The top-most enabled canvas above start (no canvas here overrides sorting).</summary>
        public static Transform FindRootSortOverrideCanvas(Transform start)
        {
            Canvas found = null;
            for (var t = start; t != null; t = t.parent)
            {
                var c = t.GetComponents<Canvas>().FirstOrDefault(x => x.enabled);
                if (c != null) found = c;
            }
            return found != null ? found.transform : null;
        }

        /// <summary>The number of objects above transform (up to stopAfter, included) carrying an enabled Mask with an active graphic.</summary>
        public static int GetStencilDepth(Transform transform, Transform stopAfter)
        {
            int depth = 0;
            if (transform == stopAfter) return 0;
            for (var t = transform.parent; t != null; t = t.parent)
            {
                if (t.GetComponents<Mask>().Any(m => m.MaskEnabled() && m.graphic.IsActive())) depth++;
                if (t == stopAfter) break;
            }
            return depth;
        }

        /// <summary>Tells the maskable graphics below a mask that their stencil depth may have changed.</summary>
        public static void NotifyStencilStateChanged(Component mask)
        {
            foreach (var g in mask.GetComponentsInChildren<MaskableGraphic>())
                if (g.gameObject != mask.gameObject) g.RecalculateMasking();
        }
    }

    /// <summary>
    /// Hands out one material per set of stencil values, counting users. Each material is named
    /// after its values, and Find(material) returns the Entry with them.
    /// </summary>
    public static class StencilMaterial
    {
        public sealed class Entry
        {
            public Material baseMat, customMat;
            public int stencilId, readMask, writeMask, count;
            public StencilOp operation;
            public CompareFunction compareFunction;
            public ColorWriteMask colorMask;
        }
        static readonly List<Entry> List = new List<Entry>();
        static StencilMaterial() { Engine.Resetting += ClearAll; }

        public static Entry Find(Material customMat) => customMat == null ? null : List.FirstOrDefault(e => ReferenceEquals(e.customMat, customMat));

        public static Material Add(Material baseMat, int stencilID, StencilOp operation, CompareFunction compareFunction, ColorWriteMask colorWriteMask) =>
            Add(baseMat, stencilID, operation, compareFunction, colorWriteMask, 255, 255);

        public static Material Add(Material baseMat, int stencilID, StencilOp operation, CompareFunction compareFunction, ColorWriteMask colorWriteMask, int readMask, int writeMask)
        {
            if (stencilID <= 0 && colorWriteMask == ColorWriteMask.All || baseMat == null) return baseMat;
            var e = List.FirstOrDefault(x => ReferenceEquals(x.baseMat, baseMat) && x.stencilId == stencilID && x.operation == operation
                && x.compareFunction == compareFunction && x.colorMask == colorWriteMask && x.readMask == readMask && x.writeMask == writeMask);
            if (e != null) { e.count++; return e.customMat; }
            var m = new Material(baseMat)
            {
                name = $"Stencil Id:{stencilID}, Op:{operation}, Comp:{compareFunction}, WriteMask:{writeMask}, ReadMask:{readMask}, ColorMask:{colorWriteMask} ({baseMat.name})",
            };
            List.Add(new Entry
            {
                baseMat = baseMat, customMat = m, stencilId = stencilID, operation = operation, compareFunction = compareFunction,
                colorMask = colorWriteMask, readMask = readMask, writeMask = writeMask, count = 1,
            });
            return m;
        }

        public static void Remove(Material customMat)
        {
            var e = Find(customMat);
            if (e != null && --e.count == 0) List.Remove(e);
        }

        public static void ClearAll() => List.Clear();
    }

    /// <summary>Holds the reference resolution the game reads; the canvas keeps its own scale (1).</summary>
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        [SerializeField] Vector2 m_ReferenceResolution = new Vector2(800, 600);
        public Vector2 referenceResolution { get => m_ReferenceResolution; set => m_ReferenceResolution = value; }
    }

    /// <summary>Lays out nothing: no layout controllers are stood in for.</summary>
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }

    /// <summary>The mesh a graphic fills: its vertices and triangle indices, readable as Vertices and Indices.</summary>
    public class VertexHelper : IDisposable
    {
        public readonly List<UIVertex> Vertices = new List<UIVertex>();
        public readonly List<int> Indices = new List<int>();

        public int currentVertCount => Vertices.Count;
        public void Clear() { Vertices.Clear(); Indices.Clear(); }
        public void AddVert(UIVertex v) => Vertices.Add(v);
        public void AddVert(Vector3 position, Color color, Vector2 uv0)
        {
            var v = UIVertex.simpleVert;
            v.position = position; v.color = color; v.uv0 = uv0;
            Vertices.Add(v);
        }
        public void AddTriangle(int idx0, int idx1, int idx2) { Indices.Add(idx0); Indices.Add(idx1); Indices.Add(idx2); }
        public void Dispose() => Clear();
    }
}
