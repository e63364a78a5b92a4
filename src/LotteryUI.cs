/*
 * Shows a six-slot prize wheel whose items and remaining spin count come from an index request
 * sent on Open. A spin is free when six spins remain; otherwise a rewarded ad must complete first.
 * The spin request's reply names the prize slot, applies the prize to the user model and rotates
 * the plate to it, then opens the reward panel when the rotation ends. _state blocks new spins and
 * Close while a spin is pending.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UIGF;
using Utils;
using LitJson;
public class LotteryUI : BaseUIForm
{
    [SerializeField]
    private List<LotteryItem> _items;

    [SerializeField]
    private GameObject _btnLottryVideo;
    [SerializeField]
    private GameObject _btnLottryNormal;
    [SerializeField]
    private GameObject _logo;
    [SerializeField]
    private RectTransform _traPlate;
    [SerializeField]
    private RectTransform _tralight;
    [SerializeField]
    private Text _txtLeftTimes;
    [SerializeField]
    private LotRewardPnl _pnl;

    /// <summary>
    /// Maps a prize pid from the server to the zero-based wheel slot it was laid out in.
    /// </summary>
    Dictionary<int, int> _dictId = new Dictionary<int, int>();
    private int _leftTimes;
  
    /// <summary>
    /// Slot 0 is centred at -30 degrees and each slot spans 60 degrees.
    /// </summary>
    private int _startDegree = -30;
    private int _eachDegree = 60;
    private bool _state = true;

    public override void Init()
    {
        base.Init();
        UGUIEventListener.Get(_btnLottryVideo).onClick = LotteryClick;
        UGUIEventListener.Get(_btnLottryNormal).onClick = LotteryClick;
        UGUIEventListener.Get(_logo).onClick = (a) =>
        {
            // Tapping the logo switches on debug logging.
            ApplicationController.Instance.isDebugLog=true;
        };
    }

    public override void Open()
    {
        base.Open();
        NetworkUtils.SendHttpPostRequest(NetConstant.CS_LotIndex, NetworkUtils.GetParamSrc("uid", UserInfoModel.Instance.UserId),
             IndexCallback, true, null);
    }
    int t=0;
    int curAngle=0;
    /// <summary>
    /// Every 30 frames turns the light 15 degrees, wrapping to 0 at 360, so its speed depends on
    /// frame rate.
    /// </summary>
    private void Update() {
        t++;
        if(t==30){
            t=0;
            curAngle+=15;
            if(curAngle==360){
                curAngle=0;
            }
            _tralight.localRotation=Quaternion.Euler(0,0,curAngle);
        }
        
    }
    private void RefreshView()
    {
        _txtLeftTimes.text = StringUtils.Format("剩余抽奖次数：{0} 次", _leftTimes);
        // Exactly six remaining spins shows the free button; any other count shows the video
        // button.
        _btnLottryVideo.SetActive(_leftTimes != 6);
        _btnLottryNormal.SetActive(_leftTimes == 6);
    }

    private void IndexCallback(UnityWebRequest uwr)
    {
        // Slots are filled in reply order; a repeated pid makes Add throw, which is only logged
        // and leaves later slots unfilled.
        _dictId.Clear();
        string text = uwr.downloadHandler.text;
        try
        {
            JsonData json = JsonMapper.ToObject(text);
            if (NetworkUtils.ValidateResponse(ref json))
            {
                json = json["data"];
                _leftTimes = json.TryGetInt("free_nums");
                json = json["lottery_info"];
                int index = 0;
                foreach (JsonData item in json)
                {
                    int pid = item.TryGetInt("pid");
                    _items[index].SetData(item.TryGetString("icon"), item.TryGetString("title"), pid);
                    _dictId.Add(pid, index);
                    index++;
                }
            }
        }
        catch (Exception ex)
        {
            LogUtils.LogError(ex.Message);
        }
        RefreshView();
    }

    private void LotteryClick(GameObject go)
    {
        if (!_state)
            return;
        if (_leftTimes <= 0)
        {
            TipsManager.Instance.OpenTips("抽奖次数不够了");
            return;
        }
        if (_leftTimes == 6)
        {
            DoLottery(true);
        }
        else
        {
            // DoLottery receives whether the ad was completed.
            AdManager.Instance.RequestReward(true, DoLottery);
        }
    }

    private void DoLottery(bool isCom)
    {
        // When the ad was not completed nothing is sent and _state stays true.
        if (isCom)
        {
            _state = false;
            // The callback passed last sets _state back to true so the wheel can be tried again.
            NetworkUtils.SendHttpPostRequest(NetConstant.CS_Lot, NetworkUtils.GetParamSrc("uid", UserInfoModel.Instance.UserId), LotteryCallback,
                false, a => { _state = true; });
        } 
    }

    /// <summary>
    /// Spins to a random pid from 1 to 6 with no request, using the same angle rule as
    /// LotteryCallback.
    /// </summary>
    void TestLot(){
        _leftTimes--;
        int randomPid = UnityEngine.Random.Range(1, 7);
        Debug.LogError(randomPid);
        int angel = _startDegree + (_dictId[randomPid] * _eachDegree) + 360 * 20 + UnityEngine.Random.Range(10, _eachDegree - 10);
        _traPlate.DOLocalRotate(new Vector3(0, 0, angel), 5, RotateMode.FastBeyond360).SetEase(Ease.OutSine).onComplete = () =>
        {
            _state = true;
        };
        RefreshView();

    }
    private void LotteryCallback(UnityWebRequest uwr)
    {
        // The count drops before the reply is checked, so it also drops when the reply is refused
        // or fails to parse.
        _leftTimes--;
        string text = uwr.downloadHandler.text;
        try
        {
            JsonData json = JsonMapper.ToObject(text);
            if (NetworkUtils.ValidateResponse(ref json))
            {
                json = json["data"];
                int pid = json.TryGetInt("pid");
                // Twenty full turns plus the slot angle plus 10 to 49 degrees inside the slot.
                // Example: slot 2 with an offset of 30 gives -30 + 120 + 7200 + 30 = 7320 degrees.
                int angel = _startDegree + (_dictId[pid] * _eachDegree) + 360 * 20 + UnityEngine.Random.Range(10, _eachDegree - 10);
                LotReward lt = LotReward.Bomb;
                int intReward = 0;
                string name = string.Empty;
                // Pid 1 grants one prop, checked in the order ver, hor, bomb, color; if none is at
                // least 1, the reward shows as Bomb and no prop is added.
                if (pid == 1)
                {
                    json = json["props_info"];
                    if (json.TryGetInt("ver") >= 1)
                    {
                        lt = LotReward.Ver;
                        UserInfoModel.Instance.AddProp(ProperStat.Ver);
                    }
                    else if (json.TryGetInt("hor") >= 1)
                    {
                        lt = LotReward.Hor;
                        UserInfoModel.Instance.AddProp(ProperStat.Hor);
                    }
                    else if (json.TryGetInt("bomb") >= 1)
                    {
                        lt = LotReward.Bomb;
                        UserInfoModel.Instance.AddProp(ProperStat.Bomb);
                    }
                    else if (json.TryGetInt("color") >= 1)
                    {
                        lt = LotReward.Color;
                        UserInfoModel.Instance.AddProp(ProperStat.ColorBomb);
                    }
                }
                else if (pid == 4)
                {
                    lt = LotReward.Fhcs;
                    UserInfoModel.Instance.Fh_earn = json.TryGetInt("integral");
                    UserInfoModel.Instance.Fh_id =json.TryGetString("lb_id");
                    UserInfoModel.Instance.Fh_endTime = json.TryGetString("deadline");
                }
                else if (pid == 5)
                {
                    lt = LotReward.Red;
                    intReward = json.TryGetInt("integral");
                    // The integral is divided by 10000 and rounded to two places, so 15000 shows
                    // as 1.5.
                    name = StringUtils.Format("{0} 元现金红包", Math.Round(intReward / 10000f, 2));
                }
                // _state returns to true when the spin finishes; a refused spin or a reply that
                // throws before this frees spins and Close at once.
                _traPlate.DOLocalRotate(new Vector3(0, 0, angel), 5, RotateMode.FastBeyond360).SetEase(Ease.OutSine).onComplete = () =>
                 {
                     _state = true;
                     _pnl.Open(name, lt, intReward);
                 };
            }
            else
            {
                _state = true;
            }
        }
        catch (Exception ex)
        {
            LogUtils.LogError(ex.Message);
            _state = true;
        }
        RefreshView();
    }
    public override void Close()
    {
        // Closing is refused while a spin is pending.
        if (!_state)
            return;
        base.Close();
    }
}
