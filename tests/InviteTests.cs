// Invite and referral, share, web pages; then the paging of the recruit list
// and the stage table with its upgrade gate.
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using ZXing;
using ZXing.Common;

namespace Tests
{
    public class InviteTests
    {

        static World AtInvite(System.Action<GameServerStandIn.GameServer> setup = null)
        {
            var w = World.AtMain(setup);
            w.Click("MainUI/_uipad/_btnInvite");
            w.Wait(1);
            return w;
        }

        [Fact]
        public void InviteShowsTheOverviewListsRecordsAndPopups()
        {
            using var w = AtInvite();
            Assert.Equal("徒弟数量 17 人", w.Text("InviteUIs/_txtAppCount"));
            Assert.Equal("第1阶段x1倍加速", w.Text("InviteUIs/_txtStage"));
            // The third argument is a precision, so fillAmount only has to round to 0.5 at three
            // decimal places.
            Assert.Equal(0.5f, w.Host.Find("InviteUIs/_imgSlider").GetComponent<Image>().fillAmount, 3);
            Assert.Equal("师傅", w.Text("InviteUIs/_txtNick"));
            Assert.True(w.On("InviteUIs/_objMaster"));

            // Recruits: page 1 of tier 1, then tier 2, then the empty channel tier.
            w.Click("InviteUIs/_btnMore");
            w.Wait(1);
            // The same content transform is refilled whenever the tier changes, so this one
            // reference stays valid and its childCount always reflects the tier currently shown.
            var rows = w.Host.Find("InviteUIs/_pnlAppList/_traContent1").transform;
            Assert.Equal(10, rows.childCount);
            // "#1" picks a child by sibling index, so this is the second row; the phone number is
            // shown masked.
            Assert.Equal("徒弟2 (138****1002)", w.Text("InviteUIs/_pnlAppList/_traContent1/#1/_txtNick"));
            w.Click("InviteUIs/_pnlAppList/_btnApp2");
            w.Wait(1);
            Assert.Equal(5, rows.childCount);
            Assert.True(w.On("InviteUIs/_pnlAppList/_btnApp2/_imgOn") && !w.On("InviteUIs/_pnlAppList/_btnApp1/_imgOn"));
            w.Click("InviteUIs/_pnlAppList/_btnApp_Un");
            w.Wait(1);
            Assert.Equal(0, rows.childCount);
            Assert.True(w.On("InviteUIs/_pnlAppList/_objNull"));
            w.Click("InviteUIs/_pnlAppList/_btnClose");

            // Earnings records, and one day's detail.
            w.Click("InviteUIs/_btnCashRecord");
            w.Wait(1);
            Assert.Equal(10, w.Host.Find("InviteUIs/_pnlRecord/_traContent1").transform.childCount);
            // The record shows its date with dots, while the detail panel and the detail request
            // both use dashes, so the test converts the date before comparing.
            string day = w.Text("InviteUIs/_pnlRecord/_traContent1/#1/_txtDate");
            w.Click("InviteUIs/_pnlRecord/_traContent1/#1/_btnDetail");
            w.Wait(1);
            Assert.Equal(day.Replace('.', '-'), w.Text("InviteUIs/DetailPanel/_txtDate"));
            Assert.Equal(6, w.Host.Find("InviteUIs/DetailPanel/_traContent1").transform.childCount);
            // Log entries are the path, a space, then the query, which is why the prefix includes
            // the trailing space.
            Assert.Contains(w.Server.RequestLog, r => r.StartsWith("/invite/detail ") && r.Contains("date=" + day.Replace('.', '-')));
            w.Click("InviteUIs/DetailPanel/_btnClose");
            w.Click("InviteUIs/_pnlRecord/_btnClose");

            // Rule popup; upgrade below stage 11 opens the channel help and asks nothing.
            w.Click("InviteUIs/_btnWH1");
            Assert.Equal("当前阶段总收益", w.Text("InviteUIs/_popRules/_txtTitle"));
            w.Click("InviteUIs/_popRules/_btnClose");
            w.Click("InviteUIs/_btnUpgrade");
            // w.Requests counts logged calls to the path, so zero proves the gate below stage 11
            // sent no upgrade request.
            w.Wait(0.5f);
            Assert.Equal("渠道收益", w.Text("InviteUIs/_popRules/_txtTitle"));
            Assert.Equal(0, w.Requests("/invite/upgrade"));
        }
        [Fact]
        public void ShareShowsTheInviteQrAndHandsTheCaptureToWechat()
        {
            using var w = AtInvite();
            // Unbound WeChat: the cash screen opens to bind and the share screen closes.
            w.Click("InviteUIs/_btnInvite");
            w.Wait(1);
            Assert.True(w.On("CashUI"));
            Assert.False(w.On("ShareUI"));

            // The open id is set only on the server, so the client must relaunch and reload user
            // data before it sees WeChat as bound. The test then walks back to the invite screen
            // by hand.
            w.Server.Users.Single().WxOpenId = "wx-standin";
            w.Launch();
            w.Wait(8);
            w.Click("MainUI/_uipad/_btnInvite");
            w.Wait(1);
            w.Click("InviteUIs/_btnInvite");
            w.Wait(1);
            Assert.Equal(UserInfoModel.Instance.WxNick, w.Text("ShareUI/_txtName"));
            Assert.NotNull(w.Host.Find("ShareUI/_imgHead").GetComponent<Image>().sprite);
            var qr = w.Host.Find("ShareUI/_imgQRCode").GetComponent<Image>().sprite.texture;
            // The QR is read back as grey bytes taken from the red channel (0..1 scaled to
            // 0..255). This is enough because a black-and-white code has equal channels.
            var gray = qr.GetPixels().Select(c => (byte)(c.r * 255)).ToArray();
            var result = new MultiFormatReader().decode(new BinaryBitmap(new HybridBinarizer(
                new RGBLuminanceSource(gray, qr.width, qr.height, RGBLuminanceSource.BitmapFormat.Gray8))));
            // The decoded text must be the client's full invite URL, and must also carry this
            // user's id.
            Assert.Equal(UserInfoModel.Instance.InviteUrl, result.Text);
            Assert.Contains("/page/invite?uid=" + UserInfoModel.Instance.UserId, result.Text);

            // The arrows swap the two pictures.
            Assert.True(w.On("ShareUI/_ObjSp1") && !w.On("ShareUI/_ObjSp2"));
            // No wait is needed here: the arrows switch the pictures immediately.
            w.Click("ShareUI/_btnRight");
            Assert.True(!w.On("ShareUI/_ObjSp1") && w.On("ShareUI/_ObjSp2"));
            w.Click("ShareUI/_btnLeft");
            Assert.True(w.On("ShareUI/_ObjSp1"));

            // Friend, then moments: each hands a captured picture to WeChat.
            w.Click("ShareUI/_btnWX");
            w.Wait(1);
            w.Click("ShareUI/_btnPYQ");
            w.Wait(1);
            // Stubs.Device.Shares records each share call in order, so two identical entries show
            // that both buttons went through the image share.
            Assert.Equal(new[] { "WechatLogin.ShareImage", "WechatLogin.ShareImage" }, Stubs.Device.Shares);
        }

        [Fact]
        public void WebPagesLoadTheirUrlCloseOnTheSchemeAndPlayVideos()
        {
            using var w = World.AtMain();
            w.Click("MainUI/_uipad/_btnPhone");
            // UniWebView.Current is the view opened by the button just clicked.
            var web = UniWebView.Current;
            Assert.Contains("uid=" + UserInfoModel.Instance.UserId, web.Url);
            Assert.True(PhoneUI.IsInWeb);

            // Play-video scheme: a completed ad tells the page; a skipped one tells it nothing.
            w.Host.Navigate("playvideoschema://play");
            w.Wait(3);
            Assert.Equal(new[] { "mumayi_ad_success()" }, web.Scripts);
            Stubs.AdStandIn.NextView = Stubs.AdOutcome.Skip;
            w.Host.Navigate("PlayVideoSchema://play");
            w.Wait(3);
            // Assert.Single shows that the skipped view added no second script.
            Assert.Single(web.Scripts);

            // The close scheme closes the form.
            w.Host.Navigate("closeschema://close");
            w.Wait(1);
            // Closing destroys the PhoneUI form and resets the static IsInWeb flag.
            Assert.Null(w.Host.Find("PhoneUI"));
            Assert.False(PhoneUI.IsInWeb);

            // The invite rules page, twice: each opening loads it again.
            w.Click("MainUI/_uipad/_btnInvite");
            // The loop runs twice to show that a reopened rules page gets the URL loaded again
            // rather than keeping a view that was already closed.
            for (int i = 0; i < 2; i++)
            {
                w.Click("InviteUIs/_btnRule");
                Assert.Equal(NetConstant.CS_InviteTips, UniWebView.Current.Url);
                w.Host.Navigate("closeschema://close");
                w.Wait(1);
                Assert.Null(w.Host.Find("InviteTipUI"));
            }
        }

        [Fact]
        public void RecruitListPagesForwardAndRollsBackOnAnEmptyPage()
        {
            using var w = AtInvite();
            w.Click("InviteUIs/_btnMore");
            w.Wait(1);
            var list = w.Host.Find("InviteUIs/_pnlAppList/_pageRect1");
            var rows = w.Host.Find("InviteUIs/_pnlAppList/_traContent1").transform;
            // Pulls the page number out of each logged list request. For example, "/invite/list
            // page=2&..." gives "2", so the joined string is the order in which pages were asked
            // for.
            string Pages() => string.Join(",", w.Server.RequestLog.Where(r => r.StartsWith("/invite/list ")).Select(r => r.Split("page=")[1].Split('&')[0]));
            // Dragging up by 600 pixels brings the list to its end, which is what triggers the
            // next page request.
            void ScrollToEnd() { Pointer.Drag(list, new Vector2(0, 600)); w.Wait(1); }

            Assert.Equal("1", Pages());
            ScrollToEnd();
            // Page 1 filled 10 rows and page 2 added 2 more, giving 12.
            Assert.Equal(12, rows.childCount);
            Assert.Equal("1,2", Pages());
            // Page 3 is empty: nothing is added and the next scroll asks for page 3 again.
            ScrollToEnd();
            ScrollToEnd();
            Assert.Equal(12, rows.childCount);
            Assert.Equal("1,2,3,3", Pages());
            // The empty-state marker stays off because earlier pages still fill the list.
            Assert.False(w.On("InviteUIs/_pnlAppList/_objNull"));
            // A refused page is asked for again at the next scroll.
            w.Server.Refuse("/invite/list");
            ScrollToEnd();
            w.Server.Unrefuse("/invite/list");
            ScrollToEnd();
            // The refused request is still logged and the page number does not advance. The scroll
            // after Unrefuse therefore asks for page 3 again, adding two more 3s.
            Assert.Equal("1,2,3,3,3,3", Pages());

            // Reopened, the list starts again from page 1.
            w.Click("InviteUIs/_pnlAppList/_btnClose");
            w.Click("InviteUIs/_btnMore");
            w.Wait(1);
            Assert.Equal(10, rows.childCount);
            // Closing clears the list, so reopening shows only page 1's 10 rows and logs a fresh
            // request for page 1.
            Assert.Equal("1,2,3,3,3,3,1", Pages());
        }

        [Fact]
        public void TheStageTableDrivesTheOverviewAndTheUpgradeGate()
        {
            // The server starts this user at stage 10 with no master, so the empty-master view
            // shows.
            using var w = AtInvite(s => { s.InviteStartStage = 10; s.InviteTeacher = false; });
            var user = w.Server.Users.Single();
            // The test changes the user's fields directly on the server, so the invite screen is
            // closed and reopened to reload them.
            void Reopen() { w.Click("InviteUIs/_btnClose_Base"); w.Wait(1); w.Click("MainUI/_uipad/_btnInvite"); w.Wait(1); }

            Assert.True(w.On("InviteUIs/_objMasterNull") && !w.On("InviteUIs/_objMaster"));
            Assert.Equal("第10阶段x3倍加速", w.Text("InviteUIs/_txtStage"));
            Assert.Equal("150<size=20> 元</size>", w.Text("InviteUIs/_txtSpeed"));
            w.Click("InviteUIs/_btnUpgrade");
            Assert.Equal(0, w.Requests("/invite/upgrade"));

            // Stage 12, the last row before "最终阶段": 30 of 300 yuan is 10 %.
            user.InviteStage = 12;
            user.StageEarning = 300000;
            Reopen();
            Assert.Equal("第12阶段x4倍加速", w.Text("InviteUIs/_txtStage"));
            Assert.Equal(0.1f, w.Host.Find("InviteUIs/_imgSlider").GetComponent<Image>().fillAmount, 3);
            Assert.Equal("已解锁10%，满足300元后将自动转入钱包", w.Text("InviteUIs/_txtProgress"));

            // Stage 11: the upgrade is asked for; once a channel, the button goes.
            user.InviteStage = 11;
            Reopen();
            w.Click("InviteUIs/_btnUpgrade");
            w.Wait(0.5f);
            Assert.Equal("已发出申请，请等待审批", w.Host.CurrentTip());
            Assert.Equal(1, w.Requests("/invite/upgrade"));
            Assert.True(user.IsChannel);
            Reopen();
            Assert.Equal("累计渠道收益", w.Text("InviteUIs/_txtQdHighst_title"));
            Assert.False(w.On("InviteUIs/_btnUpgrade"));
        }
    }
}
