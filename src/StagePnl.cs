/*
 * Runs the level map. It marks passed levels, scrolls to the current one and places unclaimed
 * level rewards fetched from the server on their level slots. The player can claim them, sometimes
 * after a rewarded ad. Initialize must run once first to bind buttons, subscribe to cash changes
 * and request the rewards. Open is called each time the map is shown and refreshes the bonus hint,
 * the lottery count and the online-reward countdown. Claimed rewards are shown by StageRewardPnl.
 * The countdown reports elapsed stages through the static RewardStartStamp and OnlineRewardPnl's
 * list.
 */
using DG.Tweening;
using LitJson;
using Spine.Unity;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class StagePnl : MonoBehaviour
{
    [SerializeField] List<StageItem> _lstAllItems;
    [SerializeField] RectTransform _traContent;
    [SerializeField] Text _txtStage;
    [SerializeField] GameObject _btnStart;
    [SerializeField] GameObject _btnCash;
    [SerializeField] GameObject _btnFh;
    [SerializeField] GameObject _btnOnlineReward;
    [SerializeField] Timer _txtTimer;
    [SerializeField] GameObject _btnFh2;
    [SerializeField] MainUI _main;

    [SerializeField] Text _txtFh;
    [SerializeField] Text _txtCash;
    [SerializeField] Text _txtNextFh;
    [SerializeField] Text _txtLotTimes;
    [SerializeField] RectTransform _traCur;
    [SerializeField] StageReward _prefSreward;
    [SerializeField] StageRewardPnl _rewardPnl;
    [SerializeField] OnlineRewardPnl _onlinePnl;
    [SerializeField] RectTransform _timerPosGame;
    [SerializeField] RectTransform _timerPosStage;

    /// <summary>
    /// Unclaimed reward icons keyed by level; filled by RedEnlopCallback and read by Open,
    /// RewardClick and AdCall.
    /// </summary>
    Dictionary<int, StageReward> _dictRewards = new Dictionary<int, StageReward>();

    /// <summary>
    /// Start of the online-reward period as a timestamp; SendRequest2NextOnline divides its
    /// difference by 60 to get minutes. 0 means it is unset, and SetOnlineBtn then does nothing.
    /// </summary>
    public static long RewardStartStamp;

    /// <summary>
    /// Set by Open; when true, pressing start hides the map without starting a level through
    /// MainUI.
    /// </summary>
    bool _isActionOpen;
    public void Initialize()
    {
        UGUIEventListener.Get(_btnStart).onClick = StartClick;
        UGUIEventListener.Get(_btnCash).onClick = CashClick;
        UGUIEventListener.Get(_btnFh).onClick = FhClick;
        UGUIEventListener.Get(_btnFh2).onClick = FhClick;
        UGUIEventListener.Get(_btnOnlineReward).onClick = OnlineRewardClick;
        Init();
        UserInfoModel.Instance.RefreshCash += RefreshCash;
        RefreshCash();
        _dictRewards.Clear();

        // The start button pulses in scale forever: one-second shakes of strength 0.1 with
        // infinite loops.
        _btnStart.transform.DOShakeScale(1, 0.1f, 3, 90, true).SetLoops(-1);
    }
    void StartClick(GameObject go)
    {
        gameObject.SetActive(false);
        if (!_isActionOpen)
        {
            _main.StartLevel();
        }
        // The online-reward button moves to its in-game position; Open moves it back to the map
        // position.
        _btnOnlineReward.transform.localPosition = _timerPosGame.localPosition;
    }
    void CashClick(GameObject go)
    {
        UIGF.UIManager.Instance.OpenUiForm<CashUI>();
    }
    void FhClick(GameObject go)
    {
        //分红财神
        UIGF.UIManager.Instance.OpenUiForm<FHUI>();
    }
    void RefreshCash()
    {
        // UserCash is in ten-thousandths of a yuan and is shown rounded to two decimals; for
        // example, 50000 shows as 5元.
        _txtCash.text = StringUtils.Format("{0}元", System.Math.Round(UserInfoModel.Instance.UserCash / 10000f, 2));
    }

    public void RefreshFhInfo()
    {
        int nextLv;
        int curLv = UserInfoModel.Instance.UserCurLevel;
        // Bonus levels are 1, then every third level from 4 to 19 (4, 7, ..., 19), then every
        // fifth level from 25 up; nextLv is the first of these at or after curLv.
        if (curLv == 1)
        {
            nextLv = 1;
        }
        else if (curLv < 20)
        {
            // Example: curLv 5 gives (3/3+1)*3+1 = 7, so two more levels; curLv 4 gives 4, and the
            // text says this level has the bonus.
            nextLv = ((curLv - 2) / 3 + 1) * 3 + 1;
        }
        else
        {
            // Integer division truncates toward zero, so curLv 20 gives (-1/5 = 0, plus 1)*5+20 =
            // 25; curLv 26 gives (5/5+1)*5+20 = 30.
            nextLv = ((curLv - 21) / 5 + 1) * 5 + 20;
        }

        int num = nextLv - curLv;
        if (num > 0)
        {
            _txtNextFh.text = StringUtils.Format("再过 {0} 关可获得分红财神", num);
        }
        else
        {
            _txtNextFh.text = StringUtils.Format("本关可获得分红财神");
        }
    }
    void Init()
    {
        int count = _lstAllItems.Count;
        int lv = UserInfoModel.Instance.UserCurLevel;
        // Items are numbered from 1; an item counts as passed when its number is below the current
        // level.
        for (int i = 1; i <= count; i++)
        {
            _lstAllItems[i - 1].SetData(i < lv, i);
        }

        _txtFh.text = StringUtils.Format("{0} 元", UserInfoModel.Instance.TodayFhNum);
        RequestStageInfo();
    }

    public void Open(bool isActionOpen)
    {
        RefreshFhInfo();
        _isActionOpen = isActionOpen;
        gameObject.SetActive(true);
        int tmpLv = UserInfoModel.Instance.UserCurLevel;
        // The marker is placed on the current level's item, so UserCurLevel must be between 1 and
        // the item count.
        _traCur.position = _lstAllItems[tmpLv - 1].transform.position;

        //截取消右中灯光
        // Every level below the current one is redrawn as passed: Init drew the level of the app's
        // start, and the map opens only at start or from the menu, not after each level.
        for (int i = 1; i < tmpLv; i++)
        {
            _lstAllItems[i - 1].SetData(true, i);
        }

        _txtStage.text = StringUtils.Format("第{0}关", tmpLv);
        // Levels 1 to 10 keep the content's current scroll; from level 11 the content is moved so
        // the current item lies mid-screen.
        if (tmpLv > 10)
        {
            float curYPos = (_lstAllItems[tmpLv - 1].transform as RectTransform).anchoredPosition.y;
            float tmpy = _traContent.sizeDelta.y - ApplicationController.MainCanvasHeight;
            // y = (content height - canvas height) - item y + half the canvas height. For example,
            // content 3000, canvas 1920 and item y 1500 give 1080 - 1500 + 960 = 540.
            _traContent.localPosition = new Vector3(0, tmpy - curYPos + ApplicationController.MainCanvasHeight / 2);
        }


        // Every envelope still shown on a passed level becomes claimable.
        foreach (KeyValuePair<int, StageReward> pair in _dictRewards)
        {
            // activeSelf leaves out icons already hidden by AdCall after a claim.
            if (pair.Key < tmpLv && pair.Value.gameObject.activeSelf)
            {
                pair.Value.SetCanReceive();
            }
        }

        Utils.NetworkUtils.SendHttpPostRequest(NetConstant.CS_LotIndex, Utils.NetworkUtils.GetParamSrc("uid", UserInfoModel.Instance.UserId)
           , LotteryCall, true);

        SetOnlineBtn();

        Debug.LogError("---------------------------222222222222");
        _btnOnlineReward.transform.localPosition = _timerPosStage.localPosition;
    }

    void LotteryCall(UnityWebRequest uwr)
    {
        string ret = uwr.downloadHandler.text;
        try
        {
            //{"status":0,"message":"执行成功","data":{"complete_nums":0,"free_nums":1,"day_nums":3}}
            JsonData tmpData = LitJson.JsonMapper.ToObject(ret);
            if (Utils.NetworkUtils.ValidateResponse(ref tmpData))
            {
                JsonData data = tmpData["data"];
                // Shows the remaining free draws; the day and completed counts in the reply are
                // not used.
                _txtLotTimes.text = StringUtils.Format("剩余<color=#FC1D67>{0}</color>次",
                    data.TryGetInt("free_nums", 0));
            }
        }
        catch (Exception ex)
        {
            LogUtils.LogError(ex.Message);
        }
    }

    void RequestStageInfo()
    {
        Utils.NetworkUtils.SendHttpPostRequest(NetConstant.CS_StageReward, Utils.NetworkUtils.GetParamSrc("uid", UserInfoModel.Instance.UserId), RedEnlopCallback, true);
    }
    void RedEnlopCallback(UnityWebRequest uwr)
    {
        int curLv = UserInfoModel.Instance.UserCurLevel;
        string ret = uwr.downloadHandler.text;
        try
        {
            //{"status":0,"message":"执行成功","data":{"reward_data":[{"game_level":1,"video":false,"type":1,"received":true}]}}
            JsonData tmpData = LitJson.JsonMapper.ToObject(ret);
            if (Utils.NetworkUtils.ValidateResponse(ref tmpData))
            {
                JsonData data = tmpData["data"];
                data = data["reward_data"];

                // Entries already received are skipped; each other entry gets an icon cloned onto
                // its level's item.
                foreach (JsonData rewardInfo in data)
                {
                    int lv = rewardInfo.TryGetInt("game_level", 0);
                    bool video = rewardInfo.TryGetBool("video", false);
                    // Type codes: 1 is a red envelope, 2 Hor and 3 an item; any other code falls
                    // back to Bomb.
                    int status = rewardInfo.TryGetInt("type", 0);
                    if (!rewardInfo.TryGetBool("received", false))
                    {
                        //奖励没有领取
                        StageRewardEnum rewardEnum = StageRewardEnum.Bomb;
                        if (status == 1)
                        {
                            rewardEnum = StageRewardEnum.Red;
                        }
                        else if (status == 2)
                        {
                            rewardEnum = StageRewardEnum.Hor;
                        }
                        else if (status == 3)
                        {
                            rewardEnum = StageRewardEnum.Item;
                        }

                        // game_level indexes _lstAllItems, so a level of 0 or one beyond the item
                        // count throws; the catch logs it, and the remaining entries are not
                        // placed.
                        StageReward red = Instantiate(_prefSreward, _lstAllItems[lv - 1].transform);
                        red.transform.localPosition = Vector3.zero;
                        // Claimable at once only for levels already passed; Open marks the rest as
                        // the player advances.
                        red.SetData(lv, rewardEnum, curLv > lv, video);

                        int tmpLv = lv;
                        UGUIEventListener.Get(red.gameObject).onClick = (a) =>
                        {
                            RewardClick(tmpLv);
                        };

                        // Dictionary.Add throws on a level that appears twice in the reply, which
                        // also ends the loop through the catch.
                        _dictRewards.Add(lv, red);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            LogUtils.LogError(ex.Message);
        }

    }

    void RewardClick(int lv)
    {
        //先播放视频
        if (lv < UserInfoModel.Instance.UserCurLevel)
        {
            if (_dictRewards[lv].IsNeedVideo)
            {
                // The claim goes ahead only when the ad callback reports completion; otherwise
                // AdCall does nothing.
                AdManager.Instance.RequestReward(true, (iscom) =>
                {
                    AdCall(iscom, lv);
                }, true);
            }
            else
            {
                AdCall(true, lv);
            }
        }
    }

    void AdCall(bool iscom,int lv)
    {
        if (iscom)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("uid", UserInfoModel.Instance.UserId);
            dict.Add("level", lv.ToString());
            //红包达到界面上
            Utils.NetworkUtils.SendHttpPostRequest(NetConstant.CS_StageRewardRec, Utils.NetworkUtils.GetParamSrc(dict)
                , RewardGetCall, true);

            // The icon is hidden as soon as the claim is sent, without waiting for the server's
            // answer.
            _dictRewards[lv].gameObject.SetActive(false);
        }
    }
    void RewardGetCall(UnityWebRequest uwr)
    {
        string ret = uwr.downloadHandler.text;
        //{"status":0,"message":"执行成功","data":{"type":2,"props_info":{"bomb":1}}}
        JsonData tmpData = LitJson.JsonMapper.ToObject(ret);
        if (Utils.NetworkUtils.ValidateResponse(ref tmpData))
        {
            JsonData data = tmpData["data"];

            StageRewardEnum stag = StageRewardEnum.Bomb;
            int rewardCount = 0;
                       

            // Type 1 is cash, 2 a prop and 3 an item with an image; the panel receives the enum,
            // the cash amount, the image url and a count.
            int type = data.TryGetInt("type", 0);
            string url = string.Empty;
            int rewardInt = 0;

            if (type == 2)
            {
                data = data["props_info"];
                //本关没有钱给服务器额外 加东西
                if (data.TryGetInt("ver", 0) >= 1)
                {
                    rewardCount = data.TryGetInt("ver", 0);
                    stag = StageRewardEnum.Ver;
                    UserInfoModel.Instance.AddProp(ProperStat.Ver, rewardCount);
                }
                else if (data.TryGetInt("hor", 0) >= 1)
                {
                    rewardCount = data.TryGetInt("hor", 0);
                    stag = StageRewardEnum.Hor;
                    UserInfoModel.Instance.AddProp(ProperStat.Hor, rewardCount);
                }
                else if (data.TryGetInt("bomb", 0) >= 1)
                {
                    rewardCount = data.TryGetInt("bomb", 0);
                    stag = StageRewardEnum.Bomb;
                    UserInfoModel.Instance.AddProp(ProperStat.Bomb, rewardCount);
                }
                else if (data.TryGetInt("colorBomb", 0) >= 1)
                {
                    rewardCount = data.TryGetInt("colorBomb", 0);
                    stag = StageRewardEnum.Color;
                    UserInfoModel.Instance.AddProp(ProperStat.ColorBomb, rewardCount);
                }
                // For type 2 the cash amount is read from props_info, not from data.
                rewardInt = data.TryGetInt("integral", 0);
            }
            else
            {
                rewardInt = data.TryGetInt("integral", 0);
            }

            if (type == 1)
            {
                stag = StageRewardEnum.Red;
            }
            else if (type == 3)
            {
                rewardCount = data.TryGetInt("user_pieces", 0);
                stag = StageRewardEnum.Item;
                url = data.TryGetString("image", "");
            }


            // Cash from a red envelope is credited when the panel closes, not here; props were
            // already added above.
            _rewardPnl.Open(stag, rewardInt,url, rewardCount);
        }
    }

    void OnlineRewardClick(GameObject go)
    {
        //打开 联网奖励;这个地方就不判断了，每次打开都请求
        _onlinePnl.Open();
    }

    //现金奖励 数据
    //必须请求数据之后才用得到
    public void SetOnlineBtn()
    {
        //网络稳定之后才用得到
        if (RewardStartStamp == 0)
        {
            return;
        }

        // Any running countdown is stopped before a new one starts, so repeated Open calls do not
        // stack timers.
        _txtTimer.ResetTimer();
        _txtTimer.StopAllCoroutines();
        //这个时间必须是从游戏开始结束时间来做比较，且要各自做判断
        long curStamp = Utils.DateUtils.GetCurTimeStamp();
        //下个阶段
        long nextStamp = OnlineRewardPnl.GetNextRewardTime();
        // 0 and -1 are special return values that get fixed texts instead of a countdown.
        if (nextStamp == 0)
        {
            _txtTimer.SetTimeText("可领取");
            return;
        }
        if (nextStamp == -1)
        {
            _txtTimer.SetTimeText("已领完");
            return;
        }

        // A restTime of 0 or less means the stage time has already passed, so the fixed text is
        // shown without a timer.
        long restTime = nextStamp - curStamp;
        Debug.LogError("下一阶段 时间  t:" + restTime + "   cur:" + curStamp);
        if (restTime > 0)
        {
            _txtTimer.StartTime(restTime);
            //阶段时间到了
            _txtTimer.endAction = new UnityEngine.Events.UnityAction(() =>
            {
                _txtTimer.ResetTimer();
                _txtTimer.StopAllCoroutines();
                Debug.LogError("end action StagePnl  set 可领取");
                _txtTimer.SetTimeText("可领取");
                SendRequest2NextOnline();
            });
        }
        else
        {
            _txtTimer.SetTimeText("可领取");
        }
    }

    /// <summary>
    /// Only the first stage still at Statu 0 whose minutes have passed is moved to 1 and reported;
    /// later stages wait for their own countdowns.
    /// </summary>
    void SendRequest2NextOnline()
    {
        // Elapsed whole minutes since RewardStartStamp: 930 seconds later gives 15, which reaches
        // a 15-minute stage.
        long curMin = (Utils.DateUtils.GetCurTimeStamp() - RewardStartStamp) / 60;
        for (int i = 0; i < OnlineRewardPnl.LstOnlineInfo.Count; i++)
        {
            if (OnlineRewardPnl.LstOnlineInfo[i].Statu == 0 && curMin >= OnlineRewardPnl.LstOnlineInfo[i].timeCount)
            {
                OnlineRewardPnl.LstOnlineInfo[i].Statu = 1;
                OnlineRewardPnl.LstOnlineInfo[i].IsSendReward = true;
                SendReportOnline(OnlineRewardPnl.LstOnlineInfo[i].timeCount);
                break;
            }
        }
    }

    public static void SendReportOnline(int min)
    {
        Dictionary<string, string> dict = new Dictionary<string, string>();
        
        dict.Add("uid", UserInfoModel.Instance.UserId);
        //minute分钟时间( 此奖励为时间奖励，例如15分钟的奖励对应为15 )
        dict.Add("minute", min.ToString() );

        // No callback handles the reply.
        Utils.NetworkUtils.SendHttpPostRequest(NetConstant.CS_ReportOnline,
          Utils.NetworkUtils.GetParamSrc(dict), null, false);
        //5分钟  10分钟  15分钟  20分钟  25分钟  30分钟
    }
}
