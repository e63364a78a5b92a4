/*
 * Hosts an in-app web page for the current user and connects it to native actions. Init loads a
 * page whose query carries the user id, shows it, and registers two custom URL schemes whose
 * navigations come back through ReceiveMessage. The close scheme closes the form, and the
 * play-video scheme requests a rewarded ad; when the ad completes, VideoPlayCall calls a
 * JavaScript function in the page.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using UIGF;
using DG.Tweening;
using UnityEngine.Networking;
using LitJson;
using Spine.Unity;

public class PhoneUI : BaseUIForm
{
    [SerializeField]
    UniWebView _webMain;
    /// <summary>
    /// Static, so every instance shares it; Init sets it and Close clears it, so it holds whichever
    /// of the two ran last.
    /// </summary>
    public static bool IsInWeb;
    public const string CloseSchema = "closeschema";

    public const string PlayVideoSchema = "playvideoschema";
    public override void Init()
    {
        base.Init();
        IsInWeb = true;

        _webMain.Load(StringUtils.Format("https://api.fragment.example/api/fragment/index?project_id=YOUR_PROJECT_ID&uid={0}",UserInfoModel.Instance.UserId));
        _webMain.Show();

        _webMain.OnMessageReceived += ReceiveMessage;

        // Registering a scheme makes the view report navigations to it as messages rather than
        // loading them.
        _webMain.AddUrlScheme(CloseSchema);

        _webMain.AddUrlScheme(PlayVideoSchema);
        //// 传入一个返回bool的函数，当android关闭浏览器时回调
        _webMain.OnShouldClose += Release;
    }

    public override void Open()
    {
        base.Open();
    }

    private  void ReceiveMessage(UniWebView webView, UniWebViewMessage message)
    {
        if (webView != null)
        {
            Debug.LogError(message.Scheme ?? "");
            // Both sides are lowercased, so the match ignores case.
            if (message.Scheme.ToLower() == CloseSchema.ToLower())
            {
                Release(webView);
                return;
            }
            if (message.Scheme.ToLower() == PlayVideoSchema.ToLower())
            {
                AdManager.Instance.RequestReward(true,VideoPlayCall);
            }
        }
    }


    void VideoPlayCall(bool isCom)
    {
        if (isCom)
        {
            // Only a completed ad notifies the page, and the script's result is just logged.
            _webMain.EvaluateJavaScript("mumayi_ad_success()",
                (a) =>
                {
                    Debug.LogError("  " + a.resultCode+"   "+a.data);
                    
                });
        }
    }

    /// <summary>
    /// Serves both the close scheme and OnShouldClose; returning true lets the view close.
    /// </summary>
    bool Release(UniWebView web)
    {
        Close();
        return true;
    }

    public  override void Close()
    {
        base.Close();
        IsInWeb = false;
    }
}
