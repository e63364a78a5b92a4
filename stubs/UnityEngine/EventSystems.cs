// Stand-in for UnityEngine.Events (UnityAction, UnityEvent) and UnityEngine.EventSystems
// (UIBehaviour, EventSystem with a plain UI raycast, PointerEventData, RaycastResult, the handler
// interfaces and ExecuteEvents), plus Pointer: the helper a host or test uses to click and drag
// as the EventSystem would. Written from the game's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>Runtime listeners only; a listener's exception reaches the caller, as in Unity.</summary>
    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] readonly List<UnityAction> _calls = new List<UnityAction>();
        public void AddListener(UnityAction call) { if (call != null) _calls.Add(call); }
        public void Invoke() { foreach (var c in _calls.ToArray()) c(); }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        [NonSerialized] readonly List<UnityAction<T0>> _calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { if (call != null) _calls.Add(call); }
        public void Invoke(T0 arg0) { foreach (var c in _calls.ToArray()) c(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>Base of the UI components: lifecycle methods subclasses may override.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public InputButton button { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public bool eligibleForClick { get; set; }
        public bool dragging { get; set; }
        public List<GameObject> hovered { get; } = new List<GameObject>();
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static T ValidateEventData<T>(BaseEventData data) where T : class =>
            data as T ?? throw new ArgumentException($"Invalid type: {data?.GetType()} passed to event expecting {typeof(T)}");

        public static readonly EventFunction<IPointerEnterHandler> pointerEnterHandler = (h, d) => h.OnPointerEnter(ValidateEventData<PointerEventData>(d));
        public static readonly EventFunction<IPointerExitHandler> pointerExitHandler = (h, d) => h.OnPointerExit(ValidateEventData<PointerEventData>(d));
        public static readonly EventFunction<IPointerDownHandler> pointerDownHandler = (h, d) => h.OnPointerDown(ValidateEventData<PointerEventData>(d));
        public static readonly EventFunction<IPointerUpHandler> pointerUpHandler = (h, d) => h.OnPointerUp(ValidateEventData<PointerEventData>(d));
        public static readonly EventFunction<IPointerClickHandler> pointerClickHandler = (h, d) => h.OnPointerClick(ValidateEventData<PointerEventData>(d));
        public static readonly EventFunction<IInitializePotentialDragHandler> initializePotentialDrag = (h, d) => h.OnInitializePotentialDrag(ValidateEventData<PointerEventData>(d));
        public static readonly EventFunction<IBeginDragHandler> beginDragHandler = (h, d) => h.OnBeginDrag(ValidateEventData<PointerEventData>(d));
        public static readonly EventFunction<IDragHandler> dragHandler = (h, d) => h.OnDrag(ValidateEventData<PointerEventData>(d));
        public static readonly EventFunction<IEndDragHandler> endDragHandler = (h, d) => h.OnEndDrag(ValidateEventData<PointerEventData>(d));
        public static readonly EventFunction<ISubmitHandler> submitHandler = (h, d) => h.OnSubmit(d);

        static bool ShouldSend(Component c) => c is Behaviour b ? b.isActiveAndEnabled : c.gameObject.activeInHierarchy;

        static List<T> Handlers<T>(GameObject go) where T : IEventSystemHandler =>
            go == null ? new List<T>() : go.GetComponents<Component>().Where(c => c is T && ShouldSend(c)).Cast<T>().ToList();

        /// <summary>Sends the event to every active, enabled component on target implementing T; true if any did.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var list = Handlers<T>(target);
            foreach (var h in list)
            {
                if (h is Object o && o == null) continue; // destroyed by an earlier handler
                try { functor(h, eventData); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return list.Count > 0;
        }

        /// <summary>Sends the event to the first object from root upwards that handles T; returns it.</summary>
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            for (var t = root == null ? null : root.transform; t != null; t = t.parent)
                if (Execute(t.gameObject, eventData, callbackFunction)) return t.gameObject;
            return null;
        }

        public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler => Handlers<T>(go).Count > 0;

        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (var t = root == null ? null : root.transform; t != null; t = t.parent)
                if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
            return null;
        }
    }

    /// <summary>The scene's event system. RaycastAll is a plain UI raycast over every live Graphic.</summary>
    public class EventSystem : UIBehaviour
    {
        static EventSystem _current, _fallback;
        /// <summary>The last enabled EventSystem; when the scene has none, a shared one outside the scene.</summary>
        public static EventSystem current
        {
            get
            {
                if (_current != null && _current.isActiveAndEnabled) return _current;
                return _fallback ??= GameObject.CreateAsset("EventSystem").AddComponent<EventSystem>();
            }
        }

        protected override void OnEnable() { _current = this; }
        protected override void OnDisable() { if (_current == this) _current = null; }

        /// <summary>
        /// The live Graphics with raycastTarget whose rect contains the point and whose raycast filters
        /// (ICanvasRaycastFilter on itself and its parents, e.g. Mask, Hole) accept it, top-most first:
        /// later in drawing order first (later siblings, deeper children).
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var hits = new List<(Graphic g, int order)>();
            int order = 0;
            foreach (var root in Engine.SceneRoots) Collect(root, eventData.position, hits, ref order);
            hits.Sort((a, b) => b.order.CompareTo(a.order));
            foreach (var h in hits) raycastResults.Add(new RaycastResult { gameObject = h.g.gameObject });
        }

        static void Collect(GameObject go, Vector2 sp, List<(Graphic, int)> hits, ref int order)
        {
            if (go == null || !go.activeSelf) return;
            foreach (var g in go.GetComponents<Graphic>())
            {
                int o = order++;
                if (!g.isActiveAndEnabled || !g.raycastTarget) continue;
                if (!RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, sp, null) || !g.Raycast(sp, null)) continue;
                hits.Add((g, o));
            }
            foreach (Transform ch in go.transform) Collect(ch.gameObject, sp, hits, ref order);
        }

        /// <summary>The top-most raycast hit at a screen point, or null.</summary>
        public GameObject RaycastTop(Vector2 screenPosition)
        {
            var results = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = screenPosition }, results);
            return results.Count > 0 ? results[0].gameObject : null;
        }
    }

    /// <summary>
    /// Drives pointer input the way the EventSystem's touch input does: a host or test clicks an
    /// object (or a screen point) and the pointer events reach the handlers up the hierarchy.
    /// </summary>
    public static class Pointer
    {
        /// <summary>The screen position of the centre of the object's rect.</summary>
        public static Vector2 ScreenPosition(GameObject go)
        {
            var rt = (RectTransform)go.transform;
            return RectTransformUtility.WorldToScreenPoint(null, rt.TransformPoint(rt.rect.center));
        }

        /// <summary>
        /// A tap on go at its screen centre: pointer enter, down (up the hierarchy), up and click,
        /// then exit, as a touch would. Returns the object whose click handler ran, or null.
        /// </summary>
        public static GameObject Click(GameObject go) => go == null ? null : Click(go, ScreenPosition(go));

        /// <summary>A tap at a screen point on the top-most object the raycast finds; returns the clicked handler object or null.</summary>
        public static GameObject ClickAt(Vector2 screenPosition)
        {
            var hit = EventSystem.current.RaycastTop(screenPosition);
            return hit == null ? null : Click(hit, screenPosition);
        }

        static GameObject Click(GameObject go, Vector2 pos)
        {
            var data = Press(go, pos);
            return Release(go, data);
        }

        static PointerEventData Press(GameObject go, Vector2 pos)
        {
            var data = new PointerEventData(EventSystem.current)
            {
                position = pos, button = PointerEventData.InputButton.Left, eligibleForClick = true,
                pointerCurrentRaycast = new RaycastResult { gameObject = go },
            };
            for (var t = go.transform; t != null; t = t.parent)
            {
                data.hovered.Add(t.gameObject);
                ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerEnterHandler);
            }
            data.pointerPress = ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler)
                                ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
            data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(go);
            if (data.pointerDrag != null) ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.initializePotentialDrag);
            return data;
        }

        static GameObject Release(GameObject go, PointerEventData data)
        {
            GameObject clicked = null;
            ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
            var clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
            if (data.pointerPress != null && data.pointerPress == clickHandler && data.eligibleForClick)
            {
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
                clicked = data.pointerPress;
            }
            if (data.pointerDrag != null && data.dragging)
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
            data.eligibleForClick = false; data.pointerPress = null; data.dragging = false;
            foreach (var h in data.hovered) ExecuteEvents.Execute(h, data, ExecuteEvents.pointerExitHandler);
            data.hovered.Clear();
            return clicked;
        }

        /// <summary>
        /// A touch drag starting at go's centre and moving by screenDelta in the given number of
        /// steps: down, potential drag, begin drag, drags, up and end drag (no click).
        /// </summary>
        public static void Drag(GameObject go, Vector2 screenDelta, int steps = 5)
        {
            if (go == null) return;
            var data = Press(go, ScreenPosition(go));
            steps = Math.Max(1, steps);
            var step = screenDelta / steps;
            data.eligibleForClick = false;
            if (data.pointerDrag != null)
            {
                data.dragging = true;
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
            }
            for (int i = 0; i < steps; i++)
            {
                data.delta = step;
                data.position += step;
                if (data.pointerDrag != null) ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
            }
            Release(go, data);
        }
    }
}
