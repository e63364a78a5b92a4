using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UIGF;
using LitJson;
using Utils;

public class BxBindUI : BaseUIForm
{
    [SerializeField] private GameObject _btnBind;
    public override void Init()
    {
        base.Init();
        UGUIEventListener.Get(_btnBind).onClick = BindBxAccount;
    }

    /// <summary>
    /// Binding goes through the partner app only when that package is installed; otherwise the
    /// update URL is opened and no request is sent.
    /// </summary>
    private void BindBxAccount(GameObject go)
    {
        if (ThirdPartySdkManager.Instance.IsApkInstall("com.coinstation.bixiang"))
        {
            ThirdPartySdkManager.Instance.BindBx(BindBxRequest);
        }
        else
        {
            Application.OpenURL(UserInfoModel.Instance.BxUpdateUrl);
        }
    }

    private void BindBxRequest(string bxid)
    {
        var map = new Dictionary<string, string>();
        map.Add("bx_id", bxid);
        map.Add("uid", UserInfoModel.Instance.UserId);
        WWWForm form = NetworkUtils.GetParamSrc(map);
        NetworkUtils.SendHttpPostRequest(NetConstant.CS_BxBind, form, BindBxCallback);
    }

    /// <summary>
    /// The success tip and Close run only when the reply passes validation; a refused bind shows
    /// the server's message and a reply that cannot be parsed is only logged, the form staying open.
    /// </summary>
    private void BindBxCallback(UnityWebRequest uwr)
    {
        string jsonStrData = uwr.downloadHandler.text;
        JsonData jd = null;
        bool suc = false;

        try
        {
            //反序列化结果
            jd = JsonMapper.ToObject(jsonStrData);
            suc = NetworkUtils.ValidateResponse(ref jd);
        }
        catch (Exception e)
        {
            LogUtils.LogError(e.Message);
        }

        if (suc)
        {
            TipsManager.Instance.OpenTips("恭喜您绑定成功");
            Close();
        }
    }

    public override void Close()
    {
        base.Close();
    }
}
