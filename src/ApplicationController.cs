/*
 * Bootstraps the app from Awake. It caches canvas size and reference resolution into statics,
 * records the channel and a first-launch marker in PlayerPrefs, then initializes ads, analytics
 * and the start screen, and polls for a network connection. The start screen's progress bar
 * advances each time AssetManager reports a finished resource list, and completes after five
 * reports. When focus is lost, a splash ad is requested unless a web page, ad or fullscreen video
 * is showing or there is no user id; when focus returns after more than 10 timestamp units away,
 * AppFocusEvent fires.
 */
using Managers;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using UnityEngine.UI;
using static UnityEngine.UI.CanvasScaler;

/// <summary>
/// 游戏初始化
/// </summary>
public class ApplicationController : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake with no duplicate check, so a later instance replaces an earlier one.
    /// </summary>
    public static ApplicationController Instance;

    //app渠道
    public static Channel channel;
    public Canvas MainCanvas;
    /// <summary>
    /// Must be assigned in the inspector, because Awake reads its rect size before anything else
    /// runs.
    /// </summary>
    [SerializeField]
    private RectTransform _mainCanvasTra;
    private CanvasScaler _canvasScaler;
    public static Channel ChannelNum = Channel.Other;
    public static float MainCanvasHeight;
    public static float MainCanvasWidth;
    public static float DesignHeight;
    public static float DesignWidth;
    public static float CanvasScaleX;
    public static float CanvasScaleY;

    public bool isDebugLog;

    //资源配表
    public AssetReference BundleRootJsonConfig;

    //打点间隔
    private const int MAX_t = 180;
    /// <summary>
    /// Accumulates deltaTime and wraps back to 0 once it reaches MAX_t.
    /// </summary>
    private float _t;
    /// <summary>
    /// Advances only while IsStartHeart is true, and resets each time it reaches _heartInterval.
    /// </summary>
    private float _heartT;

    //是否开启打点
    public bool IsStartHeart = false;
    //进入时间戳
    public static long timestamp;

    /// <summary>
    /// Decremented once per ResLoadCompleted call; it starts at 5 to match the 1f/5 progress step.
    /// </summary>
    private int _resCount = 5;

    private StartUI _startUI;

    public static bool IsOpenSplash = false;

    private float _heartInterval = 20;
    /// <summary>
    /// Filled with Dictionary.Add in Init, so Init must run only once per component or the
    /// duplicate keys throw.
    /// </summary>
    private Dictionary<string, string> paramHeart = new Dictionary<string, string>();

    void Awake()
    {
        Application.targetFrameRate = 60;

        Instance = this;
        _canvasScaler = MainCanvas.GetComponent<CanvasScaler>();
        MainCanvasHeight = _mainCanvasTra.rect.height;
        MainCanvasWidth = _mainCanvasTra.rect.width;
        DesignWidth = _canvasScaler.referenceResolution.x;
        DesignHeight = _canvasScaler.referenceResolution.y;
        // Example: a canvas 1080 high with a reference height of 1920 gives CanvasScaleX = 0.5625.
        CanvasScaleX = MainCanvasHeight / DesignHeight;
        CanvasScaleY = MainCanvasWidth / DesignWidth;
        // Only written when the key is missing, so the channel recorded on first launch is kept on
        // later launches.
        if (!PlayerPrefs.HasKey("Channels"))
        {
            PlayerPrefs.SetString("Channels", ChannelUtils.GetChannel());
        }

        ApplicationController.channel = PlayDataManager.Channel;
        // Only the key's presence is checked, so FirstStartUP runs once until the prefs are
        // cleared.
        if (!PlayerPrefs.HasKey("firststart"))
        {
            PlayerPrefs.SetInt("firststart", 0);
            FirstStartUP();
        }
        // -1 is Unity's SleepTimeout.NeverSleep, which keeps the screen on.
        Screen.sleepTimeout = -1;
        Init();
        // Reserves room for 200 tweeners and 150 sequences.
        DG.Tweening.DOTween.SetTweensCapacity(200, 150);

        // Set after Init, so logging done during Init is not filtered by isDebugLog.
        Debug.unityLogger.logEnabled = isDebugLog;
    }

    private void Init()
    {
        AdManager.Instance.Init();
        AdManager.Instance.SetAdRect(0, 0, Screen.width, Screen.height);
        // Takes the user id known at startup; UpdateUserId replaces it later.
        paramHeart.Add("uid", UserInfoModel.Instance.UserId);
        paramHeart.Add("device", ChannelUtils.GetPlatformString());
        paramHeart.Add("version", ConstantUtils.Version);
        ThirdPartySdkManager.Instance.InitUmeng();
        // The start screen opens before the network check, so it appears even when the device is
        // offline.
        OpenStartUI();

        StartCoroutine(CheckNet());
    }

    private IEnumerator CheckNet()
    {
        // While disconnected, waits 2 seconds and then shows the tip before checking again; the
        // coroutine ends at the first check that finds a connection.
        while (!Utils.NetworkUtils.IsNetworkConnecting())
        {
            yield return WaitforUtils.WaitForSeconds(2);
            TipsManager.Instance.OpenTips("应用需要联网，请检查您的网络环境");
        }
    }
    private void FirstStartUP()
    {
        AudioInit();
    }
    //音效开启
    private void AudioInit()
    {
        AudioManager.Instance.IsMusicOn = true;
        AudioManager.Instance.IsSoundOn = true;
    }
    public void UpdateUserId( string uid,int interval)
    {
        paramHeart["uid"] = uid;
        // Intervals above 5 are kept: 30 stays 30, while 5 or 3 fall back to 20.
        _heartInterval = interval>5?interval:20;
    }

    public void Update()
    {
        _t += Time.deltaTime;
        if (_t >= MAX_t) _t = 0;
        if (IsStartHeart)
        {
            _heartT += Time.deltaTime;
            if (_heartT >=_heartInterval)
            {
                _heartT = 0;
            }
        }
    }
    public void HeartCallback(UnityWebRequest uwr)
    {
    }

    void OpenStartUI()
    {
        var startGo = Resources.Load<GameObject>("StartUI");
        var go = Instantiate(startGo, MainCanvas.transform);
        _startUI = go.GetComponent<StartUI>();
        // The callback is set with plain assignment, so it replaces any handler assigned earlier.
        AssetManager.Instance.Init();
        // ResLoadCompleted is expected to be called once per _resCount. Each call adds a fifth of
        // the progress bar, so the five lists fill it to 1.
        AssetManager.Instance.ResourcesInitCompleted = ResLoadCompleted;
        UIGF.UIManager.Instance.Init();
    }

    private void ResLoadCompleted()
    {

        _resCount--;
        _startUI.AddLoadingProgress(1f / 5);
        // The fifth call brings the bar to 1 and calls LoadComplete; any further call adds another
        // fifth and calls LoadComplete again.
        if (_resCount <= 0)
        {
            _startUI.LoadComplete();
        }
    }
    //应用切出
    public delegate void AppFocusOnDel();
    /// <summary>
    /// Static, so subscribers stay attached until they remove themselves, even across scene
    /// changes.
    /// </summary>
    public static event AppFocusOnDel AppFocusEvent;
    private void OnApplicationFocus(bool focus)
    {
        // outtime stays 0 when focus is lost, or gained before it was ever lost, so the return
        // branch below cannot fire on that same call.
        long outtime=0;
        if (!focus)
        {
            // Stamp taken on focus loss; it is not cleared when focus returns, so it holds the
            // most recent loss.
            OutFocusTime = Utils.DateUtils.GetCurTimeStamp();

        }
        else if (OutFocusTime > 0)
        {
            outtime = Utils.DateUtils.GetCurTimeStamp()- OutFocusTime;
        }

        //在非网页游戏界面！
        if (!focus && !PhoneUI.IsInWeb && !AdManager.Instance.IsInAd && !CashUI.IsInWeb&& !AdManager.IsInFsVideo&&!string.IsNullOrEmpty(UserInfoModel.Instance.UserId))
        {
            AdManager.Instance.LoadSplashAD();
        }
        // outtime is measured in DateUtils timestamp units, and the event fires only when the app
        // was away for more than 10 of them.
        if (focus && !PhoneUI.IsInWeb && !AdManager.Instance.IsInAd && !CashUI.IsInWeb && !AdManager.IsInFsVideo && outtime>10)
        {
            AppFocusEvent?.Invoke();
        }
    }

    private long OutFocusTime;
}
