/*
 * Shows a red-envelope pop-up whose open button pulses and whose close button appears after a
 * delay. Pressing open posts the user id to the server, and the callback parses the JSON reply. A
 * validated reply credits its reward to the user's cash. The pop-up closes once the reply is
 * handled, whether or not it succeeded.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using UIGF;
using DG.Tweening;
using UnityEngine.Networking;
using LitJson;
using Spine.Unity;
using Utils;

    public class RedEnvlopUI : BaseUIForm
    {
        [SerializeField]
        private Button _btnOpen;

        private static int diamond;

        public override void Init()
    {
        base.Init();
        BindListener();
    }

    public override void Open()
    {
        base.Open();
        // Each pulse grows to 1.1 over 0.3 s and shrinks back to 1 over 0.3 s; SetLoops(-1)
        // repeats this 0.6 s cycle without end.
        var seq = DOTween.Sequence();
        seq.Append(_btnOpen.transform.DOScale(1.1f, 0.3f));
        seq.Append(_btnOpen.transform.DOScale(1f, 0.3f));
        seq.SetLoops(-1);
        // The close button is activated three seconds after opening, and the null check skips
        // forms that have none.
        UIUtils.DelayExeAction(3.0f, () =>
        {
            if (_btnClose_Base != null)
            {
                _btnClose_Base.SetActive(true);
            }
        });
    }

    private void BindListener()
    {
        _btnOpen.onClick.AddListener(OpenClick);
    }

    private void OpenClick()
    {
        SendRequestGetRed();
    }



    private void SendRequestGetRed(bool isCom=true)
    {
        Dictionary<string, string> dataDic = new Dictionary<string, string>();
        dataDic.Add("uid", UserInfoModel.Instance.UserId);
        NetworkUtils.SendHttpPostRequest(NetConstant.CS_RedEnvlopRec,NetworkUtils.GetParamSrc(dataDic), GetDiamondCallback);
    }

    private void GetDiamondCallback(UnityWebRequest uwr)
    {
        // The body is read outside the try, but parsing and field reads are inside it, so
        // malformed JSON is only logged.
        var resp = (uwr).downloadHandler.text;
        try
        {
            var jsonData = LitJson.JsonMapper.ToObject(resp);
            // Only a response passing validation is read; its payload sits under "data". The
            // reward is in points the server has already paid, so it is added to the balance.
            if (NetworkUtils.ValidateResponse(ref jsonData))
            {
                jsonData = jsonData["data"];
                int type = jsonData.TryGetInt("type");
                float reward = jsonData.TryGetFloat("reward");
                // The cast truncates toward zero, so a reward of 2.9 adds 2.
                UserInfoModel.Instance.AddCash((int)reward);
            }
        }
        catch (System.Exception ex)
        {
            LogUtils.LogError(ex.Message);
        }
        // Runs after the try/catch, so the pop-up closes on success, on a failed validation and
        // after a logged exception alike.
        Close();
    }

    }
