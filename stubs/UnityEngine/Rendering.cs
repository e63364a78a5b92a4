// Stand-in for UnityEngine's screen and rendering side: Canvas (a root screen-space canvas lays
// out its own RectTransform from the screen size and its CanvasScaler), Camera (an orthographic
// mapping onto the 1080x1920 screen), RectTransformUtility, UIVertex, ICanvasRaycastFilter,
// UnityEngine.Rendering's stencil enums, UnityEngine.Sprites.DataUtility, UnityEngine.U2D.SpriteAtlas,
// UnityEngine.Profiling.Profiler, AudioSource (records what it plays) and ParticleSystem.
// Nothing is drawn or heard. Written from the game's calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    /// <summary>
    /// A root canvas in a screen-space mode drives its RectTransform as Unity does: size = screen
    /// size / scaleFactor. In overlay mode (or camera mode without a camera) it sits at the world
    /// origin, one world unit a screen pixel, and the origin is the screen centre (so a default
    /// Camera maps it the same way); in camera mode it sits planeDistance in front of worldCamera,
    /// scaled to fill its view. Laid out on enable, on changes and every frame.
    /// </summary>
    public sealed class Canvas : Behaviour, IEngineCallbacks
    {
        static readonly List<Canvas> Enabled = new List<Canvas>();
        static Canvas() { Engine.Tick += ForceUpdateCanvases; }

        RenderMode _renderMode;
        Camera _worldCamera;
        float _scaleFactor = 1f, _planeDistance = 100f;
        public RenderMode renderMode { get => _renderMode; set { _renderMode = value; Layout(); } }
        public Camera worldCamera { get => _worldCamera; set { _worldCamera = value; Layout(); } }
        public float planeDistance { get => _planeDistance; set { _planeDistance = value; Layout(); } }
        public float scaleFactor { get => _scaleFactor; set { _scaleFactor = value > 0 ? value : 1f; Layout(); } }
        public float referencePixelsPerUnit { get; set; } = 100f;
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public bool pixelPerfect { get; set; }

        /// <summary>The nearest enabled Canvas on t or above it.</summary>
        public static Canvas Nearest(Transform t)
        {
            for (; t != null; t = t.parent)
                foreach (var c in t.GetComponents<Canvas>()) if (c.enabled) return c;
            return null;
        }
        public bool isRootCanvas => transform.parent == null || Nearest(transform.parent) == null;
        public Canvas rootCanvas { get { var c = this; Canvas p; while (!c.isRootCanvas && (p = Nearest(c.transform.parent)) != null) c = p; return c; } }
        /// <summary>The canvas whose sortingOrder orders this one: itself if root or overriding, else its parent's.</summary>
        public Canvas SortingCanvas => isRootCanvas || overrideSorting ? this : Nearest(transform.parent).SortingCanvas;
        /// <summary>The camera that maps this canvas to the screen (null: overlay, world units are pixels from the screen centre).</summary>
        public Camera EventCamera
        {
            get
            {
                var root = rootCanvas;
                if (root._renderMode == RenderMode.ScreenSpaceOverlay) return null;
                if (root._renderMode == RenderMode.ScreenSpaceCamera) return root._worldCamera;
                return root._worldCamera != null ? root._worldCamera : Camera.main;
            }
        }

        public static void ForceUpdateCanvases() { foreach (var c in Enabled.ToArray()) c.Layout(); }

        internal void Layout()
        {
            if (_go == null || !isActiveAndEnabled || !isRootCanvas || _renderMode == RenderMode.WorldSpace) return;
            var rt = (RectTransform)transform;
            float s = _scaleFactor;
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.zero; rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(Screen.width / s, Screen.height / s);
            var cam = _renderMode == RenderMode.ScreenSpaceCamera ? _worldCamera : null;
            if (cam == null)
            {
                rt.position = Vector3.zero;
                rt.rotation = Quaternion.identity;
                rt.localScale = new Vector3(s, s, s);
            }
            else
            {
                var cp = cam.transform.position;
                float unit = s * cam.WorldUnitsPerPixel;
                rt.position = new Vector3(cp.x, cp.y, cp.z + _planeDistance);
                rt.rotation = Quaternion.identity;
                rt.localScale = new Vector3(unit, unit, unit);
            }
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
        public static Camera[] allCameras => Enabled.Where(c => c != null).ToArray();

        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = Screen.height / 2f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public Color backgroundColor { get; set; } = Color.black;
        public float aspect => (float)Screen.width / Screen.height;
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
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
        public Vector3 WorldToViewportPoint(Vector3 p) { var s = WorldToScreenPoint(p); return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z); }
        public Vector3 ViewportToWorldPoint(Vector3 p) => ScreenToWorldPoint(new Vector3(p.x * Screen.width, p.y * Screen.height, p.z));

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
        public Vector3 normal;
        public Vector4 tangent;
        public Color color;
        public Vector2 uv0, uv1, uv2, uv3;
        public static UIVertex simpleVert => new UIVertex { color = Color.white, normal = Vector3.back, tangent = new Vector4(1, 0, 0, -1) };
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
        public bool mute;
        public bool playOnAwake = true;
        public float pitch = 1f;
        float _volume = 1f;
        public float volume { get => _volume; set => _volume = Mathf.Clamp01(value); }
        [NonSerialized] bool _playing, _paused;
        [NonSerialized] float _startTime;
        /// <summary>The clip playing: loops play until stopped; others for the clip's length of game time.</summary>
        public bool isPlaying => _playing && !_paused && isActiveAndEnabled && clip != null
                                 && (loop || Time.time - _startTime < clip.length / Mathf.Max(pitch, 0.01f));
        public float time => _playing ? Time.time - _startTime : 0f;

        void Record(AudioClip c, float vol)
        {
            if (c != null && !mute && vol > 0f) lock (Played) Played.Add(c.name);
        }
        public void Play()
        {
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            if (clip == null) return;
            _playing = true; _paused = false; _startTime = Time.time;
            Record(clip, _volume);
        }
        public void Stop() { _playing = false; _paused = false; }
        public void Pause() => _paused = true;
        public void UnPause() => _paused = false;
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) { Debug.LogError("PlayOneShot was called with a null AudioClip."); return; }
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            Record(clip, _volume * volumeScale);
        }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { if (clip != null) lock (Played) Played.Add(clip.name); }

        void IEngineCallbacks.OnEngineEnable() { if (playOnAwake && clip != null) Play(); }
        void IEngineCallbacks.OnEngineDisable() { _playing = false; }
    }

    /// <summary>Emits nothing; keeps whether it is playing (only while its object is active).</summary>
    public sealed class ParticleSystem : Component
    {
        [NonSerialized] bool _playing, _paused;
        public bool isPlaying => _playing && !_paused && gameObject.activeInHierarchy;
        public bool isPaused => _paused;
        public bool isStopped => !_playing;
        public bool isEmitting => isPlaying;
        /// <summary>How many times Play has been called on this system.</summary>
        public int PlayCount { get; private set; }

        IEnumerable<ParticleSystem> Systems(bool withChildren) =>
            withChildren ? gameObject.GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        public void Play() => Play(true);
        public void Play(bool withChildren) { foreach (var p in Systems(withChildren)) { p._playing = true; p._paused = false; p.PlayCount++; } }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) { foreach (var p in Systems(withChildren)) { p._playing = false; p._paused = false; } }
        public void Pause() => Pause(true);
        public void Pause(bool withChildren) { foreach (var p in Systems(withChildren)) p._paused = true; }
        public void Clear() => Clear(true);
        public void Clear(bool withChildren) { }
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
        static Vector4 UV(Sprite s, float l, float b, float r, float t)
        {
            var tex = s?.texture;
            if (tex == null || tex.width == 0 || tex.height == 0) return new Vector4(0, 0, 1, 1);
            var tr = s.textureRect;
            return new Vector4((tr.x + l) / tex.width, (tr.y + b) / tex.height, (tr.xMax - r) / tex.width, (tr.yMax - t) / tex.height);
        }
        /// <summary>The sprite's rect in its texture as (xMin, yMin, xMax, yMax) UVs; (0,0,1,1) without a texture.</summary>
        public static Vector4 GetOuterUV(Sprite sprite) => UV(sprite, 0, 0, 0, 0);
        /// <summary>The UVs of the part inside the sprite's border.</summary>
        public static Vector4 GetInnerUV(Sprite sprite)
        {
            var b = sprite == null ? Vector4.zero : sprite.border;
            return UV(sprite, b.x, b.y, b.z, b.w);
        }
        public static Vector4 GetPadding(Sprite sprite) => Vector4.zero;
        public static Vector2 GetMinSize(Sprite sprite)
        {
            var b = sprite == null ? Vector4.zero : sprite.border;
            return new Vector2(b.x + b.z, b.y + b.w);
        }
    }
}

namespace UnityEngine.U2D
{
    /// <summary>A named set of sprites.</summary>
    public class SpriteAtlas : Object
    {
        readonly Dictionary<string, Sprite> _sprites = new Dictionary<string, Sprite>();
        public int spriteCount => _sprites.Count;
        public bool isVariant => false;
        public string tag => name;

        /// <summary>An atlas of blank sprites with the given names.</summary>
        public static SpriteAtlas FromNames(string atlasName, IEnumerable<string> spriteNames)
        {
            var atlas = new SpriteAtlas { name = atlasName ?? "" };
            foreach (var n in spriteNames) if (n != null) atlas._sprites[n] = Sprite.Blank(n);
            return atlas;
        }
        /// <summary>Adds or replaces a sprite under its name.</summary>
        public void Add(Sprite sprite) { if (sprite != null) _sprites[sprite.name] = sprite; }
        /// <summary>The sprite of that name, or null.</summary>
        public Sprite GetSprite(string name) => name != null && _sprites.TryGetValue(name, out var s) ? s : null;
        public int GetSprites(Sprite[] sprites)
        {
            int i = 0;
            foreach (var s in _sprites.Values) { if (i >= sprites.Length) break; sprites[i++] = s; }
            return i;
        }
        public bool CanBindTo(Sprite sprite) => sprite != null && _sprites.ContainsValue(sprite);
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static bool enabled { get; set; }
        public static void BeginSample(string name) { }
        public static void BeginSample(string name, Object targetObject) { }
        public static void EndSample() { }
    }
}
