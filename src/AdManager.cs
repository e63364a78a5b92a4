/*
 * Drives rewarded, full-screen, splash and banner ads for a Unity game on Android, calling a Java
 * ad manager through nbObj and the ByteDance.Union and Wind.Advertisements libraries directly. A
 * rewarded request first posts to the server for a list of platforms and stores it in _dictPlayed
 * as platform id to already-tried flag. It then tries the first untried platform, and
 * LoadRewardCounton marks a platform tried after about three seconds without a load and moves on
 * to the next. Results come back through string-code methods such as ReceiveGDTMsg (the Java side
 * is handed this object's name in Init), through SDK listener objects, or through sigStatus, which
 * Update reads. The caller's Action<bool> is stored until a close, reward or error handler invokes
 * and clears it. Every Java-backed call is skipped while nbObj is null, so Init must run first.
 */
using ByteDance.Union;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using LitJson;
using Utils;
using Wind.Advertisements;

public class AdManager : MonoBehaviour
{
    private static AdManager instance;

    /// <summary>
    /// Java instance returned by the static GetInstance in Init; stays null until then.
    /// </summary>
    private AndroidJavaObject nbObj;
    /// <summary>
    /// Java class name and the method names invoked on its instance; each must match a method on
    /// the Java side for nbObj.Call to reach it.
    /// </summary>
    private const string ADManagerClassName = "com.calrenex.qxc.AdManager";
    private const string InitMN = "InitTTAdSdk";
    private const string LoadSplashMN = "loadSplashAd";
    private const string ShowBannerMN = "ShowBanner";
    private const string LoadBannerMN = "loadBannerAd";
    private const string SetBannerMN = "SetBannerRect";
    private const string CloseBannerMN = "CloseBanner";
    private const string SetExpMN = "SetExpRect";
    private const string InitGDTMN = "InitGDTAd";
    private const string RequestGDTMN = "RequestGDTVideo";
    private const string ShowGDTMN = "ShowGDTVideo";
    private const string InitKSSDKMN = "InitKSSDK";
    private const string RequestKSVideoMN = "RequestKSVideo";
    private const string ShowKSVideoMN = "ShowKSVideo";

    //字段
    private ByteDance.Union.AdNative adNative;
    public ByteDance.Union.RewardVideoAd rewardAd;
    public ByteDance.Union.SplashAd _splashAd;
    public ByteDance.Union.ExpressAd _bannerAd;
    public bool IsCloseBanner;
    public float x;
    public float y;

    /// <summary>
    /// Platform id being tried now. AdTypeCallBack and LoadRewardCounton move it to the first key
    /// in _dictPlayed whose flag is false.
    /// </summary>
    private int _curAdPlatform = _PlatCSJ;
    private const int _PlatCSJ = 1;
    private const int _PlatGDT = 2;
    private const int _PlatMTG = 3;
    private const int _PlatKS = 4;
    private const int _PlatSignmob = 5;
    /// <summary>
    /// Platform id to whether it was already tried in this round. The searches walk Keys and take
    /// the first false entry, so the dictionary's enumeration order decides which platform goes
    /// next.
    /// </summary>
    Dictionary<int, bool> _dictPlayed = new Dictionary<int, bool>();

    /// <summary>
    /// Creates a GameObject carrying this component on first access and keeps it across scene
    /// loads; the object is named after the type, and that name is what Init passes to Java.
    /// </summary>
    static public AdManager Instance
    {
        get
        {
            if (instance == null)
            {
                var gameObject = new GameObject();
                instance = gameObject.AddComponent<AdManager>();
                gameObject.name = instance.GetType().ToString();
                //防止在切换场景的时候销毁掉
                DontDestroyOnLoad(gameObject);
            }
            return instance;
        }
    }

    /// <summary>
    /// True from the moment RequestReward stores a callback until a reward, close or error handler
    /// invokes and clears it.
    /// </summary>
    public bool IsInAd
    {
        get
        {
            return _rewardAdCallback != null;
        }
    }

    private bool _isAutoPlay = false;
    private Action _splashCallback;
    private Action<bool> _rewardAdCallback;

    bool _isCSJLoad = false;
    bool _gdtAdLoad = false;
    bool _ksLoad = false;
    bool _isSmLoad = false;

    /// <summary>
    /// CreateAdNative runs only once, but a repeated Init looks up the Java instance again and
    /// repeats the SDK init calls, including Sigmob and KS through InitADManager.
    /// </summary>
    public void Init()
    {
        if (adNative == null)
        {
            adNative = SDK.CreateAdNative();
            SDK.RequestPermissionIfNecessary();    //请求权限其实不是必须的
        }

        nbObj = new AndroidJavaClass(ADManagerClassName).CallStatic<AndroidJavaObject>("GetInstance", gameObject.name);
        if (nbObj != null)
        {
            nbObj.Call(InitMN, "YOUR_PANGLE_APP_ID", "开心趣消除", false);
        }

        InitADManager();
    }

    /// <summary>
    /// Sets every flag back to false and keeps the keys. The keys are copied to an array first, so
    /// values are assigned without enumerating Keys at the same time.
    /// </summary>
    void ResetDict()
    {
        int[] keys = new int[_dictPlayed.Count];
        _dictPlayed.Keys.CopyTo(keys, 0);
        for (int i = 0; i < keys.Length; i++)
        {
            _dictPlayed[keys[i]] = false;
        }
    }

    public void InitADManager()
    {
        Advertisement.Init("YOUR_SIGMOB_APP_ID", "YOUR_SIGMOB_APP_KEY");
        SignMobInit();
        InitKS();
    }
    /// <summary>
    /// Runs right after a platform starts showing its ad. It stops every coroutine on this
    /// component, including the pending LoadRewardCounton, clears the tried and loaded flags and
    /// drops rewardAd. The reward callback is kept for the close or reward event.
    /// </summary>
    void AdLoadComplete()
    {
        _isLoading = false;
        StopAllCoroutines();
        ResetDict();
        TipsManager.Instance.CloseLoading ();
        _isAutoPlay = false;
        DisposeAds ();
    }

    #region 激励视频

    /// <summary>
    /// Advertiser strings matched against each entry of the server's data array in AdTypeCallBack.
    /// </summary>
    private const string NameCSJ = "toutiao";
    private const string NameGDT = "tengxun";
    private const string NameKS = "kuaishou";
    private const string NameSignMob = "signmob";

    /// <summary>
    /// While set, the next load success shows its ad. Each success handler clears it before
    /// showing, so one request shows one ad.
    /// </summary>
    bool _isNeedPlayVideo = false;
    public bool _isReward = false;
    public bool _isLoading = false;
    /// <summary>
    /// Handle of the running WaitforAdCtrl, or null when none runs; a request made while it is set
    /// returns early.
    /// </summary>
    private Coroutine _enumWaitforAd;

    /// <summary>
    /// Entry point for a rewarded video. It returns at once while a request is already pending;
    /// _isNeedPlayVideo is only cleared when a platform shows, the platform list times out or every
    /// platform fails.
    /// </summary>
    public void RequestReward(bool isAutoplay = true, Action<bool> adCall = null, bool isFirst = true)
    {
        if (_isNeedPlayVideo) return;

        _isNeedPlayVideo = true;
        // Loaded flags from an earlier request are cleared so they are not taken for a new load.
        DisposeAds();

        if (_enumWaitforAd == null)
        {
            _enumWaitforAd = StartCoroutine(WaitforAdCtrl());
        }
        else
        {
            return;
        }

        // A null adCall leaves any callback stored earlier in place.
        if (adCall != null)
        {
            _rewardAdCallback = adCall;
        }
    }



    void StartRequestAd()
    {
        
        Debug.LogError(" 广告平台  " + _curAdPlatform);
        // Each branch opens the loading tip, issues that platform's load and starts
        // LoadRewardCounton to time it. A CSJ ad already held in rewardAd is shown at once
        // instead.
        if (_curAdPlatform == _PlatCSJ)
        {
            if (rewardAd == null)
            {
                TipsManager.Instance.OpenLoading();
                LoadCSJReward();
                StartCoroutine(LoadRewardCounton());
            }
            else
            {
                _isCSJLoad = true;
                Debug.LogError("ShowRewardAd");
                rewardAd.ShowRewardVideoAd();
            }
        }
        else if (_curAdPlatform == _PlatGDT)
        {
            TipsManager.Instance.OpenLoading();
            RequestGDTVideo();
            StartCoroutine(LoadRewardCounton());


        }
        else if (_curAdPlatform == _PlatKS)
        {

            TipsManager.Instance.OpenLoading();
            RequestKSVideo();
            StartCoroutine(LoadRewardCounton());
        }
        else if (_curAdPlatform == _PlatSignmob)
        {
            // A Sigmob ad already ready for the placement plays at once and AdLoadComplete ends
            // the request; otherwise a load is requested and timed.
            if (!WindRewardVideoAdvertisement.Instance().Ready(ConstantUtils.SigMob_basic))
            {
                TipsManager.Instance.OpenLoading();
                SignMobRequest();
                StartCoroutine(LoadRewardCounton());
            }
            else
            {
                _isSmLoad = true;
                _isNeedPlayVideo = false;
                WindRewardVideoAdvertisement.Instance().PlayAd(ConstantUtils.SigMob_basic);
                AdLoadComplete();
            }
        }
    }

    /// <summary>
    /// 加载平台失败 切换下一平台
    /// </summary>
    void SwitchNextAdPlat()
    {

        Debug.LogError(" 广告平台  " + _curAdPlatform);
        // Called only from LoadRewardCounton, after it marked the previous platform tried. Here
        // the CSJ branch always goes through LoadCSJReward, which itself still shows a held
        // rewardAd.
        if (_curAdPlatform == _PlatCSJ)
        {
            TipsManager.Instance.OpenLoading();
            LoadCSJReward();
            StartCoroutine(LoadRewardCounton());
        }
        else if (_curAdPlatform == _PlatGDT)
        {
            TipsManager.Instance.OpenLoading();
            RequestGDTVideo();
            StartCoroutine(LoadRewardCounton());
        }
        else if (_curAdPlatform == _PlatKS)
        {
            TipsManager.Instance.OpenLoading();
            RequestKSVideo();
            StartCoroutine(LoadRewardCounton());
        }
        else if (_curAdPlatform == _PlatSignmob)
        {
            if (!WindRewardVideoAdvertisement.Instance().Ready(ConstantUtils.SigMob_basic))
            {
                TipsManager.Instance.OpenLoading();
                SignMobRequest();
                StartCoroutine(LoadRewardCounton());
            }
            else
            {
                _isSmLoad = true;
                _isNeedPlayVideo = false;
                WindRewardVideoAdvertisement.Instance().PlayAd(ConstantUtils.SigMob_basic);
                AdLoadComplete();
            }
        }

    }

    /// <summary>
    /// Fetches the platform list, then polls every 0.1 s until AdTypeCallBack fills _dictPlayed,
    /// for at most 50 polls (about 5 s). Example: a reply after 0.3 s leaves waitPlat at 47, so
    /// StartRequestAd runs. With no reply, or a rejected one that leaves the dictionary empty,
    /// waitPlat reaches 0, the timeout tip shows and the request ends.
    /// </summary>
    IEnumerator WaitforAdCtrl()
    {
        int waitPlat = 50;
        SendGetAdType();
        TipsManager.Instance.OpenLoading();

        while (_dictPlayed.Count == 0)
        {
            yield return WaitforUtils.WaitForSeconds(0.1f);
            if (--waitPlat <= 0)
            {
                break;
            }

        }
        TipsManager.Instance.CloseLoading();
        // Cleared before StartRequestAd, so a later RequestReward can start a new wait.
        _enumWaitforAd = null;
        if (waitPlat > 0)
        {
            StartRequestAd();
        }
        else
        {
            TipsManager.Instance.OpenTips("请求拉取广告超时，请稍后重试");
            _isNeedPlayVideo = false;
        }

    }



    /// <summary>
    /// Posts uid (only when known), device, type and channel, and the reply goes to AdTypeCallBack.
    /// _dictPlayed is cleared here so WaitforAdCtrl waits for the new list instead of exiting at
    /// once on the old one.
    /// </summary>
    public void SendGetAdType()
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        if (!string.IsNullOrEmpty(UserInfoModel.Instance.UserId))
        {
            param.Add("uid", UserInfoModel.Instance.UserId);

        }
        param.Add("device", "2");
        _dictPlayed.Clear();
        param.Add("type", "jili");
        param.Add("channel", ApplicationController.channel.ToString());
        string url = NetConstant.CS_UploadAdLogV2;
        NetworkUtils.SendHttpPostRequest(url, NetworkUtils.GetParamSrc(param), AdTypeCallBack);
    }


    /// <summary>
    /// Rebuilds _dictPlayed in reply order and skips duplicate or unknown advertisers. Example: a
    /// valid reply listing NameKS then NameCSJ on a channel other than Q1001 gives KS, CSJ and
    /// Signmob, all false, so KS is tried first.
    /// </summary>
    void AdTypeCallBack(UnityWebRequest uwr)
    {
        _dictPlayed.Clear();
        try
        {
            JsonData response = JsonMapper.ToObject(uwr.downloadHandler.text);
            if (NetworkUtils.ValidateResponse(ref response))
            {
                response = response["data"];

                foreach (var node in response)
                {
                    var nstr = ((JsonData)node).TryGetString("advertiser", "");


                    if (nstr == NameCSJ)
                    {
                        if (!_dictPlayed.ContainsKey(_PlatCSJ))
                            _dictPlayed.Add(_PlatCSJ, false);
                    }
                    else if (nstr == NameGDT)
                    {
                        if (!_dictPlayed.ContainsKey(_PlatGDT))
                            _dictPlayed.Add(_PlatGDT, false);
                    }
                    else if (nstr == "Mintegral")
                    {
                        // No Mintegral SDK is built in, so it is added already marked as tried and
                        // skipped, as Sigmob is on Q1001.
                        if (!_dictPlayed.ContainsKey(_PlatMTG))
                            _dictPlayed.Add(_PlatMTG, true);
                    }
                    else if (nstr == NameKS)
                    {
                        if (!_dictPlayed.ContainsKey(_PlatKS))
                            _dictPlayed.Add(_PlatKS, false);
                    }
                    else if (nstr == NameSignMob)
                    {
                        if (!_dictPlayed.ContainsKey(_PlatSignmob))
                            _dictPlayed.Add(_PlatSignmob, false);
                    }
                }

                // On Q1001 Sigmob is added pre-marked as tried; it can still be picked there when
                // the reply listed it, since that entry was added as false.
                if (ApplicationController.channel == Channel.Q1001)
                {
                    if (!_dictPlayed.ContainsKey(_PlatSignmob))
                        _dictPlayed.Add(_PlatSignmob, true);
                }
                else
                {
                    if (!_dictPlayed.ContainsKey(_PlatSignmob))
                        _dictPlayed.Add(_PlatSignmob, false);
                }

                // CSJ is kept as a last option whenever a valid reply leaves it out.
                if (!_dictPlayed.ContainsKey(_PlatCSJ))
                    _dictPlayed.Add(_PlatCSJ, false);

            }

        }
        catch (System.Exception e)
        {
            LogUtils.LogError(StringUtils.Format("ADManager ErrorMsg: {0}", e.Message));
        }

        // With an empty dictionary, as after a rejected reply, _curAdPlatform keeps its previous
        // value.
        foreach (var key in _dictPlayed.Keys)
        {
            if (!_dictPlayed[key])
            {
                _curAdPlatform = key;
                break;
            }
        }


    }

    /// <summary>
    /// Reports a completed view with a numeric type per platform: CSJ 3, GDT 2, KS 1, and 4 for any
    /// other platform. The reply updates the remaining-views text and count.
    /// </summary>
    public void UploadRewardVideoLog()
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("uid", UserInfoModel.Instance.UserId);

        if (_curAdPlatform == _PlatCSJ)
        {
            param.Add("type", "3");
        }
        else if (_curAdPlatform == _PlatGDT)
        {
            param.Add("type", "2");
        }
        else if (_curAdPlatform == _PlatKS)
        {
            param.Add("type", "1");
        }
        else
        {
            param.Add("type", "4");
        }
        param.Add("channel", ApplicationController.channel.ToString());
        string url = NetConstant.CS_Video;
        NetworkUtils.SendHttpPostRequest(url, NetworkUtils.GetParamSrc(param), GetUploadRewardCallback);
    }

    void GetUploadRewardCallback(UnityWebRequest uwr)
    {
        try
        {
            JsonData response = JsonMapper.ToObject(uwr.downloadHandler.text);
            if (NetworkUtils.ValidateResponse(ref response))
            {
                response = response["data"];
                UserInfoModel.Instance.VideoNoneTips = response.TryGetString("text", "");
                UserInfoModel.Instance.VideoLeftTimes = response.TryGetInt("leftTimes", 0);



            }

        }
        catch (Exception ex)
        {
            LogUtils.LogError(ex.Message);

        }
        // Clearing the list makes the next RequestReward fetch a fresh platform order; a request
        // already waiting or loading keeps the list it runs on.
        if (!_isNeedPlayVideo)
            _dictPlayed.Clear();
        // Sits after the try/catch, so the red-point refresh runs even when the reply fails to
        // parse.
        UserInfoModel.Instance.redPointRefresh_task?.Invoke(false);
    }

    #endregion


    #region csj

    /// <summary>
    /// A held rewardAd is shown only if the request still wants playback. Otherwise a new load is
    /// issued, and its result comes back through RewardVideoAdListener.
    /// </summary>
    public void LoadCSJReward()
    {
        if (rewardAd != null)
        {
            _isCSJLoad = true;
            if (_isNeedPlayVideo)
            {
                _isNeedPlayVideo = false;
                rewardAd.ShowRewardVideoAd();
            }

            return;
        }
        AdSlot adslot = null;
        // Sigmob already marked tried, whether it timed out this round or was pre-marked on Q1001,
        // selects the Ad_reward_csj_basic code id.
        if (_dictPlayed.ContainsKey(_PlatSignmob) && _dictPlayed[_PlatSignmob])
        {
            Debug.LogError("请求穿山甲保底 " + ConstantUtils.Ad_reward_csj_basic);
            adslot = new ByteDance.Union.AdSlot.Builder()
                .SetCodeId(ConstantUtils.Ad_reward_csj_basic)
                .SetSupportDeepLink(true)
                .SetImageAcceptedSize(1080, 1920)
                .SetRewardName("金币") // 奖励的名称
                .SetRewardAmount(3)  // 奖励的数量
                .SetUserID("user123")//用户id,必传参数
                .SetMediaExtra("media_extra") //附加参数，可选
                .SetOrientation(AdOrientation.Vertical) //必填参数，期望视频的播放方向为竖屏或横屏
                .Build();
        }
        else
        {
            Debug.LogError("请求穿山甲非保底");
            adslot = new ByteDance.Union.AdSlot.Builder()
            .SetCodeId(ConstantUtils.Ad_reward_csj)
            .SetSupportDeepLink(true)
            .SetImageAcceptedSize(1080, 1920)
            .SetRewardName("金币") // 奖励的名称
            .SetRewardAmount(3)  // 奖励的数量
            .SetUserID("user123")//用户id,必传参数
            .SetMediaExtra("media_extra") //附加参数，可选
            .SetOrientation(AdOrientation.Vertical) //必填参数，期望视频的播放方向为竖屏或横屏
            .Build();
        }
       

        // Each load gets a new listener bound to this manager; its OnRewardVideoAdLoad stores the
        // ad before calling OnRewardVideoLoad.
        adNative.LoadRewardVideoAd(adslot, new RewardVideoAdListener(this));	
    }

    /// <summary>
    /// Shows the just-stored ad only while the request still wants playback, marks CSJ tried and
    /// ends the wait through AdLoadComplete. Otherwise it only records that a CSJ ad is loaded.
    /// </summary>
    public void OnRewardVideoLoad()
    {

        TipsManager.Instance.CloseLoading();
        _isCSJLoad = true;

        if (_isNeedPlayVideo)
        {
            _isNeedPlayVideo = false;
            _dictPlayed[_PlatCSJ] = true;
            if (rewardAd != null)
                rewardAd.ShowRewardVideoAd ();
            AdLoadComplete();
        }


    }


    /// <summary>
    /// Polls every 0.1 s for any loaded flag. The do-while runs with waitAd from 0 to 30, so there
    /// are at most 31 waits, about 3.1 s. Example with the list GDT, CSJ, Signmob: GDT times out
    /// and is marked, then CSJ is requested with a new timer. If Signmob also times out, every flag
    /// is true and the failure branch runs.
    /// </summary>
    IEnumerator LoadRewardCounton()
    {

        _isLoading = true;
        int waitAd = 0;

        bool isPlayed = false;
        do
        {

            yield return WaitforUtils.WaitForSeconds(0.1f);

            if (_isCSJLoad || _ksLoad || _gdtAdLoad || _isSmLoad)
            {

                isPlayed = true;
                TipsManager.Instance.CloseLoading();
                Debug.LogError("有一个平台加载完毕");
                break;

            }
        }
        while (++waitAd <= 30);
        if (!isPlayed)
        {
            // Marks the platform that just timed out, so the search below passes over it.
            _dictPlayed[_curAdPlatform] = true;
            //是否全部加载完毕
            bool flag = true;
            foreach (var key in _dictPlayed.Keys)
            {
                if (!_dictPlayed[key])
                {
                    _curAdPlatform = key;
                    flag = false;
                    break;
                }
            }

            if (!flag)
            {
                Debug.LogError("加载失败 ，切换下一平台");
                SwitchNextAdPlat();
            }
            else
            {
                // All platforms failed: the list is reset so the next request can try them all
                // again, and the caller gets false.
                ResetDict();
                TipsManager.Instance.CloseLoading();
                TipsManager.Instance.OpenTips("广告加载失败，请稍后重试");

                _isAutoPlay = false;
                _isNeedPlayVideo = false;
                _rewardAdCallback?.Invoke(false);
                _rewardAdCallback = null;
                DisposeAds();
            }


        }
        _isLoading = false;
    }

    /// <summary>
    /// Load or play error from CSJ or Sigmob: the caller gets false once and the callback is
    /// cleared, which also makes IsInAd false.
    /// </summary>
    public void OnRewardError()
    {
        
        _isReward = false;
        TipsManager.Instance.OpenTips("广告播放失败，请稍后再试");
        _rewardAdCallback?.Invoke (false);
        _rewardAdCallback = null;
        DisposeAds();
    }

    /// <summary>
    /// Shared end point for every platform's close or completion. Only a completed view is reported
    /// to the server, and the callback gets the result once and is cleared.
    /// </summary>
    public void OnRewardVideoReward(bool isAdComplete)
    {
       
        _isReward = isAdComplete;

        if (isAdComplete)
        {
            UploadRewardVideoLog();
        }

        _rewardAdCallback?.Invoke(isAdComplete);
        _rewardAdCallback = null;
        DisposeAds();

    }

    /// <summary>
    /// Clears the four loaded flags so LoadRewardCounton doesn't take an earlier load for a new
    /// one, and drops the CSJ ad so the next CSJ request loads a new one.
    /// </summary>
    public void DisposeAds()
    {
        _isCSJLoad = false;
        _gdtAdLoad = false;
        _ksLoad = false;
        _isSmLoad = false;
        if (rewardAd != null)
            rewardAd = null;
    }

    #endregion

    #region 全屏视频
    /// <summary>
    /// Java method names for the CSJ full-screen video, called through nbObj.
    /// </summary>
    string ShowFSVideo_CSJ_MN = "ShowFullScreeVideo_CSJ";
    string LoadFSVideo_CSJ_MN = "LoadFullScreenVideo_CSJ";

    bool _isFSVideoLoad = false;
    bool _isFSVideoLoadFailed = false;


    /// <summary>
    /// True from the show call in FullScreenAdLoad until a close or failure message.
    /// </summary>
    public static bool IsInFsVideo = false;
    Action _fullScreenAction;



    /// <summary>
    /// Set when the wait gives up, so a late load message doesn't show an ad after the action has
    /// already run.
    /// </summary>
    bool _fsTimeout = false;
    /// <summary>
    /// Requests a full-screen load, then waits up to 50 polls of 0.1 s (about 5 s) for
    /// FullScreenAdLoad or FullScreenLoadFailed to set a flag. The flags are reset first so a
    /// previous call's result isn't reused.
    /// </summary>
    IEnumerator CloseLoadFSVideo()
    {
        _fsTimeout = false;
        _isFSVideoLoad = false;
        _isFSVideoLoadFailed = false;
        if (nbObj != null)
            nbObj.Call(LoadFSVideo_CSJ_MN, ConstantUtils.Ad_Fs_csj);
        TipsManager.Instance.OpenLoading();
        int waitAd = 50;
        while (true)
        {
            yield return WaitforUtils.WaitForSeconds(0.1f);
            --waitAd;
            if (_isFSVideoLoad)
            {

                break;
            }
            if (_isFSVideoLoadFailed)
            {

                break;
            }
            if (waitAd <= 0)
            {
                _fsTimeout = true;
                break;
            }
        }
        // A failed load or a timeout shows no ad, so the stored action runs here instead of on close.
        if (!_isFSVideoLoad)
        {
            _fullScreenAction?.Invoke();
            _fullScreenAction = null;
        }


        TipsManager.Instance.CloseLoading();
    }

    /// <summary>
    /// The action runs when the ad closes, or at the end of the wait if nothing loaded; a second
    /// call before then replaces the stored action.
    /// </summary>
    public void ShowFullScreenAd(Action action)
    {

        _fullScreenAction = action;
        StartCoroutine(CloseLoadFSVideo());

    }

    /// <summary>
    /// Shows the ad as soon as Java reports it loaded, unless the wait has already timed out.
    /// </summary>
    void FullScreenAdLoad(string msg)
    {
        if (_fsTimeout)
            return;

        _isFSVideoLoad = true;
        if (nbObj != null)
        {
            nbObj.Call<bool>(ShowFSVideo_CSJ_MN);
            IsInFsVideo = true;
        }
    }
    void FullScreenAdClose(string msg)
    {
        IsInFsVideo = false;

        _fullScreenAction?.Invoke();
        _fullScreenAction = null;
    }

    /// <summary>
    /// Only sets the flag; the waiting coroutine then runs the stored action.
    /// </summary>
    void FullScreenLoadFailed(string msg)
    {
        IsInFsVideo = false;
        _isFSVideoLoadFailed = true;

    }

    #endregion

    #region KS
    /// <summary>
    /// Passes the product name, the app id and a fixed "1" to the Java KS init; InitADManager calls
    /// this during Init.
    /// </summary>
    public void InitKS()
    {
        Debug.LogError("初始化快手");
        if (nbObj != null)
        {
            nbObj.Call(InitKSSDKMN, Application.productName, "YOUR_KS_APP_ID", "1");
        }
    }

    public void RequestKSVideo()
    {
        if (nbObj != null)
        {
            Debug.LogError("请求快手");
            nbObj.Call(RequestKSVideoMN, ConstantUtils.KSVideo);
        }
    }



    /// <summary>
    /// Shows only while a caller awaits the result; returns the Java method's bool, or false when
    /// it is skipped.
    /// </summary>
    public bool ShowKSVideo()
    {
        if (nbObj != null && _rewardAdCallback != null)
        {
            return nbObj.Call<bool>(ShowKSVideoMN);
        }
        return false;
    }

    /// <summary>
    /// Shows only while the request still wants playback, marking KS tried. Otherwise it just
    /// records the load for LoadRewardCounton.
    /// </summary>
    void onRewardedVideoLoadSuccessEvent_KS(string mg)
    {
        _ksLoad = true;
        if (_isNeedPlayVideo)
        {
            _isNeedPlayVideo = false;
            _dictPlayed[_PlatKS] = true;
            ShowKSVideo();
            AdLoadComplete();
        }
    }

    /// <summary>
    /// Failure only logs; LoadRewardCounton's timeout then moves on to the next platform.
    /// </summary>
    void onRewardedVideoFailedEvent_KS(string errorMsg)
    {
        Debug.LogError("KS加载失败：" + errorMsg);
    }

    /// <summary>
    /// Java sends "0" for a completed view. Any other string reports false, and only while a
    /// callback is still pending.
    /// </summary>
    void onRewardedVideoClosedEvent_KS(string isComplete)
    {
        _isAutoPlay = false;
        if (isComplete == "0")
        {
            OnRewardVideoReward(true);

        }
        else
        {
            if (_rewardAdCallback != null)
            {
                OnRewardVideoReward(false);
            }
        }
    }

    #endregion


    #region SignMob

    /// <summary>
    /// The Wind listeners only set sigStatus, and Update acts on it, so the reward handling runs in
    /// Update rather than inside the SDK callback.
    /// </summary>
    public void SignMobInit()
    {
        WindRewardVideoAdvertisement.Instance().SetAdLoadSuccessListener(OnSignMobLoadSuc);
        WindRewardVideoAdvertisement.Instance().SetAdLoadFailedListener(OnSignMobLoadError);
        WindRewardVideoAdvertisement.Instance().SetAdClosedListener(OnSignMobClosedCallback);
        WindRewardVideoAdvertisement.Instance().SetAdPlayFailedListener(OnSignMobPlayErrorCallback);
        sigStatus = 0;
    }

    /// <summary>
    /// Codes set by the listeners: 1 loaded, 2 load failed, 3 closed after a full view, 4 closed
    /// early, 5 play failed; 0 means nothing pending.
    /// </summary>
    int sigStatus = 0;
    public void SignMobRequest()
    {
        WindRewardVideoAdvertisement.Instance().LoadRequest(ConstantUtils.SigMob_basic);
        sigStatus = 0;
    }

    public void OnSignMobLoadSuc(string placementId)
    {
        sigStatus = 1;
    }
    public void OnSignMobLoadError(string placementId, Error error)
    {
        sigStatus = 2;
    }

    void OnSignMobClosedCallback(string placementId, RewardInfo info)
    {
        // When IsCompletedView is TRUE, user reward is qualified.
        if (info.IsCompletedView)
        {
            sigStatus = 3;
        }
        else if (info.IsCompletedView == false)
        {
            sigStatus = 4;
        }
    }

    void OnSignMobPlayErrorCallback(string placementId, Error error)
    {
        sigStatus = 5;
    }

    /// <summary>
    /// Handles the pending status and resets it to 0. The field holds one value, so a second status
    /// set before this frame overwrites the first.
    /// </summary>
    public void Update()
    {
        if (sigStatus != 0)
        {
            if (sigStatus == 1)
            {
                sigStatus = 0;
                TipsManager.Instance.CloseLoading();
                _isSmLoad = true;
                // Plays only if the request still wants it, marking Sigmob tried and ending the
                // wait.
                if (_isNeedPlayVideo)
                {
                    _isNeedPlayVideo = false;
                    _dictPlayed[_PlatSignmob] = true;
                    WindRewardVideoAdvertisement.Instance().PlayAd(ConstantUtils.SigMob_basic);
                    AdLoadComplete();
                }
            }
            else if (sigStatus == 2)
            {
                sigStatus = 0;
                // A load failure only clears the flag, and the running LoadRewardCounton times out
                // and moves on.
                _isSmLoad = false;
            }
            else if (sigStatus == 3)
            {
                sigStatus = 0;
                OnRewardVideoReward(true);
            }
            else if (sigStatus == 4)
            {
                sigStatus = 0;
                OnRewardVideoReward(false);
            }
            else if (sigStatus == 5)
            {
                sigStatus = 0;
                OnRewardError();
            }

        }
    }

    #endregion

    #region GDT

    public void InitGDTVideo()
    {
        Debug.LogError("初始化广点通" + ConstantUtils.GDT_AD_VIDEOID);
        if (nbObj != null)
        {

            nbObj.Call(InitGDTMN, "YOUR_GDT_APP_ID", ConstantUtils.GDT_AD_VIDEOID);

        }
    }
    public void RequestGDTVideo()
    {
        // Cleared before asking, so the timer only reacts to this request's load.
        _gdtAdLoad = false;
        if (nbObj != null)
        {
            Debug.LogError("请求广点通");
            nbObj.Call(RequestGDTMN);
        }
    }

    public void ShowGDTVideo()
    {
        // Skipped when no caller awaits the result.
        if (_rewardAdCallback != null && nbObj != null)
        {
            nbObj.Call(ShowGDTMN);
        }
    }

    /// <summary>
    /// Code 1 marks the ad loaded and shows it if still wanted, 3 reports true, 5 reports false
    /// while a callback is pending, and 2 and 4 clear the loaded flag. A non-numeric code makes
    /// int.Parse throw FormatException.
    /// </summary>
    public void ReceiveGDTMsg(string code)
    {
        Debug.LogError("Receive广点通 " + code);
        int msgType = int.Parse(code);
        bool isComplete = false;
        switch (msgType)
        {
            case 1:
                _gdtAdLoad = true;
                if (nbObj != null && _isNeedPlayVideo)
                {
                    _isNeedPlayVideo = false;
                    _dictPlayed[_PlatGDT] = true;
                    ShowGDTVideo();
                    AdLoadComplete();
                }

                break;
            case 2:
                _gdtAdLoad = false;
                break;
            case 3:
                isComplete = true;
                OnRewardVideoReward(true);
                break;
            case 4:
                _gdtAdLoad = false;
                break;
            case 5:
                // isComplete is local and starts false for each message, so code 5 reports false
                // only while a callback is pending; after code 3 reported the view none is.
                if (!isComplete && _rewardAdCallback != null) OnRewardVideoReward(false);
                break;

        }
    }
    #endregion

    #region 信息流/横幅
    /// <summary>
    /// Forwards the rect and the isup flag unchanged to SetExpRect on the Java side.
    /// </summary>
    public void SetAdRect(int x, int y, int width, int height, bool isup = false)
    {
        if (nbObj != null)
        {
            nbObj.Call(SetExpMN, x, y, width, height, isup);
        }
    }

    #endregion

    #region SplashAD

    /// <summary>
    /// While IsInCheck is set or AndroidSplash is off, the callback runs at once and nothing loads;
    /// otherwise it waits for ReceiveSplashMsg.
    /// </summary>
    public void LoadSplashAD(Action splashCall = null)
    {
        if (UserInfoModel.IsInCheck)
        {
            splashCall?.Invoke();
            _splashCallback = null;
            return;
        }

        if (!UserInfoModel.AndroidSplash)
        {
            splashCall?.Invoke();
            _splashCallback = null;
            return;
        }
        
        _splashCallback = splashCall;
        if (nbObj != null)
        {
            nbObj.Call(LoadSplashMN, ConstantUtils.Ad_splash_csj, Screen.width, Screen.height);

        }
    }

    /// <summary>
    /// Codes 0 and 2 both close the banner and run the callback, but only 2 clears it; 1 only logs.
    /// </summary>
    public void ReceiveSplashMsg(string code)
    {
        int msgType = int.Parse(code);
        switch (msgType)
        {
            case 0:
                LogUtils.LogError("splash ad load error");
                CloseBanner();
                _splashCallback?.Invoke();
                break;
            case 1:
                LogUtils.LogError("ad loadComplete");
                break;
            case 2:
                LogUtils.LogError("ad close");
                CloseBanner();
                _splashCallback?.Invoke();
                _splashCallback = null;
                break;
        }
    }

    #endregion

    #region IOS专用加载广告

    /// <summary>
    /// 加载横幅
    /// </summary>
    public void LoadExpressBannerAd_IOS()
    {
    }
    /// <summary>
    /// 显示横幅广告
    /// </summary>
    public void ShowExpressBannerAd_IOS()
    {
    }
    /// <summary>
    /// 关闭横幅广告
    /// </summary>
    public void CloseBanner_IOS()
    {
    }


    /// <summary>
    /// Only stores y.
    /// </summary>
    public void SetNativeExpressRect_IOS(float y)
    {
        this.y = y;
    }
    #endregion

    #region Android 横幅加载

    /// <summary>
    /// 加载横幅
    /// </summary>
    public void LoadBanner(int width)
    {
        // Clearing IsCloseBanner marks the banner as wanted until CloseBanner sets the flag again.
        IsCloseBanner = false;
        if (nbObj != null)
        {
            nbObj.Call(LoadBannerMN, ConstantUtils.Ad_banner_csj, 400);
        }
    }

    public void SetBannerRect(int x, int y, int width, int height)
    {
        if (nbObj != null)
        {
            nbObj.Call(SetBannerMN, x, y, width, height, false);
        }
    }

    /// <summary>
    /// The splash handler also calls this when the splash ends, so IsCloseBanner turns true then as
    /// well.
    /// </summary>
    public void CloseBanner()
    {
        IsCloseBanner = true;
        if (nbObj != null)
        {
            nbObj.Call(CloseBannerMN);
        }
    }
    #endregion

}
