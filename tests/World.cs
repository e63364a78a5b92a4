// Test helper: the stand-in server in-process on a free loopback port and the host's scene,
// with PlayerPrefs in a fresh temp folder. Tests share the engine, so they run one at a time.
using System;
using System.IO;
using System.Linq;
using GameServerStandIn;
using Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public sealed class World : IDisposable
    {
        public static readonly string Root = FindRoot();
        public readonly GameServer Server;
        public readonly string DataDir = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));
        public GameHost Host { get; private set; }

        public World(Action<GameServer> setup = null)
        {
            Server = new GameServer { AssetsDir = Path.Combine(Root, "Assets") };
            setup?.Invoke(Server);
            Server.Start();
            Launch();
        }

        /// <summary>Starts the game (again), as a player opening the app.</summary>
        public GameHost Launch()
        {
            // A new process would start these statics afresh.
            ApplicationController.IsOpenSplash = false;
            CashUI.IsInWeb = false;
            PhoneUI.IsInWeb = false;
            OnlineRewardPnl.LstOnlineInfo.Clear();
            StagePnl.RewardStartStamp = 0;
            return Host = GameHost.Start(Path.Combine(Root, "Assets"), DataDir, Server.Url);
        }

        public string Show() => Host.Show();
        public void Wait(float seconds) => Host.Wait(seconds);
        public void Click(string path) { Host.Click(path); Host.Frame(); }
        public string Text(string path) => Host.Find(path).GetComponent<UnityEngine.UI.Text>().text;
        public bool On(string path) => Host.Find(path)?.activeInHierarchy == true;
        public int Requests(string path) => Server.RequestLog.Count(r => r.StartsWith(path + " "));

        /// <summary>Launches and waits until MainUI is open.</summary>
        public static World AtMain(Action<GameServer> setup = null)
        {
            var w = new World(setup);
            for (int i = 0; i < 20 && w.Host.Find("MainUI") == null; i++) w.Wait(0.5f);
            Assert.NotNull(w.Host.Find("MainUI"));
            w.Wait(1);
            return w;
        }

        /// <summary>Launches to MainUI with the "stage" config replaced by json, served as a config update from a temp folder removed once it is in.</summary>
        public static World WithStage(string json)
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            try
            {
                File.WriteAllText(Path.Combine(dir, "stage.json"), json);
                return AtMain(s => { s.ConfVersion = "5"; s.AssetsDir = dir; s.ConfigNames = new() { "stage" }; });
            }
            finally { Directory.Delete(dir, true); }
        }

        static string FindRoot()
        {
            var d = new DirectoryInfo(AppContext.BaseDirectory);
            while (d != null && !File.Exists(Path.Combine(d.FullName, "Game.slnx"))) d = d.Parent;
            return d?.FullName ?? throw new InvalidOperationException("repo root not found");
        }

        public void Dispose()
        {
            UnityEngine.Engine.Reset();
            Server.Stop();
            try { Directory.Delete(DataDir, true); } catch (IOException) { }
        }
    }
}
