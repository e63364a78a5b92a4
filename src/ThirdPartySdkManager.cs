/*
 * A lazily created singleton that forwards level events, prop purchases, logins and app checks to
 * static methods of Android Java classes. The first Instance access creates a persistent
 * GameObject and runs Init. Init takes the Unity activity, loads the tools class, registers QQ and
 * WeChat, and fills the prop code map. Login and bind methods store a C# callback before calling
 * Java, and the public string-taking methods hand results back to those stored callbacks. Most
 * calls do nothing when tool is null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
 /// <summary>
 /// 初始化默认为 ThirdPartySdkManager.Instance  然后调用不同的方法即可
 /// 例如： ThirdPartySdkManager.Instance.WechatLogin(callback);
 /// </summary>

/// <summary>
/// 第三方Sdk管理器类
/// </summary>

public class ThirdPartySdkManager : MonoBehaviour
{
    private static ThirdPartySdkManager instance;
    /// <summary>
    /// Creates the object on first access, or again after the previous one was destroyed; because
    /// Init runs inside the getter, any Java lookup failure reaches the first caller.
    /// </summary>
    public static ThirdPartySdkManager Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject gameObject = new GameObject();
                instance = gameObject.AddComponent<ThirdPartySdkManager>();
                gameObject.name = instance.GetType().ToString();
                DontDestroyOnLoad(gameObject);
                instance.Init();
            }
            return instance;
        }
    }

    public bool isRegisterToWechat                  = false;              //是否注册Id至微信
    /// <summary>
    /// Set true by InitQQWx right after its Java call.
    /// </summary>
    public bool isRegisterToQQ                      = false;              //注册注册至QQ

    /// <summary>
    /// These strings are passed to CallStatic as Java method names, so changing one changes which
    /// static method is invoked.
    /// </summary>
    public string MNStartLevel                      = "StartLevel";
    public string MNFinishLevel                     = "FinishLevel";
    public string MNFailLevel                       = "FailLevel";
    public string MNBuyProp                         = "BuyProp";
    /// <summary>
    /// Several methods check tool for null, but InitQQWx, IsQQInstalled and IsWechatInstalled call
    /// it directly and need Init to have loaded it.
    /// </summary>
    public AndroidJavaClass  tool                   = null;
    public AndroidJavaObject currentActivity        = null;
    private Action<string>   _qqLoginCall           = null;
    private Action<string>   _wxLoginCall           = null;
    //应用的Id、秘钥
    public  const string WXAppID                    = "YOUR_WX_APP_ID";
    public  const string WXSecret                   = "YOUR_WX_SECRET";
    public  const string QQAppID                    = "";

    /// <summary>
    /// 初始化各个第三方平台授权信息、获取currentActivity
    /// </summary>
    private void Init()
    {
        AndroidJavaClass jc  = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        currentActivity      = jc.GetStatic<AndroidJavaObject>("currentActivity");
        tool = new AndroidJavaClass("com.calrenex.qxc.MainTools");
        InitQQWx();
        // BuyProp looks up codes here; ProperStat.None has no entry, so the dictionary indexer
        // throws KeyNotFoundException for it.
        dictProp.Add(ProperStat.Bomb, "D3");
        dictProp.Add(ProperStat.ColorBomb, "D4");
        dictProp.Add(ProperStat.Ver, "D2");
        dictProp.Add(ProperStat.Hor, "D1");
    }
    public void InitUmeng()
    {
    }
    /// <summary>
    /// Returns the fallback name both when tool is null and when Java returns a null or empty name.
    /// </summary>
    public string GetChannelName()
    {
        if (tool!=null)
        {
            string cname = tool.CallStatic<string>("GetChannelName");
            if (string.IsNullOrEmpty(cname))
            {
                cname = "Q1002";
            }
            return cname;
        }
        else
        {
            return "Q1002";
        }
    }
    public Dictionary<ProperStat, string> dictProp = new Dictionary<ProperStat, string>();
    public void StartLevel(string n)
    {
        Debug.LogError("umeng start level1");
        if (tool != null)
        {
            Debug.LogError("umeng start level2：" + MNStartLevel + "  " + n);
            tool.CallStatic(MNStartLevel, n);
        }
    }
    public void FinishLevel(string n)
    {
        if (tool != null)
        {
            tool.CallStatic(MNFinishLevel, n);
        }
    }
    public void FailLevel(string n)
    {
        if (tool != null)
        {
            tool.CallStatic(MNFailLevel,n);
        }
    }
    public void BuyProp(ProperStat n)
    {
        if (tool != null)
        {
            tool.CallStatic(MNBuyProp, dictProp[n]);
        }
    }
    /// <summary>
    /// The enum member's name is sent as the event id.
    /// </summary>
    public void UmengCollect(Anlytics name)
    {
        if (tool != null)
        {
            
            tool.CallStatic("onEventObject", name.ToString());
        }
    }
    /// <summary>
    /// The flag makes repeated calls no-ops; it is set whatever the returned bool, which is
    /// discarded.
    /// </summary>
    public void InitQQWx()
    {
        if (!isRegisterToQQ)
        {
            tool.CallStatic<bool>("InitQQWx", WXAppID, WXSecret);
            isRegisterToQQ = true;
        }
    }

    /// <summary>
    /// qq登录
    /// </summary>
    public void QQLogin(Action<string> qqLoginCallback)
    {
        // The callback is stored before the registration check, so an unregistered call keeps it
        // without starting a login.
        _qqLoginCall = qqLoginCallback;
        if (!isRegisterToQQ)
        {
            return;
        }
        AndroidJavaClass qqTool = new AndroidJavaClass("com.calrenex.qxc.qq.QQLogin");
        qqTool.CallStatic("LoginQQ");

    }

    /// <summary>
    /// qq登录回调
    /// </summary>
    public void QQLoginCallback(string callBackInfo)
    {
        // On empty info, only the tip is shown; unlike the WeChat path, the stored callback is
        // kept.
        if (!string.IsNullOrEmpty(callBackInfo))
        {
            _qqLoginCall?.Invoke(callBackInfo);
        }
        else
        {
            TipsManager.Instance.OpenTips("登录失败，请稍后重试");
        }
    }
    /// <summary>
    /// 检查qq是否已安装
    /// </summary>
    public bool IsQQInstalled()
    {
        return tool.CallStatic<bool>("IsQQInstalled", currentActivity);
    }

    /// <summary>
    /// 微信登录
    /// </summary>
    public void WechatLogin(Action<string> wxLoginCallback)
    {
        _wxLoginCall = wxLoginCallback;
        AndroidJavaClass wechatTool = new AndroidJavaClass("com.calrenex.qxc.wx.WechatLogin");
        wechatTool.CallStatic("LoginWeChat", new object[] { "app_wechat" });

    }

    /// <summary>
    /// 微信登录回调
    /// </summary>
    public void WechatLoginCallback(string callBackInfo)
    {
        Debug.LogError("  微信登录回调   " + callBackInfo);
        if (!string.IsNullOrEmpty(callBackInfo))
        {
            _wxLoginCall?.Invoke(callBackInfo);
        }
        else
        {
            TipsManager.Instance.OpenTips("登录失败请重试");
        }
        // Cleared after every reply, so a later reply with no new WechatLogin call reaches no
        // callback.
        _wxLoginCall = null;
    }
    /// <summary>
    /// 检查微信是否已安装
    /// </summary>
    public bool IsWechatInstalled()
    {
        // The Java result is discarded and true is returned in every case.
        tool.CallStatic<bool>("IsWechatInstalled");
        return true;
    }

    public void InstallAPP(string path)
    {
        if (tool != null)
        {
            tool.CallStatic("InstallApk", new object[] { path });
        }
    }

    public void GotoBx(string pakName)
    {
        if (tool != null)
        {
            tool.CallStatic("GotoBX", pakName);
        }
    }

    /// <summary>
    /// Kept after use, so every ReceiveBxUid call invokes the last callback given to BindBx.
    /// </summary>
    private Action<string> _bindAct;
    public void BindBx(Action<string> bindAct)
    {
        _bindAct = bindAct;
        if (tool != null)
        {
            tool.CallStatic("BindBx");
        }
    }

    public void ReceiveBxUid(string uid)
    {
        Debug.LogError("fdsfdsfsdfsd  " + uid);
        // The id is stored on the user model before the callback runs, so the callback can already
        // read it there.
        UserInfoModel.Instance.BxId = uid;
        _bindAct?.Invoke(uid);
    }

    public bool IsApkInstall(string pakName)
    {
        if (tool != null)
        {
            return tool.CallStatic<bool>("CheckAppInstalled",pakName);
        }
        return false;
    }
}
/// <summary>
/// 道具类型
/// </summary>
public enum ProperStat
{
    Ver,
    Hor,
    Bomb,
    ColorBomb,
    /// <summary>
    /// Only Ver, Hor, Bomb and ColorBomb have codes in dictProp.
    /// </summary>
    None
}
