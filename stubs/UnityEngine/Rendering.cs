// Stand-in for UnityEngine's screen and rendering side: Canvas (a root canvas, in overlay mode,
// lays out its own RectTransform from the screen size), Camera (an orthographic mapping onto the
// 1080x1920 screen), RectTransformUtility, UIVertex, ICanvasRaycastFilter, UnityEngine.Rendering's
// stencil enums, UnityEngine.Sprites.DataUtility, UnityEngine.U2D.SpriteAtlas, UnityEngine.Profiling,
// AudioSource (records what it plays) and ParticleSystem. Nothing is drawn or heard. Written from
// the game's calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// A root canvas drives its RectTransform as Unity does in overlay mode: screen-sized, at the
    /// world origin, one world unit a screen pixel, and the origin is the screen centre (so a
    /// default Camera maps it the same way; a null event camera means this mapping). Laid out on
    /// enable and every frame.
    /// </summary>
    public sealed class Canvas : Behaviour, IEngineCallbacks
    {
        static readonly List<Canvas> Enabled = new List<Canvas>();
        static Canvas() { Engine.Tick += ForceUpdateCanvases; }

        /// <summary>The nearest enabled Canvas on t or above it.</summary>
        public static Canvas Nearest(Transform t)
        {
            for (; t != null; t = t.parent)
                foreach (var c in t.GetComponents<Canvas>()) if (c.enabled) return c;
            return null;
        }
        public bool isRootCanvas => transform.parent == null || Nearest(transform.parent) == null;

        public static void ForceUpdateCanvases() { foreach (var c in Enabled.ToArray()) c.Layout(); }

        internal void Layout()
        {
            if (_go == null || !isActiveAndEnabled || !isRootCanvas) return;
            var rt = (RectTransform)transform;
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.zero; rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(Screen.width, Screen.height);
            rt.position = Vector3.zero;
            rt.rotation = Quaternion.identity;
            rt.localScale = Vector3.one;
        }

        void IEngineCallbacks.OnEngineEnable() { Enabled.Add(this); Layout(); }
        void IEngineCallbacks.OnEngineDisable() { Enabled.Remove(this); }
    }

    /// <summary>
    /// An orthographic camera looking down +z: screen = (world - camera position) * pixels per unit
    /// + screen centre, where orthographicSize is half the screen height in world units (default:
    /// Screen.height / 2, so one world unit is one pixel).
    /// </summary>
    public sealed class Camera : Behaviour, IEngineCallbacks
    {
        static readonly List<Camera> Enabled = new List<Camera>();
        /// <summary>The first enabled camera tagged MainCamera, else the first enabled camera.</summary>
        public static Camera main => Enabled.FirstOrDefault(c => c != null && c.CompareTag("MainCamera")) ?? Enabled.FirstOrDefault(c => c != null);

        public float orthographicSize { get; set; } = Screen.height / 2f;
        internal float WorldUnitsPerPixel => 2f * orthographicSize / Screen.height;

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var c = transform.position; float ppu = 1f / WorldUnitsPerPixel;
            return new Vector3((p.x - c.x) * ppu + Screen.width / 2f, (p.y - c.y) * ppu + Screen.height / 2f, p.z - c.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var c = transform.position; float u = WorldUnitsPerPixel;
            return new Vector3((p.x - Screen.width / 2f) * u + c.x, (p.y - Screen.height / 2f) * u + c.y, c.z + p.z);
        }

        void IEngineCallbacks.OnEngineEnable() { if (!Enabled.Contains(this)) Enabled.Add(this); }
        void IEngineCallbacks.OnEngineDisable() { Enabled.Remove(this); }
    }

    /// <summary>
    /// Screen-point tests against RectTransforms. A null camera (overlay) means world units are
    /// screen pixels with the world origin at the screen centre, as a default Camera maps them.
    /// </summary>
    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) =>
            cam == null ? new Vector2(worldPoint.x + Screen.width / 2f, worldPoint.y + Screen.height / 2f) : (Vector2)cam.WorldToScreenPoint(worldPoint);

        /// <summary>Casts the screen ray (along +z) onto the rect's plane.</summary>
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            var origin = cam == null ? new Vector3(screenPoint.x - Screen.width / 2f, screenPoint.y - Screen.height / 2f, 0) : cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 0));
            var dir = Vector3.forward;
            var n = rect.rotation * Vector3.forward;
            float den = Vector3.Dot(dir, n);
            worldPoint = Vector3.zero;
            if (Mathf.Abs(den) < 1e-6f) return false;
            float t = Vector3.Dot(rect.position - origin, n) / den;
            worldPoint = origin + dir * t;
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out var wp)) return false;
            localPoint = rect.InverseTransformPoint(wp);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (!ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var lp)) return false;
            var r = rect.rect;
            return lp.x >= r.xMin && lp.x <= r.xMax && lp.y >= r.yMin && lp.y <= r.yMax;
        }
    }

    /// <summary>One vertex of a UI mesh.</summary>
    public struct UIVertex
    {
        public Vector3 position;
        public Color color;
        public Vector2 uv0;
        public static UIVertex simpleVert => new UIVertex { color = Color.white };
        public override string ToString() => $"UIVertex({position}, uv0 {uv0})";
    }

    /// <summary>Lets a component veto a UI raycast at a screen point (Mask, Hole).</summary>
    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    /// <summary>Plays clips silently; every audible play is recorded in Played (clip names, in order).</summary>
    public sealed class AudioSource : Behaviour, IEngineCallbacks
    {
        /// <summary>Names of the clips played audibly (not muted, volume above zero), oldest first; cleared by Engine.Reset.</summary>
        public static readonly List<string> Played = new List<string>();
        static AudioSource() { Engine.Resetting += () => { lock (Played) Played.Clear(); }; }

        public AudioClip clip;
        public bool loop;
        public bool playOnAwake = true;
        public float pitch = 1f;
        float _volume = 1f;
        public float volume { get => _volume; set => _volume = Mathf.Clamp01(value); }

        void Record(AudioClip c)
        {
            if (c != null && _volume > 0f) lock (Played) Played.Add(c.name);
        }
        public void Play()
        {
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            if (clip == null) return;
            Record(clip);
        }
        public void Stop() { }
        public void PlayOneShot(AudioClip clip)
        {
            if (clip == null) { Debug.LogError("PlayOneShot was called with a null AudioClip."); return; }
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            Record(clip);
        }

        void IEngineCallbacks.OnEngineEnable() { if (playOnAwake && clip != null) Play(); }
        void IEngineCallbacks.OnEngineDisable() { }
    }

    /// <summary>Emits nothing.</summary>
    public sealed class ParticleSystem : Component
    {
        public void Play() { }
        public void Stop() { }
    }
}

namespace UnityEngine.Rendering
{
    public enum CompareFunction { Disabled = 0, Never = 1, Less = 2, Equal = 3, LessEqual = 4, Greater = 5, NotEqual = 6, GreaterEqual = 7, Always = 8 }
    public enum StencilOp { Keep = 0, Zero = 1, Replace = 2, IncrementSaturate = 3, DecrementSaturate = 4, Invert = 5, IncrementWrap = 6, DecrementWrap = 7 }
    [Flags] public enum ColorWriteMask { Alpha = 1, Blue = 2, Green = 4, Red = 8, All = 15 }
}

namespace UnityEngine.Sprites
{
    /// <summary>Sprite UV and size helpers.</summary>
    public static class DataUtility
    {
        /// <summary>The sprite's rect in its texture as (xMin, yMin, xMax, yMax) UVs; (0,0,1,1) without a texture.</summary>
        public static Vector4 GetOuterUV(Sprite sprite)
        {
            var tex = sprite?.texture;
            if (tex == null || tex.width == 0 || tex.height == 0) return new Vector4(0, 0, 1, 1);
            var tr = sprite.textureRect;
            return new Vector4(tr.x / tex.width, tr.y / tex.height, tr.xMax / tex.width, tr.yMax / tex.height);
        }
    }
}

namespace UnityEngine.U2D
{
    /// <summary>A named set of sprites.</summary>
    public class SpriteAtlas : Object
    {
        readonly Dictionary<string, Sprite> _sprites = new Dictionary<string, Sprite>();

        /// <summary>An atlas of blank sprites with the given names.</summary>
        public static SpriteAtlas FromNames(string atlasName, IEnumerable<string> spriteNames)
        {
            var atlas = new SpriteAtlas { name = atlasName ?? "" };
            foreach (var n in spriteNames) if (n != null) atlas._sprites[n] = Sprite.Blank(n);
            return atlas;
        }
        /// <summary>The sprite of that name, or null.</summary>
        public Sprite GetSprite(string name) => name != null && _sprites.TryGetValue(name, out var s) ? s : null;
    }
}

namespace UnityEngine.Profiling
{
    /// <summary>The game imports this namespace and calls nothing in it.</summary>
    public static class Profiler { }
}
