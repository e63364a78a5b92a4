// Rewarded ads through the server's network list, each network's stand-in, the fallback and
// the time-outs, and the full-screen ad (the splash and the banner: the focus and menu tests).
using System.Collections.Generic;
using System.Linq;
using Stubs;
using UIGF;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests
{
    public class AdsTests
    {
        static World AtMainPastTheAgreement(System.Action<GameServerStandIn.GameServer> setup = null)
        {
            var w = World.AtMain(setup);
            w.Click("AgreeUI/_btnClose_Base");
            w.Wait(1);
            return w;
        }

        static List<bool> Request(World w, float seconds)
        {
            var got = new List<bool>();
            AdManager.Instance.RequestReward(true, got.Add);
            w.Wait(seconds);
            return got;
        }

        static string[] Reports(World w) => w.Server.RequestLog.Where(r => r.StartsWith("/ad/video")).ToArray();

        [Fact]
        public void ACompletedViewCallsBackTrueAndIsReported()
        {
            using var w = AtMainPastTheAgreement();
            Assert.Equal(new[] { true }, Request(w, 3));
            Assert.Contains("csj view Complete", AdStandIn.Log);
            Assert.Contains(w.Server.RequestLog, r => r.StartsWith("/ad/networks") && r.Contains("type=jili"));
            Assert.Contains("type=3", Assert.Single(Reports(w)));
            Assert.False(AdManager.Instance.IsInAd);
        }

        [Fact]
        public void EachNetworkFirstInTheListPlaysThroughItsStandIn()
        {
            using var w = AtMainPastTheAgreement();
            // The server's list is fetched again for every request (the report clears it). Mintegral
            // has no SDK here: the next network in the list plays.
            foreach (var (net, name, type) in new[] { ("Mintegral", "csj", "3"), ("tengxun", "gdt", "2"), ("kuaishou", "ks", "1"), ("signmob", "sigmob", "4") })
            {
                w.Server.AdNetworks = new[] { net, "toutiao" };
                Assert.Equal(new[] { true }, Request(w, 3));
                Assert.Contains(name + " view Complete", AdStandIn.Log);
                Assert.Contains("type=" + type, Reports(w).Last());
            }
            // A Sigmob ad already cached plays at once, and later requests still run.
            AdManager.Instance.SignMobRequest();
            w.Wait(1);
            Assert.Equal(new[] { true }, Request(w, 3));
            // A skipped view calls back false and is not reported.
            AdStandIn.NextView = AdOutcome.Skip;
            Assert.Equal(new[] { false }, Request(w, 3));
            Assert.Equal(5, Reports(w).Length);
        }

        [Fact]
        public void AFailedLoadFallsBackToTheNextNetworkAfterItsTimeOut()
        {
            using var w = AtMainPastTheAgreement(s => s.AdNetworks = new[] { "tengxun", "kuaishou" });
            AdStandIn.FailLoads = true;
            var got = Request(w, 1);
            AdStandIn.FailLoads = false;
            Assert.Contains("gdt load", AdStandIn.Log);
            Assert.Empty(got);
            w.Wait(2);
            Assert.DoesNotContain("ks load", AdStandIn.Log);    // GDT has about 3 s to load
            w.Wait(2);
            Assert.Equal(new[] { true }, got);
            Assert.Contains("ks view Complete", AdStandIn.Log);
            Assert.Contains("type=1", Assert.Single(Reports(w)));
            // When every network fails, the caller gets false once and the next request runs.
            AdStandIn.FailLoads = true;
            got = Request(w, 13);
            AdStandIn.FailLoads = false;
            Assert.Equal(new[] { false }, got);
            Assert.Equal(new[] { true }, Request(w, 3));
        }

        [Fact]
        public void NoNetworkListWithinFiveSecondsGivesTheTimeOutTip()
        {
            using var w = AtMainPastTheAgreement(s => s.Delay("/ad/networks", 6000));
            var got = Request(w, 4.5f);
            Assert.Null(w.Host.CurrentTip());
            w.Wait(0.7f);
            Assert.Equal("请求拉取广告超时，请稍后重试", w.Host.CurrentTip());
            Assert.Empty(got);
            Assert.Equal(0, AdStandIn.ViewsShown);
            // The late list is let in before the next test starts.
            System.Threading.SpinWait.SpinUntil(() => UnityEngine.Networking.UnityWebRequest.InFlight == 0, 10000);
            w.Host.Frame();
        }

        [Fact]
        public void ClosingTheMissionRewardPlaysAFullScreenAdThroughItsStandIn()
        {
            using var w = AtMainPastTheAgreement();
            UIManager.Instance.OpenUiForm<RewardUI>().SetMissionReward(false);
            UserInfoModel.Instance.FullScreenProb = 100;
            w.Wait(3.2f);
            Pointer.Click(Named(w.Host.Find("RewardUI"), "_btnCloseMr"));
            w.Wait(2);
            Assert.Equal(1, AdStandIn.FullScreenShown);
            Assert.False(AdManager.IsInFsVideo);
            // One that fails to load, or loads after the 5 s wait, still runs the caller's action.
            int ran = 0;
            AdStandIn.FailLoads = true;
            AdManager.Instance.ShowFullScreenAd(() => ran++);
            w.Wait(1);
            AdStandIn.FailLoads = false;
            AdStandIn.LoadSeconds = 6;
            AdManager.Instance.ShowFullScreenAd(() => ran++);
            w.Wait(5.5f);
            Assert.Equal(2, ran);
            Assert.Equal(1, AdStandIn.FullScreenShown);
        }

        static GameObject Named(GameObject root, string name) =>
            root.GetComponentsInChildren<Transform>(true).First(t => t.name == name).gameObject;
    }
}
