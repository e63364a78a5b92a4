// Launch and start-screen login, through the host's scene and the server in-process.
using System.Linq;
using Managers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test builds its own World inside a using block, so the engine, the in-process server
    /// and the PlayerPrefs folder are torn down before the next test starts.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void LaunchLoadsTheFiveListsAndFillsTheProgressBar()
        {
            // The user info is refused, so the start screen stays up to be read.
            using var w = new World(s => s.Refuse("/user/info", "维护中"));
            Assert.Equal("1.0.0", w.Host.Find("StartUI(Clone)/_txt").GetComponent<Text>().text);
            var assets = AssetManager.Instance;
            var bar = w.Host.Find("StartUI(Clone)/_imgProgress").GetComponent<Image>();
            var fills = new System.Collections.Generic.List<float>();
            var listLoaded = assets.ResourcesInitCompleted;
            // The original callback runs first, so each recorded value is the fill the game set
            // after that list finished loading.
            assets.ResourcesInitCompleted = () => { listLoaded(); fills.Add(bar.fillAmount); };
            w.Wait(3);
            // Rounding to three places lets float sums such as 0.6000001 match the expected steps.
            Assert.Equal(new[] { 0.2f, 0.4f, 0.6f, 0.8f, 1f }, fills.Select(f => System.MathF.Round(f, 3)));   // a fifth a list
            Assert.Equal(1f, bar.fillAmount, 3);
            Assert.NotNull(assets.GetUiBundleByPath("MainUI"));
            Assert.NotNull(assets.GetCommonJsonByPath("stage"));
            Assert.NotNull(assets.GetFishByName("hong"));
            Assert.NotNull(assets.GetAudioByPath("click"));
            Assert.Equal("Q1002", PlayerPrefs.GetString("Channels"));
            Assert.Null(w.Host.Find("MainUI"));
            // A first start (no "firststart" key) turns music and sound on, whatever was saved.
            PlayerPrefs.SetInt("MusicOn", 0);
            PlayerPrefs.SetInt("SoundOn", 0);
            PlayerPrefs.DeleteKey("firststart");
            // Launch reuses the same data folder, so the cleared "firststart" key and the zeroed
            // settings are what this start reads.
            w.Launch();
            Assert.True(AudioManager.Instance.IsMusicOn && AudioManager.Instance.IsSoundOn);
        }

        [Fact]
        public void WithoutNetworkTheTipRepeatsEveryTwoSeconds()
        {
            // Reachability is static and shared by every test, so the finally block restores it
            // even when an assertion fails.
            ApplicationNetwork.Reachability = NetworkReachability.NotReachable;
            try
            {
                using var w = new World();
                // 2.1 s is just past the first two-second interval, so the first tip is showing.
                w.Wait(2.1f);
                Assert.Equal("应用需要联网，请检查您的网络环境", w.Host.CurrentTip());
                // One tip lives 2.65 s; it is still up at 6.5 s only because it was raised again.
                w.Wait(4.4f);
                Assert.Equal("应用需要联网，请检查您的网络环境", w.Host.CurrentTip());
            }
            finally { ApplicationNetwork.Reachability = NetworkReachability.ReachableViaLocalAreaNetwork; }
        }

        [Fact]
        public void LoginOpensMainUiAndTheNextLaunchKeepsTheUid()
        {
            using var w = World.AtMain();
            Assert.Null(w.Host.Find("StartUI(Clone)"));
            // activeSelf counts the children switched on themselves, whether or not their parent
            // is active.
            Assert.Equal(36, w.Host.Find("MainUI/_traParent").transform.Cast<Transform>().Count(t => t.gameObject.activeSelf));
            string uid = UserInfoModel.Instance.UserId;
            // Login registered exactly one user on the server, and its Uid is the one the client
            // now holds.
            Assert.Equal(uid, w.Server.Users.Single().Uid);

            // The second launch keeps the data folder, so the saved uid goes out with /login and
            // no second user is created.
            w.Launch();
            w.Wait(8);
            Assert.NotNull(w.Host.Find("MainUI"));
            Assert.Single(w.Server.Users);
            Assert.Contains(w.Server.RequestLog, r => r.StartsWith("/login") && r.Contains("uid=" + uid));
        }

        [Fact]
        public void AnotherConfigVersionSwapsTheDownloadedConfigsIn()
        {
            var stage = LitJson.JsonMapper.ToObject(System.IO.File.ReadAllText(System.IO.Path.Combine(World.Root, "Assets/Config/stage.json")));
            // The first entry of the shipped stage list is changed and served alone as a
            // one-element array.
            stage[0]["num"] = 7;
            using (var w = World.WithStage("[" + stage[0].ToJson() + "]"))
            {
                var swapped = AssetManager.Instance.GetCommonJsonByPath("stage");
                // A count of 1 shows the downloaded list replaced the loaded one instead of being
                // merged into it.
                Assert.Equal(1, swapped.Count);
                Assert.Equal(7, (int)swapped[0]["num"]);
            }
            // A listed config the server lacks (404) keeps the loaded one, and login goes on.
            using (var w = World.AtMain(s => { s.ConfVersion = "5"; s.ConfigNames = new() { "stage", "nosuch" }; }))
                Assert.True(AssetManager.Instance.GetCommonJsonByPath("stage").Count > 1);
        }
    }
}
