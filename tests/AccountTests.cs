// Jobs 3, 4, 13, 14, 23 and 25: start-screen buttons, upgrade, sign-in, agreement, settings and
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
    public class AccountTests
    {
        static bool On(World w, string path) => w.Host.Find(path)?.activeInHierarchy == true;
        static string Txt(World w, string path) => w.Host.Find(path).GetComponent<Text>().text;
        static int Requests(World w, string path) => w.Server.RequestLog.Count(r => r.StartsWith(path + " "));

        /// <summary>Each day cell of SignUI: R received, A claimable, U not yet.</summary>
        static string SignStates(World w) => string.Concat(Enumerable.Range(0, 7).Select(i =>
            On(w, $"SignUI/_lstItems{i}/_objReceived") ? 'R' : On(w, $"SignUI/_lstItems{i}/_objNormal") ? 'A' : 'U'));

        [Fact]
        public void StartButtonsLogInAndOpenTheAgreementPages()
        {
            // A refused login keeps the start screen and its buttons up.
            using var w = new World(s => s.Refuse("/login", "维护中"));
            w.Wait(3);
            w.Click("StartUI(Clone)/_btnPrivacy");
            Assert.True(On(w, "ContractUI/_objPanelPrivacy") && !On(w, "ContractUI/_objPanelContract"));
            w.Click("ContractUI/_btnClose_Base");
            w.Wait(0.5f);
            w.Click("StartUI(Clone)/_btnContract");
            Assert.True(On(w, "ContractUI/_objPanelContract") && !On(w, "ContractUI/_objPanelPrivacy"));

            w.Server.Unrefuse("/login");
            w.Click("StartUI(Clone)/_btnLogin");
            w.Wait(2);
            Assert.True(On(w, "MainUI"));
            var wx = w.Server.GetUser(UserInfoModel.Instance.UserId);
            Assert.Equal("wx_" + Device.Serial, wx.WxOpenId);
            Assert.StartsWith("微信用户", UserInfoModel.Instance.WxNick);

            w.Server.Refuse("/login", "维护中");
            w.Launch();
            w.Wait(3);
            w.Server.Unrefuse("/login");
            w.Click("StartUI(Clone)/_btnLoginGuest");
            w.Wait(2);
            Assert.True(On(w, "MainUI"));
            Assert.NotEqual(wx.Uid, UserInfoModel.Instance.UserId);
            Assert.Equal("", w.Server.GetUser(UserInfoModel.Instance.UserId).WxOpenId);
        }

        [Fact]
        public void TheUntickedAgreementBoxStopsTheWechatLogin()
        {
            using var w = new World(s => s.Refuse("/login"));
            w.Wait(3);
            w.Click("StartUI(Clone)/_btnGouzi");
            Assert.False(On(w, "StartUI(Clone)/_objRight"));
            w.Click("StartUI(Clone)/_btnLogin");
            w.Wait(1);
            Assert.Equal("请阅读并同意隐私政策以及服务条款", w.Host.CurrentTip());
            Assert.DoesNotContain("WechatLogin.LoginWeChat", Device.Calls);

            w.Click("StartUI(Clone)/_btnGouzi");
            Assert.True(On(w, "StartUI(Clone)/_objRight"));
            w.Click("StartUI(Clone)/_btnLogin");
            Assert.Contains("WechatLogin.LoginWeChat", Device.Calls);
        }

        [Fact]
        public void UpdateDownloadsThePackageAndAsksToInstallIt()
        {
            using var w = new World(s => s.Update = 2);
            w.Wait(1);
            Assert.Equal(w.Server.UpdateContent, Txt(w, "UpgradeUI/_txtNotice"));
            Assert.False(On(w, "UpgradeUI/_objProgress"));
            w.Click("UpgradeUI/_btnUpdate");
            for (int i = 0; i < 100 && Device.InstalledApks.Count == 0; i++) { System.Threading.Thread.Sleep(20); w.Wait(0.1f); }
            Assert.True(On(w, "UpgradeUI/_objProgress"));
            Assert.Equal(1f, w.Host.Find("UpgradeUI/_objProgress/bar").GetComponent<Image>().fillAmount);
            var apk = Device.InstalledApks.Single();
            Assert.StartsWith(Path.GetFullPath(w.DataDir), apk);
            Assert.Equal(w.Server.PackageSize, new FileInfo(apk).Length);

            w.Click("UpgradeUI/_btnSkip");
            Assert.Contains(w.Server.Url + "/page/official", Application.OpenedUrls);
        }

        [Fact]
        public void CancelGoesOnToLoginAndAForcedUpdateHasNoCancel()
        {
            using var w = new World(s => s.Update = 2);
            w.Wait(1);
            Assert.False(On(w, "UpgradeUI/_btnExit"));
            Assert.Equal(0, Requests(w, "/conf/check"));
            w.Click("UpgradeUI/_btnCancel");
            w.Wait(3);
            Assert.True(On(w, "MainUI"));
            Assert.False(On(w, "UpgradeUI"));

            w.Server.ForceUpdate = true;
            w.Launch();
            w.Wait(5);
            Assert.True(On(w, "UpgradeUI/_btnExit"));
            Assert.False(On(w, "UpgradeUI/_btnCancel"));
            Assert.False(On(w, "UpgradeUI/_btnClose_Base"));
            Assert.Null(w.Host.Find("MainUI"));
        }

        [Fact]
        public void SignInPaysAndDoublingPaysAgain()
        {
            using var w = World.AtMain();
            w.Click("AgreeUI/_btnClose_Base");
            w.Wait(1);
            Assert.Equal("AUUUUUU", SignStates(w));
            w.Click("SignUI/_btnSign");
            w.Wait(1);
            Assert.Equal("0.1元", Txt(w, "RedEpGetUI/_txtAmount"));
            w.Click("RedEpGetUI/_btnDouble");
            w.Wait(3);
            Assert.False(On(w, "RedEpGetUI") || On(w, "SignUI"));
            Assert.Equal(2000, w.Server.GetUser(UserInfoModel.Instance.UserId).Cash);
            Assert.Equal(2000, UserInfoModel.Instance.UserCash);

            w.Click("MainUI/_uipad/_btnSign");
            w.Wait(1);
            w.Click("SignUI/_btnSign");
            Assert.Equal("今日已签到", w.Host.CurrentTip());
        }

        [Fact]
        public void SevenDaysAreSignedOncePerDayThenTheRowStartsAgain()
        {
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
                Assert.Equal(new string('R', d) + "A" + new string('U', 6 - d), SignStates(w));
                w.Click("SignUI/_btnSign");
                w.Wait(1);
                Assert.Equal(w.Server.SignAmounts[d] / 10000.0 + "元", Txt(w, "RedEpGetUI/_txtAmount"));
                w.Click("RedEpGetUI/_btnClose_Base");
                w.Wait(1);

                // The same day again: all received so far, and the button sends nothing.
                w.Click("MainUI/_uipad/_btnSign");
                w.Wait(1);
                Assert.Equal(new string('R', d + 1) + new string('U', 6 - d), SignStates(w));
                int signs = Requests(w, "/sign");
                w.Click("SignUI/_btnSign");
                w.Wait(1);
                Assert.Equal("今日已签到", w.Host.CurrentTip());
                Assert.Equal(signs, Requests(w, "/sign"));
                w.Click("SignUI/_btnClose_Base");
                w.Wait(1);
                day = day.AddDays(1);
            }
            Assert.Equal(w.Server.SignAmounts.Sum(), w.Server.GetUser(UserInfoModel.Instance.UserId).Cash);
            w.Click("MainUI/_uipad/_btnSign");
            w.Wait(1);
            Assert.Equal("AUUUUUU", SignStates(w));
        }

        [Fact]
        public void TheAgreementOpensItsPagesAndClosingItOpensSignIn()
        {
            using var w = World.AtMain();
            Assert.True(On(w, "AgreeUI"));
            Assert.False(On(w, "SignUI"));
            w.Click("AgreeUI/_btnPrivacy");
            Assert.True(On(w, "ContractUI/_objPanelPrivacy") && !On(w, "ContractUI/_objPanelContract"));
            w.Click("AgreeUI/_btnContract");
            Assert.True(On(w, "ContractUI/_objPanelContract") && !On(w, "ContractUI/_objPanelPrivacy"));
            w.Click("ContractUI/_btnClose_Base");
            w.Click("AgreeUI/_btnClose_Base");
            w.Wait(1);
            Assert.True(PlayerPrefs.HasKey("PopPrivacy"));
            Assert.True(On(w, "SignUI"));
        }

        [Fact]
        public void SignInOpensByItselfOnlyWhenUnsignedAndTheAgreementIsDone()
        {
            using var w = World.AtMain();
            w.Click("AgreeUI/_btnClose_Base");
            // Next start, not signed: no agreement, sign-in opens by itself.
            w.Launch();
            w.Wait(8);
            Assert.False(On(w, "AgreeUI"));
            Assert.True(On(w, "SignUI"));
            w.Click("SignUI/_btnSign");
            w.Wait(1);
            // Signed: neither opens.
            w.Launch();
            w.Wait(8);
            Assert.False(On(w, "AgreeUI") || On(w, "SignUI"));
            // The agreement again (its flag gone) while signed: closing it opens no sign-in.
            PlayerPrefs.DeleteKey("PopPrivacy");
            w.Launch();
            w.Wait(8);
            Assert.True(On(w, "AgreeUI"));
            w.Click("AgreeUI/_btnClose_Base");
            w.Wait(1);
            Assert.False(On(w, "SignUI"));
        }

        [Fact]
        public void SettingsShowTheAccountAndSwitchTheSound()
        {
            using var w = World.AtMain();
            w.Click("MainUI/_uipad/_imgHead");
            w.Wait(1);
            string uid = UserInfoModel.Instance.UserId;
            Assert.Equal("游客" + uid, Txt(w, "SetUI/_txtName"));
            Assert.Equal(uid, Txt(w, "SetUI/_txtShowId"));
            Assert.Equal("0 元", Txt(w, "SetUI/_txtCash"));
            Assert.Equal("1.0.0", Txt(w, "SetUI/_txtVersion"));
            Assert.Contains("click", AudioSource.Played);
            w.Click("SetUI/_rdMusic");
            w.Click("SetUI/_rdSound");
            Assert.False(AudioManager.Instance.IsMusicOn || AudioManager.Instance.IsSoundOn);
            AudioSource.Played.Clear();
            w.Click("SetUI/_btnPrivacy");
            Assert.True(On(w, "ContractUI/_objPanelPrivacy"));
            Assert.DoesNotContain("click", AudioSource.Played);
            w.Click("ContractUI/_btnClose_Base");
            w.Click("SetUI/_btnCash");
            Assert.True(On(w, "CashUI"));
        }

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
            w.Click("SetUI/_rdSound");
            w.Click("SetUI/_btnContract");
            Assert.Contains("click", AudioSource.Played);
        }

        [Fact]
        public void NewcomerBonusAfterTheTutorialPaysOnce()
        {
            using var w = World.AtMain();
            for (int n = 1; n <= 3; n++) w.Click($"MainUI/_teach/_objTeach{n}");
            w.Wait(1);
            Assert.True(On(w, "NewerUI/_objOpen"));
            w.Click("NewerUI/_objOpen/receive");
            w.Wait(1);
            Assert.True(On(w, "NewerUI/_objGet") && !On(w, "NewerUI/_objOpen"));
            Assert.Equal("0.3元", Txt(w, "NewerUI/_txt"));
            Assert.Equal(3000, UserInfoModel.Instance.UserCash);
            Assert.True(w.Server.GetUser(UserInfoModel.Instance.UserId).NewerTaken);

            // The tutorial played again after a restart does not offer it again.
            PlayerPrefs.DeleteKey("IsMainTeach");
            w.Launch();
            w.Wait(8);
            for (int n = 1; n <= 3; n++) w.Click($"MainUI/_teach/_objTeach{n}");
            w.Wait(1);
            Assert.False(On(w, "NewerUI"));
            Assert.Equal(3000, w.Server.GetUser(UserInfoModel.Instance.UserId).Cash);
        }
    }
}
