/*
 * Runs the start screen from loading to login. LoadComplete starts a version check, whose result
 * may open the upgrade form or the splash ad before a config version check. Unless the server
 * reports config version 4, the listed config files are downloaded in parallel, and StartLogin
 * runs once the pending count reaches zero. StartLogin logs in with the stored user id or as a
 * guest. A valid login fetches user info, opens the main form and destroys this screen. WeChat
 * login is also offered, but only while the agreement toggle _isRead is on.
 */
using System.Collections;
using System.Collections.Generic;
using LitJson;
using Managers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;
using Utils;

public class StartUI : MonoBehaviour {
    [SerializeField]
    private Image _imgProgress;
    [SerializeField]
    private GameObject _objSlide;
    [SerializeField]
    private GameObject _btnLogin;
    [SerializeField]
    private GameObject _btnLoginGuest;
    [SerializeField]
    private GameObject _objLogin;
    [SerializeField]
    private GameObject _btnGouzi;
    [SerializeField]
    private GameObject _objRight;
    [SerializeField]
    private GameObject _btnPrivacy;
    [SerializeField]
    private GameObject _btnContract;
    [SerializeField]
    private Text _txt;
    /// <summary>
    /// Starts on; the checkbox flips it, and LoginClick refuses while it is off.
    /// </summary>
    public bool _isRead = true;
    /// <summary>
    /// Number of config downloads still pending. UpdateConfig sets it and DownloadConfig counts it
    /// down.
    /// </summary>
    int ConfigCount;
    void Awake() {
        BindListener();
        _imgProgress.fillAmount = 0;
        _objLogin.SetActive(false);
        _txt.text = ConstantUtils.Version;
    }
    void BindListener() {
        UGUIEventListener.Get(_btnPrivacy).onClick = PrivacyClick;
        UGUIEventListener.Get(_btnContract).onClick = ContractClick;
        UGUIEventListener.Get(_btnGouzi).onClick = GouziClick;
        UGUIEventListener.Get(_btnLogin,true,true).onClick = LoginClick;
        UGUIEventListener.Get(_btnLoginGuest, true, true).onClick = GuestLogin;
        AudioManager.Instance.PlayBGM("BGM_main");
    }
    /// <summary>
    /// Guest login identifies the device by its serial number alone. StartLogin also calls it when
    /// no user id is stored, which is why the sender can be null.
    /// </summary>
    private void GuestLogin(GameObject go) {
        Dictionary<string, string> para = new Dictionary<string, string>();
        para.Add("imei",MiscUtils.GetDeviceSerialNumber());
        para.Add("guest", "1");
        NetworkUtils.SendHttpPostRequest(NetConstant.CS_Login, NetworkUtils.GetParamSrc(para), LoginCallback);
    }
    void GouziClick(GameObject go) {
        _isRead = !_isRead;
        _objRight.SetActive(_isRead);
    }
    void PrivacyClick(GameObject go) {
        UIGF.UIManager.Instance.OpenUiForm<ContractUI>().SetProperties(ContractUI.ShowPrivacy);
    }
    void ContractClick(GameObject go) {

        UIGF.UIManager.Instance.OpenUiForm<ContractUI>().SetProperties(ContractUI.ShowContract);
    }

    /// <summary>
    /// Sends the platform code and client version; the reply is handled in VersionCheckResult.
    /// </summary>
    public void CheckClientVersion() {
        Dictionary<string,string> para=new Dictionary<string, string>();
        para.Add("device",ChannelUtils.GetPlatformCode());
        para.Add("version",ConstantUtils.Version);
        NetworkUtils.SendHttpPostRequest(NetConstant.CS_VersionCheck,NetworkUtils.GetParamSrc(para),VersionCheckResult);
    }

    private void VersionCheckResult(UnityWebRequest uwr) {
        bool isVersionCheckOk = false;
        try {
            Debug.LogError(uwr.downloadHandler.text);
            JsonData jd = JsonMapper.ToObject(uwr.downloadHandler.text);
            if (NetworkUtils.ValidateResponse(ref jd)) {
                jd = jd["data"];
                int isUpdate = jd.TryGetInt("update");        //1不更新  2==更新
                string downLoadUrl=jd.TryGetString("url");
                string content=jd.TryGetString("content");
                var isCheckIos = jd.TryGetInt("isCheck",1);

             
                UserInfoModel.IOSSplash = true;
                UserInfoModel.AndroidSplash = true;

                // Only isCheck equal to 1 sets IsInCheck; any other value clears it.
                if (isCheckIos == 1) {
                    UserInfoModel.IsInCheck = true;
                }
                else {
                    UserInfoModel.IsInCheck = false;
                }

                bool forceUpdate=false;
                // Only force equal to 2 makes the upgrade mandatory.
                if (jd.TryGetInt("force") == 2) {
                    forceUpdate = true;
                }
                string version=jd.TryGetString("version");
                string h5Url = jd.TryGetString("h5Url");
             
                isVersionCheckOk = true;
                Debug.LogError("---------------检查版本");
                // update 2 opens the upgrade form with RequestCheckConfVersion as its callback and
                // returns early. Update 1, or any other value, falls through to the splash and
                // config steps.
                if (isUpdate == 1) {
                    //无需更新
                
                }
                else if (isUpdate == 2) {
                    //弹出版本更新界面
                    UIGF.UIManager.Instance.OpenUiForm<UpgradeUI>().SetProperties(forceUpdate,downLoadUrl,content, RequestCheckConfVersion,version,h5Url);
                    return;
                }
            }
        } catch (System.Exception e) {
            LogUtils.LogError(e.StackTrace);
        }
        

        //开屏广告
        if (!ApplicationController.IsOpenSplash) {
            // The splash ad runs once per run, guarded by IsOpenSplash, and receives
            // RequestCheckConfVersion as its callback. This branch runs whether or not the version
            // reply was valid. Later calls go straight to the config check, but only after a valid
            // version reply.
            ApplicationController.IsOpenSplash = true;
            AdManager.Instance.LoadSplashAD(RequestCheckConfVersion);
        }
        else {
            if (isVersionCheckOk) {
                RequestCheckConfVersion();
            }
        }
    }
    void RequestCheckConfVersion() {
        NetworkUtils.SendHttpPostRequest(NetConstant.CS_ConfCheck, NetworkUtils.GetParamSrc(new Dictionary<string, string>()), ConfCallback);
    }
    private void ConfCallback(UnityWebRequest uwr) {
        string jsStr = uwr.downloadHandler.text;
        try {
            JsonData jd = JsonMapper.ToObject(jsStr);
            if (NetworkUtils.ValidateResponse(ref jd)) {
                jd = jd["data"];
                Debug.LogError("ConfCallback  "+PlayDataManager.ConfigVer+"  ");
                var ver=jd.TryGetString("ver");
                // For config version "4", progress fills and login starts with no downloads. Any
                // other value passes the reply on to read its info URL list.
                if ("4" != ver) {
                    ConfigCall(jd);
                }
                else {
                    _imgProgress.fillAmount = 1;
                    StartCoroutine(StartLogin());
                }
            }
            
        }
        catch (System.Exception e) {
            LogUtils.LogError(e.Message);
        }
    }

    public void RequestConfigUrl() {
        // Alternative entry that fetches the URL list from its own endpoint and then follows the
        // same UpdateConfig path.
        NetworkUtils.SendHttpPostRequest(NetConstant.CS_ConfigAdr, NetworkUtils.GetParamSrc(), RequestConfigCall);
    }
    /// <summary>
    /// If the info list is malformed, the error is logged and any URLs collected before it still go
    /// to UpdateConfig.
    /// </summary>
    void ConfigCall(JsonData jd) {
        List<string> urls=new List<string>();
        try {
            jd=jd["info"];
            for (int i = 0; i < jd.Count; i++) {
                urls.Add(jd[i].ToString());
            }
        }
        catch (System.Exception e) {
            LogUtils.LogError(e.Message);
        }
        
        UpdateConfig(urls);
    }
    void RequestConfigCall(UnityWebRequest uwr) {
        var jsStr = uwr.downloadHandler.text;
        List<string> urls=new List<string>();
        try {
            JsonData jd = JsonMapper.ToObject(jsStr);
            if (NetworkUtils.ValidateResponse(ref jd)) {
                jd = jd["data"];
                for (int i = 0; i < jd.Count; i++) {
                    urls.Add(jd[i].ToString());
                }
            }
        }
        catch (System.Exception e) {
            LogUtils.LogError(e.Message);
        }
        
        UpdateConfig(urls);
    }

   
    void UpdateConfig(List<string> urls) {
        // With no URLs, login starts at once, since no download would ever bring ConfigCount to
        // zero.
        if (urls.Count == 0) {
            StartCoroutine(StartLogin());
            return;
        }
        ConfigCount = urls.Count;
        foreach (var url in urls) {
            var startPos=url.LastIndexOf('/');
            var endPos=url.LastIndexOf('.');
            if (endPos>startPos && startPos>0) {
                // The config name is the text between the last slash and the last dot:
                // a/conf/Item.json gives Item, which names the config to replace.
                var confName = url.Substring(startPos + 1, endPos - startPos - 1);
                StartCoroutine(NetworkUtils.DownloadText(url, DownloadConfig,confName));

            }
        }
    }
    public void DownloadConfig(string content, string name) {
        // Empty or failed downloads keep the config loaded at startup but still count down, so
        // one failed file does not hold the screen before login.
        if (!string.IsNullOrEmpty(content)) {
            AssetManager.Instance.UpdateConfig(name,content);
        }
        ConfigCount--;
        if (ConfigCount == 0) {
            StartCoroutine(StartLogin());
        }
    }

    public void AddLoadingProgress(float v) {
        // Adds directly to the fill; Image clamps fillAmount to the range 0..1.
        _imgProgress.fillAmount += v;
    }

    void LoginClick(GameObject go) {
        if (!_isRead) {
            TipsManager.Instance.OpenTips("请阅读并同意隐私政策以及服务条款");
            return;
        }
        ThirdPartySdkManager.Instance.WechatLogin(WXLoginCallback);
    }


    /// <summary>
    /// Sends the WeChat profile fields with device, version and guest=0, and AddExtraParams appends
    /// channel and device details. A null parse result sends nothing.
    /// </summary>
    void WXLoginCallback(string json) {
        JsonData jd = JsonMapper.ToObject(json);
        if (jd != null) {
         
            var openId = jd.TryGetString("openid");
            var name = jd.TryGetString("nickname");
            var headimgurl = jd.TryGetString("headimgurl");
            var unionId = jd.TryGetString("unionid");

            Dictionary<string, string> para = new Dictionary<string, string>();
            para.Add("imei",MiscUtils.GetDeviceSerialNumber());
            para.Add("wx_openid", openId);
            para.Add("wx_nickname", name);
            para.Add("avatar", headimgurl);
            para.Add("wx_unionid", unionId);
            para.Add("device", ChannelUtils.GetPlatformString());
            para.Add("version", ConstantUtils.Version);
            para.Add("guest", "0");

            var pparam = AddExtraParams(para);
            MiscUtils.LogDictionary(pparam);
            var wf = NetworkUtils.GetParamSrc(pparam);

            NetworkUtils.SendHttpPostRequest(NetConstant.CS_Login, wf, LoginCallback);
        }
    }

    public void LoadComplete() {
        CheckClientVersion();
    }
    /// <summary>
    /// Fills the progress bar, hides the slider and initialises GameManager. It then waits 0.1 s
    /// and logs in with the saved id, or as a guest when none is stored.
    /// </summary>
    IEnumerator StartLogin() {
        _imgProgress.fillAmount = 1;
        _objSlide.SetActive(false);
        GameManager.Instance.Init();
        yield return WaitforUtils.WaitForSeconds(0.1f);
        if (!string.IsNullOrEmpty(PlayDataManager.UserId)) {
            Dictionary<string, string> para = new Dictionary<string, string>();
            para.Add("uid", PlayDataManager.UserId);
            para.Add("guest", "0");
            MiscUtils.LogDictionary(para);
            NetworkUtils.SendHttpPostRequest(NetConstant.CS_Login,
                NetworkUtils.GetParamSrc(para), LoginCallback);
        }
        else {
            GuestLogin(null);
        }
    }

    
    /// <summary>
    /// Stores the uid the server returned and requests full user info with it. It also saves the
    /// uid to PlayDataManager, so the next start logs in by id. Errors are only logged, which
    /// leaves the start screen in place.
    /// </summary>
    void LoginCallback(UnityWebRequest uwr) {
        var jsStr = uwr.downloadHandler.text;
        try {
            JsonData jd = JsonMapper.ToObject(jsStr);
            if (NetworkUtils.ValidateResponse(ref jd)) {
                jd = jd["data"];
                UserInfoModel.Instance.UserId = jd.TryGetString("uid");

                Dictionary<string, string> para = new Dictionary<string, string>();
                para.Add("uid", UserInfoModel.Instance.UserId.ToString());
                var wf = NetworkUtils.GetParamSrc(para);

                NetworkUtils.SendHttpPostRequest(NetConstant.CS_GetUserInfo,
                    wf, GetUserInfoCallback);

                PlayDataManager.UserId = UserInfoModel.Instance.UserId;

            }
            
        }
        catch (System.Exception e) {
            LogUtils.LogError(e.Message);
        }
    }

    void GetUserInfoCallback(UnityWebRequest uwr) {
        JsonData jd = JsonMapper.ToObject(uwr.downloadHandler.text);
        // On a valid reply, the user model is filled, the main form opens, this screen is
        // destroyed and the heartbeat flag is set. InitGDTVideo runs whether or not the reply was
        // valid.
        if (NetworkUtils.ValidateResponse(ref jd)) {
            jd = jd["data"];
            UserInfoModel.Instance.LoginSuccess(ref jd);

            UIGF.UIManager.Instance.OpenUiForm<MainUI>();

            Object.Destroy(gameObject);

            ApplicationController.Instance.IsStartHeart = true;
        }
        
        AdManager.Instance.InitGDTVideo();//广点通

    }
    /// <summary>
    /// Changes and returns the dictionary passed in. device is added only when absent; the other
    /// four keys use Add, which throws ArgumentException if the key is already present.
    /// </summary>
    public static Dictionary<string, string> AddExtraParams(Dictionary<string,string> para) {
        if (!para.ContainsKey("device")) {
            para.Add("device", ChannelUtils.GetPlatformString());
        }
        
        para.Add("source", ApplicationController.channel.ToString());
        para.Add("device_version", SystemInfo.operatingSystem);
        para.Add("phone_brand", SystemInfo.deviceModel);
        para.Add("app_version", ConstantUtils.Version);
        return para;
    }
}
