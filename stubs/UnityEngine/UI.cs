// Stand-in for UnityEngine.UI: Graphic and MaskableGraphic (with the virtuals HoleImage, CustomImage
// and CircleImage override, and BuildMesh() to read a graphic's mesh), Image, Text, Selectable,
// Button, Slider, InputField, ScrollRect, Mask, CanvasScaler, VertexHelper, MaskUtilities,
// StencilMaterial (records the stencil values it is asked for), LayoutRebuilder with
// ContentSizeFitter, plus the text enums of UnityEngine. Nothing is drawn; meshes, materials and
// values are kept so that they can be read. Written from the game's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.Sprites;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }
}

namespace UnityEngine.UI
{
    public interface IMaterialModifier { Material GetModifiedMaterial(Material baseMaterial); }
    public interface ILayoutElement { float preferredWidth { get; } float preferredHeight { get; } }
    public interface ILayoutController { void SetLayoutHorizontal(); void SetLayoutVertical(); }
    public interface ILayoutSelfController : ILayoutController { }

    /// <summary>Base of the UI graphics: colour, material, raycast target and the mesh built by OnPopulateMesh.</summary>
    public abstract class Graphic : UIBehaviour
    {
        static Material s_DefaultMaterial;
        static Texture2D s_WhiteTexture;
        public static Material defaultGraphicMaterial => s_DefaultMaterial ??= new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };

        [SerializeField] protected Material m_Material;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;
        [NonSerialized] UnityAction m_OnDirtyLayout, m_OnDirtyVerts, m_OnDirtyMaterial;

        public virtual Color color { get => m_Color; set { if (m_Color.Equals(value)) return; m_Color = value; SetVerticesDirty(); } }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public virtual Material defaultMaterial => defaultGraphicMaterial;
        public virtual Material material
        {
            get => m_Material != null ? m_Material : defaultMaterial;
            set { if (m_Material == value) return; m_Material = value; SetMaterialDirty(); }
        }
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
        public virtual Texture mainTexture
        {
            get
            {
                if (s_WhiteTexture == null)
                {
                    s_WhiteTexture = new Texture2D(4, 4) { name = "UnityWhite" };
                    s_WhiteTexture.SetPixels(Enumerable.Repeat(Color.white, 16).ToArray());
                }
                return s_WhiteTexture;
            }
        }
        public RectTransform rectTransform => (RectTransform)transform;
        /// <summary>The nearest enabled Canvas on this object or above it.</summary>
        public Canvas canvas => Canvas.Nearest(transform);

        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
        public virtual void SetLayoutDirty() { if (_go != null) LayoutRebuilder.MarkLayoutForRebuild(rectTransform); m_OnDirtyLayout?.Invoke(); }
        public virtual void SetVerticesDirty() => m_OnDirtyVerts?.Invoke();
        public virtual void SetMaterialDirty() => m_OnDirtyMaterial?.Invoke();
        public void RegisterDirtyLayoutCallback(UnityAction action) => m_OnDirtyLayout += action;
        public void UnregisterDirtyLayoutCallback(UnityAction action) => m_OnDirtyLayout -= action;
        public void RegisterDirtyVerticesCallback(UnityAction action) => m_OnDirtyVerts += action;
        public void UnregisterDirtyVerticesCallback(UnityAction action) => m_OnDirtyVerts -= action;
        public void RegisterDirtyMaterialCallback(UnityAction action) => m_OnDirtyMaterial += action;
        public void UnregisterDirtyMaterialCallback(UnityAction action) => m_OnDirtyMaterial -= action;
        public virtual void SetNativeSize() { }

        protected override void OnEnable() => SetAllDirty();
        protected override void OnDisable() { if (_go != null) LayoutRebuilder.MarkLayoutForRebuild(rectTransform); }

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
        /// enabled ICanvasRaycastFilter on this object and its parents (up to a sorting-override canvas).
        /// </summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled) return false;
            for (var t = transform; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (var c in t.GetComponents<Component>())
                {
                    if (c is Canvas cv && cv.enabled && cv.overrideSorting) stop = true;
                    if (!(c is ICanvasRaycastFilter f) || c is Behaviour b && !b.enabled) continue;
                    if (!f.IsRaycastLocationValid(sp, eventCamera)) return false;
                }
                if (stop) break;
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
            set { if (m_Maskable == value) return; m_Maskable = value; m_ShouldRecalculateStencil = true; SetMaterialDirty(); }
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
            SetMaterialDirty();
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

    public class Image : MaskableGraphic, ILayoutElement
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public enum OriginHorizontal { Left, Right }
        public enum OriginVertical { Bottom, Top }

        [SerializeField] Sprite m_Sprite;
        [NonSerialized] Sprite m_OverrideSprite;
        [SerializeField] Type m_Type = Type.Simple;
        [SerializeField] bool m_PreserveAspect;
        [SerializeField] bool m_FillCenter = true;
        [SerializeField] FillMethod m_FillMethod = FillMethod.Radial360;
        [SerializeField] float m_FillAmount = 1f;
        [SerializeField] bool m_FillClockwise = true;
        [SerializeField] int m_FillOrigin;

        public Sprite sprite { get => m_Sprite; set { if (m_Sprite == value && ReferenceEquals(m_Sprite, value)) return; m_Sprite = value; SetAllDirty(); } }
        public Sprite overrideSprite
        {
            get => m_OverrideSprite != null ? m_OverrideSprite : sprite;
            set { if (ReferenceEquals(m_OverrideSprite, value)) return; m_OverrideSprite = value; SetAllDirty(); }
        }
        public Type type { get => m_Type; set { if (m_Type == value) return; m_Type = value; SetVerticesDirty(); } }
        public bool preserveAspect { get => m_PreserveAspect; set { if (m_PreserveAspect == value) return; m_PreserveAspect = value; SetVerticesDirty(); } }
        public bool fillCenter { get => m_FillCenter; set { if (m_FillCenter == value) return; m_FillCenter = value; SetVerticesDirty(); } }
        public FillMethod fillMethod { get => m_FillMethod; set { if (m_FillMethod == value) return; m_FillMethod = value; m_FillOrigin = 0; SetVerticesDirty(); } }
        public float fillAmount { get => m_FillAmount; set { var v = Mathf.Clamp01(value); if (m_FillAmount == v) return; m_FillAmount = v; SetVerticesDirty(); } }
        public bool fillClockwise { get => m_FillClockwise; set { if (m_FillClockwise == value) return; m_FillClockwise = value; SetVerticesDirty(); } }
        public int fillOrigin { get => m_FillOrigin; set { if (m_FillOrigin == value) return; m_FillOrigin = value; SetVerticesDirty(); } }
        public float pixelsPerUnit => 1f;
        public bool hasBorder => overrideSprite != null && overrideSprite.border != Vector4.zero;
        public override Texture mainTexture => overrideSprite != null && overrideSprite.texture != null ? overrideSprite.texture : base.mainTexture;
        public virtual float preferredWidth => overrideSprite == null ? 0 : overrideSprite.rect.width / pixelsPerUnit;
        public virtual float preferredHeight => overrideSprite == null ? 0 : overrideSprite.rect.height / pixelsPerUnit;

        /// <summary>Sizes the rect to the sprite's pixel size (anchors joined).</summary>
        public override void SetNativeSize()
        {
            var s = overrideSprite;
            if (s == null) return;
            var rt = rectTransform;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(s.rect.width / pixelsPerUnit, s.rect.height / pixelsPerUnit);
            SetAllDirty();
        }

        /// <summary>
        /// One quad over the rect with the sprite's UVs (fitted to the sprite's aspect when
        /// preserveAspect is on). Filled: horizontal and vertical fills cut the quad at fillAmount from
        /// fillOrigin; radial fills draw the whole quad unless fillAmount is 0.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            var s = overrideSprite;
            var r = rectTransform.rect;
            var uv = DataUtility.GetOuterUV(s);
            if (m_PreserveAspect && s != null && s.rect.height > 0 && (m_Type == Type.Simple || m_Type == Type.Filled))
            {
                float aspect = s.rect.width / s.rect.height;
                if (r.width / r.height > aspect) { float w = r.height * aspect; r.x += (r.width - w) * rectTransform.pivot.x; r.width = w; }
                else { float h = r.width / aspect; r.y += (r.height - h) * rectTransform.pivot.y; r.height = h; }
            }
            if (m_Type == Type.Filled)
            {
                if (m_FillAmount <= 0f) return;
                if (m_FillMethod == FillMethod.Horizontal)
                {
                    float w = r.width * m_FillAmount, du = (uv.z - uv.x) * m_FillAmount;
                    if (m_FillOrigin == 1) { r.xMin = r.xMax - w; uv.x = uv.z - du; } else { r.width = w; uv.z = uv.x + du; }
                }
                else if (m_FillMethod == FillMethod.Vertical)
                {
                    float h = r.height * m_FillAmount, dv = (uv.w - uv.y) * m_FillAmount;
                    if (m_FillOrigin == 1) { r.yMin = r.yMax - h; uv.y = uv.w - dv; } else { r.height = h; uv.w = uv.y + dv; }
                }
            }
            AddQuad(vh, r, color, uv);
        }
    }

    /// <summary>
    /// Keeps its text; glyphs are not drawn. Preferred sizes are measured plainly: a CJK or
    /// full-width character is fontSize wide, any other half that; lines are fontSize * lineSpacing
    /// high; preferredHeight wraps at the rect's width (horizontalOverflow Wrap). Rich-text tags
    /// do not count.
    /// </summary>
    public class Text : MaskableGraphic, ILayoutElement
    {
        static readonly Regex Tags = new Regex(@"</?(b|i|color|size|material|quad)(=[^>]*)?>", RegexOptions.IgnoreCase);

        [SerializeField] protected string m_Text = "";
        [SerializeField] int m_FontSize = 14;
        [SerializeField] float m_LineSpacing = 1f;
        [SerializeField] bool m_RichText = true;
        [SerializeField] TextAnchor m_Alignment = TextAnchor.UpperLeft;
        [SerializeField] FontStyle m_FontStyle = FontStyle.Normal;
        [SerializeField] HorizontalWrapMode m_HorizontalOverflow = HorizontalWrapMode.Wrap;
        [SerializeField] VerticalWrapMode m_VerticalOverflow = VerticalWrapMode.Truncate;
        [SerializeField] bool m_BestFit;

        public virtual string text
        {
            get => m_Text;
            set
            {
                value ??= "";
                if (m_Text == value) return;
                m_Text = value;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }
        public int fontSize { get => m_FontSize; set { if (m_FontSize == value) return; m_FontSize = value; SetVerticesDirty(); SetLayoutDirty(); } }
        public float lineSpacing { get => m_LineSpacing; set { if (m_LineSpacing == value) return; m_LineSpacing = value; SetVerticesDirty(); SetLayoutDirty(); } }
        public bool supportRichText { get => m_RichText; set { if (m_RichText == value) return; m_RichText = value; SetVerticesDirty(); SetLayoutDirty(); } }
        public TextAnchor alignment { get => m_Alignment; set { if (m_Alignment == value) return; m_Alignment = value; SetVerticesDirty(); } }
        public FontStyle fontStyle { get => m_FontStyle; set { if (m_FontStyle == value) return; m_FontStyle = value; SetVerticesDirty(); SetLayoutDirty(); } }
        public HorizontalWrapMode horizontalOverflow { get => m_HorizontalOverflow; set { m_HorizontalOverflow = value; SetLayoutDirty(); } }
        public VerticalWrapMode verticalOverflow { get => m_VerticalOverflow; set { m_VerticalOverflow = value; SetLayoutDirty(); } }
        public bool resizeTextForBestFit { get => m_BestFit; set { m_BestFit = value; SetLayoutDirty(); } }

        string Visible => m_RichText ? Tags.Replace(m_Text, "") : m_Text;
        float CharWidth(char c) => c >= 0x2E80 && c < 0xFF61 || c >= 0xAC00 && c < 0xD7A4 ? m_FontSize : m_FontSize * 0.5f;
        float LineHeight => m_FontSize * m_LineSpacing;

        public virtual float preferredWidth =>
            Visible.Length == 0 ? 0 : Visible.Split('\n').Max(line => line.Sum(CharWidth));

        public virtual float preferredHeight
        {
            get
            {
                if (Visible.Length == 0) return 0;
                float wrap = m_HorizontalOverflow == HorizontalWrapMode.Wrap ? rectTransform.rect.width : 0;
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

    /// <summary>Interactable state and pointer tracking shared by Button, Slider and InputField.</summary>
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        [SerializeField] bool m_Interactable = true;
        [SerializeField] Graphic m_TargetGraphic;
        [NonSerialized] protected bool isPointerInside, isPointerDown, hasSelection;

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }
        public Image image { get => m_TargetGraphic as Image; set => m_TargetGraphic = value; }
        public virtual bool IsInteractable() => m_Interactable;

        protected override void Awake() { if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>(); }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable()) EventSystem.current.SetSelectedGameObject(gameObject);
            isPointerDown = true;
        }
        public virtual void OnPointerUp(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) isPointerDown = false; }
        public virtual void OnPointerEnter(PointerEventData eventData) => isPointerInside = true;
        public virtual void OnPointerExit(PointerEventData eventData) => isPointerInside = false;
        public virtual void OnSelect(BaseEventData eventData) => hasSelection = true;
        public virtual void OnDeselect(BaseEventData eventData) => hasSelection = false;
    }

    /// <summary>Invokes onClick on a left click (or submit) while active and interactable.</summary>
    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        [NonSerialized] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        void Press() { if (IsActive() && IsInteractable()) m_OnClick.Invoke(); }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) Press(); }
        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    /// <summary>A value between minValue and maxValue (default 0..1, clamped); the fill and handle rects follow it.</summary>
    public class Slider : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        [SerializeField] RectTransform m_FillRect, m_HandleRect;
        [SerializeField] Direction m_Direction = Direction.LeftToRight;
        [SerializeField] float m_MinValue, m_MaxValue = 1f, m_Value;
        [SerializeField] bool m_WholeNumbers;
        [NonSerialized] SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public RectTransform fillRect { get => m_FillRect; set { m_FillRect = value; UpdateVisuals(); } }
        public RectTransform handleRect { get => m_HandleRect; set { m_HandleRect = value; UpdateVisuals(); } }
        public Direction direction { get => m_Direction; set { m_Direction = value; UpdateVisuals(); } }
        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value, true); UpdateVisuals(); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value, true); UpdateVisuals(); } }
        public bool wholeNumbers { get => m_WholeNumbers; set { m_WholeNumbers = value; Set(m_Value, true); UpdateVisuals(); } }
        public virtual float value { get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; set => Set(value, true); }
        public float normalizedValue
        {
            get => Mathf.Approximately(m_MinValue, m_MaxValue) ? 0 : Mathf.InverseLerp(m_MinValue, m_MaxValue, value);
            set => this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value);
        }
        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        float ClampValue(float v)
        {
            v = Mathf.Clamp(v, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
            return m_WholeNumbers ? Mathf.Round(v) : v;
        }
        protected virtual void Set(float input, bool sendCallback)
        {
            float v = ClampValue(input);
            if (m_Value == v) return;
            m_Value = v;
            UpdateVisuals();
            if (sendCallback) m_OnValueChanged.Invoke(v);
        }
        protected override void OnEnable() { base.OnEnable(); Set(m_Value, false); UpdateVisuals(); }

        void UpdateVisuals()
        {
            float n = normalizedValue;
            bool vertical = m_Direction == Direction.BottomToTop || m_Direction == Direction.TopToBottom;
            bool reverse = m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;
            if (m_FillRect != null)
            {
                Vector2 min = Vector2.zero, max = Vector2.one;
                if (vertical) { if (reverse) min.y = 1 - n; else max.y = n; }
                else { if (reverse) min.x = 1 - n; else max.x = n; }
                m_FillRect.anchorMin = min; m_FillRect.anchorMax = max;
            }
            if (m_HandleRect != null)
            {
                Vector2 min = Vector2.zero, max = Vector2.one;
                float p = reverse ? 1 - n : n;
                if (vertical) { min.y = max.y = p; } else { min.x = max.x = p; }
                m_HandleRect.anchorMin = min; m_HandleRect.anchorMax = max;
            }
        }
    }

    /// <summary>
    /// A text field: text (filtered by contentType, cut at characterLimit) mirrored to textComponent,
    /// placeholder shown while empty; onValueChanged on each change, onEndEdit when editing ends.
    /// TypeText(s) does what a user typing s and leaving the field does.
    /// </summary>
    public class InputField : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] Text m_TextComponent;
        [SerializeField] Graphic m_Placeholder;
        [SerializeField] ContentType m_ContentType = ContentType.Standard;
        [SerializeField] LineType m_LineType = LineType.SingleLine;
        [SerializeField] int m_CharacterLimit;
        [SerializeField] bool m_ReadOnly;
        [SerializeField] string m_Text = "";
        [NonSerialized] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [NonSerialized] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [NonSerialized] bool m_Focused;

        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public Text textComponent { get => m_TextComponent; set { m_TextComponent = value; UpdateLabel(); } }
        public Graphic placeholder { get => m_Placeholder; set { m_Placeholder = value; UpdateLabel(); } }
        public ContentType contentType { get => m_ContentType; set { m_ContentType = value; SetText(m_Text, true); } }
        public LineType lineType { get => m_LineType; set => m_LineType = value; }
        public int characterLimit { get => m_CharacterLimit; set { m_CharacterLimit = Math.Max(0, value); SetText(m_Text, true); } }
        public bool readOnly { get => m_ReadOnly; set => m_ReadOnly = value; }
        public bool isFocused => m_Focused;
        public string text { get => m_Text; set => SetText(value, true); }
        public void SetTextWithoutNotify(string input) => SetText(input, false);

        bool Allowed(char c, StringBuilder sofar)
        {
            switch (m_ContentType)
            {
                case ContentType.IntegerNumber: return char.IsDigit(c) || c == '-' && sofar.Length == 0;
                case ContentType.DecimalNumber: return char.IsDigit(c) || c == '-' && sofar.Length == 0 || c == '.' && !sofar.ToString().Contains('.');
                case ContentType.Pin: return char.IsDigit(c);
                case ContentType.Alphanumeric: return c < 128 && char.IsLetterOrDigit(c);
                default: return true;
            }
        }

        void SetText(string value, bool notify)
        {
            value ??= "";
            var sb = new StringBuilder();
            foreach (var c in value)
            {
                if (c == '\0' || m_LineType == LineType.SingleLine && (c == '\n' || c == '\r')) continue;
                if (Allowed(c, sb)) sb.Append(c);
            }
            if (m_CharacterLimit > 0 && sb.Length > m_CharacterLimit) sb.Length = m_CharacterLimit;
            var v = sb.ToString();
            if (v == m_Text) return;
            m_Text = v;
            UpdateLabel();
            if (notify) m_OnValueChanged.Invoke(m_Text);
        }

        void UpdateLabel()
        {
            if (m_TextComponent != null)
                m_TextComponent.text = m_ContentType == ContentType.Password || m_ContentType == ContentType.Pin ? new string('*', m_Text.Length) : m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = m_Text.Length == 0;
        }

        public void ActivateInputField() { if (IsActive() && IsInteractable()) m_Focused = true; }
        public void DeactivateInputField()
        {
            if (!m_Focused) return;
            m_Focused = false;
            m_OnEndEdit.Invoke(m_Text);
        }
        /// <summary>Focuses the field, sets its text (onValueChanged) and ends the edit (onEndEdit).</summary>
        public void TypeText(string value)
        {
            ActivateInputField();
            if (!m_ReadOnly) text = value;
            DeactivateInputField();
        }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) ActivateInputField(); }
        public virtual void OnSubmit(BaseEventData eventData) => DeactivateInputField();
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }
        protected override void OnEnable() { base.OnEnable(); UpdateLabel(); }
        protected override void OnDisable() { m_Focused = false; base.OnDisable(); }
    }

    /// <summary>
    /// Moves content inside the viewport (itself when none) by drags and scrolls, with Elastic,
    /// Clamped or Unrestricted movement and inertia on game time. Normalized positions: 0 is the
    /// left/bottom end, 1 the right/top end. onValueChanged fires (in LateUpdate) when the content's
    /// position or size in the viewport changes.
    /// </summary>
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] RectTransform m_Content, m_Viewport;
        [SerializeField] bool m_Horizontal = true, m_Vertical = true, m_Inertia = true;
        [SerializeField] MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] float m_Elasticity = 0.1f, m_DecelerationRate = 0.135f, m_ScrollSensitivity = 1f;
        [NonSerialized] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        [NonSerialized] Vector2 m_Velocity, m_PointerStartLocalCursor, m_ContentStartPosition;
        [NonSerialized] Rect m_PrevContentBounds;
        [NonSerialized] protected bool m_Dragging;

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
        public bool vertical { get => m_Vertical; set => m_Vertical = value; }
        public MovementType movementType { get => m_MovementType; set => m_MovementType = value; }
        public float elasticity { get => m_Elasticity; set => m_Elasticity = value; }
        public bool inertia { get => m_Inertia; set => m_Inertia = value; }
        public float decelerationRate { get => m_DecelerationRate; set => m_DecelerationRate = value; }
        public float scrollSensitivity { get => m_ScrollSensitivity; set => m_ScrollSensitivity = value; }
        public Vector2 velocity { get => m_Velocity; set => m_Velocity = value; }
        public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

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

        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
        }
        public float horizontalNormalizedPosition { get => GetNormalizedPosition(0); set => SetNormalizedPosition(value, 0); }
        public float verticalNormalizedPosition { get => GetNormalizedPosition(1); set => SetNormalizedPosition(value, 1); }

        float GetNormalizedPosition(int axis)
        {
            var v = ViewBounds; var c = ContentBounds;
            float hidden = G(c.size, axis) - G(v.size, axis);
            if (hidden <= 0) return G(v.min, axis) > G(c.min, axis) ? 1 : 0;
            return (G(v.min, axis) - G(c.min, axis)) / hidden;
        }

        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null) return;
            var v = ViewBounds; var c = ContentBounds;
            float hidden = G(c.size, axis) - G(v.size, axis);
            float offset = G(v.min, axis) - value * hidden - G(c.min, axis);
            if (Mathf.Abs(offset) < 0.01f) return;
            m_Content.anchoredPosition += ViewToContentSpace(S(Vector2.zero, axis, offset));
            m_Velocity = S(m_Velocity, axis, 0);
        }

        /// <summary>How far the content must move (in viewport space) to be back within bounds after moving by delta.</summary>
        protected Vector2 CalculateOffset(Vector2 delta)
        {
            var off = Vector2.zero;
            if (m_MovementType == MovementType.Unrestricted || m_Content == null) return off;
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

        Camera EventCamera { get { var c = Canvas.Nearest(transform); return c != null ? c.EventCamera : null; } }

        /// <summary>Brings the content back within bounds: fully when Clamped, with a give when Elastic.</summary>
        void Restrict()
        {
            var off = CalculateOffset(Vector2.zero);
            if (off == Vector2.zero) return;
            if (m_MovementType == MovementType.Elastic)
            {
                var v = ViewBounds;
                for (int a = 0; a < 2; a++)
                {
                    float o = -G(off, a), size = Mathf.Max(G(v.size, a), 1f);
                    off = S(off, a, G(off, a) + o / (1f + Mathf.Abs(o) / size));
                }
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
            RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, EventCamera, out m_PointerStartLocalCursor);
            m_ContentStartPosition = m_Content.anchoredPosition;
            m_Dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, EventCamera, out var local)) return;
            SetContentAnchoredPosition(m_ContentStartPosition + ViewToContentSpace(local - m_PointerStartLocalCursor));
            if (m_MovementType != MovementType.Unrestricted) Restrict();
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) m_Dragging = false;
        }

        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive() || m_Content == null) return;
            var d = data.scrollDelta;
            d.y *= -1;
            if (m_Vertical && !m_Horizontal && Mathf.Abs(d.x) > Mathf.Abs(d.y)) d.y = d.x;
            if (m_Horizontal && !m_Vertical && Mathf.Abs(d.y) > Mathf.Abs(d.x)) d.x = d.y;
            SetContentAnchoredPosition(m_Content.anchoredPosition + ViewToContentSpace(d * m_ScrollSensitivity));
            if (m_MovementType == MovementType.Clamped) Restrict();
        }

        public virtual void StopMovement() => m_Velocity = Vector2.zero;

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
                    if (m_MovementType == MovementType.Elastic && o != 0)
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
                if (m_MovementType == MovementType.Clamped) Restrict();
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
        [SerializeField] bool m_ShowMaskGraphic = true;
        [NonSerialized] Material m_MaskMaterial;

        public RectTransform rectTransform => (RectTransform)transform;
        public Graphic graphic => GetComponent<Graphic>();
        public bool showMaskGraphic
        {
            get => m_ShowMaskGraphic;
            set { if (m_ShowMaskGraphic == value) return; m_ShowMaskGraphic = value; var g = graphic; if (g != null) g.SetMaterialDirty(); }
        }
        public virtual bool MaskEnabled() => IsActive() && graphic != null;

        protected override void OnEnable()
        {
            base.OnEnable();
            var g = graphic; if (g != null) g.SetMaterialDirty();
            MaskUtilities.NotifyStencilStateChanged(this);
        }
        protected override void OnDisable()
        {
            base.OnDisable();
            var g = graphic; if (g != null) g.SetMaterialDirty();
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
            var colors = m_ShowMaskGraphic ? ColorWriteMask.All : 0;
            var m = depth == 0
                ? StencilMaterial.Add(baseMaterial, 1, StencilOp.Replace, CompareFunction.Always, colors)
                : StencilMaterial.Add(baseMaterial, bit | below, StencilOp.Replace, CompareFunction.Equal, colors, below, bit | below);
            StencilMaterial.Remove(m_MaskMaterial);
            m_MaskMaterial = m;
            return m;
        }
    }

    public static class MaskUtilities
    {
        /// <summary>The top-most canvas above start, or the first one on the way up that overrides sorting.</summary>
        public static Transform FindRootSortOverrideCanvas(Transform start)
        {
            Canvas found = null;
            for (var t = start; t != null; t = t.parent)
            {
                var c = t.GetComponents<Canvas>().FirstOrDefault(x => x.enabled);
                if (c == null) continue;
                found = c;
                if (c.overrideSorting) break;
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

        /// <summary>The materials currently handed out.</summary>
        public static IReadOnlyList<Entry> Entries => List;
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
                hideFlags = HideFlags.HideAndDontSave,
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

    /// <summary>Scales a root canvas: constant pixel size, or with the screen against a reference resolution.</summary>
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }

        [SerializeField] ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        [SerializeField] Vector2 m_ReferenceResolution = new Vector2(800, 600);
        [SerializeField] ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
        [SerializeField] float m_MatchWidthOrHeight, m_ScaleFactor = 1f, m_ReferencePixelsPerUnit = 100f;

        public ScaleMode uiScaleMode { get => m_UiScaleMode; set { m_UiScaleMode = value; Handle(); } }
        public Vector2 referenceResolution { get => m_ReferenceResolution; set { m_ReferenceResolution = value; Handle(); } }
        public ScreenMatchMode screenMatchMode { get => m_ScreenMatchMode; set { m_ScreenMatchMode = value; Handle(); } }
        public float matchWidthOrHeight { get => m_MatchWidthOrHeight; set { m_MatchWidthOrHeight = Mathf.Clamp01(value); Handle(); } }
        public float scaleFactor { get => m_ScaleFactor; set { m_ScaleFactor = Mathf.Max(0.01f, value); Handle(); } }
        public float referencePixelsPerUnit { get => m_ReferencePixelsPerUnit; set { m_ReferencePixelsPerUnit = value; Handle(); } }

        /// <summary>The scale the canvas gets for the current screen size.</summary>
        public float ComputeScaleFactor()
        {
            if (m_UiScaleMode != ScaleMode.ScaleWithScreenSize) return m_UiScaleMode == ScaleMode.ConstantPixelSize ? m_ScaleFactor : 1f;
            float sx = Screen.width / Mathf.Max(m_ReferenceResolution.x, 1f), sy = Screen.height / Mathf.Max(m_ReferenceResolution.y, 1f);
            switch (m_ScreenMatchMode)
            {
                case ScreenMatchMode.Expand: return Mathf.Min(sx, sy);
                case ScreenMatchMode.Shrink: return Mathf.Max(sx, sy);
                default: return Mathf.Pow(2f, Mathf.Lerp(Mathf.Log(sx) / Mathf.Log(2f), Mathf.Log(sy) / Mathf.Log(2f), m_MatchWidthOrHeight));
            }
        }

        protected virtual void Handle()
        {
            if (!isActiveAndEnabled) return;
            var c = GetComponent<Canvas>();
            if (c == null || !c.isRootCanvas) return;
            c.referencePixelsPerUnit = m_ReferencePixelsPerUnit;
            c.scaleFactor = ComputeScaleFactor();
        }
        protected override void OnEnable() { base.OnEnable(); Handle(); }
        protected override void OnDisable() { var c = GetComponent<Canvas>(); if (c != null) c.scaleFactor = 1f; base.OnDisable(); }
        protected virtual void Update() => Handle();
    }

    /// <summary>Resizes its rect to the preferred size of the layout elements (Text, Image) on its object.</summary>
    public class ContentSizeFitter : UIBehaviour, ILayoutSelfController
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        [SerializeField] FitMode m_HorizontalFit, m_VerticalFit;
        public FitMode horizontalFit { get => m_HorizontalFit; set { m_HorizontalFit = value; SetDirty(); } }
        public FitMode verticalFit { get => m_VerticalFit; set { m_VerticalFit = value; SetDirty(); } }

        float Preferred(bool horizontal) =>
            GetComponents<ILayoutElement>().Where(e => !(e is Behaviour b) || b.isActiveAndEnabled)
                .Select(e => horizontal ? e.preferredWidth : e.preferredHeight).DefaultIfEmpty(0).Max();
        void Fit(FitMode mode, RectTransform.Axis axis)
        {
            if (mode == FitMode.Unconstrained) return;
            ((RectTransform)transform).SetSizeWithCurrentAnchors(axis, mode == FitMode.MinSize ? 0 : Preferred(axis == RectTransform.Axis.Horizontal));
        }
        public virtual void SetLayoutHorizontal() => Fit(m_HorizontalFit, RectTransform.Axis.Horizontal);
        public virtual void SetLayoutVertical() => Fit(m_VerticalFit, RectTransform.Axis.Vertical);
        void SetDirty() { if (isActiveAndEnabled) LayoutRebuilder.MarkLayoutForRebuild((RectTransform)transform); }
        protected override void OnEnable() { base.OnEnable(); SetDirty(); }
    }

    /// <summary>Runs the layout controllers (ContentSizeFitter) under a rect: at once, or at the end of the frame when marked.</summary>
    public static class LayoutRebuilder
    {
        static readonly List<RectTransform> Pending = new List<RectTransform>();
        static LayoutRebuilder()
        {
            Engine.Tick += () => { var all = Pending.ToArray(); Pending.Clear(); foreach (var rt in all) if (rt != null) ForceRebuildLayoutImmediate(rt); };
            Engine.Resetting += Pending.Clear;
        }

        public static void MarkLayoutForRebuild(RectTransform rect) { if (rect != null && !Pending.Contains(rect)) Pending.Add(rect); }

        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            var controllers = layoutRoot.GetComponentsInChildren<ILayoutController>()
                .Where(c => !(c is Behaviour b) || b.isActiveAndEnabled).ToList();
            foreach (var c in controllers) c.SetLayoutHorizontal();
            foreach (var c in controllers) c.SetLayoutVertical();
        }
    }

    /// <summary>The mesh a graphic fills: its vertices and triangle indices, readable as Vertices and Indices.</summary>
    public class VertexHelper : IDisposable
    {
        public readonly List<UIVertex> Vertices = new List<UIVertex>();
        public readonly List<int> Indices = new List<int>();

        public int currentVertCount => Vertices.Count;
        public int currentIndexCount => Indices.Count;
        public void Clear() { Vertices.Clear(); Indices.Clear(); }
        public void AddVert(UIVertex v) => Vertices.Add(v);
        public void AddVert(Vector3 position, Color color, Vector2 uv0)
        {
            var v = UIVertex.simpleVert;
            v.position = position; v.color = color; v.uv0 = uv0;
            Vertices.Add(v);
        }
        public void AddTriangle(int idx0, int idx1, int idx2) { Indices.Add(idx0); Indices.Add(idx1); Indices.Add(idx2); }
        public void AddUIVertexQuad(UIVertex[] verts)
        {
            int s = Vertices.Count;
            for (int i = 0; i < 4; i++) Vertices.Add(verts[i]);
            AddTriangle(s, s + 1, s + 2);
            AddTriangle(s + 2, s + 3, s);
        }
        public void AddUIVertexStream(List<UIVertex> verts, List<int> indices)
        {
            int s = Vertices.Count;
            Vertices.AddRange(verts);
            if (indices != null) foreach (var i in indices) Indices.Add(s + i);
        }
        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            int s = Vertices.Count;
            Vertices.AddRange(verts);
            for (int i = 0; i < verts.Count; i++) Indices.Add(s + i);
        }
        public void GetUIVertexStream(List<UIVertex> stream) { stream.Clear(); foreach (var i in Indices) stream.Add(Vertices[i]); }
        public void PopulateUIVertex(ref UIVertex vertex, int i) => vertex = Vertices[i];
        public void SetUIVertex(UIVertex vertex, int i) => Vertices[i] = vertex;
        public void Dispose() => Clear();
    }
}
