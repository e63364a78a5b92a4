// Start-screen buttons, upgrade, sign-in, agreement, settings and
// newcomer bonus, through the host's scene and the server in-process.
using System;
using System.IO;
using System.Linq;
using Stubs;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test drives the game through clicks, waits and relaunches of a World and checks scene
    /// objects by path, often together with the user the in-process server has stored. The lambda
    /// given to World or World.AtMain sets server members such as Refuse, Update and Clock, the
    /// same ones the tests later reach through w.Server.
    /// </summary>
    public class AccountTests
    {

        /// <summary>Each day cell of SignUI: R received, A claimable, U not yet.</summary>
        static string SignStates(World w) => string.Concat(Enumerable.Range(0, 7).Select(i =>
            w.On($"SignUI/_lstItems{i}/_objReceived") ? 'R' : w.On($"SignUI/_lstItems{i}/_objNormal") ? 'A' : 'U'));

        /// <summary>
        /// The privacy and contract pages must show one at a time, and WeChat and guest logins must
        /// create different users.
        /// </summary>
        [Fact]
        public void StartButtonsLogInAndOpenTheAgreementPages()
        {
            // A refused login keeps the start screen and its buttons up.
            using var w = new World(s => s.Refuse("/login", "维护中"));
            w.Wait(3);
            w.Click("StartUI(Clone)/_btnPrivacy");
            Assert.True(w.On("ContractUI/_objPanelPrivacy") && !w.On("ContractUI/_objPanelContract"));
            w.Click("ContractUI/_btnClose_Base");
            w.Wait(0.5f);
            w.Click("StartUI(Clone)/_btnContract");
            Assert.True(w.On("ContractUI/_objPanelContract") && !w.On("ContractUI/_objPanelPrivacy"));

            // Lifting the refusal lets the next login click go through to MainUI.
            w.Server.Unrefuse("/login");
            w.Click("StartUI(Clone)/_btnLogin");
            w.Wait(2);
            Assert.True(w.On("MainUI"));
            var wx = w.Server.GetUser(UserInfoModel.Instance.UserId);
            // The WeChat login user is tied to the device, with an open id of "wx_" followed by
            // Device.Serial.
            Assert.Equal("wx_" + Device.Serial, wx.WxOpenId);
            Assert.StartsWith("微信用户", UserInfoModel.Instance.WxNick);

            // The refusal is set again before Launch so that the relaunch also stops at the start
            // screen and the guest button can be clicked.
            w.Server.Refuse("/login", "维护中");
            w.Launch();
            w.Wait(3);
            w.Server.Unrefuse("/login");
            w.Click("StartUI(Clone)/_btnLoginGuest");
            w.Wait(2);
            Assert.True(w.On("MainUI"));
            // A guest gets a new uid rather than the WeChat user from above, and an empty WeChat
            // open id.
            Assert.NotEqual(wx.Uid, UserInfoModel.Instance.UserId);
            Assert.Equal("", w.Server.GetUser(UserInfoModel.Instance.UserId).WxOpenId);
        }

        /// <summary>
        /// _btnGouzi toggles the agreement tick shown by _objRight; while it is unticked, the login
        /// shows a tip and never reaches the WeChat call.
        /// </summary>
        [Fact]
        public void TheUntickedAgreementBoxStopsTheWechatLogin()
        {
            using var w = new World(s => s.Refuse("/login"));
            w.Wait(3);
            w.Click("StartUI(Clone)/_btnGouzi");
            Assert.False(w.On("StartUI(Clone)/_objRight"));
            w.Click("StartUI(Clone)/_btnLogin");
            w.Wait(1);
            Assert.Equal("请阅读并同意隐私政策以及服务条款", w.Host.CurrentTip());
            Assert.DoesNotContain("WechatLogin.LoginWeChat", Device.Calls);

            w.Click("StartUI(Clone)/_btnGouzi");
            Assert.True(w.On("StartUI(Clone)/_objRight"));
            w.Click("StartUI(Clone)/_btnLogin");
            // No Wait is needed here: the WeChat call is already recorded right after the click.
            Assert.Contains("WechatLogin.LoginWeChat", Device.Calls);
        }

        [Fact]
        public void UpdateDownloadsThePackageAndAsksToInstallIt()
        {
            // With the server's Update set to 2, the upgrade screen appears instead of the start
            // screen.
            using var w = new World(s => s.Update = 2);
            w.Wait(1);
            Assert.Equal(w.Server.UpdateContent, w.Text("UpgradeUI/_txtNotice"));
            Assert.False(w.On("UpgradeUI/_objProgress"));
            w.Click("UpgradeUI/_btnUpdate");
            // This polls up to 100 rounds of a 20 ms sleep plus Wait(0.1f) and stops as soon as an
            // APK is recorded; if none comes, Single below fails.
            for (int i = 0; i < 100 && Device.InstalledApks.Count == 0; i++) { System.Threading.Thread.Sleep(20); w.Wait(0.1f); }
            Assert.True(w.On("UpgradeUI/_objProgress"));
            Assert.Equal(1f, w.Host.Find("UpgradeUI/_objProgress/bar").GetComponent<Image>().fillAmount);
            var apk = Device.InstalledApks.Single();
            // The package must be saved under the test's data folder and be exactly PackageSize
            // bytes long.
            Assert.StartsWith(Path.GetFullPath(w.DataDir), apk);
            Assert.Equal(w.Server.PackageSize, new FileInfo(apk).Length);

            w.Click("UpgradeUI/_btnSkip");
            Assert.Contains(w.Server.Url + "/page/official", Application.OpenedUrls);
        }

        /// <summary>
        /// A normal update can be cancelled into the usual login, while a forced one offers only
        /// exit and never builds MainUI.
        /// </summary>
        [Fact]
        public void CancelGoesOnToLoginAndAForcedUpdateHasNoCancel()
        {
            using var w = new World(s => s.Update = 2);
            w.Wait(1);
            Assert.False(w.On("UpgradeUI/_btnExit"));
            // No request to /conf/check has been made before cancel is clicked.
            Assert.Equal(0, w.Requests("/conf/check"));
            w.Click("UpgradeUI/_btnCancel");
            w.Wait(3);
            Assert.True(w.On("MainUI"));
            Assert.False(w.On("UpgradeUI"));

            w.Server.ForceUpdate = true;
            w.Launch();
            w.Wait(5);
            Assert.True(w.On("UpgradeUI/_btnExit"));
            Assert.False(w.On("UpgradeUI/_btnCancel"));
            Assert.False(w.On("UpgradeUI/_btnClose_Base"));
            Assert.Null(w.Host.Find("MainUI"));
        }

        /// <summary>
        /// Amounts shown in yuan are the server's units divided by 10000, so the first day's 0.1元
        /// is 1000 units, and doubling it leaves 2000 on both the server and the client.
        /// </summary>
        [Fact]
        public void SignInPaysAndDoublingPaysAgain()
        {
            using var w = World.AtMain();
            w.Click("AgreeUI/_btnClose_Base");
            w.Wait(1);
            Assert.Equal("AUUUUUU", SignStates(w));
            w.Click("SignUI/_btnSign");
            w.Wait(1);
            Assert.Equal("0.1元", w.Text("RedEpGetUI/_txtAmount"));
            w.Click("RedEpGetUI/_btnDouble");
            w.Wait(3);
            Assert.False(w.On("RedEpGetUI") || w.On("SignUI"));
            Assert.Equal(2000, w.Server.GetUser(UserInfoModel.Instance.UserId).Cash);
            Assert.Equal(2000, UserInfoModel.Instance.UserCash);

            w.Click("MainUI/_uipad/_btnSign");
            w.Wait(1);
            w.Click("SignUI/_btnSign");
            // A second sign-in on the same day is refused with a tip and pays nothing.
            Assert.Equal("今日已签到", w.Host.CurrentTip());
        }

        [Fact]
        public void EachDayOfTheRowShowsItsStateAndAfterSevenTheRowStartsAgain()
        {
            // The server clock lambda captures day, so moving day forward at the end of each round
            // moves the server to the next date.
            var day = DateTime.Today.AddHours(12);
            using var w = World.AtMain(s => s.Clock = () => day);
            w.Click("AgreeUI/_btnClose_Base");
            w.Wait(1);
            w.Click("SignUI/_btnClose_Base");
            w.Wait(1);
            for (int d = 0; d < 7; d++)
            {
                w.Click("MainUI/_uipad/_btnSign");
                w.Wait(1);
                // SignStates reads the seven cells in order, giving R if _objReceived shows, else
                // A if _objNormal shows, else U; for d = 2 the expected row is "RRAUUUU".
                Assert.Equal(new string('R', d) + "A" + new string('U', 6 - d), SignStates(w));
                w.Click("SignUI/_btnSign");
                w.Wait(1);
                // For example, an amount of 1000 is shown as "0.1元".
                Assert.Equal(w.Server.SignAmounts[d] / 10000.0 + "元", w.Text("RedEpGetUI/_txtAmount"));
                // Closing without doubling keeps each payout to its plain amount, so the total
                // below is just the sum of SignAmounts.
                w.Click("RedEpGetUI/_btnClose_Base");
                w.Wait(1);
                day = day.AddDays(1);
            }
            Assert.Equal(w.Server.SignAmounts.Sum(), w.Server.GetUser(UserInfoModel.Instance.UserId).Cash);
            w.Click("MainUI/_uipad/_btnSign");
            w.Wait(1);
            // After seven signed days the row starts over, with the first cell claimable again.
            Assert.Equal("AUUUUUU", SignStates(w));
        }

        /// <summary>
        /// The agreement appears first on reaching MainUI; sign-in opens only after it is closed,
        /// and closing it also stores PopPrivacy.
        /// </summary>
        [Fact]
        public void TheAgreementOpensItsPagesAndClosingItOpensSignIn()
        {
            using var w = World.AtMain();
            Assert.True(w.On("AgreeUI"));
            Assert.False(w.On("SignUI"));
            w.Click("AgreeUI/_btnPrivacy");
            Assert.True(w.On("ContractUI/_objPanelPrivacy") && !w.On("ContractUI/_objPanelContract"));
            w.Click("AgreeUI/_btnContract");
            Assert.True(w.On("ContractUI/_objPanelContract") && !w.On("ContractUI/_objPanelPrivacy"));
            w.Click("ContractUI/_btnClose_Base");
            w.Click("AgreeUI/_btnClose_Base");
            w.Wait(1);
            Assert.True(PlayerPrefs.HasKey("PopPrivacy"));
            Assert.True(w.On("SignUI"));
        }

        [Fact]
        public void SignInOpensByItselfOnlyWhenUnsignedAndTheAgreementIsDone()
        {
            using var w = World.AtMain();
            w.Click("AgreeUI/_btnClose_Base");
            // Next start, not signed: no agreement, sign-in opens by itself.
            w.Launch();
            // Each relaunch gets 8 seconds of waiting before the popups are checked.
            w.Wait(8);
            Assert.False(w.On("AgreeUI"));
            Assert.True(w.On("SignUI"));
            w.Click("SignUI/_btnSign");
            w.Wait(1);
            // Signed: neither opens.
            w.Launch();
            w.Wait(8);
            Assert.False(w.On("AgreeUI") || w.On("SignUI"));
            // The agreement again (its flag gone) while signed: closing it opens no sign-in.
            PlayerPrefs.DeleteKey("PopPrivacy");
            // With PopPrivacy deleted, the agreement shows again, but because today is already
            // signed, closing it opens nothing.
            w.Launch();
            w.Wait(8);
            Assert.True(w.On("AgreeUI"));
            w.Click("AgreeUI/_btnClose_Base");
            w.Wait(1);
            Assert.False(w.On("SignUI"));
        }

        /// <summary>
        /// For a guest, the settings name is a prefix plus the uid, and the cash shows as "0 元"
        /// with a space, unlike the sign-in amounts.
        /// </summary>
        [Fact]
        public void SettingsShowTheAccountAndOpenPrivacyAndCash()
        {
            using var w = World.AtMain();
            w.Click("MainUI/_uipad/_imgHead");
            w.Wait(1);
            string uid = UserInfoModel.Instance.UserId;
            Assert.Equal("游客" + uid, w.Text("SetUI/_txtName"));
            Assert.Equal(uid, w.Text("SetUI/_txtShowId"));
            Assert.Equal("0 元", w.Text("SetUI/_txtCash"));
            Assert.Equal("1.0.0", w.Text("SetUI/_txtVersion"));
            w.Click("SetUI/_btnPrivacy");
            Assert.True(w.On("ContractUI/_objPanelPrivacy"));
            w.Click("ContractUI/_btnClose_Base");
            w.Click("SetUI/_btnCash");
            Assert.True(w.On("CashUI"));
        }

        /// <summary>
        /// Music and sound are switched off before a relaunch, must still be off afterwards both in
        /// AudioManager and on the radio buttons, and each one plays again only after it is
        /// switched back on.
        /// </summary>
        [Fact]
        public void SoundSwitchesAreKeptAcrossARestart()
        {
            using var w = World.AtMain();
            w.Click("MainUI/_uipad/_imgHead");
            w.Click("SetUI/_rdMusic");
            w.Click("SetUI/_rdSound");
            w.Launch();
            w.Wait(8);
            Assert.False(AudioManager.Instance.IsMusicOn || AudioManager.Instance.IsSoundOn);
            w.Click("MainUI/_uipad/_imgHead");
            w.Wait(1);
            Assert.False(w.Host.Find("SetUI/_rdMusic").GetComponent<RadioButton>().isTrue);
            Assert.False(w.Host.Find("SetUI/_rdSound").GetComponent<RadioButton>().isTrue);
            Assert.DoesNotContain("click", AudioSource.Played);
            Assert.DoesNotContain("BGM_main", AudioSource.Played);
            w.Click("SetUI/_rdSound");
            w.Click("SetUI/_btnContract");
            // Turning sound back on makes the next button click play the click clip.
            Assert.Contains("click", AudioSource.Played);
            w.Click("SetUI/_rdMusic");
            Assert.Equal("BGM_main", AudioSource.Played.Last());
        }

        /// <summary>
        /// The newcomer bonus of 3000 units, shown as 3000 / 10000 = 0.3元, is offered after the
        /// three tutorial steps and is marked as taken on the server.
        /// </summary>
        [Fact]
        public void NewcomerBonusAfterTheTutorialPaysOnce()
        {
            using var w = World.AtMain();
            for (int n = 1; n <= 3; n++) w.Click($"MainUI/_teach/_objTeach{n}");
            w.Wait(1);
            Assert.True(w.On("NewerUI/_objOpen"));
            w.Click("NewerUI/_objOpen/receive");
            w.Wait(1);
            Assert.True(w.On("NewerUI/_objGet") && !w.On("NewerUI/_objOpen"));
            Assert.Equal("0.3元", w.Text("NewerUI/_txt"));
            Assert.Equal(3000, UserInfoModel.Instance.UserCash);
            Assert.True(w.Server.GetUser(UserInfoModel.Instance.UserId).NewerTaken);

            // The tutorial played again after a restart does not offer it again.
            PlayerPrefs.DeleteKey("IsMainTeach");
            // Deleting IsMainTeach replays the tutorial, but the server's NewerTaken flag keeps
            // the bonus from being offered or paid a second time.
            w.Launch();
            w.Wait(8);
            for (int n = 1; n <= 3; n++) w.Click($"MainUI/_teach/_objTeach{n}");
            w.Wait(1);
            Assert.False(w.On("NewerUI"));
            Assert.Equal(3000, w.Server.GetUser(UserInfoModel.Instance.UserId).Cash);
        }
    }
}
