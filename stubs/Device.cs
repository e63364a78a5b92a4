// Stand-in for the Android device behind AndroidJavaClass/AndroidJavaObject: the Java classes the
// game names (com.unity3d.player.UnityPlayer, com.calrenex.qxc.MainTools, .wx.WechatLogin,
// .qq.QQLogin, .AdManager), and the knobs and records shared by every ad stand-in (ByteDance.Union,
// Wind.Advertisements and the native ad calls). Calls that answer do so as a device does: later
// (Engine.Schedule), by SendMessage to the GameObject and method the game listens on.
// Written from the game's call sites; unknown calls are logged and return defaults.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using UnityEngine;

namespace Stubs
{
    /// <summary>How the next ad view ends.</summary>
    public enum AdOutcome { Complete, Skip, Fail }

    /// <summary>Knobs and records shared by the ad stand-ins.</summary>
    public static class AdStandIn
    {
        /// <summary>Outcome of the next rewarded/full view on any network; back to Complete after each use.</summary>
        public static AdOutcome NextView = AdOutcome.Complete;
        /// <summary>While set, every ad load answers with an error.</summary>
        public static bool FailLoads;
        public static float LoadSeconds = 0.2f, ViewSeconds = 1f, SplashSeconds = 1f;
        public static int ViewsShown, ViewsCompleted, BannersShown, BannersClosed, SplashesShown, FullScreenShown;
        public static bool BannerOpen;
        /// <summary>What the ad stand-ins did, one entry a step ("csj load", "gdt view Skip", "banner closed"…).</summary>
        public static readonly List<string> Log = new List<string>();

        static AdStandIn() { Engine.Resetting += Reset; }

        /// <summary>Starts a view on a network: takes the knob's outcome and resets it.</summary>
        public static AdOutcome TakeView(string network)
        {
            var o = NextView;
            NextView = AdOutcome.Complete;
            ViewsShown++;
            if (o == AdOutcome.Complete) ViewsCompleted++;
            Record(network + " view " + o);
            return o;
        }

        public static void Record(string what) { lock (Log) Log.Add(what); }

        public static void Reset()
        {
            NextView = AdOutcome.Complete; FailLoads = false;
            LoadSeconds = 0.2f; ViewSeconds = 1f; SplashSeconds = 1f;
            ViewsShown = ViewsCompleted = BannersShown = BannersClosed = SplashesShown = FullScreenShown = 0;
            BannerOpen = false;
            lock (Log) Log.Clear();
        }
    }

    /// <summary>The stand-in phone: its settings, the record of Java calls, and the Java class registry.</summary>
    public static class Device
    {
        /// <summary>Channel name MainTools.GetChannelName answers.</summary>
        public static string Channel = "Q1002";
        /// <summary>Head image URL of the stand-in WeChat account.</summary>
        public static string WechatHeadUrl = "http://127.0.0.1/standin/head.png";
        /// <summary>Package names of partner apps installed on the phone (none by default).</summary>
        public static readonly List<string> InstalledApps = new List<string>();
        /// <summary>Every Java call, as "ShortClass.method" (e.g. "MainTools.GetChannelName").</summary>
        public static readonly List<string> Calls = new List<string>();
        /// <summary>Every answer sent to the game, as "GameObject.method(payload)".</summary>
        public static readonly List<string> Sent = new List<string>();
        /// <summary>Analytics events (StartLevel, FinishLevel, FailLevel, BuyProp, onEventObject) as "method:arg".</summary>
        public static readonly List<string> Events = new List<string>();
        /// <summary>APK paths handed to the installer.</summary>
        public static readonly List<string> InstalledApks = new List<string>();
        /// <summary>Share calls (any Java method whose name contains "Share"), as "ShortClass.method".</summary>
        public static readonly List<string> Shares = new List<string>();

        static readonly Dictionary<string, JavaStandIn> Statics = new Dictionary<string, JavaStandIn>();

        static Device() { Engine.Resetting += Reset; }

        public static string Serial => SystemInfo.deviceUniqueIdentifier;

        /// <summary>The WeChat login answer: JSON with openid, unionid, nickname and headimgurl, built from the serial.</summary>
        public static string WechatAccountJson()
        {
            string s = Serial ?? "";
            var d = new Dictionary<string, string>
            {
                ["openid"] = "wx_" + s,
                ["unionid"] = "wxu_" + s,
                ["nickname"] = "微信用户" + (s.Length > 4 ? s.Substring(s.Length - 4) : s),
                ["headimgurl"] = WechatHeadUrl,
            };
            return JsonSerializer.Serialize(d, new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
        }

        /// <summary>UnitySendMessage: reaches the named GameObject's method (private ones too) now.</summary>
        public static void SendTo(string gameObject, string method, string payload)
        {
            lock (Sent) Sent.Add($"{gameObject}.{method}({payload})");
            var go = GameObject.Find(gameObject);
            if (go == null) { Debug.Log($"[Android] no GameObject '{gameObject}' for {method}"); return; }
            go.SendMessage(method, payload, SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>Answers later, as the device's UI thread does.</summary>
        public static void Answer(float delay, string gameObject, string method, string payload) =>
            Engine.Schedule(delay, () => SendTo(gameObject, method, payload));

        public static void Reset()
        {
            Channel = "Q1002"; WechatHeadUrl = "http://127.0.0.1/standin/head.png";
            InstalledApps.Clear(); Events.Clear(); InstalledApks.Clear(); Shares.Clear();
            lock (Calls) Calls.Clear();
            lock (Sent) Sent.Clear();
            lock (Statics) Statics.Clear();
        }

        internal static string Short(string className) => className == null ? "?" : className.Substring(className.LastIndexOf('.') + 1);

        /// <summary>The static side of a Java class (one per class name).</summary>
        internal static JavaStandIn StaticSide(string className)
        {
            lock (Statics)
            {
                if (!Statics.TryGetValue(className ?? "", out var s))
                {
                    switch (className)
                    {
                        case "com.unity3d.player.UnityPlayer": s = new JavaUnityPlayer(); break;
                        case "com.calrenex.qxc.MainTools": s = new JavaMainTools(); break;
                        case "com.calrenex.qxc.wx.WechatLogin": s = new JavaWechatLogin(); break;
                        case "com.calrenex.qxc.qq.QQLogin": s = new JavaQQLogin(); break;
                        case "com.calrenex.qxc.AdManager": s = new JavaAdManagerClass(); break;
                        default: s = new JavaStandIn(); break;
                    }
                    s.ClassName = className;
                    Statics[className ?? ""] = s;
                }
                return s;
            }
        }

        /// <summary>A new Java object (constructor call); unknown classes get a blank object.</summary>
        internal static JavaStandIn NewObject(string className, object[] args) => new JavaStandIn { ClassName = className };

        internal static object Invoke(JavaStandIn target, string method, object[] args)
        {
            string name = Short(target.ClassName) + "." + method;
            lock (Calls) Calls.Add(name);
            object r = target.Invoke(method, args ?? new object[0]);
            if (r == JavaStandIn.Unhandled && method != null && method.IndexOf("Share", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                Shares.Add(name);
                return null;
            }
            if (r == JavaStandIn.Unhandled) { Debug.Log("[Android] unknown call " + name); return null; }
            return r;
        }
    }

    /// <summary>One Java class or object on the stand-in device: methods by name, fields in a table.</summary>
    public class JavaStandIn
    {
        internal static readonly object Unhandled = new object();
        public string ClassName { get; internal set; }
        public readonly Dictionary<string, object> Fields = new Dictionary<string, object>();
        /// <summary>Returns the call's result, or Unhandled for a method the stand-in does not know.</summary>
        public virtual object Invoke(string method, object[] args) => Unhandled;
        protected static string Arg(object[] a, int i) => a.Length > i ? a[i]?.ToString() : null;
    }

    sealed class JavaUnityPlayer : JavaStandIn
    {
        public JavaUnityPlayer()
        {
            Fields["currentActivity"] = new AndroidJavaObject("com.unity3d.player.UnityPlayerActivity");
        }
    }

    sealed class JavaMainTools : JavaStandIn
    {
        public override object Invoke(string m, object[] a)
        {
            switch (m)
            {
                case "GetChannelName": return Device.Channel;
                case "InitQQWx": return true;
                // No partner app is installed. The game's IsWechatInstalled ignores this answer and
                // returns true, and nothing gates WechatLogin on it, so the login still runs.
                case "IsWechatInstalled": return Device.InstalledApps.Contains("com.tencent.mm");
                case "IsQQInstalled": return Device.InstalledApps.Contains("com.tencent.mobileqq");
                case "CheckAppInstalled": return Device.InstalledApps.Contains(Arg(a, 0));
                case "StartLevel": case "FinishLevel": case "FailLevel": case "BuyProp": case "onEventObject":
                    Device.Events.Add(m + ":" + Arg(a, 0));
                    return null;
                case "InstallApk": Device.InstalledApks.Add(Arg(a, 0)); return null;
                case "GotoBX": return null;
                case "BindBx":
                    // The partner app answers with its user id only when it is installed.
                    if (Device.InstalledApps.Contains("com.coinstation.bixiang"))
                        Device.Answer(AdStandIn.LoadSeconds, "ThirdPartySdkManager", "ReceiveBxUid", "bx_" + Device.Serial);
                    return null;
            }
            return Unhandled;
        }
    }

    sealed class JavaWechatLogin : JavaStandIn
    {
        public override object Invoke(string m, object[] a)
        {
            if (m != "LoginWeChat") return Unhandled;
            Device.Answer(AdStandIn.LoadSeconds, "ThirdPartySdkManager", "WechatLoginCallback", Device.WechatAccountJson());
            return null;
        }
    }

    sealed class JavaQQLogin : JavaStandIn
    {
        public override object Invoke(string m, object[] a)
        {
            if (m != "LoginQQ") return Unhandled;
            // QQ is not installed: the login ends without an account (empty answer).
            Device.Answer(AdStandIn.LoadSeconds, "ThirdPartySdkManager", "QQLoginCallback",
                Device.InstalledApps.Contains("com.tencent.mobileqq") ? "qq_" + Device.Serial : "");
            return null;
        }
    }

    /// <summary>com.calrenex.qxc.AdManager's static side: GetInstance(receiverName) gives the one instance.</summary>
    sealed class JavaAdManagerClass : JavaStandIn
    {
        AndroidJavaObject _instance;
        public override object Invoke(string m, object[] a)
        {
            if (m != "GetInstance") return Unhandled;
            if (_instance == null) _instance = new AndroidJavaObject(ClassName, new JavaAdManager { ClassName = ClassName });
            ((JavaAdManager)_instance.Target).Receiver = Arg(a, 0) ?? "AdManager";
            return _instance;
        }
    }

    /// <summary>The native ad manager: CSJ splash/banner/full-screen, GDT and KS rewarded video.</summary>
    sealed class JavaAdManager : JavaStandIn
    {
        public string Receiver = "AdManager";
        bool _gdtLoaded, _ksLoaded, _fsLoaded;

        void Send(float delay, string method, string payload) => Device.Answer(delay, Receiver, method, payload);

        public override object Invoke(string m, object[] a)
        {
            float load = AdStandIn.LoadSeconds, view = AdStandIn.ViewSeconds;
            switch (m)
            {
                case "SetBannerRect": AdStandIn.Record($"banner rect {a[0]},{a[1]},{a[2]},{a[3]}"); return null;
                case "InitTTAdSdk": case "InitGDTAd": case "InitKSSDK":
                case "SetExpRect":
                    return null;
                case "loadSplashAd": // codes: 0 load error, 1 loaded, 2 closed
                    if (AdStandIn.FailLoads) { AdStandIn.Record("splash load error"); Send(load, "ReceiveSplashMsg", "0"); return null; }
                    AdStandIn.SplashesShown++;
                    AdStandIn.Record("splash shown");
                    Send(load, "ReceiveSplashMsg", "1");
                    Send(load + AdStandIn.SplashSeconds, "ReceiveSplashMsg", "2");
                    return null;
                case "loadBannerAd": case "ShowBanner":
                    if (AdStandIn.FailLoads) { AdStandIn.Record("banner load error"); return null; }
                    AdStandIn.BannersShown++; AdStandIn.BannerOpen = true;
                    AdStandIn.Record("banner shown");
                    return null;
                case "CloseBanner":
                    if (AdStandIn.BannerOpen) { AdStandIn.BannersClosed++; AdStandIn.BannerOpen = false; AdStandIn.Record("banner closed"); }
                    return null;
                case "RequestGDTVideo": // codes: 1 loaded, 2 load error, 3 reward, 4 video error, 5 closed
                    AdStandIn.Record("gdt load");
                    _gdtLoaded = !AdStandIn.FailLoads;
                    Send(load, "ReceiveGDTMsg", _gdtLoaded ? "1" : "2");
                    return null;
                case "ShowGDTVideo":
                {
                    if (!_gdtLoaded) { Send(0, "ReceiveGDTMsg", "4"); return null; }
                    _gdtLoaded = false;
                    var o = AdStandIn.TakeView("gdt");
                    if (o == AdOutcome.Complete) Send(view, "ReceiveGDTMsg", "3");
                    if (o == AdOutcome.Fail) Send(0, "ReceiveGDTMsg", "4");
                    Send(o == AdOutcome.Fail ? 0 : view, "ReceiveGDTMsg", "5");
                    return null;
                }
                case "RequestKSVideo":
                    AdStandIn.Record("ks load");
                    _ksLoaded = !AdStandIn.FailLoads;
                    if (_ksLoaded) Send(load, "onRewardedVideoLoadSuccessEvent_KS", Arg(a, 0) ?? "");
                    else Send(load, "onRewardedVideoFailedEvent_KS", "stand-in load error");
                    return null;
                case "ShowKSVideo": // closed with "0" after a full view, anything else otherwise
                {
                    if (!_ksLoaded) return false;
                    _ksLoaded = false;
                    var o = AdStandIn.TakeView("ks");
                    Send(o == AdOutcome.Fail ? 0 : view, "onRewardedVideoClosedEvent_KS", o == AdOutcome.Complete ? "0" : o == AdOutcome.Skip ? "1" : "-1");
                    return true;
                }
                case "LoadFullScreenVideo_CSJ":
                    AdStandIn.Record("fullscreen load");
                    _fsLoaded = !AdStandIn.FailLoads;
                    Send(load, _fsLoaded ? "FullScreenAdLoad" : "FullScreenLoadFailed", _fsLoaded ? "" : "stand-in load error");
                    return null;
                case "ShowFullScreeVideo_CSJ":
                    if (!_fsLoaded) return false;
                    _fsLoaded = false;
                    AdStandIn.FullScreenShown++;
                    AdStandIn.Record("fullscreen shown");
                    Send(view, "FullScreenAdClose", "");
                    return true;
            }
            return Unhandled;
        }
    }
}
