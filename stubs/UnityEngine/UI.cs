// Stand-in for the game engine's UI (UnityEngine.UI, Canvas and CanvasGroup in UnityEngine):
// components hold what is set on them and draw nothing. Button/Slider events fire, and the layout
// system (LayoutUtility, LayoutRebuilder, layout groups, ContentSizeFitter) computes sizes and
// positions of RectTransforms the way the engine's does.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    /// <summary>
    /// Setters on Graphic, LayoutElement, the layout groups and ContentSizeFitter call
    /// LayoutRebuilder.MarkLayoutForRebuild. That call queues the topmost enclosing layout-group
    /// rect in a static list and creates a LayoutRebuildDriver on first use, whose LateUpdate
    /// drains the list. Each layout group fills its child list only in
    /// CalculateLayoutInputHorizontal, so that pass must run before the vertical pass and before
    /// any SetLayout call, in the order ForceRebuildLayoutImmediate keeps. Groups and
    /// ContentSizeFitter read sizes through LayoutUtility, which picks among a rect's enabled
    /// ILayoutElements by priority.
    /// </summary>
    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }

    [Flags]
    public enum DrivenTransformProperties
    {
        None = 0, All = -1, AnchoredPositionX = 2, AnchoredPositionY = 4, AnchoredPositionZ = 8, Rotation = 16,
        ScaleX = 32, ScaleY = 64, ScaleZ = 128, AnchorMinX = 256, AnchorMinY = 512, AnchorMaxX = 1024, AnchorMaxY = 2048,
        SizeDeltaX = 4096, SizeDeltaY = 8192, PivotX = 16384, PivotY = 32768,
        AnchoredPosition = AnchoredPositionX | AnchoredPositionY, AnchoredPosition3D = AnchoredPosition | AnchoredPositionZ,
        Scale = ScaleX | ScaleY | ScaleZ, AnchorMin = AnchorMinX | AnchorMinY, AnchorMax = AnchorMaxX | AnchorMaxY,
        Anchors = AnchorMin | AnchorMax, SizeDelta = SizeDeltaX | SizeDeltaY, Pivot = PivotX | PivotY,
    }

    /// <summary>Records which properties a component drives; the editor's lock is all it is for.</summary>
    public struct DrivenRectTransformTracker
    {
        public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties) { }
        public void Clear() { }
    }

    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
        public Vector4 uv0;
    }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public sealed class Canvas : Behaviour
    {
        private static Material s_defaultMaterial;

        public float scaleFactor { get; set; } = 1f;
        private Camera _worldCamera;

        /// <summary>On a placeholder prefab an unset camera is the scene's main camera.</summary>
        public Camera worldCamera
        {
            get => _worldCamera == null && Placeholders.IsPlaceholder(gameObject) ? Camera.main : _worldCamera;
            set => _worldCamera = value;
        }

        public static Material GetDefaultCanvasMaterial() => s_defaultMaterial ??= new Material(Shader.Find("UI/Default"));
    }
}

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
    }

    public interface ILayoutController
    {
        void SetLayoutHorizontal();
        void SetLayoutVertical();
    }

    public interface ILayoutGroup : ILayoutController { }
    public interface ILayoutSelfController : ILayoutController { }
    public interface ILayoutIgnorer { bool ignoreLayout { get; } }

    /// <summary>The mesh a graphic builds: vertices and triangles.</summary>
    public class VertexHelper : IDisposable
    {
        private readonly List<UIVertex> _verts = new List<UIVertex>();
        private readonly List<int> _indices = new List<int>();

        public int currentVertCount => _verts.Count;
        public void Clear() { _verts.Clear(); _indices.Clear(); }
        public void PopulateUIVertex(ref UIVertex vertex, int i) => vertex = _verts[i];
        public void SetUIVertex(UIVertex vertex, int i) => _verts[i] = vertex;
        public void AddVert(Vector3 position, Color32 color, Vector4 uv0) => _verts.Add(new UIVertex { position = position, color = color, uv0 = uv0 });
        public void AddTriangle(int idx0, int idx1, int idx2) { _indices.Add(idx0); _indices.Add(idx1); _indices.Add(idx2); }
        public void Dispose() { }
    }

    public abstract class Graphic : UIBehaviour
    {
        private Material _material;
        private RectTransform _rectTransform;

        public virtual Color color { get; set; } = Color.white;
        public virtual bool raycastTarget { get; set; } = true;
        public virtual Material material { get => _material ?? Canvas.GetDefaultCanvasMaterial(); set => _material = value; }
        public RectTransform rectTransform => _rectTransform ??= transform as RectTransform;

        public virtual void SetLayoutDirty()
        {
            if (IsActive() && rectTransform != null) LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        }
        /// <summary>
        /// Does nothing in this stub; Unity's Graphic registers the graphic for a material update
        /// on its canvas.
        /// </summary>
        public virtual void SetMaterialDirty() { }
        public virtual void SetNativeSize() { }

        /// <summary>The engine's default: one quad over the rect, in this graphic's colour.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            var r = rectTransform != null ? rectTransform.rect : default;
            Color32 c = color;
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin, 0), c, new Vector4(0, 0, 0, 0));
            vh.AddVert(new Vector3(r.xMin, r.yMax, 0), c, new Vector4(0, 1, 0, 0));
            vh.AddVert(new Vector3(r.xMax, r.yMax, 0), c, new Vector4(1, 1, 0, 0));
            vh.AddVert(new Vector3(r.xMax, r.yMin, 0), c, new Vector4(1, 0, 0, 0));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }
    }

    public class Image : Graphic, ILayoutElement
    {
        public Sprite sprite { get; set; }

        /// <summary>Sets the rect's size to the sprite's pixel size.</summary>
        public override void SetNativeSize()
        {
            // Unlike Unity, the sprite's pixel size is not divided by the image's pixels per unit,
            // and nothing is marked dirty afterwards.
            if (sprite == null || rectTransform == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
        }

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => 0;
        /// <summary>
        /// The sprite's raw pixel size is used; Unity's Image divides it by pixels per unit.
        /// </summary>
        public virtual float preferredWidth => sprite == null ? 0 : sprite.rect.width;
        public virtual float flexibleWidth => -1;
        public virtual float minHeight => 0;
        public virtual float preferredHeight => sprite == null ? 0 : sprite.rect.height;
        public virtual float flexibleHeight => -1;
        public virtual int layoutPriority => 0;
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    public struct ColorBlock
    {
        public Color disabledColor { get; set; }
    }

    public class Selectable : UIBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None = 0, ColorTint = 1, SpriteSwap = 2, Animation = 3 }

        private bool _hovered, _pressed;

        public bool interactable { get; set; } = true;
        /// <summary>
        /// Stored only: no tint, sprite swap or animation is applied to targetGraphic in this stub,
        /// unlike Unity's Selectable.
        /// </summary>
        public Transition transition { get; set; } = Transition.ColorTint;
        /// <summary>The engine's default tint for a disabled control.</summary>
        public ColorBlock colors { get; set; } = new ColorBlock { disabledColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 0.5019608f) };
        private Graphic _targetGraphic;

        /// <summary>As the engine sets it up: the object's own Graphic unless another is given.</summary>
        public Graphic targetGraphic
        {
            get => _targetGraphic != null ? _targetGraphic : (_targetGraphic = GetComponent<Graphic>());
            set => _targetGraphic = value;
        }

        /// <summary>Interactable, and no enclosing CanvasGroup forbids it.</summary>
        public virtual bool IsInteractable()
        {
            // Walks the parents on every call. This stub's CanvasGroup has no ignoreParentGroups,
            // so the walk never stops early as Unity's can.
            if (!interactable) return false;
            for (var t = transform; t != null; t = t.parent)
            {
                foreach (var group in t.GetComponents<CanvasGroup>())
                    if (group.enabled && !group.interactable) return false;
            }
            return true;
        }

        protected bool IsHighlighted() => IsActive() && IsInteractable() && _hovered && !_pressed;

        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting) return;
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerEnter(PointerEventData eventData) => _hovered = true;
        public virtual void OnPointerExit(PointerEventData eventData) => _hovered = false;
        /// <summary>
        /// Any pointer button selects and presses here; Unity's Selectable reacts only to the left
        /// button.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (IsInteractable()) Select();
            _pressed = true;
        }
        public virtual void OnPointerUp(PointerEventData eventData) => _pressed = false;
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Any pointer button clicks in this stub; Unity's Button invokes onClick only for the
            // left button.
            if (!IsActive() || !IsInteractable()) return;
            onClick.Invoke();
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        private float _value, _min, _max = 1f;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public float minValue { get => _min; set { _min = value; Set(_value, true); } }
        public float maxValue { get => _max; set { _max = value; Set(_value, true); } }
        /// <summary>Clamped to the range; a change fires onValueChanged.</summary>
        public virtual float value { get => _value; set => Set(value, true); }

        protected virtual void Set(float input, bool sendCallback)
        {
            float lo = Math.Min(_min, _max), hi = Math.Max(_min, _max);
            float v = Math.Clamp(input, lo, hi);
            if (_value == v) return;
            _value = v;
            if (sendCallback) onValueChanged.Invoke(v);
        }
    }

    public class ScrollRect : UIBehaviour
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public Vector2 velocity { get; set; }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        private RectTransform ViewRect => viewport != null ? viewport : transform as RectTransform;

        /// <summary>0 at the bottom of the content, 1 at its top, as the content sits in the viewport.</summary>
        public float verticalNormalizedPosition
        {
            get => GetNormalized(1);
            set => SetNormalized(value, 1);
        }

        public Vector2 normalizedPosition
        {
            get => new Vector2(GetNormalized(0), GetNormalized(1));
            set { SetNormalized(value.x, 0); SetNormalized(value.y, 1); }
        }

        private float Along(Vector2 v, int axis) => axis == 0 ? v.x : v.y;

        // Content and viewport are compared in the viewport's space (the content is the viewport's
        // child): the content's pivot sits at its anchor reference plus its anchored position.
        private void Extents(int axis, out float contentSize, out float viewSize, out float contentMin, out float viewMin)
        {
            var view = ViewRect;
            var vr = view != null ? view.rect : default;
            viewSize = axis == 0 ? vr.width : vr.height;
            viewMin = axis == 0 ? vr.xMin : vr.yMin;
            if (content == null)
            {
                contentSize = 0;
                contentMin = viewMin;
                return;
            }
            // The content's scale and rotation are left out, unlike Unity, which measures the
            // content's transformed corners in viewport space.
            var cr = content.rect;
            contentSize = axis == 0 ? cr.width : cr.height;
            float aMin = Along(content.anchorMin, axis), aMax = Along(content.anchorMax, axis), pivot = Along(content.pivot, axis);
            float pivotAt = viewMin + (aMin + (aMax - aMin) * pivot) * viewSize + Along(content.anchoredPosition, axis);
            contentMin = pivotAt + (axis == 0 ? cr.xMin : cr.yMin);
        }

        private float GetNormalized(int axis)
        {
            Extents(axis, out float contentSize, out float viewSize, out float contentMin, out float viewMin);
            if (contentSize <= viewSize) return viewMin > contentMin ? 1 : 0;
            return (viewMin - contentMin) / (contentSize - viewSize);
        }

        private void SetNormalized(float value, int axis)
        {
            if (content == null) return;
            Extents(axis, out float contentSize, out float viewSize, out float contentMin, out float viewMin);
            float hidden = contentSize - viewSize;
            float newMin = viewMin - value * hidden;
            float delta = newMin - contentMin;
            if (Math.Abs(delta) <= 0.01f) return;
            var p = content.anchoredPosition;
            content.anchoredPosition = axis == 0 ? new Vector2(p.x + delta, p.y) : new Vector2(p.x, p.y + delta);
            // Both axes' velocity is cleared, where Unity zeroes only this axis. onValueChanged
            // fires at once here, while Unity raises it from its own LateUpdate when the position
            // has moved.
            velocity = default;
            onValueChanged.Invoke(normalizedPosition);
        }

        /// <summary>
        /// Dragging moves nothing in this stub; Unity's ScrollRect drags the content and applies
        /// inertia and elasticity.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
    }

    public class RectMask2D : UIBehaviour
    {
        public Vector4 padding { get; set; }
        public Vector2Int softness { get; set; }
    }

    public class GraphicRaycaster : UIBehaviour { }

    public class CanvasScaler : UIBehaviour
    {
        /// <summary>
        /// Stored only; nothing here sets Canvas.scaleFactor, which Unity's CanvasScaler updates
        /// from its scale mode.
        /// </summary>
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
    }

    public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
    {
        private bool _ignore;
        private float _minWidth = -1, _minHeight = -1, _prefWidth = -1, _prefHeight = -1, _flexWidth = -1, _flexHeight = -1;
        private int _priority = 1;

        public virtual bool ignoreLayout { get => _ignore; set { _ignore = value; SetDirty(); } }
        public virtual float minWidth { get => _minWidth; set { _minWidth = value; SetDirty(); } }
        public virtual float minHeight { get => _minHeight; set { _minHeight = value; SetDirty(); } }
        public virtual float preferredWidth { get => _prefWidth; set { _prefWidth = value; SetDirty(); } }
        public virtual float preferredHeight { get => _prefHeight; set { _prefHeight = value; SetDirty(); } }
        public virtual float flexibleWidth { get => _flexWidth; set { _flexWidth = value; SetDirty(); } }
        public virtual float flexibleHeight { get => _flexHeight; set { _flexHeight = value; SetDirty(); } }
        public virtual int layoutPriority { get => _priority; set { _priority = value; SetDirty(); } }

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }

        protected void SetDirty()
        {
            if (IsActive() && transform is RectTransform rt) LayoutRebuilder.MarkLayoutForRebuild(rt);
        }
    }

    /// <summary>The engine's layout group base: gathers the laid-out children and offers the helpers subclasses use.</summary>
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
    {
        private RectOffset _padding = new RectOffset();
        private TextAnchor _childAlignment = TextAnchor.UpperLeft;
        private readonly List<RectTransform> _rectChildren = new List<RectTransform>();
        private Vector2 _totalMin, _totalPreferred, _totalFlexible;
        [NonSerialized] private RectTransform _rect;
        protected DrivenRectTransformTracker m_Tracker;

        public RectOffset padding { get => _padding; set => SetProperty(ref _padding, value); }
        public TextAnchor childAlignment { get => _childAlignment; set => SetProperty(ref _childAlignment, value); }
        protected RectTransform rectTransform => _rect ??= transform as RectTransform;
        protected List<RectTransform> rectChildren => _rectChildren;

        /// <summary>Collects the active children that do not ignore layout.</summary>
        public virtual void CalculateLayoutInputHorizontal()
        {
            _rectChildren.Clear();
            var rt = rectTransform;
            if (rt == null) return;
            for (int i = 0; i < rt.childCount; i++)
            {
                if (rt.GetChild(i) is not RectTransform child || !child.gameObject.activeInHierarchy) continue;
                bool ignored = false;
                foreach (var ig in child.GetComponents<ILayoutIgnorer>())
                    if (ig is not Behaviour b || b.isActiveAndEnabled) ignored |= ig.ignoreLayout;
                if (!ignored) _rectChildren.Add(child);
            }
            m_Tracker.Clear();
        }

        public abstract void CalculateLayoutInputVertical();
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();

        public virtual float minWidth => GetTotalMinSize(0);
        public virtual float preferredWidth => GetTotalPreferredSize(0);
        public virtual float flexibleWidth => GetTotalFlexibleSize(0);
        public virtual float minHeight => GetTotalMinSize(1);
        public virtual float preferredHeight => GetTotalPreferredSize(1);
        public virtual float flexibleHeight => GetTotalFlexibleSize(1);
        public virtual int layoutPriority => 0;

        protected float GetTotalMinSize(int axis) => axis == 0 ? _totalMin.x : _totalMin.y;
        protected float GetTotalPreferredSize(int axis) => axis == 0 ? _totalPreferred.x : _totalPreferred.y;
        protected float GetTotalFlexibleSize(int axis) => axis == 0 ? _totalFlexible.x : _totalFlexible.y;

        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
        {
            _totalMin = With(_totalMin, axis, totalMin);
            _totalPreferred = With(_totalPreferred, axis, totalPreferred);
            _totalFlexible = With(_totalFlexible, axis, totalFlexible);
        }

        /// <summary>Where a block of the given size starts so that it sits by the child alignment inside the padding.</summary>
        protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
        {
            float required = requiredSpaceWithoutPadding + (axis == 0 ? padding.horizontal : padding.vertical);
            var r = rectTransform.rect;
            float available = axis == 0 ? r.width : r.height;
            float surplus = available - required;
            return (axis == 0 ? padding.left : padding.top) + surplus * GetAlignmentOnAxis(axis);
        }

        protected float GetAlignmentOnAxis(int axis) =>
            axis == 0 ? (int)childAlignment % 3 * 0.5f : (int)childAlignment / 3 * 0.5f;

        /// <summary>Anchors the child to the top left and places it at pos from that edge, keeping its size.</summary>
        protected void SetChildAlongAxisWithScale(RectTransform rect, int axis, float pos, float scaleFactor)
        {
            if (rect == null) return;
            rect.anchorMin = new Vector2(0, 1);
            rect.anchorMax = new Vector2(0, 1);
            float size = axis == 0 ? rect.sizeDelta.x : rect.sizeDelta.y;
            PlaceAlong(rect, axis, pos, size, scaleFactor);
        }

        /// <summary>Anchors the child to the top left, sizes it and places it at pos from that edge.</summary>
        protected void SetChildAlongAxisWithScale(RectTransform rect, int axis, float pos, float size, float scaleFactor)
        {
            if (rect == null) return;
            rect.anchorMin = new Vector2(0, 1);
            rect.anchorMax = new Vector2(0, 1);
            rect.sizeDelta = With(rect.sizeDelta, axis, size);
            PlaceAlong(rect, axis, pos, size, scaleFactor);
        }

        private static void PlaceAlong(RectTransform rect, int axis, float pos, float size, float scaleFactor)
        {
            float pivot = axis == 0 ? rect.pivot.x : rect.pivot.y;
            float p = axis == 0 ? pos + size * pivot * scaleFactor : -pos - size * (1f - pivot) * scaleFactor;
            rect.anchoredPosition = With(rect.anchoredPosition, axis, p);
        }

        protected static Vector2 With(Vector2 v, int axis, float value) => axis == 0 ? new Vector2(value, v.y) : new Vector2(v.x, value);

        protected void SetProperty<T>(ref T currentValue, T newValue)
        {
            if ((currentValue == null && newValue == null) || (currentValue != null && currentValue.Equals(newValue))) return;
            currentValue = newValue;
            SetDirty();
        }

        protected void SetDirty()
        {
            if (IsActive() && rectTransform != null) LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetDirty();
        }

        protected override void OnDisable()
        {
            m_Tracker.Clear();
            if (rectTransform != null) LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            base.OnDisable();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();
            SetDirty();
        }
    }

    /// <summary>The engine's row/column layout: children stacked along one axis.</summary>
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        private float _spacing;
        private bool _expandWidth = true, _expandHeight = true, _controlWidth = true, _controlHeight = true, _scaleWidth, _scaleHeight;

        public float spacing { get => _spacing; set => SetProperty(ref _spacing, value); }
        public bool childForceExpandWidth { get => _expandWidth; set => SetProperty(ref _expandWidth, value); }
        public bool childForceExpandHeight { get => _expandHeight; set => SetProperty(ref _expandHeight, value); }
        public bool childControlWidth { get => _controlWidth; set => SetProperty(ref _controlWidth, value); }
        public bool childControlHeight { get => _controlHeight; set => SetProperty(ref _controlHeight, value); }
        public bool childScaleWidth { get => _scaleWidth; set => SetProperty(ref _scaleWidth, value); }
        public bool childScaleHeight { get => _scaleHeight; set => SetProperty(ref _scaleHeight, value); }

        private static float ScaleOf(RectTransform child, int axis) => axis == 0 ? child.localScale.x : child.localScale.y;

        private void GetChildSizes(RectTransform child, int axis, bool controlSize, bool forceExpand, out float min, out float preferred, out float flexible)
        {
            if (!controlSize)
            {
                min = axis == 0 ? child.sizeDelta.x : child.sizeDelta.y;
                preferred = min;
                flexible = 0;
            }
            else
            {
                min = LayoutUtility.GetMinSize(child, axis);
                preferred = LayoutUtility.GetPreferredSize(child, axis);
                flexible = LayoutUtility.GetFlexibleSize(child, axis);
            }
            if (forceExpand) flexible = Math.Max(flexible, 1);
        }

        protected void CalcAlongAxis(int axis, bool isVertical)
        {
            float combinedPadding = axis == 0 ? padding.horizontal : padding.vertical;
            bool controlSize = axis == 0 ? _controlWidth : _controlHeight;
            bool useScale = axis == 0 ? _scaleWidth : _scaleHeight;
            bool forceExpand = axis == 0 ? _expandWidth : _expandHeight;
            float totalMin = combinedPadding, totalPreferred = combinedPadding, totalFlexible = 0;
            bool alongOtherAxis = isVertical ^ (axis == 1);
            for (int i = 0; i < rectChildren.Count; i++)
            {
                var child = rectChildren[i];
                GetChildSizes(child, axis, controlSize, forceExpand, out float min, out float preferred, out float flexible);
                if (useScale)
                {
                    float s = ScaleOf(child, axis);
                    min *= s; preferred *= s; flexible *= s;
                }
                if (alongOtherAxis)
                {
                    totalMin = Math.Max(min + combinedPadding, totalMin);
                    totalPreferred = Math.Max(preferred + combinedPadding, totalPreferred);
                    totalFlexible = Math.Max(flexible, totalFlexible);
                }
                else
                {
                    totalMin += min + spacing;
                    totalPreferred += preferred + spacing;
                    totalFlexible += flexible;
                }
            }
            if (!alongOtherAxis && rectChildren.Count > 0)
            {
                totalMin -= spacing;
                totalPreferred -= spacing;
            }
            totalPreferred = Math.Max(totalMin, totalPreferred);
            SetLayoutInputForAxis(totalMin, totalPreferred, totalFlexible, axis);
        }

        protected void SetChildrenAlongAxis(int axis, bool isVertical)
        {
            var r = rectTransform.rect;
            float size = axis == 0 ? r.width : r.height;
            bool controlSize = axis == 0 ? _controlWidth : _controlHeight;
            bool useScale = axis == 0 ? _scaleWidth : _scaleHeight;
            bool forceExpand = axis == 0 ? _expandWidth : _expandHeight;
            float alignment = GetAlignmentOnAxis(axis);
            if (isVertical ^ (axis == 1))
            {
                float innerSize = size - (axis == 0 ? padding.horizontal : padding.vertical);
                foreach (var child in rectChildren)
                {
                    GetChildSizes(child, axis, controlSize, forceExpand, out float min, out float preferred, out float flexible);
                    float scale = useScale ? ScaleOf(child, axis) : 1f;
                    float required = Math.Clamp(innerSize, min, flexible > 0 ? size : preferred);
                    float start = GetStartOffset(axis, required * scale);
                    if (controlSize)
                        SetChildAlongAxisWithScale(child, axis, start, required, scale);
                    else
                    {
                        float own = axis == 0 ? child.sizeDelta.x : child.sizeDelta.y;
                        SetChildAlongAxisWithScale(child, axis, start + (required - own) * alignment, scale);
                    }
                }
                return;
            }

            float pos = axis == 0 ? padding.left : padding.top;
            float flexMultiplier = 0;
            float surplus = size - GetTotalPreferredSize(axis);
            if (surplus > 0)
            {
                if (GetTotalFlexibleSize(axis) == 0)
                    pos = GetStartOffset(axis, GetTotalPreferredSize(axis) - (axis == 0 ? padding.horizontal : padding.vertical));
                else if (GetTotalFlexibleSize(axis) > 0)
                    flexMultiplier = surplus / GetTotalFlexibleSize(axis);
            }
            float minMaxLerp = 0;
            if (GetTotalMinSize(axis) != GetTotalPreferredSize(axis))
                minMaxLerp = Math.Clamp((size - GetTotalMinSize(axis)) / (GetTotalPreferredSize(axis) - GetTotalMinSize(axis)), 0f, 1f);
            foreach (var child in rectChildren)
            {
                GetChildSizes(child, axis, controlSize, forceExpand, out float min, out float preferred, out float flexible);
                float scale = useScale ? ScaleOf(child, axis) : 1f;
                float childSize = min + (preferred - min) * minMaxLerp + flexible * flexMultiplier;
                if (controlSize)
                    SetChildAlongAxisWithScale(child, axis, pos, childSize, scale);
                else
                {
                    float own = axis == 0 ? child.sizeDelta.x : child.sizeDelta.y;
                    SetChildAlongAxisWithScale(child, axis, pos + (childSize - own) * alignment, scale);
                }
                pos += childSize * scale + spacing;
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            CalcAlongAxis(0, false);
        }
        public override void CalculateLayoutInputVertical() => CalcAlongAxis(1, false);
        public override void SetLayoutHorizontal() => SetChildrenAlongAxis(0, false);
        public override void SetLayoutVertical() => SetChildrenAlongAxis(1, false);
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            CalcAlongAxis(0, true);
        }
        public override void CalculateLayoutInputVertical() => CalcAlongAxis(1, true);
        public override void SetLayoutHorizontal() => SetChildrenAlongAxis(0, true);
        public override void SetLayoutVertical() => SetChildrenAlongAxis(1, true);
    }

    /// <summary>Cells of one size, filled row by row from the upper left.</summary>
    public class GridLayoutGroup : LayoutGroup
    {
        private Vector2 _cellSize = new Vector2(100, 100);
        private Vector2 _spacing;

        public Vector2 cellSize { get => _cellSize; set => SetProperty(ref _cellSize, value); }
        public Vector2 spacing { get => _spacing; set => SetProperty(ref _spacing, value); }

        /// <summary>
        /// The column count always follows the width. Unity's constraint, startCorner and startAxis
        /// settings have no counterpart here.
        /// </summary>
        private int Columns()
        {
            float width = rectTransform.rect.width - padding.horizontal + _spacing.x + 0.001f;
            return Math.Max(1, (int)Math.Floor(width / (_cellSize.x + _spacing.x)));
        }

        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            float min = padding.horizontal + _cellSize.x;
            float pref = padding.horizontal + (_cellSize.x + _spacing.x) * (float)Math.Ceiling(Math.Sqrt(rectChildren.Count)) - _spacing.x;
            SetLayoutInputForAxis(min, Math.Max(min, pref), -1, 0);
        }

        public override void CalculateLayoutInputVertical()
        {
            int rows = (int)Math.Ceiling(rectChildren.Count / (float)Columns());
            float h = padding.vertical + (_cellSize.y + _spacing.y) * rows - _spacing.y;
            SetLayoutInputForAxis(h, h, -1, 1);
        }

        public override void SetLayoutHorizontal() => SetCells(0);
        public override void SetLayoutVertical() => SetCells(1);

        private void SetCells(int axis)
        {
            int cols = Columns();
            int rows = Math.Max(1, (int)Math.Ceiling(rectChildren.Count / (float)cols));
            int usedCols = Math.Min(cols, rectChildren.Count);
            float startX = GetStartOffset(0, usedCols * _cellSize.x + (usedCols - 1) * _spacing.x);
            float startY = GetStartOffset(1, rows * _cellSize.y + (rows - 1) * _spacing.y);
            for (int i = 0; i < rectChildren.Count; i++)
            {
                int col = i % cols, row = i / cols;
                if (axis == 0) SetChildAlongAxisWithScale(rectChildren[i], 0, startX + (_cellSize.x + _spacing.x) * col, _cellSize.x, 1f);
                else SetChildAlongAxisWithScale(rectChildren[i], 1, startY + (_cellSize.y + _spacing.y) * row, _cellSize.y, 1f);
            }
        }
    }

    public class ContentSizeFitter : UIBehaviour, ILayoutSelfController
    {
        public enum FitMode { Unconstrained = 0, MinSize = 1, PreferredSize = 2 }

        private FitMode _horizontal, _vertical;

        public FitMode horizontalFit { get => _horizontal; set { _horizontal = value; SetDirty(); } }
        public FitMode verticalFit { get => _vertical; set { _vertical = value; SetDirty(); } }

        public virtual void SetLayoutHorizontal() => Fit(0, _horizontal);
        public virtual void SetLayoutVertical() => Fit(1, _vertical);

        /// <summary>Sets the rect's size on the axis to its own min or preferred size.</summary>
        private void Fit(int axis, FitMode mode)
        {
            if (mode == FitMode.Unconstrained || transform is not RectTransform rt) return;
            float size = mode == FitMode.MinSize ? LayoutUtility.GetMinSize(rt, axis) : LayoutUtility.GetPreferredSize(rt, axis);
            // As SetSizeWithCurrentAnchors: the anchors' span of the parent counts towards the size.
            var parentRect = rt.parent is RectTransform p ? p.rect : default;
            float span = axis == 0 ? (rt.anchorMax.x - rt.anchorMin.x) * parentRect.width : (rt.anchorMax.y - rt.anchorMin.y) * parentRect.height;
            var d = rt.sizeDelta;
            rt.sizeDelta = axis == 0 ? new Vector2(size - span, d.y) : new Vector2(d.x, size - span);
        }

        protected void SetDirty()
        {
            if (IsActive() && transform is RectTransform rt) LayoutRebuilder.MarkLayoutForRebuild(rt);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetDirty();
        }
    }

    /// <summary>Reads the layout properties of an object: the highest-priority ILayoutElement that sets one wins.</summary>
    public static class LayoutUtility
    {
        public static float GetMinSize(RectTransform rect, int axis) => axis == 0 ? GetMinWidth(rect) : GetMinHeight(rect);
        public static float GetPreferredSize(RectTransform rect, int axis) => axis == 0 ? GetPreferredWidth(rect) : GetPreferredHeight(rect);
        public static float GetFlexibleSize(RectTransform rect, int axis) => axis == 0 ? GetFlexibleWidth(rect) : GetFlexibleHeight(rect);

        private static float GetMinWidth(RectTransform rect) => GetLayoutProperty(rect, e => e.minWidth, 0);
        public static float GetPreferredWidth(RectTransform rect) =>
            Math.Max(GetLayoutProperty(rect, e => e.minWidth, 0), GetLayoutProperty(rect, e => e.preferredWidth, 0));
        private static float GetFlexibleWidth(RectTransform rect) => GetLayoutProperty(rect, e => e.flexibleWidth, 0);
        private static float GetMinHeight(RectTransform rect) => GetLayoutProperty(rect, e => e.minHeight, 0);
        public static float GetPreferredHeight(RectTransform rect) =>
            Math.Max(GetLayoutProperty(rect, e => e.minHeight, 0), GetLayoutProperty(rect, e => e.preferredHeight, 0));
        private static float GetFlexibleHeight(RectTransform rect) => GetLayoutProperty(rect, e => e.flexibleHeight, 0);

        private static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue)
        {
            if (rect == null) return 0;
            float value = defaultValue;
            int maxPriority = int.MinValue;
            foreach (var e in rect.GetComponents<ILayoutElement>())
            {
                if (e is Behaviour b && !b.isActiveAndEnabled) continue;
                int priority = e.layoutPriority;
                if (priority < maxPriority) continue;
                float prop = property(e);
                if (prop < 0) continue;
                if (priority > maxPriority)
                {
                    value = prop;
                    maxPriority = priority;
                }
                else if (prop > value)
                {
                    value = prop;
                }
            }
            return value;
        }
    }

    /// <summary>
    /// Runs layout passes as the engine does: sizes are computed bottom up, then set top down, first
    /// horizontally, then vertically. Marked roots are rebuilt at the end of the frame.
    /// </summary>
    public static class LayoutRebuilder
    {
        private static readonly List<RectTransform> s_pending = new List<RectTransform>();
        private static LayoutRebuildDriver s_driver;

        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            Calculate(layoutRoot, e => e.CalculateLayoutInputHorizontal());
            Control(layoutRoot, c => c.SetLayoutHorizontal());
            Calculate(layoutRoot, e => e.CalculateLayoutInputVertical());
            Control(layoutRoot, c => c.SetLayoutVertical());
        }

        /// <summary>Queues the topmost enclosing layout group (or the rect itself) for the end-of-frame rebuild.</summary>
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
            if (rect == null) return;
            var root = rect;
            for (var t = rect.parent as RectTransform; t != null; t = t.parent as RectTransform)
            {
                if (!HasEnabled<ILayoutGroup>(t)) break;
                root = t;
            }
            // The rect is queued even when it is its own root and has no enabled layout
            // controller; Unity skips such a rect.
            if (!s_pending.Contains(root)) s_pending.Add(root);
            if (s_driver == null)
                s_driver = new GameObject("LayoutRebuilder").AddComponent<LayoutRebuildDriver>();
        }

        internal static void RebuildPending()
        {
            var roots = s_pending.ToArray();
            s_pending.Clear();
            foreach (var r in roots)
                if (r != null) ForceRebuildLayoutImmediate(r);
        }

        private static bool HasEnabled<T>(RectTransform rect)
        {
            foreach (var c in rect.GetComponents<T>())
                if (c is not Behaviour b || b.isActiveAndEnabled) return true;
            return false;
        }

        private static List<T> Enabled<T>(RectTransform rect)
        {
            var list = new List<T>();
            foreach (var c in rect.GetComponents<T>())
                if (c is not Behaviour b || b.isActiveAndEnabled) list.Add(c);
            return list;
        }

        private static void Calculate(RectTransform rect, Action<ILayoutElement> action)
        {
            if (rect == null || !rect.gameObject.activeInHierarchy) return;
            var elements = Enabled<ILayoutElement>(rect);
            if (elements.Count == 0 && !HasEnabled<ILayoutGroup>(rect)) return;
            for (int i = 0; i < rect.childCount; i++)
                Calculate(rect.GetChild(i) as RectTransform, action);
            foreach (var e in elements) action(e);
        }

        private static void Control(RectTransform rect, Action<ILayoutController> action)
        {
            if (rect == null || !rect.gameObject.activeInHierarchy) return;
            var controllers = Enabled<ILayoutController>(rect);
            if (controllers.Count == 0) return;
            foreach (var c in controllers) if (c is ILayoutSelfController) action(c);
            foreach (var c in controllers) if (c is not ILayoutSelfController) action(c);
            for (int i = 0; i < rect.childCount; i++)
                Control(rect.GetChild(i) as RectTransform, action);
        }
    }

    /// <summary>Hidden helper object whose LateUpdate runs the queued layout rebuilds.</summary>
    internal sealed class LayoutRebuildDriver : MonoBehaviour
    {
        /// <summary>
        /// Unity rebuilds marked layouts when canvases are about to render, after all LateUpdates.
        /// Here the rebuild runs in this object's LateUpdate, so other LateUpdate code may run
        /// before or after it in the same frame.
        /// </summary>
        private void LateUpdate() => LayoutRebuilder.RebuildPending();
    }
}
