/*
 * Drives a one-yuan cash-out activity as a five-step state: not booked, booked, waiting for
 * invites, ready to cash and cashed. Opening the form redraws from the stored state and asks the
 * server for the current one. Booking and cashing requests move the state forward locally when the
 * reply validates. Every change ends in Refresh, which decides which buttons and texts are
 * visible. Invite and ad-view counts from the index reply appear only in the progress text.
 */
using DG.Tweening;
using LitJson;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

//实现领取一块钱的功能
public class OneCashUI : UIGF.BaseUIForm
{
    [SerializeField] Text _txtDescribe;

    [SerializeField] Text _txtDescribe2;
    [SerializeField] Text _txtActiveProgress;

    [SerializeField] GameObject _btnActive;
    [SerializeField] GameObject _btnActived;
    [SerializeField] GameObject _btnShare;
    [SerializeField] GameObject _btnWithDraw;

    [SerializeField] GameObject _btnCashed;

    [SerializeField] GameObject _btnTest;

    /// <summary>
    /// The number of invited players and how many of them reached ten ad views; both are filled
    /// from the index reply and shown by Refresh.
    /// </summary>
    int _curInvitePerson;
    int _curInvitePerson_ad;

    OneCashStatu _statu;

    string _describeWaitShare = "恭喜您已获得提现资格";
    string _describeCanCash = "恭喜您完成活动要求，可立即提现";

    string _describeBottomUnActive = "<color=white>预约成功后，</color>次日登录游戏可提现1元";
    string _describeBottomActived = "<color=white>您已经获得活动资格，</color>记得明日登陆游戏哦";

    /// <summary>
    /// {0} takes the invite count and {1} the count of invitees with ten ad views.
    /// </summary>
    string _progressFormat = "<color=#00FFF0>提现条件：</color>\n\n邀请1名玩家，且玩家观看广告次数满10次\n即可立即提现；\n当前邀请{0}人，满足观看广告10次{1}人。";
    public override void Init()
    {
        base.Init();

        BindListener();
    }
    public override void Open()
    {
        base.Open();

        // Refresh runs first with the state left from the previous reply, so the form shows the
        // last known state while the index request is pending; the callback redraws again.
        Refresh();
        Utils.NetworkUtils.SendHttpPostRequest(NetConstant.CS_OneCashIndex,
            Utils.NetworkUtils.GetParamSrc("uid", UserInfoModel.Instance.UserId), IndexCallBack, true);

    }
    void BindListener()
    {
        UGUIEventListener.Get(_btnActive).onClick = ActiveClick;
        UGUIEventListener.Get(_btnShare).onClick = ShareClick;
        UGUIEventListener.Get(_btnWithDraw).onClick = WithDrawClick;

        UGUIEventListener.Get(_btnTest).onClick = (a) =>
        {
            // Steps the state to the next enum value and redraws without contacting the server.
            _statu += 1;
            Refresh();
        };
    }

    void ActiveClick(GameObject go)
    {
        Utils.NetworkUtils.SendHttpPostRequest(NetConstant.CS_OneCashYuyue,
            Utils.NetworkUtils.GetParamSrc("uid", UserInfoModel.Instance.UserId), ActiveCallback, true);
    }
    void ShareClick(GameObject go)
    {
        //打开分享图片
        UIGF.UIManager.Instance.OpenUiForm<ShareUI>();
    }
    void WithDrawClick(GameObject go)
    {
        Utils.NetworkUtils.SendHttpPostRequest(NetConstant.CS_OneCashCash,
            Utils.NetworkUtils.GetParamSrc("uid", UserInfoModel.Instance.UserId), Cashcallback, true);
    }

    void IndexCallBack(UnityWebRequest uwr)
    {
        bool succ = false;
        string ret = uwr.downloadHandler.text;
        try
        {
            //{"status":0,"message":"执行成功","data":{"status":1,"invite_nums":0,"ads_nums":0}}
            JsonData tmpData = LitJson.JsonMapper.ToObject(ret);
            if (Utils.NetworkUtils.ValidateResponse(ref tmpData))
            {
                tmpData = tmpData["data"];
                //0:未预约, 1:已预约，2:待分享（预约完成但是未完成任务），3：达成任务可提现，4已提现
                //邀请1名玩家 且玩家观看广告10次
                succ = true;
                // Server codes 0 to 4 map in order to the five states. Any other code leaves
                // _statu as it was, while the counts below are still read.
                int status = tmpData.TryGetInt("status", 0);
                if (status == 0)
                {
                    _statu = OneCashStatu.UnActive;
                }else if(status == 1)
                {
                    _statu = OneCashStatu.Actived;
                }else if(status == 2)
                {
                    _statu = OneCashStatu.WaitShare;
                }else if(status == 3)
                {
                    _statu = OneCashStatu.CanCash;
                }else if(status == 4)
                {
                    _statu = OneCashStatu.Cashed;
                }

                _curInvitePerson = tmpData.TryGetInt("invite_nums", 0);
                _curInvitePerson_ad = tmpData.TryGetInt("ads_nums", 0);
            }
        }
        catch (System.Exception ex)
        {
            LogUtils.LogError(ex.Message);
        }

        // Refresh only after a validated reply; after a parse error or failed validation the form
        // keeps its earlier look.
        if (succ)
        {
            Refresh();
        }
    }
    void ActiveCallback(UnityWebRequest uwr)
    {
        bool succ = false;
        string ret = uwr.downloadHandler.text;
        try
        {
            JsonData tmpData = LitJson.JsonMapper.ToObject(ret);
            if (Utils.NetworkUtils.ValidateResponse(ref tmpData))
            {
                succ = true
                    ;
            }
        }
        catch (System.Exception ex)
        {
            LogUtils.LogError(ex.Message);
        }

        if (succ)
        {
            // The booked state is set locally from the reply's success alone; the index request is
            // not repeated.
            _statu = OneCashStatu.Actived;
            Refresh();
        }
    }
    void Cashcallback(UnityWebRequest uwr)
    {
        bool succ = false;
        string ret = uwr.downloadHandler.text;
        try
        {
            JsonData tmpData = LitJson.JsonMapper.ToObject(ret);
            if (Utils.NetworkUtils.ValidateResponse(ref tmpData))
            {
                succ = true
                    ;
            }
        }
        catch (System.Exception ex)
        {
            LogUtils.LogError(ex.Message);
        }

        if (succ)
        {
            TipsManager.Instance.OpenTips("已申请提现，请到提现记录查看");
            _statu = OneCashStatu.Cashed;
            Refresh();
        }
    }

    public void Refresh()
    {
        // Each state shows one action element: UnActive the book button, Actived the booked
        // marker, WaitShare the share button, CanCash the withdraw button and Cashed the cashed
        // marker.
        _btnCashed.SetActive(_statu == OneCashStatu.Cashed);

        _txtDescribe2.gameObject.SetActive( _statu == OneCashStatu.UnActive || _statu == OneCashStatu.Actived);
        // Every state other than UnActive is given the booked-hint text, but the line is visible
        // only in UnActive and Actived.
        _txtDescribe2.text = _statu == OneCashStatu.UnActive ? _describeBottomUnActive : _describeBottomActived;

        _btnActive.SetActive(_statu == OneCashStatu.UnActive);
        _btnActived.SetActive(_statu == OneCashStatu.Actived);
        _btnShare.SetActive(_statu == OneCashStatu.WaitShare);
        _btnWithDraw.SetActive( _statu == OneCashStatu.CanCash);
        _txtDescribe.gameObject.SetActive(_statu == OneCashStatu.WaitShare ||  _statu == OneCashStatu.CanCash);
        if (_statu == OneCashStatu.WaitShare)
        {
            _txtDescribe.text = _describeWaitShare;
        }else if( _statu == OneCashStatu.CanCash)
        {
            _txtDescribe.text = _describeCanCash;
        }
        else
        {
            _txtDescribe.text = string.Empty;
        }
        _txtActiveProgress.gameObject.SetActive( _statu == OneCashStatu.WaitShare || _statu == OneCashStatu.CanCash);
        // The progress text is rebuilt on every call, even while hidden, so it is already current
        // when the state reaches WaitShare or CanCash.
        _txtActiveProgress.text = StringUtils.Format(_progressFormat, _curInvitePerson, _curInvitePerson_ad);
    }
}
