// The host: does Unity's part and no more. Builds the scene (main camera, Canvas with
// CanvasScaler, EventSystem, ApplicationController, EffectManager), runs the frame loop and carries
// out the typed commands click, type, drag, wait, show, focus, navigate. Tests use the same class.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Host
{
    public class GameHost
    {
        public const string BundleRootKey = "Assets/bundleroot.json";
        public GameObject Canvas { get; private set; }
        /// <summary>Where the game's tips, ad steps, sounds and what it asks of the device (URLs, installs, shares)
        /// are printed as they appear (the command line sets it).</summary>
        public Action<string> TipOutput;
        string _lastTip;
        bool _tipGrowing;
        int _ads, _sounds, _urls, _installs, _shares;
        bool _held;

        /// <summary>Points the stand-ins at the assets, the data folder and the server, and builds the scene.</summary>
        public static GameHost Start(string assetsDir, string dataDir, string serverUrl)
        {
            Engine.Reset();
            AssetSource.AssetFolder = assetsDir;
            PlayerPrefs.DataFolder = dataDir;
            if (serverUrl != null)
            {
                NetConstant.Server = serverUrl;
                Stubs.Device.WechatHeadUrl = serverUrl + "/img/head.png";
            }
            var host = new GameHost();
            host.Build();
            return host;
        }

        void Build()
        {
            var cam = new GameObject("Main Camera") { tag = "MainCamera" };
            cam.AddComponent<Camera>();
            new GameObject("EventSystem").AddComponent<EventSystem>();

            Canvas = new GameObject("Canvas");
            var canvas = Canvas.AddComponent<Canvas>();
            var scaler = Canvas.AddComponent<CanvasScaler>();
            scaler.referenceResolution = new Vector2(720, 1280);
            var rt = (RectTransform)Canvas.transform;
            rt.sizeDelta = new Vector2(Screen.width, Screen.height);

            var effects = UnityEngine.Object.Instantiate(PrefabLoader.Build("EffectManager", LitJson.JsonMapper.ToObject("{\"type\":\"EffectManager\"}")), Canvas.transform);
            effects.name = "EffectManager";

            var app = new GameObject("ApplicationController");
            app.SetActive(false);
            var ac = app.AddComponent<ApplicationController>();
            ac.MainCanvas = canvas;
            typeof(ApplicationController).GetField("_mainCanvasTra", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(ac, rt);
            ac.BundleRootJsonConfig = new AssetReference(BundleRootKey);
            ac.isDebugLog = Environment.GetEnvironmentVariable("GAME_DEBUG_LOG") == "1";
            app.SetActive(true);
        }

        /// <summary>One frame; first lets web requests in flight answer (up to a few real seconds). An answer
        /// still out after that is held back (the server's Delay knob): game time runs on without waiting until none is out.</summary>
        public void Frame()
        {
            var sw = Stopwatch.StartNew();
            while (!_held && UnityWebRequest.InFlight > 0 && sw.ElapsedMilliseconds < 3000) Thread.Sleep(1);
            _held = UnityWebRequest.InFlight > 0;
            Engine.Frame();
            if (TipOutput == null) return;
            // A tip is printed when it appears: a new text, or the same one growing in again (shown anew).
            var shown = ShownTip();
            var tip = TipText(shown);
            bool growing = shown != null && shown.transform.localScale.x < 1;
            if (tip != null && (tip != _lastTip || growing && !_tipGrowing)) TipOutput("tip: " + tip);
            _lastTip = tip;
            _tipGrowing = growing;
            lock (Stubs.AdStandIn.Log) for (; _ads < Stubs.AdStandIn.Log.Count; _ads++) TipOutput("ad: " + Stubs.AdStandIn.Log[_ads]);
            lock (AudioSource.Played) for (; _sounds < AudioSource.Played.Count; _sounds++) TipOutput("sound: " + AudioSource.Played[_sounds]);
            lock (Application.OpenedUrls) for (; _urls < Application.OpenedUrls.Count; _urls++) TipOutput("url: " + Application.OpenedUrls[_urls]);
            for (; _installs < Stubs.Device.InstalledApks.Count; _installs++) TipOutput("install: " + Stubs.Device.InstalledApks[_installs]);
            for (; _shares < Stubs.Device.Shares.Count; _shares++) TipOutput("share: " + Stubs.Device.Shares[_shares]);
        }

        /// <summary>The text of the tip on screen, or null.</summary>
        public string CurrentTip()
        {
            return TipText(ShownTip());
        }

        Tips ShownTip()
        {
            return Canvas.GetComponentsInChildren<Tips>().FirstOrDefault();
        }

        static string TipText(Tips tip)
        {
            return tip == null ? null : tip.GetComponentInChildren<Text>().text;
        }

        public void Wait(float seconds)
        {
            int n = Mathf.Max(1, Mathf.RoundToInt(seconds / Time.deltaTime));
            for (int i = 0; i < n; i++) Frame();
        }

        /// <summary>The object at a path from the canvas down: names split by '/', "#N" for the N-th child.</summary>
        public GameObject Find(string path)
        {
            var t = Canvas.transform.Find(path.Trim('/'));
            return t == null ? null : t.gameObject;
        }

        /// <summary>The active object at a path, which a pointer can reach.</summary>
        GameObject Touchable(string path)
        {
            var go = Find(path) ?? throw new ArgumentException("no object at " + path);
            if (!go.activeInHierarchy) throw new InvalidOperationException(path + " is not active");
            return go;
        }

        public GameObject Click(string path)
        {
            return UnityEngine.EventSystems.Pointer.Click(Touchable(path));
        }

        /// <summary>A touch drag from the object's centre by (dx, dy) screen pixels.</summary>
        public void Drag(string path, float dx, float dy)
        {
            UnityEngine.EventSystems.Pointer.Drag(Touchable(path), new Vector2(dx, dy));
        }

        public void Type(string path, string text)
        {
            var input = (Find(path) ?? throw new ArgumentException("no object at " + path)).GetComponent<InputField>()
                        ?? throw new ArgumentException(path + " has no InputField");
            input.text = text;
        }

        public void Focus(bool focus) => Engine.Broadcast("OnApplicationFocus", focus);

        public void Navigate(string url) =>
            (UniWebView.Current ?? throw new InvalidOperationException("no web page is open")).Navigate(url);

        /// <summary>The active objects under the canvas, indented, with what each shows.</summary>
        public string Show()
        {
            var sb = new StringBuilder();
            foreach (Transform t in Canvas.transform) Show(t, 0, sb);
            return sb.ToString();
        }

        static void Show(Transform t, int depth, StringBuilder sb)
        {
            if (!t.gameObject.activeSelf) return;
            sb.Append(' ', depth * 2).Append(t.name);
            if (t.localScale != Vector3.one) sb.Append($" (scale {t.localScale.x:0.##},{t.localScale.y:0.##})");
            foreach (var c in t.GetComponents<Component>())
                switch (c)
                {
                    case Text x when !string.IsNullOrEmpty(x.text): sb.Append(" \"").Append(x.text.Replace("\n", "\\n")).Append('"'); break;
                    case Image x when x.sprite != null || x.type == Image.Type.Filled:
                        sb.Append(" [").Append(x.sprite?.name).Append(x.type == Image.Type.Filled ? $" fill {x.fillAmount:0.##}" : "").Append(']'); break;
                    case Slider x: sb.Append($" (slider {x.value:0.##})"); break;
                    case InputField x: sb.Append($" (input \"{x.text}\")"); break;
                    case RadioButton x: sb.Append(x.isTrue ? " (on)" : " (off)"); break;
                    case UniWebView x when x.Url != null: sb.Append($" (page {x.Url})"); break;
                }
            sb.Append('\n');
            foreach (Transform c in t) Show(c, depth + 1, sb);
        }

        /// <summary>Carries out one typed command; returns what it prints, or null to quit.</summary>
        public string Run(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return "";
            var parts = line.Split(' ', 2);
            string arg = parts.Length > 1 ? parts[1].Trim() : "";
            switch (parts[0])
            {
                case "click": bool hit = Click(arg) != null; Frame(); return hit ? "" : "nothing took the click";
                case "type": var p = arg.Split(' ', 2); Type(p[0], p.Length > 1 ? p[1] : ""); Frame(); return "";
                case "drag":
                    var d = arg.Split(' ');
                    Drag(d[0], float.Parse(d[1], System.Globalization.CultureInfo.InvariantCulture), float.Parse(d[2], System.Globalization.CultureInfo.InvariantCulture));
                    Frame(); return "";
                case "wait": Wait(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture)); return "";
                case "show": return Show();
                case "focus": Focus(arg == "1"); Frame(); return "";
                case "navigate": Navigate(arg); Frame(); return "";
                case "ad": Stubs.AdStandIn.NextView = Enum.Parse<Stubs.AdOutcome>(arg, true); return "";
                case "quit": return null;
                default: return "commands: click PATH | type PATH TEXT | drag PATH DX DY | wait SECONDS | show | focus 0|1 | navigate URL | ad skip|fail|complete | quit";
            }
        }
    }
}
