// Stand-in for the Sigmob ad SDK (Wind.Advertisements): Advertisement.Init and the rewarded video
// singleton WindRewardVideoAdvertisement with its listeners, Error and RewardInfo. Loading succeeds
// and calls the load-success listener a little later; playing a loaded ad closes with a completed
// view unless Stubs.AdStandIn.NextView says Skip or Fail. Written from the game's calls.
using System;
using System.Collections.Generic;
using Stubs;
using UnityEngine;

namespace Wind.Advertisements
{
    public static class Advertisement
    {
        public static string AppId { get; private set; }
        public static string AppKey { get; private set; }
        public static void Init(string appId, string appKey)
        {
            AppId = appId; AppKey = appKey;
            AdStandIn.Record("sigmob init");
        }
    }

    public sealed class Error
    {
        public int ErrorCode { get; }
        public string Message { get; }
        public Error(int code, string message) { ErrorCode = code; Message = message; }
        public override string ToString() => ErrorCode + ": " + Message;
    }

    public sealed class RewardInfo
    {
        /// <summary>True when the user watched the whole video and qualifies for the reward.</summary>
        public bool IsCompletedView { get; }
        public RewardInfo(bool isCompletedView) { IsCompletedView = isCompletedView; }
    }

    public sealed class WindRewardVideoAdvertisement
    {
        static WindRewardVideoAdvertisement _instance;
        readonly HashSet<string> _ready = new HashSet<string>();
        Action<string> _loadSuccess;
        Action<string, Error> _loadFailed, _playFailed;
        Action<string, RewardInfo> _closed;

        static WindRewardVideoAdvertisement() { Engine.Resetting += () => _instance = null; }
        public static WindRewardVideoAdvertisement Instance() => _instance ?? (_instance = new WindRewardVideoAdvertisement());

        public void SetAdLoadSuccessListener(Action<string> listener) => _loadSuccess = listener;
        public void SetAdLoadFailedListener(Action<string, Error> listener) => _loadFailed = listener;
        public void SetAdClosedListener(Action<string, RewardInfo> listener) => _closed = listener;
        public void SetAdPlayFailedListener(Action<string, Error> listener) => _playFailed = listener;

        public bool Ready(string placementId) => _ready.Contains(placementId ?? "");

        public void LoadRequest(string placementId)
        {
            AdStandIn.Record("sigmob load " + placementId);
            bool fail = AdStandIn.FailLoads;
            Engine.Schedule(AdStandIn.LoadSeconds, () =>
            {
                if (fail) { _loadFailed?.Invoke(placementId, new Error(-1, "stand-in load error")); return; }
                _ready.Add(placementId ?? "");
                _loadSuccess?.Invoke(placementId);
            });
        }

        /// <summary>Plays a loaded ad once: closed with IsCompletedView true (Complete) or false (Skip); Fail calls the play-failed listener.</summary>
        public void PlayAd(string placementId)
        {
            if (!_ready.Remove(placementId ?? ""))
            {
                Engine.Post(() => _playFailed?.Invoke(placementId, new Error(-2, "ad not ready")));
                return;
            }
            var o = AdStandIn.TakeView("sigmob");
            if (o == AdOutcome.Fail) { Engine.Post(() => _playFailed?.Invoke(placementId, new Error(-3, "stand-in play error"))); return; }
            Engine.Schedule(AdStandIn.ViewSeconds, () => _closed?.Invoke(placementId, new RewardInfo(o == AdOutcome.Complete)));
        }
    }
}
