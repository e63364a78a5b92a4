// Stand-in for the CSJ (Pangle, ByteDance.Union) ad SDK: SDK, AdNative, AdSlot and its Builder,
// RewardVideoAd and the other ad types, and the listener interfaces the game implements. Loading
// succeeds and reaches the game's listener a little later; showing a rewarded video completes the
// view unless Stubs.AdStandIn.NextView says Skip or Fail. Written from the game's calls.
using System.Collections.Generic;
using Stubs;
using UnityEngine;

namespace ByteDance.Union
{
    public enum AdOrientation { Vertical = 1, Horizontal = 2 }

    public static class SDK
    {
        public static AdNative CreateAdNative() => new AdNative();
        /// <summary>
        /// This body is empty in this stub. In the Pangle Unity SDK, this call asks the Android
        /// user for the runtime permissions the SDK uses, so here no permission prompt ever
        /// appears.
        /// </summary>
        public static void RequestPermissionIfNecessary() { }
    }

    public sealed class AdSlot
    {
        public string CodeId { get; private set; }
        public bool SupportDeepLink { get; private set; }
        public int ImageWidth { get; private set; }
        public int ImageHeight { get; private set; }
        public string RewardName { get; private set; }
        public int RewardAmount { get; private set; }
        public string UserID { get; private set; }
        public string MediaExtra { get; private set; }
        public AdOrientation Orientation { get; private set; }

        public sealed class Builder
        {
            readonly AdSlot _slot = new AdSlot();
            public Builder SetCodeId(string codeId) { _slot.CodeId = codeId; return this; }
            public Builder SetSupportDeepLink(bool support) { _slot.SupportDeepLink = support; return this; }
            public Builder SetImageAcceptedSize(int width, int height) { _slot.ImageWidth = width; _slot.ImageHeight = height; return this; }
            public Builder SetRewardName(string name) { _slot.RewardName = name; return this; }
            public Builder SetRewardAmount(int amount) { _slot.RewardAmount = amount; return this; }
            public Builder SetUserID(string id) { _slot.UserID = id; return this; }
            public Builder SetMediaExtra(string extra) { _slot.MediaExtra = extra; return this; }
            public Builder SetOrientation(AdOrientation orientation) { _slot.Orientation = orientation; return this; }
            public AdSlot Build() => _slot;
        }
    }

    public sealed class AdNative
    {
        /// <summary>Answers the listener after AdStandIn.LoadSeconds: OnRewardVideoAdLoad then OnRewardVideoCached, or OnError.</summary>
        public void LoadRewardVideoAd(AdSlot adSlot, IRewardVideoAdListener listener)
        {
            AdStandIn.Record("csj load " + adSlot?.CodeId);
            bool fail = AdStandIn.FailLoads;
            // Nothing is fetched from the network here: the listener is answered after a fixed
            // delay. In the SDK, OnRewardVideoCached follows only once the ad's video has actually
            // been downloaded.
            Engine.Schedule(AdStandIn.LoadSeconds, () =>
            {
                if (fail) { listener?.OnError(-1, "stand-in load error"); return; }
                listener?.OnRewardVideoAdLoad(new RewardVideoAd(adSlot));
                listener?.OnRewardVideoCached();
            });
        }
    }

    public sealed class RewardVideoAd
    {
        public AdSlot Slot { get; }
        IRewardAdInteractionListener _listener;
        bool _shown;
        internal RewardVideoAd(AdSlot slot) { Slot = slot; }

        public void SetRewardAdInteractionListener(IRewardAdInteractionListener listener) => _listener = listener;

        /// <summary>Plays once. Complete: show, video complete, reward verify, close; Skip: show, close; Fail: video error.</summary>
        public void ShowRewardVideoAd()
        {
            if (_shown) { Debug.Log("[CSJ] reward video already shown"); return; }
            _shown = true;
            var l = _listener;
            var o = AdStandIn.TakeView("csj");
            if (o == AdOutcome.Fail) { Engine.Post(() => l?.OnVideoError()); return; }
            Engine.Post(() => l?.OnAdShow());
            Engine.Schedule(AdStandIn.ViewSeconds, () =>
            {
                if (o == AdOutcome.Complete)
                {
                    l?.OnVideoComplete();
                    l?.OnRewardVerify(true, Slot?.RewardAmount ?? 0, Slot?.RewardName);
                }
                l?.OnAdClose();
            });
        }
    }

    public sealed class ExpressRewardVideoAd { }
    public sealed class SplashAd { }
    public sealed class ExpressAd { }
    public sealed class BannerAd { }

    public interface IRewardVideoAdListener
    {
        void OnError(int code, string message);
        void OnRewardVideoAdLoad(RewardVideoAd ad);
        void OnExpressRewardVideoAdLoad(ExpressRewardVideoAd ad);
        void OnRewardVideoCached();
    }

    public interface IRewardAdInteractionListener
    {
        void OnAdShow();
        void OnAdVideoBarClick();
        void OnAdClose();
        void OnVideoComplete();
        void OnVideoError();
        void OnRewardVerify(bool rewardVerify, int rewardAmount, string rewardName);
    }

    public interface IExpressAdListener
    {
        void OnError(int code, string message);
        void OnExpressAdLoad(List<ExpressAd> ads);
    }

    public interface IExpressAdInteractionListener
    {
        void OnAdClicked(ExpressAd ad);
        void OnAdShow(ExpressAd ad);
        void OnAdViewRenderError(ExpressAd ad, int code, string message);
        void OnAdViewRenderSucc(ExpressAd ad, float width, float height);
        void OnAdClose(ExpressAd ad);
    }

    public interface IBannerAdListener
    {
        void OnBannerAdLoad(BannerAd ad);
        void OnError(int code, string message);
    }

    public interface IBannerAdInteractionListener
    {
        void OnAdClicked(int type);
        void OnAdShow(int type);
    }

    public interface IAppDownloadListener
    {
        void OnIdle();
        void OnDownloadActive(long totalBytes, long currBytes, string fileName, string appName);
        void OnDownloadPaused(long totalBytes, long currBytes, string fileName, string appName);
        void OnDownloadFailed(long totalBytes, long currBytes, string fileName, string appName);
        void OnDownloadFinished(long totalBytes, string fileName, string appName);
        void OnInstalled(string fileName, string appName);
    }
}
