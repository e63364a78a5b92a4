// Stand-in for DOTween (DG.Tweening): a small working tween engine written from the game's calls.
// Tweens run on the engine stand-in's game time (Engine.Tick, once a frame, starting the frame
// after they are made) and really move their targets: transform moves, scales, rotations with
// RotateMode, scale shakes, Graphic fades, and sequences of appended tweens, with ease, delay,
// loops, auto-kill, a target for DOKill (SetTarget), Restart and Kill. Settings and controls
// called on a null tween do nothing. A tween whose target is destroyed is killed silently;
// Engine.Reset kills them all.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public enum Ease { Linear, InQuad, OutQuad, OutSine }
    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }

    /// <summary>A tween or sequence: an optional delay, then loops of Duration on game time.</summary>
    public abstract class Tween
    {
        public TweenCallback onComplete;
        internal object target;
        internal float delay;
        internal int loops = 1;                 // -1: forever
        internal bool autoKill = true;
        internal Ease ease = Ease.OutQuad;      // DOTween's default ease
        internal bool active = true, started, complete, inSequence;
        internal readonly int bornFrame = Time.frameCount;
        float _delayed, _pos;
        int _loopsDone;

        internal const float Eps = 1e-5f;   // as the engine's timers: float sums of frame steps land just short

        internal abstract float Duration { get; }
        /// <summary>Reads the start values (when the tween really starts, after its delay).</summary>
        internal abstract void Startup();
        /// <summary>Puts the target where it is at pos (0..Duration) of one loop.</summary>
        internal abstract void Goto(float pos);
        /// <summary>Puts the target back at its start values, if the tween has started.</summary>
        internal abstract void Rewind();
        internal virtual bool TargetGone => target is UnityEngine.Object o && o == null;
        /// <summary>The time the tween takes inside a sequence: its delay and all its loops.</summary>
        internal float FullDuration => delay + Duration * Math.Max(loops, 1);

        internal void Advance(float dt)
        {
            if (_delayed < delay)
            {
                _delayed += dt;
                if (_delayed < delay - Eps) return;
                dt = _delayed - delay;
            }
            if (!started) { started = true; Startup(); }
            _pos += dt;
            while (_pos >= Duration - Eps)
            {
                _loopsDone++;
                if (loops >= 0 && _loopsDone >= Math.Max(loops, 1)) { _pos = Duration; Goto(Duration); Finish(); return; }
                Goto(Duration);
                if (!active || complete) return;
                if (Duration <= 0) { _pos = 0; return; }
                Rewind();
                _pos -= Duration;
            }
            Goto(_pos);
        }

        void Finish()
        {
            complete = true;
            if (autoKill) { active = false; TweenManager.Remove(this); }
            Fire(onComplete);
        }

        internal void DoRestart()
        {
            if (!active || inSequence) return;
            if (TargetGone) { active = false; TweenManager.Remove(this); return; }
            Rewind();
            _delayed = 0; _pos = 0; _loopsDone = 0; complete = false;
        }

        internal void DoKill(bool toEnd)
        {
            if (!active || inSequence) return;
            active = false;
            TweenManager.Remove(this);
            if (!toEnd || complete) return;
            if (!started) { started = true; Startup(); }
            Goto(Duration);
            complete = true;
            Fire(onComplete);
        }

        internal static void Fire(TweenCallback cb)
        {
            try { cb?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
        }

        internal static float Eval(Ease e, float k)
        {
            switch (e)
            {
                case Ease.InQuad: return k * k;
                case Ease.OutQuad: return k * (2 - k);
                case Ease.OutSine: return MathF.Sin(k * MathF.PI / 2);
                default: return k;
            }
        }
    }

    /// <summary>A tween of one value: the setup reads the start values and returns the setter of the eased fraction.</summary>
    public class Tweener : Tween
    {
        readonly float _duration;
        readonly Func<Action<float>> _setup;
        Action<float> _apply;

        internal Tweener(object target, float duration, Func<Action<float>> setup)
        {
            this.target = target; _duration = Math.Max(0, duration); _setup = setup;
            TweenManager.Add(this);
        }
        internal override float Duration => _duration;
        internal override void Startup() => _apply = _setup();
        internal override void Goto(float pos) => _apply(Eval(ease, _duration > 0 ? Mathf.Clamp01(pos / _duration) : 1));
        internal override void Rewind() { if (started) _apply(0); }
    }

    /// <summary>Tweens played one after another; the sequence drives them, not the manager.</summary>
    public sealed class Sequence : Tween
    {
        readonly List<(float start, Tween t)> _items = new List<(float, Tween)>();
        float _duration;

        internal Sequence() { ease = Ease.Linear; TweenManager.Add(this); }
        internal override float Duration => _duration;
        internal override void Startup() { }
        internal override bool TargetGone => _items.Exists(i => i.t.TargetGone);

        internal void Add(Tween t)
        {
            if (t == null || t == this || !t.active || t.inSequence) return;
            TweenManager.Remove(t);
            t.inSequence = true;
            _items.Add((_duration, t));
            _duration += t.FullDuration;
        }

        internal override void Goto(float pos)
        {
            foreach (var (start, t) in _items.ToArray())
            {
                if (t.complete) continue;
                float local = pos - start - t.delay;
                if (local < -Eps) continue;
                if (!t.started) { t.started = true; t.Startup(); }
                if (local >= t.Duration * Math.Max(t.loops, 1) - Eps)
                {
                    t.Goto(t.Duration);
                    t.complete = true;
                    Fire(t.onComplete);
                }
                else t.Goto(t.Duration > 0 ? local % t.Duration : 0);
            }
        }

        internal override void Rewind()
        {
            for (int i = _items.Count - 1; i >= 0; i--)
            {
                var t = _items[i].t;
                t.Rewind();
                t.complete = false;
            }
        }
    }

    /// <summary>Runs the top-level tweens once a frame on Engine.Tick.</summary>
    static class TweenManager
    {
        static readonly List<Tween> Tweens = new List<Tween>();

        static TweenManager()
        {
            Engine.Tick += Update;
            Engine.Resetting += () => { foreach (var t in Tweens) t.active = false; Tweens.Clear(); };
        }

        internal static void Add(Tween t) => Tweens.Add(t);
        internal static void Remove(Tween t) => Tweens.Remove(t);

        static void Update()
        {
            float dt = Time.deltaTime * Time.timeScale;
            foreach (var t in Tweens.ToArray())
            {
                if (!t.active || t.bornFrame == Time.frameCount) continue;
                if (t.TargetGone) { t.active = false; Tweens.Remove(t); continue; }
                if (t.complete) continue;
                try { t.Advance(dt); } catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal static int KillTarget(object target, bool complete)
        {
            int n = 0;
            foreach (var t in Tweens.ToArray())
                if (t.active && ReferenceEquals(t.target, target)) { t.DoKill(complete); n++; }
            return n;
        }
    }

    public static class DOTween
    {
        public static Sequence Sequence() => new Sequence();
        public static void SetTweensCapacity(int tweenersCapacity, int sequencesCapacity) { }
    }

    /// <summary>Settings and controls; each does nothing on a null tween.</summary>
    public static class TweenExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { if (t != null) t.ease = ease; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { if (t != null) t.loops = loops; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { if (t != null) t.delay = delay; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { if (t != null) t.target = target; return t; }
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween { if (t != null) t.autoKill = autoKillOnCompletion; return t; }
        public static Sequence Append(this Sequence s, Tween t) { s?.Add(t); return s; }
        public static void Restart(this Tween t) => t?.DoRestart();
        public static void Kill(this Tween t, bool complete = false) => t?.DoKill(complete);
    }

    /// <summary>The tween shortcuts on Transform and Graphic.</summary>
    public static class ShortcutExtensions
    {
        static readonly System.Random Rnd = new System.Random();

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration) =>
            new Tweener(target, duration, () => { var s = target.position; return k => target.position = Vector3.LerpUnclamped(s, endValue, k); });

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration) =>
            new Tweener(target, duration, () => { var s = target.localPosition; return k => target.localPosition = Vector3.LerpUnclamped(s, endValue, k); });

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration) =>
            new Tweener(target, duration, () =>
            {
                float s = target.localPosition.x;
                return k => { var p = target.localPosition; p.x = s + (endValue - s) * k; target.localPosition = p; };
            });

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration) =>
            new Tweener(target, duration, () =>
            {
                float s = target.localPosition.y;
                return k => { var p = target.localPosition; p.y = s + (endValue - s) * k; target.localPosition = p; };
            });

        public static Tweener DOScale(this Transform target, float endValue, float duration) =>
            target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            new Tweener(target, duration, () => { var s = target.localScale; return k => target.localScale = Vector3.LerpUnclamped(s, endValue, k); });

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            Rotate(target, endValue, duration, mode, false);

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            Rotate(target, endValue, duration, mode, true);

        // Fast: to the given angles by the shortest way; FastBeyond360: through the full angle
        // difference (0 to -720 is two turns); the Add modes turn by the given angles about the
        // local or world axes.
        static Tweener Rotate(Transform t, Vector3 end, float duration, RotateMode mode, bool local) =>
            new Tweener(t, duration, () =>
            {
                if (mode == RotateMode.LocalAxisAdd) { var s = t.localRotation; return k => t.localRotation = s * Quaternion.Euler(end * k); }
                if (mode == RotateMode.WorldAxisAdd) { var s = t.rotation; return k => t.rotation = Quaternion.Euler(end * k) * s; }
                var from = local ? t.localEulerAngles : t.eulerAngles;
                var to = mode == RotateMode.Fast ? from + new Vector3(Delta(from.x, end.x), Delta(from.y, end.y), Delta(from.z, end.z)) : end;
                return k =>
                {
                    var e = Vector3.LerpUnclamped(from, to, k);
                    if (local) t.localEulerAngles = e; else t.eulerAngles = e;
                };
            });

        static float Delta(float a, float b) { float d = Mathf.Repeat(b - a, 360); return d > 180 ? d - 360 : d; }

        /// <summary>Shakes the scale through vibrato random offsets (shrinking with fadeOut), ending at the start scale.</summary>
        public static Tweener DOShakeScale(this Transform target, float duration, float strength = 1, int vibrato = 10, float randomness = 90, bool fadeOut = true)
        {
            var tw = new Tweener(target, duration, () =>
            {
                var s = target.localScale;
                int n = Math.Max(2, vibrato);
                var pts = new Vector3[n + 1];
                for (int i = 1; i < n; i++)
                {
                    float sign = i % 2 == 1 ? 1 : -1, r = randomness / 180f;
                    var dir = new Vector3(sign + R() * r, sign + R() * r, sign + R() * r).normalized;
                    pts[i] = dir * strength * (fadeOut ? 1f - (float)i / n : 1f);
                }
                return k =>
                {
                    float f = Mathf.Clamp01(k) * n;
                    int i = Math.Min((int)f, n - 1);
                    target.localScale = s + Vector3.LerpUnclamped(pts[i], pts[i + 1], f - i);
                };
            });
            tw.ease = Ease.Linear;
            return tw;
        }

        static float R() { lock (Rnd) return (float)(Rnd.NextDouble() * 2 - 1); }

        public static Tweener DOFade(this Graphic target, float endValue, float duration) =>
            new Tweener(target, duration, () =>
            {
                float s = target.color.a;
                return k => { var c = target.color; c.a = s + (endValue - s) * k; target.color = c; };
            });

        /// <summary>Kills the tweens on this target (with complete: jumping to their end first); returns how many.</summary>
        public static int DOKill(this Component target, bool complete = false) => TweenManager.KillTarget(target, complete);
    }
}
