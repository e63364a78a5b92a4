// Stand-in for the Spine runtime (namespace Spine: AnimationState, TrackEntry, Skeleton, Skin,
// Animation) and Spine.Unity (SkeletonGraphic, SkeletonDataAsset). It draws nothing: every
// animation lasts Animation.DefaultDuration seconds of game time (or its entry in
// Animation.Durations), and Complete fires each time one has played through (after every loop of
// a looping one), advanced by the SkeletonGraphic's Update while it is active. Written from the
// game's calls.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Spine
{
    public class Animation
    {
        /// <summary>How long an animation lasts when Durations has no entry for its name (seconds of game time).</summary>
        public static float DefaultDuration = 1f;
        /// <summary>Per-name durations.</summary>
        public static readonly Dictionary<string, float> Durations = new Dictionary<string, float>();

        public Animation(string name) { Name = name; Duration = Durations.TryGetValue(name, out var d) ? d : DefaultDuration; }
        public string Name { get; }
        public float Duration { get; set; }
        public override string ToString() => Name;
    }

    public class TrackEntry
    {
        public int TrackIndex { get; internal set; }
        public Animation Animation { get; internal set; }
        public bool Loop { get; set; }
        public float Delay { get; set; }
        public float TrackTime { get; set; }
        public float TimeScale { get; set; } = 1f;
        public float AnimationEnd => Animation.Duration;
        /// <summary>True once the animation has played through at least once.</summary>
        public bool IsComplete => TrackTime >= Animation.Duration;
        internal int _completions;
        public event AnimationState.TrackEntryDelegate Start, End, Complete;
        internal void OnStart() => Start?.Invoke(this);
        internal void OnEnd() => End?.Invoke(this);
        internal void OnComplete() => Complete?.Invoke(this);
        public override string ToString() => Animation?.Name ?? "<none>";
    }

    /// <summary>Tracks of animations; Update(delta) advances them and raises the events.</summary>
    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);
        public event TrackEntryDelegate Start, End, Complete;
        public float TimeScale { get; set; } = 1f;

        readonly List<TrackEntry> _tracks = new List<TrackEntry>();
        readonly List<List<TrackEntry>> _queues = new List<List<TrackEntry>>();

        void Ensure(int i) { while (_tracks.Count <= i) { _tracks.Add(null); _queues.Add(new List<TrackEntry>()); } }

        public TrackEntry GetCurrent(int trackIndex) => trackIndex < _tracks.Count ? _tracks[trackIndex] : null;

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            Ensure(trackIndex);
            _queues[trackIndex].Clear();
            var e = new TrackEntry { TrackIndex = trackIndex, Animation = new Animation(animationName), Loop = loop };
            Replace(trackIndex, e);
            return e;
        }

        /// <summary>Queues an animation after the current one: delay &lt;= 0 starts it when the current one ends (plus delay).</summary>
        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            Ensure(trackIndex);
            var e = new TrackEntry { TrackIndex = trackIndex, Animation = new Animation(animationName), Loop = loop, Delay = delay };
            if (_tracks[trackIndex] == null && _queues[trackIndex].Count == 0) Replace(trackIndex, e);
            else _queues[trackIndex].Add(e);
            return e;
        }

        void Replace(int i, TrackEntry e)
        {
            var old = _tracks[i];
            _tracks[i] = e;
            if (old != null) { old.OnEnd(); End?.Invoke(old); }
            if (e != null) { e.OnStart(); Start?.Invoke(e); }
        }

        public void ClearTrack(int trackIndex)
        {
            if (trackIndex >= _tracks.Count) return;
            _queues[trackIndex].Clear();
            Replace(trackIndex, null);
        }

        public void ClearTracks() { for (int i = 0; i < _tracks.Count; i++) ClearTrack(i); }

        public void Update(float delta)
        {
            delta *= TimeScale;
            for (int i = 0; i < _tracks.Count; i++)
            {
                var e = _tracks[i];
                if (e == null) continue;
                e.TrackTime += delta * e.TimeScale;
                float d = Mathf.Max(e.Animation.Duration, 1e-4f);
                // One Complete per finished play-through (each loop of a looping one, once otherwise).
                while (_tracks[i] == e && (e.Loop || e._completions == 0) && e.TrackTime >= d * (e._completions + 1))
                {
                    e._completions++;
                    e.OnComplete();
                    Complete?.Invoke(e);
                }
                if (_tracks[i] != e || _queues[i].Count == 0) continue;
                var next = _queues[i][0];
                float startAt = next.Delay > 0 ? next.Delay : d + next.Delay;
                if (e.TrackTime >= startAt)
                {
                    _queues[i].RemoveAt(0);
                    next.TrackTime = e.TrackTime - startAt;
                    Replace(i, next);
                }
            }
        }
    }

    public class Skin
    {
        public Skin(string name) { Name = name; }
        public string Name { get; }
        public override string ToString() => Name;
    }

    public class Skeleton
    {
        public Skin Skin { get; private set; }
        /// <summary>True after SetToSetupPose until an animation is applied by an update.</summary>
        public bool InSetupPose { get; internal set; } = true;
        public float ScaleX { get; set; } = 1f;
        public float ScaleY { get; set; } = 1f;
        public float R { get; set; } = 1f;
        public float G { get; set; } = 1f;
        public float B { get; set; } = 1f;
        public float A { get; set; } = 1f;

        public void SetSkin(string skinName) => Skin = string.IsNullOrEmpty(skinName) ? null : new Skin(skinName);
        public void SetSkin(Skin newSkin) => Skin = newSkin;
        public void SetToSetupPose() => InSetupPose = true;
        public void SetBonesToSetupPose() => InSetupPose = true;
        public void SetSlotsToSetupPose() => InSetupPose = true;
    }
}

namespace Spine.Unity
{
    /// <summary>The skeleton data a SkeletonGraphic shows (a named asset; nothing is read from it).</summary>
    public class SkeletonDataAsset : UnityEngine.Object { }

    /// <summary>
    /// A UI graphic showing a Spine skeleton: draws nothing; its AnimationState advances by
    /// Time.deltaTime * timeScale each Update while active and enabled (not while frozen).
    /// </summary>
    public class SkeletonGraphic : MaskableGraphic
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName = "";
        public string startingAnimation = "";
        public bool startingLoop;
        public float timeScale = 1f;
        public bool freeze;
        public bool unscaledTime;
        [NonSerialized] Spine.AnimationState _state;
        [NonSerialized] Skeleton _skeleton;

        public bool IsValid => _skeleton != null;
        /// <summary>Created on first use (or by Initialize).</summary>
        public Spine.AnimationState AnimationState { get { if (_state == null) Initialize(false); return _state; } }
        public Skeleton Skeleton { get { if (_skeleton == null) Initialize(false); return _skeleton; } }

        /// <summary>Builds the skeleton (with initialSkinName) and a fresh AnimationState; with overwrite, even if already built.</summary>
        public void Initialize(bool overwrite)
        {
            if (IsValid && !overwrite) return;
            _skeleton = new Skeleton();
            _skeleton.SetSkin(initialSkinName);
            _state = new Spine.AnimationState();
            if (!string.IsNullOrEmpty(startingAnimation)) _state.SetAnimation(0, startingAnimation, startingLoop);
        }

        public void Clear() { _skeleton = null; _state = null; }

        protected override void Awake() { base.Awake(); Initialize(false); }

        public virtual void Update()
        {
            if (freeze) return;
            Update((unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime) * timeScale);
        }

        public virtual void Update(float deltaTime)
        {
            if (!IsValid) return;
            _skeleton.InSetupPose = false;
            _state.Update(deltaTime);
        }

        protected override void OnPopulateMesh(VertexHelper vh) => vh.Clear();
    }
}
