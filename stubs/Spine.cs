// Stand-in for the Spine runtime (namespace Spine: AnimationState, TrackEntry, Skeleton,
// Animation) and Spine.Unity (SkeletonGraphic). It draws nothing: every animation lasts
// Animation.DefaultDuration seconds of game time, and Complete fires each time one has played
// through (after every loop of a looping one), advanced by the SkeletonGraphic's Update while it
// is active. Written from the game's calls.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Spine
{
    public class Animation
    {
        /// <summary>How long every animation lasts (seconds of game time).</summary>
        public static float DefaultDuration = 1f;

        public Animation(string name) { Name = name; Duration = DefaultDuration; }
        public string Name { get; }
        public float Duration { get; }
        public override string ToString() => Name;
    }

    public class TrackEntry
    {
        public Animation Animation { get; internal set; }
        public bool Loop { get; set; }
        public float TrackTime { get; set; }
        internal int _completions;
        public override string ToString() => Animation?.Name ?? "<none>";
    }

    /// <summary>Tracks of animations; Update(delta) advances them and raises Complete.</summary>
    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);
        public event TrackEntryDelegate Complete;

        readonly List<TrackEntry> _tracks = new List<TrackEntry>();

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            while (_tracks.Count <= trackIndex) _tracks.Add(null);
            var e = new TrackEntry { Animation = new Animation(animationName), Loop = loop };
            _tracks[trackIndex] = e;
            return e;
        }

        public void ClearTracks() { for (int i = 0; i < _tracks.Count; i++) _tracks[i] = null; }

        public void Update(float delta)
        {
            for (int i = 0; i < _tracks.Count; i++)
            {
                var e = _tracks[i];
                if (e == null) continue;
                e.TrackTime += delta;
                float d = Mathf.Max(e.Animation.Duration, 1e-4f);
                // One Complete per finished play-through (each loop of a looping one, once otherwise).
                while (_tracks[i] == e && (e.Loop || e._completions == 0) && e.TrackTime >= d * (e._completions + 1))
                {
                    e._completions++;
                    Complete?.Invoke(e);
                }
            }
        }
    }

    public class Skeleton
    {
        public void SetToSetupPose() { }
    }
}

namespace Spine.Unity
{
    /// <summary>
    /// A UI graphic showing a Spine skeleton: draws nothing; its AnimationState advances by
    /// Time.deltaTime each Update while active and enabled.
    /// </summary>
    public class SkeletonGraphic : MaskableGraphic
    {
        public string initialSkinName = "";
        [NonSerialized] Spine.AnimationState _state;
        [NonSerialized] Skeleton _skeleton;

        /// <summary>Created on first use (or by Initialize).</summary>
        public Spine.AnimationState AnimationState { get { Initialize(false); return _state; } }
        public Skeleton Skeleton { get { Initialize(false); return _skeleton; } }

        /// <summary>Builds the skeleton and a fresh AnimationState; with overwrite, even if already built.</summary>
        public void Initialize(bool overwrite)
        {
            if (_skeleton != null && !overwrite) return;
            _skeleton = new Skeleton();
            _state = new Spine.AnimationState();
        }

        protected override void Awake() { base.Awake(); Initialize(false); }

        public virtual void Update()
        {
            if (_skeleton == null) return;
            _state.Update(Time.deltaTime);
        }

        protected override void OnPopulateMesh(VertexHelper vh) => vh.Clear();
    }
}
