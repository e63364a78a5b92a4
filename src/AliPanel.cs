/*
 * Collects an Alipay account and name, posts them to the bind endpoint and reports the outcome to
 * whoever opened the panel. Open stores a one-shot callback, ApplyClick sends the request, and
 * ApplyCallback stores the account in UserInfoModel only when the server reply validates, then
 * invokes and clears the callback.
 */
using Managers;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Utils;
using LitJson;

public class AliPanel : MonoBehaviour
{
    [SerializeField] private GameObject _btnApply;
    [SerializeField] private GameObject _btnClose;
    [SerializeField] private InputField _ifAccount;
    [SerializeField] private InputField _ifName;
    //绑定回调
    private Action<bool> _actionApply = null;

	void Awake ()
    {
        UGUIEventListener.Get(_btnApply).onClick = ApplyClick;
        UGUIEventListener.Get(_btnClose, true, true).onClick = Close;
	}

    public void Open(Action<bool> action)
    {
        _actionApply = action;
        gameObject.SetActive(true);
    }

    public void Close(GameObject go)
    {
        gameObject.SetActive(false);
    }

    //绑定支付宝
    private void ApplyClick(GameObject go)
    {
        // Both fields must be non-empty; otherwise a tip is shown and neither a request nor the
        // callback happens.
        if (string.IsNullOrEmpty(_ifAccount.text) || string.IsNullOrEmpty(_ifName.text))
        {
            TipsManager.Instance.OpenTips("请输入姓名和支付宝账号");
            return;
        }

        var map = new Dictionary<string, string>();
        map.Add("uid",UserInfoModel.Instance.UserId);
        map.Add("ali_account",_ifAccount.text);
        map.Add("ali_nickname",_ifName.text);
        WWWForm form = NetworkUtils.GetParamSrc(map);
        NetworkUtils.SendHttpPostRequest(NetConstant.CS_BindAlipay, form, ApplyCallback);

    }

    private void ApplyCallback(UnityWebRequest uwr)
    {
        string jsonStrData = uwr.downloadHandler.text;
        bool isSuc = false;
        JsonData jd = null;

        try
        {
            //反序列化结果
            jd = JsonMapper.ToObject(jsonStrData);
            //如果状态为成功
            if (NetworkUtils.ValidateResponse(ref jd))
            {
                isSuc = true;
                // The stored values are read from the input fields when the reply arrives, not
                // when the request was sent.
                UserInfoModel.Instance.AliAccount = _ifAccount.text;
                UserInfoModel.Instance.AliNick = _ifName.text;
            }
        }
        catch (Exception e)
        {
            LogUtils.LogError(e.Message);
        }

        // Invoked with false when parsing throws or validation fails, then cleared so a later
        // reply cannot report a second time.
        _actionApply?.Invoke(isSuc);
        _actionApply = null;
    }
}
