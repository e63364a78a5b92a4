/*
 * Runs the online-time reward panel. It fetches reward tiers from the server into the static
 * LstOnlineInfo, each with minutes online and a status, and measures time online from
 * StagePnl.RewardStartStamp. The player claims the first reached tier after a rewarded ad. The
 * code treats status 0 as waiting and 1 as claimable, and sets 2 after a successful claim.
 * RefreshTimeStatu moves reached tiers from 0 to 1 and must run before Refresh, which picks the
 * claim button or a countdown and restarts the progress coroutine. The info request is sent again
 * on each app focus event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using LitJson;
using UIGF;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;
using Utils;

public class OnlineRewardPnl : MonoBehaviour
{
    [SerializeField]
    private GameObject _btnClose;

    [SerializeField]
    private GameObject _btnRecv;

    [SerializeField]
    private GameObject _btnTime;
    [SerializeField]
    private Timer _txtTimer;
    [SerializeField]
    private Transform _forMain;
    [SerializeField]
    private StagePnl _pnlStage;
    [SerializeField]
    private List<Image> _lstLight;

    [SerializeField]
    private StageRewardPnl _rewardPnl;

    [SerializeField]
    private FudaiPnl _fdPnl;

    /// <summary>
    /// Slider value at which each tier sits (tier i at timeCal[i]), covering five tiers. The gap of
    /// 2 between entries matches the 2f rate used for later tiers in TimerCrease and
    /// RefreshTimeStatu, and the first tier spans 0 to 1.
    /// </summary>
    private int[] timeCal={1,3,5,7,9};

    [SerializeField]
    private Slider _sldProgress;

    /// <summary>
    /// Static so GetNextRewardTime can read the tiers without an instance. Every loop over it stops
    /// at the first matching tier, so the server's order decides which tier counts as next.
    /// </summary>
    public static List<OnlineRModel> LstOnlineInfo = new List<OnlineRModel>();

    [SerializeField]
    private MainUIPad _uipad;

    private void Awake()
    {
        UGUIEventListener.Get(this._btnClose).onClick = delegate (GameObject b)
        {
            this.Close();
        };

        UGUIEventListener.Get(this._btnRecv).onClick = this.RecvClick;

        // Each light spins 720 degrees every 10 seconds and repeats forever; Refresh only toggles
        // which lights are visible.
        for (int i = 0; i < this._lstLight.Count; i++)
        {
            Vector3 endValue = new Vector3(0f, 0f, 720f);
            this._lstLight[i].transform.DORotate(endValue, 10f, RotateMode.LocalAxisAdd).SetLoops(-1);
        }

        _sldProgress.value = 0;
        // Refetching on focus lets tier status catch up after the app was in the background;
        // OnDestroy removes this handler from the static event.
        ApplicationController.AppFocusEvent += SendRequestOnlineInfo;
    }


    /// <summary>
    /// Moves the slider toward the first waiting tier's position at a fixed rate per second, so the
    /// bar fills in real time between Refresh calls. For a first tier of 5 minutes the speed is
    /// 1/300 per second up to 1. For a 10-minute tier after a 5-minute one it is 2/300 up to
    /// timeCal[1] = 3. With no waiting tier, max stays 0 and the loop ends at once.
    /// </summary>
    IEnumerator TimerCrease()
    {
        float speed = 0;
        float max=0;
        for (int i = 0; i < LstOnlineInfo.Count; i++)
        {
            if (LstOnlineInfo[i].Statu == 0)
            {
                if (i == 0)
                {
                    speed =1f/ (LstOnlineInfo[i].timeCount * 60);
                    max = 1;
                    break;
                }
                else
                {
                    speed =2f/ ((LstOnlineInfo[i].timeCount-LstOnlineInfo[i-1].timeCount)*60);
                    max = timeCal[i];
                    break;
                }
            }
        }


        // The check comes before each one-second wait, so the last step can carry the value
        // slightly past max.
        while (_sldProgress.value<max)
        {
            yield return WaitforUtils.WaitForSeconds(1);
            _sldProgress.value += speed;

        }

    }

    /// <summary>
    /// 发送请求获取在线时长信息
    /// </summary>
    public void SendRequestOnlineInfo()
    {
        Dictionary<string, string> dictionary = new Dictionary<string, string>();
        dictionary.Add("uid", UserInfoModel.Instance.UserId);
        NetworkUtils.SendHttpPostRequest(NetConstant.CS_OnlineIndex, NetworkUtils.GetParamSrc(dictionary), this.InfoCallback, true, null, 20);
    }

    /// <summary>
    /// 解析在线时长奖励信息请求
    /// </summary>
    /// <param name="uwr"></param>
    private void InfoCallback(UnityWebRequest uwr)
    {
        // flag turns true only after the whole tier list is parsed, so a parse exception skips
        // every update below.
        bool flag = false;
        string text = uwr.downloadHandler.text;
        try
        {
            JsonData jsonData = JsonMapper.ToObject(text);
            if (NetworkUtils.ValidateResponse(ref jsonData))
            {
                jsonData = jsonData["data"];
                // The static list is refilled, so a focus event that fetches again does not add
                // the tiers twice.
                LstOnlineInfo.Clear();
                foreach (JsonData tierData in jsonData)
                {
                    // id 奖励id
                    OnlineRModel _r = new OnlineRModel();
                    _r.Id = tierData.TryGetInt("id");
                    _r.timeCount = tierData.TryGetInt("minute");
                    _r.Statu = tierData.TryGetInt("status");
                    // A tier the server does not mark 0 counts as already reported, so
                    // RefreshTimeStatu never calls SendReportOnline for it.
                    if(_r.Statu!=0)
                    {
                        _r.IsSendReward = true;
                    }
                    LstOnlineInfo.Add(_r);
                }
                flag = true;
            }
        }
        catch (Exception ex)
        {
            LogUtils.LogError(ex.Message, true);
        }

        if (flag)
        {
            // The start stamp is set first because SetOnlineBtn and Refresh both measure time from
            // it.
            SetStartStamp();
            _pnlStage.SetOnlineBtn();
            // A hidden panel is refreshed on its next Open instead.
            if (gameObject.activeSelf)
            {
                Refresh();
            }

        }
    }

    /// <summary>
    /// 发送领取奖励请求
    /// </summary>
    public void SendRecvOLReward(int min)
    {
        // Only a completed ad (s true) sends the claim, with the tier's minutes identifying it; a
        // failed or skipped ad sends nothing and leaves the status unchanged.
        AdManager.Instance.RequestReward(true, delegate (bool s)
        {
            if (s)
            {
                Dictionary<string, string> dictionary = new Dictionary<string, string>();
                dictionary.Add("uid", UserInfoModel.Instance.UserId);
                dictionary.Add("minute", min.ToString());
                NetworkUtils.SendHttpPostRequest(NetConstant.CS_RecvOLReward, NetworkUtils.GetParamSrc(dictionary), this.RewardCallback, true, null, 20);
            }
        }, true);
    }

    /// <summary>
    /// 解析领取奖励请求
    /// </summary>
    /// <param name="uwr"></param>
    private void RewardCallback(UnityWebRequest uwr)
    {
        // flag is set as soon as the response validates, before the type is read. An unknown type
        // or a later parse error therefore still marks a tier as claimed below.
        bool flag = false;
        string text = uwr.downloadHandler.text;
        
        try
        {
            JsonData jsonData = JsonMapper.ToObject(text);
            if (NetworkUtils.ValidateResponse(ref jsonData))
            {
                jsonData = jsonData["data"];
                flag = true;
                int type = jsonData.TryGetInt("type");
                StageRewardEnum rewardEnum = StageRewardEnum.Bomb;
                int num = 0;

                // The first prop count that is at least 1 is granted locally and shown, checked in
                // the order ver, hor, bomb, colorBomb. If none is, the panel opens with Bomb and 0
                // and nothing is added.
                if (type == 1 || type == 2)  //道具 或大红
                {
                    jsonData = jsonData["props_info"];
                    if (jsonData.TryGetInt("ver") >= 1)
                    {
                        num = jsonData.TryGetInt("ver");
                        rewardEnum = StageRewardEnum.Ver;
                        UserInfoModel.Instance.AddProp(ProperStat.Ver, num);
                    }
                    else if (jsonData.TryGetInt("hor") >= 1)
                    {
                        num = jsonData.TryGetInt("hor");
                        rewardEnum = StageRewardEnum.Hor;
                        UserInfoModel.Instance.AddProp(ProperStat.Hor, num);
                    }
                    else if (jsonData.TryGetInt("bomb") >= 1)
                    {
                        num = jsonData.TryGetInt("bomb");
                        rewardEnum = StageRewardEnum.Bomb;
                        UserInfoModel.Instance.AddProp(ProperStat.Bomb, num);
                    }
                    else if (jsonData.TryGetInt("colorBomb") >= 1)
                    {
                        num = jsonData.TryGetInt("colorBomb");
                        rewardEnum = StageRewardEnum.Color;
                        UserInfoModel.Instance.AddProp(ProperStat.ColorBomb, num);
                    }
                    // Close starts after the reward panel opens; its tween hides this panel 0.3
                    // seconds later.
                    _rewardPnl.Open(rewardEnum, 0, string.Empty, num);
                    Close();
                }
                else if (type == 3) //限时分红
                {
                    UserInfoModel.Instance.Fh_id = jsonData.TryGetString("lb_id");
                    UserInfoModel.Instance.Fh_endTime = jsonData.TryGetString("deadline");
                    UserInfoModel.Instance.Fh_earn = jsonData.TryGetInt("integral");
                    TipsManager.Instance.OpenTips("恭喜获得限时分红财神");
                    UIManager.Instance.GetExistsUiForm<MainUI>().GetFhcs();
                    Close();
                }
                else if (type == 4)  //召唤福袋
                {
                    _fdPnl.Open(FdPnlOpenMs.Open, null);
                    Close();
                }
                else if (type == 5) //现金
                {
                    rewardEnum = StageRewardEnum.Red;
                    // The cash is added to the user when the reward panel closes.
                    int cash = jsonData.TryGetInt("integral");
                    _rewardPnl.Open(rewardEnum, cash, "", num);
                    Close();

                }
                 
                
            }
        }
        catch (Exception ex)
        {
            LogUtils.LogError(ex.Message, true);
        }

        if (flag)
        {
            // Marks the first claimable tier as claimed. RecvClick sent this same tier, because it
            // also picks the first status-1 tier. The list is not refetched.
            for (int i = 0; i < LstOnlineInfo.Count; i++)
            {
                if (LstOnlineInfo[i].Statu == 1)
                {
                    LstOnlineInfo[i].Statu = 2;
                    break;
                }
            }



            // RefreshTimeStatu runs first so any further reached tier becomes claimable before
            // Refresh picks the buttons.
            RefreshTimeStatu();


            Refresh();
        }
    }


    /// <summary>
    /// 打开面板
    /// </summary>
    public void Open()
    {
        gameObject.SetActive(true);
        _forMain.localScale = Vector3.zero;

        _forMain.localScale = Vector3.zero;
        // Pops from zero scale to 1.2 over 0.2 seconds, then settles at 1 over 0.1 seconds.
        Sequence sequence = DOTween.Sequence();
        sequence.Append(_forMain.DOScale(1.2f, 0.2f));
        sequence.Append(_forMain.DOScale(1, 0.1f));
        // Status must be updated from the clock before Refresh reads it.
        RefreshTimeStatu();
        Refresh();
    }

    /// <summary>
    /// 领取点击
    /// </summary>
    private void RecvClick(GameObject go)
    {
        // Claims only the first claimable tier per click; with none, the click does nothing.
        foreach (OnlineRModel model in LstOnlineInfo)
        {
            if (model.Statu == 1)
            {
                SendRecvOLReward(model.timeCount);
                break;
            }
        }

    }

    /// <summary>
    /// Compares whole minutes online with each tier. Reached tiers at 0 become 1, and each reached
    /// tier not yet reported is reported once through StagePnl.SendReportOnline. The first
    /// unreached tier sets the slider from seconds online. For tiers of 5 and 10 minutes at 420
    /// seconds, tier 0 is reached and tier 1 gives 1 + 2/300 × (420 − 300) = 1.8.
    /// </summary>
    void RefreshTimeStatu()
    {
        long _curRwTime = DateUtils.GetCurTimeStamp() - StagePnl.RewardStartStamp;
        // Integer division floors, so 299 seconds is 4 minutes and a 5-minute tier is not yet
        // reached.
        int _curMin = (int)_curRwTime / 60;
        bool isJinDu = false;
        for (int i = 0; i < LstOnlineInfo.Count; i++)
        {
            if (_curMin >= LstOnlineInfo[i].timeCount)
            {
                if (LstOnlineInfo[i].Statu == 0)
                {
                    LstOnlineInfo[i].Statu = 1;
                }

                if (LstOnlineInfo[i].IsSendReward == false)
                {
                    LstOnlineInfo[i].IsSendReward = true;
                    StagePnl.SendReportOnline(LstOnlineInfo[i].timeCount);
                }
            }
            else
            {
                if (!isJinDu)
                {
                    isJinDu = true;

                    if (i == 0)
                    {
                        int _curSec = (int)_curRwTime;
                        // The first tier's position uses TimerCrease's rate for that tier.
                        _sldProgress.value = 1f / (LstOnlineInfo[i].timeCount * 60) * _curSec;


                    }
                    else
                    {
                        int _curSec = (int)_curRwTime - LstOnlineInfo[i - 1].timeCount * 60;
                        _sldProgress.value = timeCal[i-1] + (2f / ((LstOnlineInfo[i].timeCount - LstOnlineInfo[i - 1].timeCount) * 60) * _curSec);
                    }
                }
            }

            // Until an unreached tier is met, the slider is set to 10, the end of the scale. Once
            // one is met, its value stays.
            if(isJinDu==false)
            {
                _sldProgress.value = 10;
            }


        }
    }

    public void Refresh()
    {
        // Walks tiers in order, passing over claimed ones. At the first claimable tier it shows
        // the claim button. At the first waiting tier it shows the countdown button and runs
        // _txtTimer for the seconds left. Lights are switched only for tiers up to that point, and
        // _lstLight needs an entry for each.
        bool isAllRecv = true;
        int i = 0;
        foreach (OnlineRModel model in LstOnlineInfo)
        {
            _lstLight[i].gameObject.SetActive(model.Statu == 1);
            if (model.Statu == 1)
            {
                isAllRecv = false;
                this._btnRecv.SetActive(true);
                this._btnTime.SetActive(false);
                break;
            }
            else if (model.Statu == 0)
            {
                isAllRecv = false;
                // Unlock time is the start stamp plus the tier's minutes in seconds. With start
                // 1000, 5 minutes and now 1100, restTime is 200.
                long startStamp = model.timeCount * 60 + StagePnl.RewardStartStamp;
                long restTime = startStamp - DateUtils.GetCurTimeStamp();
                this._btnRecv.SetActive(false);
                this._btnTime.SetActive(true);


                // Resetting and stopping the timer first keeps an earlier countdown from running
                // alongside the new one.
                this._txtTimer.ResetTimer();
                this._txtTimer.StopAllCoroutines();


                this._txtTimer.StartTime(restTime);
                // When the countdown ends the tier is re-evaluated, which makes it claimable and
                // swaps in the claim button.
                this._txtTimer.endAction = delegate ()
                {
                    RefreshTimeStatu();
                    Refresh();
                };
                break;
            }

            i++;
        }

        // Reached when every tier is claimed or the list is empty; the progress coroutine is not
        // restarted.
        if (isAllRecv)
        {
            this._btnRecv.SetActive(false);
            this._btnTime.SetActive(true);
            this._txtTimer.ResetTimer();
            this._txtTimer.StopAllCoroutines();
            _txtTimer.GetComponent<Text>().text = "已全部领取";
            Debug.LogError("---------------");
            return;
        }



        // Stopping first leaves only one TimerCrease running after each Refresh.
        StopAllCoroutines();
        StartCoroutine(TimerCrease());


    }

    /// <summary>
    /// 获取下一次领奖时间
    /// </summary>
    public static long GetNextRewardTime()
    {
        // Returns the unlock timestamp in seconds of the first waiting tier. It returns 0 when a
        // claimable tier comes before any waiting one, and -1 when every tier is claimed or there
        // are none.
        for (int i = 0; i < LstOnlineInfo.Count; i++)
        {
            if (LstOnlineInfo[i].Statu == 0)
            {
                Debug.LogError("  " + LstOnlineInfo[i].timeCount);
                return LstOnlineInfo[i].timeCount * 60 + StagePnl.RewardStartStamp;
            }
            else if (LstOnlineInfo[i].Statu == 1)
            {
                return 0;
            }
        }
        return -1;
    }

    /// <summary>
    /// 设置开始时间戳
    /// </summary>
    public void SetStartStamp()
    {
            // Backdates the start so time online counts from the previous tier's minutes. With
            // tiers of 5, 10 and 20 minutes and 20 the first waiting, the start is now minus 600
            // seconds, so that tier unlocks 10 minutes from now. If the first tier is waiting, the
            // start is now.
            for (int i = 0; i < LstOnlineInfo.Count; i++)
            {
                if (LstOnlineInfo[i].Statu == 0)
                {
                    if (i == 0)
                    {
                        StagePnl.RewardStartStamp = DateUtils.GetCurTimeStamp();
                        break;
                    }
                    else
                    {
                        StagePnl.RewardStartStamp = DateUtils.GetCurTimeStamp() - LstOnlineInfo[i - 1].timeCount * 60;
                        break;
                    }
                }

            }

        // When no tier is waiting, the start comes from the last tier so every tier still reads as
        // reached; with no tier at all it is now. This depends on RewardStartStamp being 0 before
        // this call.
        if(StagePnl.RewardStartStamp==0)
        {
            StagePnl.RewardStartStamp = DateUtils.GetCurTimeStamp() - (LstOnlineInfo.Count > 0 ? LstOnlineInfo[LstOnlineInfo.Count-1].timeCount* 60 : 0);
        }
    }


    /// <summary>
    /// 关闭面板
    /// </summary>
    public void Close()
    {
        // Pops to 1.2, then shrinks to 0. Only after the 0.3-second tween does it deactivate and
        // refresh the online buttons on the stage panel (when active) and on the main pad.
        Sequence sequence = DOTween.Sequence();
        sequence.Append(_forMain.DOScale(1.2f, 0.2f));
        sequence.Append(_forMain.DOScale(0, 0.1f));
        sequence.onComplete = delegate
        {
            this.gameObject.SetActive(false);
            if (_pnlStage.gameObject.activeSelf)
                _pnlStage.SetOnlineBtn();

            _uipad.SetOnlineBtn();
        };

    }

    private void OnDestroy()
    {
        // The event is static, so without this a destroyed panel would still be called on focus.
        ApplicationController.AppFocusEvent -= SendRequestOnlineInfo;
    }

}

/// <summary>
/// One reward tier: Id from the server and timeCount in minutes online. Statu is 0 waiting, 1
/// claimable or 2 claimed. IsSendReward is set once the tier is reported, or when it arrived with a
/// nonzero status.
/// </summary>
public class OnlineRModel
{
    public int Id;
    public int timeCount;
    public int Statu;
    public bool IsSendReward;
}
