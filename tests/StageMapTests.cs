// The stage map, online-time rewards, the timed dividend and the lucky bag,
// through the host's scene and the server in-process.
using System.Linq;
using Stubs;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class StageMapTests
    {
        const string Map = "MainUI/_stagePnl/", Online = "MainUI/_onlinePnl/", Bag = "MainUI/_fdPnl/", Prize = "MainUI/_uipad/_rewardPnl/";

        static void Relaunch(World w) { w.Launch(); w.Wait(8); }

        static string Envelope(int level) => Map + "_lstAllItems" + (level - 1) + "/_prefSreward(Clone)";

        /// <summary>The user's tier states on the server, then a new start that reads them.</summary>
        static void SetTiers(World w, params int[] states) { w.Server.GetUser(UserInfoModel.Instance.UserId).Online = states; Relaunch(w); }

        [Fact]
        public void StageMapOpensAtStartAndPaysItsEnvelopes()
        {
            using var w = World.AtMain(s => s.NewUserLevel = 7);
            Assert.True(w.On(Map));
            Assert.Equal("第7关", w.Text(Map + "_txtStage"));
            Assert.True(w.On(Map + "_lstAllItems5/_objPrev") && w.On(Map + "_lstAllItems6/_objNext"));
            Assert.Equal("本关可获得分红财神", w.Text(Map + "_txtNextFh"));
            Assert.Equal("剩余<color=#FC1D67>6</color>次", w.Text(Map + "_txtLotTimes"));

            // Level 2: cash, paid when the panel closes.
            w.Click(Envelope(2));
            w.Wait(0.5f);
            Assert.Equal("0.1元红包", w.Text(Prize + "_txtName"));
            w.Click(Prize + "_btnGet");
            Assert.Equal(1000, UserInfoModel.Instance.UserCash);
            Assert.Equal("0.1元", w.Text(Map + "_txtCash"));
            Assert.False(w.On(Envelope(2)));
            // Level 3: a prop after the video.
            int views = AdStandIn.ViewsCompleted;
            w.Click(Envelope(3));
            w.Wait(3);
            Assert.Equal(views + 1, AdStandIn.ViewsCompleted);
            Assert.True(w.On(Prize + "_objHor"));
            Assert.Equal(1, UserInfoModel.Instance.PropCount[ProperStat.Hor]);
            w.Click(Prize + "_btnGet");
            // Level 5: pieces with their picture.
            w.Click(Envelope(5));
            w.Wait(0.5f);
            Assert.True(w.On(Prize + "_objSp"));
            Assert.Equal("x 1", w.Text(Prize + "_txtCont"));
            w.Click(Prize + "_btnGet");

            // Level 7, the one being played, is not passed yet: nothing.
            w.Click(Envelope(7));
            w.Wait(3);
            Assert.Equal(3, w.Requests("/stage/reward/recv"));
            Assert.True(w.On(Envelope(7)));

            w.Click(Map + "_btnStart");
            Assert.False(w.On(Map));
            Assert.Equal("7", w.Text("MainUI/_txtStage"));

            // Levels 7 and 8 won in this session (each win goes on to the next level), then the
            // menu's exit: both are drawn passed and the envelope on 7 is claimable.
            for (int i = 0; i < 2; i++) UIGF.UIManager.Instance.GetExistsUiForm<MainUI>().LoadLevelAction();
            w.Click("MainUI/_uipad/_btnMenu");
            w.Click("MainUI/_uipad/_menuPnl/_btnExit");
            w.Wait(1);
            Assert.Equal("第9关", w.Text(Map + "_txtStage"));
            Assert.True(w.On(Map + "_lstAllItems6/_objPrev") && w.On(Map + "_lstAllItems7/_objPrev") && w.On(Map + "_lstAllItems8/_objNext"));
            Assert.True(w.On(Envelope(7) + "/_objRec") && !w.On(Envelope(9) + "/_objRec"));
        }

        [Fact]
        public void EnvelopesAreClaimableOnPassedLevelsOnlyAndVideoOnesAfterACompletedAd()
        {
            using var w = World.AtMain(s => s.NewUserLevel = 6);
            foreach (int lv in new[] { 2, 3, 5 }) Assert.True(w.On(Envelope(lv) + "/_objRec"));
            foreach (int lv in new[] { 7, 9 }) Assert.True(w.On(Envelope(lv)) && !w.On(Envelope(lv) + "/_objRec"));
            Assert.Null(w.Host.Find(Map + "_lstAllItems3/_prefSreward(Clone)"));

            AdStandIn.NextView = AdOutcome.Skip;
            w.Click(Envelope(3));
            w.Wait(3);
            Assert.Equal(0, w.Requests("/stage/reward/recv"));
            Assert.True(w.On(Envelope(3)));

            // A claimed envelope is not drawn again at the next start.
            w.Click(Envelope(2));
            w.Wait(0.5f);
            Relaunch(w);
            Assert.Null(w.Host.Find(Envelope(2)));
            Assert.True(w.On(Envelope(3)));
        }

        [Fact]
        public void TheMapCountsTheLevelsLeftToTheNextDividendGod()
        {
            using var w = World.AtMain(s => s.NewUserLevel = 5);
            Assert.Equal("再过 2 关可获得分红财神", w.Text(Map + "_txtNextFh"));
        }

        [Fact]
        public void OnlineRewardCountsDownAndPaysAfterAnAd()
        {
            using var w = World.AtMain(s => s.OnlineMinutes = new[] { 2, 3, 4, 5, 6 });
            w.Wait(60);
            w.Click("MainUI/_uipad/_btnOnlineReward");
            w.Wait(1);
            Assert.True(w.On(Online + "_btnTime") && !w.On(Online + "_btnRecv"));
            Assert.Matches("^00:00:5[0-9]$", w.Text(Online + "_txtTimer"));
            // The slider fills the first tier at its own rate: about half of its 2 minutes gone.
            Assert.InRange(w.Host.Find(Online + "_sldProgress").GetComponent<Slider>().value, 0.5f, 0.6f);

            // Due while the panel is open. Its countdown and the map timer's race: the map timer's end
            // coming after the panel marked the tier marks and reports no later one.
            var mapEnd = w.Host.Find("MainUI/_uipad/_txtTimer").GetComponent<Timer>().endAction;
            w.Wait(60);
            mapEnd();
            w.Wait(1);
            Assert.Equal("可领取", w.Text("MainUI/_uipad/_txtTimer"));
            Assert.Equal(1, w.Requests("/online/report"));
            Assert.True(w.On(Online + "_btnRecv") && w.On(Online + "_lstLight0"));
            w.Click(Online + "_btnRecv");
            w.Wait(3);
            Assert.True(w.On(Prize + "_objVer"));
            Assert.Equal(1, UserInfoModel.Instance.PropCount[ProperStat.Ver]);
            Assert.False(w.On(Online));
            Assert.Equal(new[] { 2, 0, 0, 0, 0 }, w.Server.GetUser(UserInfoModel.Instance.UserId).Online);
            w.Click(Prize + "_btnGet");

            // Claimed on the board: the pad's timer counts to the next tier and reports it when due.
            Assert.Matches("^00:00:[45][0-9]$", w.Text("MainUI/_uipad/_txtTimer"));
            w.Wait(60);
            Assert.Equal(2, w.Requests("/online/report"));
            w.Click("MainUI/_uipad/_btnOnlineReward");
            w.Wait(1);
            w.Click(Online + "_btnRecv");
            w.Wait(3);
            // A cash tier is paid once, when its reward panel closes.
            w.Click(Prize + "_btnGet");
            Assert.Equal("0.05元", w.Text("MainUI/_uipad/_txtCash"));

            // Back after 12 s away: the tiers are fetched again, not added twice.
            w.Host.Focus(false);
            w.Wait(12);
            w.Host.Focus(true);
            w.Wait(1);
            Assert.Equal(5, OnlineRewardPnl.LstOnlineInfo.Count);
        }

        [Fact]
        public void TierStatesFollowTheServerAndTheClockStartsAtTheLastReachedTier()
        {
            using var w = World.AtMain(s => s.OnlineMinutes = new[] { 1, 2, 3, 4, 5 });
            // 1 min claimed, 2 min reached: the clock counts as if 2 min had passed.
            SetTiers(w, 2, 1, 0, 0, 0);
            Assert.Equal("可领取", w.Text("MainUI/_uipad/_txtTimer"));
            w.Click("MainUI/_uipad/_btnOnlineReward");
            w.Wait(0.5f);
            Assert.True(w.On(Online + "_btnRecv") && w.On(Online + "_lstLight1") && !w.On(Online + "_lstLight0"));
            w.Click(Online + "_btnRecv");
            w.Wait(3);
            Assert.Matches("^00:00:5[0-9]$", w.Text(Online + "_txtTimer"));
            Assert.Equal(new[] { 2, 2, 0, 0, 0 }, w.Server.GetUser(UserInfoModel.Instance.UserId).Online);

            // Reached while the app runs: reported once, however often the panel opens.
            w.Wait(60);
            w.Click("MainUI/_uipad/_btnOnlineReward");
            w.Wait(0.5f);
            w.Click(Online + "_btnClose");
            w.Wait(1);
            w.Click("MainUI/_uipad/_btnOnlineReward");
            w.Wait(0.5f);
            Assert.Equal(1, w.Server.RequestLog.Count(r => r.StartsWith("/online/report") && r.Contains("minute=3")));
            Assert.True(w.On(Online + "_btnRecv") && w.On(Online + "_lstLight2"));

            SetTiers(w, 2, 2, 2, 2, 2);
            Assert.Equal("已领完", w.Text("MainUI/_uipad/_txtTimer"));
            w.Click("MainUI/_uipad/_btnOnlineReward");
            w.Wait(0.5f);
            Assert.Equal("已全部领取", w.Text(Online + "_txtTimer"));
            Assert.False(w.On(Online + "_btnRecv"));

            // Back after 12 s away: only the panel of this start asks again, not the one of the last.
            int asked = w.Requests("/online/index");
            w.Host.Focus(false);
            w.Wait(12);
            w.Host.Focus(true);
            w.Wait(1);
            Assert.Equal(asked + 1, w.Requests("/online/index"));
        }

        [Fact]
        public void TimedDividendCountsUpToItsDeadlineThenPays()
        {
            // The server's clock follows the game's, so the deadline is 30 s of game time away.
            using var w = World.AtMain(s => { s.DividendSeconds = 30; s.Clock = () => Utils.DateUtils.GetDateTimeByTimeStamp(Utils.DateUtils.GetCurTimeStamp()); });
            var firstPadCash = w.Host.Find("MainUI/_uipad/_txtCash").GetComponent<Text>();
            SetTiers(w, 2, 2, 1, 0, 0);
            w.Click("MainUI/_uipad/_btnOnlineReward");
            w.Wait(0.5f);
            w.Click(Online + "_btnRecv");
            w.Wait(2);
            Assert.Equal("恭喜获得限时分红财神", w.Host.CurrentTip());
            w.Wait(13);
            Assert.True(w.On("MainUI/_uipad/_objFhMoney"));
            double half = double.Parse(w.Text("MainUI/_uipad/_objFhMoney").TrimEnd('元'));
            Assert.InRange(half, 0.13, 0.17);

            w.Wait(20);
            Assert.False(w.On("MainUI/_uipad/_objFhMoney"));
            Assert.Equal("分红≈0.3元", w.Text("RewardUI/_objFhcsCash/_txtFhcs"));
            var user = w.Server.GetUser(UserInfoModel.Instance.UserId);
            Assert.True(user.Dividends.Single().Paid);
            // Another dividend waits on the server: the find after the receive counts it up and pays it.
            user.Dividends.Add(new GameServerStandIn.Dividend { Id = "lb-next", Deadline = Utils.DateUtils.GetCurTimeStamp() + 10, Integral = 1000 });
            w.Click("RewardUI/_objFhcsCash/_btnReceiveFhcs");
            w.Wait(1);
            Assert.Equal(3000, UserInfoModel.Instance.UserCash);
            Assert.Equal(1, w.Requests("/dividend/find"));
            Assert.True(w.On("MainUI/_uipad/_objFhMoney"));
            w.Wait(12);
            Assert.Equal("分红≈0.1元", w.Text("RewardUI/_objFhcsCash/_txtFhcs"));
            Assert.True(user.Dividends.All(d => d.Paid));
            Assert.Equal(2, w.Requests("/dividend/get"));
            // The pad of the first start went with it and no longer follows the cash.
            Assert.Equal("0元", firstPadCash.text);
        }

        [Fact]
        public void LuckyBagRevealsTheServersPrizeAndGetPaysIt()
        {
            using var w = World.AtMain();
            SetTiers(w, 2, 2, 2, 1, 0);
            w.Click("MainUI/_uipad/_btnOnlineReward");
            w.Wait(0.5f);
            w.Click(Online + "_btnRecv");
            w.Wait(2);
            Assert.Equal(6, Enumerable.Range(0, 6).Count(i => w.On(Bag + "_lstTraPos" + i)));
            w.Click(Bag + "_lstTraPos2");
            w.Wait(0.5f);
            Assert.Equal("获得现金券*2000", w.Text(Bag + "_txtPick"));
            Assert.False(w.On(Bag + "_lstTraPos0"));
            w.Click(Bag + "_btnGet");
            w.Wait(1);
            Assert.False(w.On(Bag.TrimEnd('/')));
            Assert.Equal(2000, UserInfoModel.Instance.UserCash);
        }

        [Fact]
        public void LuckyBagTakesOnePickAndLandsThePrizeUnderTheTappedBag()
        {
            using var w = World.AtMain();
            w.Server.GetUser(UserInfoModel.Instance.UserId).FdCount = 1;        // the server's second prize: a timed dividend
            w.Server.DividendSeconds = 5;
            w.Server.Clock = () => Utils.DateUtils.GetDateTimeByTimeStamp(Utils.DateUtils.GetCurTimeStamp());
            SetTiers(w, 2, 2, 2, 1, 0);
            w.Click("MainUI/_uipad/_btnOnlineReward");
            w.Wait(0.5f);
            w.Click(Online + "_btnRecv");
            w.Wait(2);
            int before = w.Requests("/fudai");
            // The answer is slow; a second bag tapped meanwhile is ignored.
            w.Server.Delay("/fudai", 500);
            w.Host.Click(Bag + "_lstTraPos3");
            w.Host.Click(Bag + "_lstTraPos4");
            w.Server.Delay("/fudai", 0);
            w.Wait(2);
            Assert.Equal(before + 1, w.Requests("/fudai"));
            Assert.Equal("10分钟限时分红财神", w.Text(Bag + "_txtPick"));
            var bags = Enumerable.Range(0, 6).Select(i => w.Host.Find(Bag + "_lstTraPos" + i).transform.localPosition).ToList();
            var prizes = Enumerable.Range(0, 6).Select(i => w.Host.Find(Bag + "_lstObjs" + i).transform.localPosition).ToList();
            Assert.Equal(bags[3], prizes[0]);             // the dividend god under the tapped bag
            Assert.Equal(6, prizes.Distinct().Count(p => bags.Contains(p)));
            w.Click(Bag + "_btnGet");
            Assert.Equal(0, UserInfoModel.Instance.UserCash);  // the cash bag's amount was not won
            w.Wait(8);
            Assert.Equal(1, w.Requests("/dividend/get"));  // the won dividend rolls once on the pad
        }
    }
}
