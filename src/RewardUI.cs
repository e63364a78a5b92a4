/*
 * A reward popup that shows one of three panels: a dividend cash panel, a level-clear mission
 * reward panel, or a random red-envelope panel. Open hides every panel, so callers open the form
 * and then call one Set method to pick which panel appears. Callbacks kept in _actClose and
 * _actRndReward are cleared after they run, so each runs at most once. Claiming or closing the
 * mission panel posts a level-reward request, and LevelRewardCallback then opens a red-packet
 * form, advances or restarts the level through MainUI, and closes this form. Money values are kept
 * in units of 1/10000 yuan and shown rounded to two decimals.
 */
using DG.Tweening;
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using UIGF;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Utils;

public class RewardUI : BaseUIForm
{
    [SerializeField]
    private GameObject _objFhcsCash;
    [SerializeField]
    private GameObject _btnReceiveFhcs;
    [SerializeField]
    private Text _txtFhcs;



    [SerializeField]
    private GameObject _objMissionReward;
    [SerializeField]
    private GameObject _btnReceiveMissonReward;
    [SerializeField]
    private GameObject _btnCloseMr;
    [SerializeField]
    private GameObject _btnred;
    [SerializeField]
    private RectTransform _traAd;
    [SerializeField]
    private Transform _traLight;
    [SerializeField]
    private Text _txtCloseMrTime;
    [SerializeField]
    private Text _txtChange;
    [SerializeField]
    private Text _txt30;

    [SerializeField]
    private GameObject _objRedEvlop;
    [SerializeField]
    private Text _txtRandomMoney;
    [SerializeField]
    private GameObject _btnReceiveRndReward;
    [SerializeField]
    private GameObject _btnCloseRnd;

    private Action<bool> _actRndReward;
    private Action _actClose;

    /// <summary>
    /// Defaults to true, so claiming the mission reward needs a rewarded ad unless
    /// SetMissionReward(false) was called.
    /// </summary>
    private bool _isMissionRewardVideo=true;
    public override void Init()
    {
        base.Init();
        UGUIEventListener.Get(_btnReceiveMissonReward, true, true).onClick = ReceiveMrReward;
        // Both the main receive button and _btnred go to the same claim path.
        UGUIEventListener.Get(_btnred, true, true).onClick = ReceiveMrReward;
        UGUIEventListener.Get(_btnCloseMr, true, true).onClick = CloseMrClick;

        UGUIEventListener.Get(_btnReceiveRndReward, true, true).onClick = ReceiveRndReward;
        UGUIEventListener.Get(_btnCloseRnd, true, true).onClick =CloseRndClick;

        // Credits the pending dividend to cash and then zeroes it so it cannot be credited twice;
        // Close then runs the callback that SetFhcs stored.
        UGUIEventListener.Get(_btnReceiveFhcs,true,true).onClick = (a)=> {
            UserInfoModel.Instance.AddCash(UserInfoModel.Instance.Fh_earn);
            UserInfoModel.Instance.Fh_earn = 0;
            Close();
        };

        var r = new Vector3(0f, 0f, 720f);
        // Two full turns every 10 seconds; FastBeyond360 keeps the 720 degrees from being cut down
        // to no rotation, and -1 loops it forever.
        _traLight.DORotate(r, 10, RotateMode.FastBeyond360).SetLoops(-1);

        // Pulses the receive button from 1.0 to 1.1 and back over 0.4 seconds, looping forever.
        var s = DOTween.Sequence();
        s.Append(_btnReceiveMissonReward.transform.DOScale(1.1f,0.2f));
        s.Append(_btnReceiveMissonReward.transform.DOScale(1,0.2f));
        s.SetLoops(-1);
    }

    public override void Open()
    {
        base.Open();
        // The form is reused, so panels from the last showing are hidden before the caller's Set
        // method turns one back on.
        ClearUI();
        EffectManager.Instance.PlayCaidai();
    }

    /// <summary>
    /// Maps trans's local bounds through the matrix of _traAd's parent, not trans's own parent,
    /// into screen pixels, with y flipped to count from the top. The width and height slots receive
    /// the right edge and the flipped bottom edge; for example, with Screen.height 1920 and screen
    /// y of 400 and 900, y becomes 1020 and the height slot 1520.
    /// </summary>
    public Rect CalcuAdViewRect(RectTransform trans)
    {
        Camera mainCamera = Camera.main;
        Matrix4x4 adViewParentMatrix = _traAd.parent.localToWorldMatrix;

        Vector2 min = new Vector2(trans.localPosition.x - trans.rect.width / 2,
            trans.localPosition.y - trans.rect.height * 0.5f);
        Vector2 max = new Vector2(trans.localPosition.x + trans.rect.width / 2,
            trans.localPosition.y + trans.rect.height / 2);

        min = mainCamera.WorldToScreenPoint(adViewParentMatrix.MultiplyPoint(min));
        max = mainCamera.WorldToScreenPoint(adViewParentMatrix.MultiplyPoint(max));
        return new Rect((int)min.x, (int)(Screen.height - max.y), (int)max.x, (int)(Screen.height - min.y));
    }


    public override void Close()
    {
        base.Close();
        // Runs the close callback after the base close and clears it so a later Close does not
        // repeat it.
        _actClose?.Invoke();
        _actClose = null;
    }

    private void ClearUI()
    {
        _txt30.gameObject.SetActive(false);
        _txtChange.gameObject.SetActive(false);
        _objMissionReward.SetActive(false);
        _objFhcsCash.SetActive(false);
        _objRedEvlop.SetActive(false);
    }





    /// <summary>
    /// Shows the pending dividend, for example Fh_earn 12345 gives 1.2345 and displays 1.23. The
    /// end time and id are cleared as soon as the panel is shown, while the amount itself is only
    /// cleared by the claim button.
    /// </summary>
    public void SetFhcs(Action act)
    {
        _actClose = act;
        var integral = UserInfoModel.Instance.Fh_earn;
        _objFhcsCash.SetActive(true);
        _txtFhcs.text= StringUtils.Format("分红≈{0}元", Math.Round(integral / 10000f, 2));
        UserInfoModel.Instance.Fh_endTime = "";
        UserInfoModel.Instance.Fh_id = "";
    }



    public void SetMissionReward(bool isVideo)
    {
        AudioManager.Instance.PlayOneShot("congra");
        _isMissionRewardVideo = isVideo;

        _objMissionReward.SetActive(true);
        StartCoroutine(visibleClose());

        // The level amount is shown once and then zeroed so a later showing does not display it
        // again.
        if (MainUI.CurLevelIntegral > 0)
        {
            _txtChange.gameObject.SetActive(true);
            _txtChange.text = StringUtils.Format("￥ {0}元", Math.Round(MainUI.CurLevelIntegral / 10000f, 2));
            MainUI.CurLevelIntegral = 0;
        }
    }

    /// <summary>
    /// The callback is called with true only after a completed rewarded ad, through AdCall.
    /// </summary>
    public void SetRedEnvlop(Action<bool> act)
    {
        _actRndReward = act;
        AudioManager.Instance.PlayOneShot("congra");
        _objRedEvlop.SetActive(true);
        StartCoroutine(visibleCloseRnd());

        _txtRandomMoney.gameObject.SetActive(true);
        _txtRandomMoney.text = StringUtils.Format("￥ {0}元", Math.Round(MainUI.CurRndIntegral / 10000f, 2));
    }

    public void ReceiveRndReward(GameObject go)
    {
        AdManager.Instance.RequestReward(true,AdCall,true);
    }

    private void AdCall(bool iscom)
    {
        // On an incomplete ad the panel stays open and the callback is kept, so the player can try
        // again.
        if (iscom)
        {
            _actRndReward?.Invoke(iscom);
            _actRndReward = null;
            Close();
        }
    }
    public void CloseRndClick(GameObject go)
    {
        Close();
        // Drops the callback without calling it, so closing gives no reward.
        _actRndReward = null;

    }

    /// <summary>
    /// Keeps the close button hidden for three one-second waits, about 3 seconds, so the offer is
    /// seen first.
    /// </summary>
    private IEnumerator visibleCloseRnd()
    {
        _btnCloseRnd.SetActive(false);
        for (int i = 3; i > 0; i--)
        {
            yield return WaitforUtils.WaitForSeconds(1f);
        }
        _btnCloseRnd.SetActive(true);
    }



    private IEnumerator visibleClose()
    {
        _btnCloseMr.SetActive(false);
        _txtCloseMrTime.gameObject.SetActive(false);
        for (int i = 3; i > 0; i--)
        {
            yield return WaitforUtils.WaitForSeconds(1f);
        }
        _btnCloseMr.SetActive(true);
        // The countdown text stays hidden both during and after the wait.
        _txtCloseMrTime.gameObject.SetActive(false);
    }


    private void ReceiveMrReward(GameObject go)
    {
        if (_isMissionRewardVideo)
        {
            AdManager.Instance.RequestReward(true, ReceiveAdShow,true);
        }
        else
        {
            ReceiveAdShow(true);
        }
    }

    /// <summary>
    /// Sends the claim with video "1"; CloseMrClick sends the same request with video "0".
    /// </summary>
    private void ReceiveAdShow(bool isCom)
    {
        if (isCom)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("uid", UserInfoModel.Instance.UserId);
            dic.Add("level", UserInfoModel.Instance.UserCurLevel.ToString());
            dic.Add("video", "1");
            dic.Add("diamonds", MainUI.CurLevelTarget.ToString());
            NetworkUtils.SendHttpPostRequest(NetConstant.CS_LevelReward, NetworkUtils.GetParamSrc(dic), LevelRewardCallback, true, null, 20);

            ThirdPartySdkManager.Instance.UmengCollect(Anlytics.Get_Clearance_eward);
        }
    }

    private void CloseMrClick(GameObject go)
    {
        // Random.Range on ints returns 0 to 99 here, so with <= a FullScreenProb of 0 still shows
        // the ad one time in 100, and 99 or more always shows it.
        if (UnityEngine.Random.Range(0, 100) <= UserInfoModel.Instance.FullScreenProb)
        {
            AdManager.Instance.ShowFullScreenAd(null);
        }
        Dictionary<string, string> dic = new Dictionary<string, string>();
        dic.Add("uid", UserInfoModel.Instance.UserId);
        dic.Add("level", UserInfoModel.Instance.UserCurLevel.ToString());
        dic.Add("video", "0");
        dic.Add("diamonds", MainUI.CurLevelTarget.ToString());
        NetworkUtils.SendHttpPostRequest(NetConstant.CS_LevelReward, NetworkUtils.GetParamSrc(dic), LevelRewardCallback, true, null, 20);
    }

    /// <summary>
    /// The form closes only here, once the response arrives, not in CloseMrClick.
    /// </summary>
    private void LevelRewardCallback(UnityWebRequest uwr)
    {
        string text = uwr.downloadHandler.text;
        try
        {
            JsonData jd = JsonMapper.ToObject(text);
            // Valid responses with a positive integral open the red-packet form; with zero or
            // none, MainUI.UpLevel runs 0.2 seconds later. A failed validation instead raises the
            // level by one and restarts after 0.2 seconds.
            if (NetworkUtils.ValidateResponse(ref jd))
            {
                jd = jd["data"];
                int integral = jd.TryGetInt("integral", 0);
                if (integral > 0)
                {
                    UIManager.Instance.OpenUiForm<RedEpGetUI>()
                        .SetProp(integral, UserInfoModel.Instance.UserCash, true, null, null);
                }
                else
                {
                    UIUtils.DelayExeAction(0.2f, () => {
                        UIManager.Instance.GetExistsUiForm<MainUI>().UpLevel();
                    });
                }

            }
            else
            {
                UIUtils.DelayExeAction(0.2f, () => {
                    UserInfoModel.Instance.UserCurLevel++;
                    UIManager.Instance.GetExistsUiForm<MainUI>().Restart();
                });
            }
        }
        catch (Exception e)
        {
            LogUtils.LogError(e.Message, true);
        }


        // Close runs at once, before either delayed action fires.
        Close();

    }
}
