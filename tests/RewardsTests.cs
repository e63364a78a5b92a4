// Lottery wheel, cash withdrawal, dividend gods, reward centre and
// one-yuan cash, opened from MainUI's pad against the in-process server.
using System.Linq;
using Managers;
using Stubs;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class RewardsTests
    {

        [Fact]
        public void LotterySpinsFreeAtSixThenAfterAnAdAndLandsOnThePrizeSlot()
        {
            using var w = World.AtMain();
            w.Click("MainUI/_uipad/_btnLot");
            w.Wait(1);
            Assert.Equal("剩余抽奖次数：6 次", w.Text("LotteryUI/_txtLeftTimes"));
            Assert.Equal("现金红包", w.Text("LotteryUI/_items4/_txtName"));
            Assert.True(w.On("LotteryUI/_btnLottryNormal") && !w.On("LotteryUI/_btnLottryVideo"));

            // The sixth spin is free: no ad. The server's first prize is pid 1 (a prop), slot 0.
            w.Click("LotteryUI/_btnLottryNormal");
            w.Wait(6);
            Assert.Equal(0, AdStandIn.ViewsShown);
            Assert.InRange(Mathf.DeltaAngle(0, w.Host.Find("LotteryUI/_traPlate").transform.localEulerAngles.z), -20.01f, 20f);
            Assert.True(w.On("LotteryUI/_pnl/_objHor"));
            w.Click("LotteryUI/_pnl/_btnGet");
            Assert.True(w.On("LotteryUI/_btnLottryVideo") && !w.On("LotteryUI/_btnLottryNormal"));

            // Below six a spin needs a completed ad; a skipped one spins nothing.
            AdStandIn.NextView = AdOutcome.Skip;
            w.Click("LotteryUI/_btnLottryVideo");
            w.Wait(3);
            Assert.Equal(1, w.Requests("/lottery"));
            w.Click("LotteryUI/_btnLottryVideo");
            w.Wait(8);
            // The second prize is pid 5 (cash), slot 4, centred at -30 + 4 * 60 + 30 = 240 degrees.
            Assert.InRange(Mathf.DeltaAngle(240, w.Host.Find("LotteryUI/_traPlate").transform.localEulerAngles.z), -20.01f, 20f);
            Assert.Equal("0.1 元现金红包", w.Text("LotteryUI/_pnl/_txtName"));
            w.Click("LotteryUI/_pnl/_btnGet");
            Assert.Equal(1000, UserInfoModel.Instance.UserCash);
            Assert.Equal("剩余抽奖次数：4 次", w.Text("LotteryUI/_txtLeftTimes"));

            // A refused spin turns nothing; the next spin and Close still work.
            w.Server.Refuse("/lottery", "请稍后再试");
            w.Click("LotteryUI/_btnLottryVideo");
            w.Wait(3);
            Assert.Equal("请稍后再试", w.Host.CurrentTip());
            w.Server.Unrefuse("/lottery");
            w.Click("LotteryUI/_btnLottryVideo");
            w.Wait(8);
            Assert.Equal(4, w.Requests("/lottery"));
            Assert.True(w.On("LotteryUI/_pnl"));
            w.Click("LotteryUI/_pnl/_btnGet");

            // No spins left: the tip, and no ad is shown.
            w.Server.GetUser(UserInfoModel.Instance.UserId).LotFree = 0;
            w.Click("LotteryUI/_btnClose_Base");
            w.Wait(1);
            w.Click("MainUI/_uipad/_btnLot");
            w.Wait(1);
            int views = AdStandIn.ViewsShown;
            w.Click("LotteryUI/_btnLottryVideo");
            Assert.Equal("抽奖次数不够了", w.Host.CurrentTip());
            Assert.Equal(views, AdStandIn.ViewsShown);
        }

        [Fact]
        public void CashWithdrawsThroughWeChatAfterBindingAndListsTheRecord()
        {
            using var w = World.AtMain(s => s.NewUserCash = 8500);
            w.Click("MainUI/_uipad/_btnCash");
            w.Wait(1);
            Assert.Equal(6, w.Host.Find("CashUI/_traItems").transform.childCount);
            Assert.True(w.On("CashUI/_traItems/#2/_objSelect"));
            Assert.True(w.On("CashUI/_bindPnl"));
            // Opened again (a second tap), the screen lists the server's tiers once.
            w.Click("MainUI/_uipad/_btnCash");
            w.Wait(1);
            Assert.Equal(6, w.Host.Find("CashUI/_traItems").transform.childCount);
            Assert.True(w.On("CashUI/_traItems/#2/_objSelect"));
            // A refused record page lists nothing and shows the empty marker.
            w.Server.Refuse("/cash/records", "请稍后再试");
            w.Click("CashUI/_btnCashRecord");
            w.Wait(1);
            Assert.True(w.On("CashRecordUI/_objNull"));
            Assert.Equal(0, w.Host.Find("CashRecordUI/_traContent").transform.childCount);
            w.Click("CashRecordUI/_btnClose_Base");
            w.Wait(1);
            w.Server.Unrefuse("/cash/records");
            // The ticker's names come from the "named" config.
            string line = w.Text("CashUI/_lstText0");
            var named = AssetManager.Instance.GetCommonJsonByPath("named");
            Assert.Contains(Enumerable.Range(0, named.Count), i => line.StartsWith("恭喜  " + (string)named[i]["name"] + " 成功提现"));
            w.Click("CashUI/_btnCsq");
            Assert.True(w.On("CashUI/_csqPnl"));

            // Tier 2 (1 元) is more than 0.85 元.
            w.Click("CashUI/_btnCash");
            Assert.Equal("您的积分不足", w.Host.CurrentTip());
            // Closing the bind panel while unbound closes the screen.
            w.Click("CashUI/btnCloseBind");
            w.Wait(1);
            Assert.Null(w.Host.Find("CashUI"));
            // Tier 0 with WeChat unbound: the bind panel again, no request; binding, then withdrawing.
            w.Click("MainUI/_uipad/_btnCash");
            w.Wait(1);
            w.Click("CashUI/_traItems/#0");
            w.Click("CashUI/_btnCash");
            Assert.True(w.On("CashUI/_bindPnl"));
            Assert.Equal(0, w.Requests("/cash/request"));
            w.Click("CashUI/_btnBind");
            w.Wait(2);
            Assert.Equal("微信绑定成功，点击提现", w.Host.CurrentTip());
            Assert.False(w.On("CashUI/_bindPnl"));
            w.Click("CashUI/_btnCash");
            w.Wait(1);
            Assert.Equal("0.55 元", w.Text("CashUI/_txtMoney"));
            Assert.Equal(5500, w.Server.GetUser(UserInfoModel.Instance.UserId).Cash);

            w.Click("CashUI/_btnCashRecord");
            w.Wait(1);
            Assert.Equal("+ 0.3 元", w.Text("CashRecordUI/_traContent/#0/_txtCash"));
            Assert.Equal("(审核中)", w.Text("CashRecordUI/_traContent/#0/_txtStatus"));
            Assert.False(w.On("CashRecordUI/_objNull"));
            // Opened again (a second tap), the list shows its page 1 once.
            w.Click("CashUI/_btnCashRecord");
            w.Wait(1);
            Assert.Equal(1, w.Host.Find("CashRecordUI/_traContent").transform.childCount);
        }

        [Fact]
        public void WithdrawalBranchesMoveTheSelectionAndAlipayBindsOnce()
        {
            using var w = World.AtMain(s => s.NewUserCash = 20000);
            w.Click("MainUI/_uipad/_btnCash");
            w.Wait(1);
            w.Click("CashUI/_btnAli");
            // Unbound WeChat does not matter for Alipay; unbound Alipay opens its panel.
            w.Click("CashUI/_traItems/#0");
            w.Click("CashUI/_btnCash");
            Assert.True(w.On("CashUI/_alipayPnl"));
            w.Host.Type("CashUI/_alipayPnl/_ifAccount", "13800001111");
            w.Click("CashUI/_alipayPnl/_btnApply");
            Assert.Equal("请输入姓名和支付宝账号", w.Host.CurrentTip());
            Assert.Equal(0, w.Requests("/bind/alipay"));
            w.Host.Type("CashUI/_alipayPnl/_ifName", "张三");
            w.Click("CashUI/_alipayPnl/_btnApply");
            w.Wait(2);
            // Bound, the withdrawal follows; tier 0 is spent (greyed) and the selection moves to 2.
            Assert.Equal("支付宝 13800001111", w.Server.GetUser(UserInfoModel.Instance.UserId).Records.Single().Account);
            Assert.True(w.On("CashUI/_traItems/#0/_objGray") && w.On("CashUI/_traItems/#2/_objSelect"));
            w.Click("CashUI/_traItems/#0");
            Assert.False(w.On("CashUI/_traItems/#0/_objSelect"));

            // Bound now: tier 1 goes straight to the server and the selection moves to tier 2 again.
            w.Click("CashUI/_alipayPnl/_btnClose");
            w.Click("CashUI/_traItems/#1");
            w.Click("CashUI/_btnCash");
            w.Wait(1);
            Assert.False(w.On("CashUI/_alipayPnl"));
            Assert.Equal(1, w.Requests("/bind/alipay"));
            Assert.Equal(12000, UserInfoModel.Instance.UserCash);
            Assert.True(w.On("CashUI/_traItems/#2/_objSelect") && !w.On("CashUI/_traItems/#1/_objSelect"));
        }

        [Fact]
        public void RecordListPagesForwardAndAsksTheEmptyPageAgain()
        {
            using var w = World.AtMain();
            var u = w.Server.GetUser(UserInfoModel.Instance.UserId);
            for (int i = 0; i < 25; i++) u.Records.Add(new GameServerStandIn.CashRecord { Account = "微信", Amount = 0.3, CreatedAt = "2024-01-01" });
            w.Click("MainUI/_uipad/_btnCash");
            w.Wait(1);
            w.Click("CashUI/_btnCashRecord");
            w.Wait(1);
            var content = w.Host.Find("CashRecordUI/_traContent").transform;
            var pager = w.Host.Find("CashRecordUI/_pageRect");
            Assert.Equal(10, content.childCount);
            // A small move first (a pager may take the first position it sees as its start), then
            // swipes up past the end of the list, one frame each.
            UnityEngine.EventSystems.Pointer.Drag(pager, new Vector2(0, 10), 1);
            w.Host.Frame();
            foreach (int rows in new[] { 20, 25, 25, 25 })
            {
                UnityEngine.EventSystems.Pointer.Drag(pager, new Vector2(0, 400), 1);
                w.Wait(1);
                Assert.Equal(rows, content.childCount);
            }
            // One page a swipe; the empty page 4 did not advance the count, so it is asked again.
            var pages = w.Server.RequestLog.Where(r => r.StartsWith("/cash/records ")).Select(r => r.Split("page=")[1]).ToList();
            Assert.Equal(new[] { "1", "2", "3", "4", "4" }, pages);
        }

        [Fact]
        public void DividendGodsShowTheServerFiguresAndThePanelLeads()
        {
            using var w = World.AtMain();
            w.Click("MainUI/_uipad/_btnFhCenter");
            w.Wait(1);
            Assert.Equal("今日财神分红 1234.56 元", w.Text("FHUI/_txtFh"));
            Assert.Equal("0.52 元", w.Text("FHUI/_txtTodayF"));
            Assert.Equal("5%", w.Text("FHUI/_txtSld"));
            Assert.Equal("0", w.Text("FHUI/_txtLuck"));
            w.Click("FHUI/_btnCombine");
            Assert.Equal("数量不足", w.Host.CurrentTip());

            w.Click("FHUI/_btngo");
            Assert.Equal(0.05f, w.Host.Find("FHUI/_pnl1/_sldProgress").GetComponent<Slider>().value, 3);
            w.Click("FHUI/_pnl1/_btnVideo");
            w.Wait(3);
            Assert.Equal(1, AdStandIn.ViewsCompleted);
            w.Click("FHUI/_pnl1/_btnGame");
            w.Wait(1);
            Assert.Null(w.Host.Find("FHUI"));
            // Opened again (a fresh form), its lottery page leads to PhoneUI.
            w.Click("MainUI/_uipad/_btnFhCenter");
            w.Wait(1);
            w.Click("FHUI/_btnSlow");
            w.Click("FHUI/_pnl1/_btnLot");
            w.Wait(1);
            Assert.Null(w.Host.Find("FHUI"));
            Assert.NotNull(w.Host.Find("PhoneUI"));
        }

        [Fact]
        public void RewardCentreTaskStatesDriveTheButtonsAndTheClaimRefreshesThePad()
        {
            using var w = World.AtMain();
            var u = w.Server.GetUser(UserInfoModel.Instance.UserId);
            u.Videos = 3; u.TasksClaimed.Add("2");   // claimed
            u.LevelsToday = 3; u.LotDone = 1;        // two claimable
            w.Click("MainUI/_uipad/_btnRewardCenter");
            w.Wait(1);
            string item(int i, string b) => "RewardCenterUI/_traContent/#" + i + "/" + b;
            Assert.Equal(6, w.Host.Find("RewardCenterUI/_traContent").transform.childCount);
            Assert.Equal("抽奖1次", w.Text(item(3, "_txtName")));
            Assert.True(w.On(item(0, "_btnDoit")) && !w.On(item(0, "_btnReceive")) && !w.On(item(0, "_btnGeted")));
            Assert.True(w.On(item(1, "_btnGeted")) && !w.On(item(1, "_btnDoit")) && !w.On(item(1, "_btnReceive")));
            Assert.True(w.On(item(3, "_btnReceive")) && !w.On(item(3, "_btnDoit")) && !w.On(item(3, "_btnGeted")));
            Assert.Equal("3/3", w.Text(item(2, "_txtProgress")));

            // A skipped ad claims nothing; a completed one claims, and the pad asks the server again:
            // task 3 is still claimable, so the alert shows.
            AdStandIn.NextView = AdOutcome.Skip;
            w.Click(item(3, "_btnReceive"));
            w.Wait(3);
            Assert.Equal(0, w.Requests("/task/recv"));
            w.Click(item(3, "_btnReceive"));
            w.Wait(3);
            Assert.Equal("领取成功，碎片 x1", w.Host.CurrentTip());
            Assert.True(w.On(item(3, "_btnGeted")) && !w.On(item(3, "_btnReceive")));
            Assert.True(w.On("MainUI/_uipad/_btnRC") && !w.On("MainUI/_uipad/_btnRewardCenter"));

            w.Click(item(0, "_btnDoit"));
            w.Wait(1);
            Assert.Null(w.Host.Find("RewardCenterUI"));
        }

        [Fact]
        public void OneYuanStatusDrivesTheButtons()
        {
            string[] buttons = { "_btnActive", "_btnActived", "_btnShare", "_btnWithDraw", "_btnCashed" };
            void Only(World w, string b) => Assert.Equal(new[] { b }, buttons.Where(x => w.On("OneCashUI/" + x)));
            World Open(System.Action<GameServerStandIn.GameServer> setup)
            {
                var w = World.AtMain(setup);
                w.Click("MainUI/_uipad/_btnOneCash");
                w.Wait(1);
                return w;
            }

            using (var w = Open(null))
            {
                Only(w, "_btnActive");
                w.Click("OneCashUI/_btnActive");
                w.Wait(1);
                Only(w, "_btnActived");
                Assert.Equal(1, w.Server.GetUser(UserInfoModel.Instance.UserId).OneCash);
            }

            // Booked on an earlier day: waiting for the invite task, with the progress shown.
            using (var w = Open(s => s.NewUserOneCash = 2))
            {
                Only(w, "_btnShare");
                Assert.Equal("恭喜您已获得提现资格", w.Text("OneCashUI/_txtDescribe"));
                Assert.Contains("当前邀请0人，满足观看广告10次0人", w.Text("OneCashUI/_txtActiveProgress"));
                Assert.False(w.On("OneCashUI/_txtDescribe2"));
                w.Click("OneCashUI/_btnShare");
                Assert.NotNull(w.Host.Find("ShareUI"));
            }

            using (var w = Open(s => { s.NewUserOneCash = 2; s.NewUserInvites = 1; s.NewUserInvitesWatched = 1; }))
            {
                Only(w, "_btnWithDraw");
                Assert.Contains("当前邀请1人，满足观看广告10次1人", w.Text("OneCashUI/_txtActiveProgress"));
                w.Click("OneCashUI/_btnWithDraw");
                w.Wait(1);
                Assert.Equal("已申请提现，请到提现记录查看", w.Host.CurrentTip());
                Only(w, "_btnCashed");
                w.Click("OneCashUI/_btnClose_Base");
                w.Wait(1);
                w.Click("MainUI/_uipad/_btnOneCash");
                w.Wait(1);
                Only(w, "_btnCashed");
                Assert.Equal(4, w.Server.GetUser(UserInfoModel.Instance.UserId).OneCash);
            }
        }
    }
}
