/*
 * Runs the main screen's top pad. It wires buttons that open other UI forms or panels, and keeps
 * the cash label, avatar and reward-center red point in step with UserInfoModel events subscribed
 * in Awake and removed in OnDestroy. RefreshFhInfo fills the progress bar toward the next fh
 * stage. GetFhcs starts a separate chain: RollFh counts the earnings up each second until the
 * deadline, RequestFhcs claims them, RewardUI opens with SendRequestCs as its callback, and any
 * newly found lb_id hands control back to MainUI.GetFhcs.
 */
using DG.Tweening;
using LitJson;
using Spine.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using UIGF;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Utils;

public class MainUIPad : MonoBehaviour
{
    [SerializeField] private Text _txtFh;
    [SerializeField] private Text _txtFhStage;
    [SerializeField] private Text _txtPs;
    [SerializeField] private GameObject _btnSign;
    [SerializeField] private GameObject _btnPhone;
    [SerializeField] private GameObject _btnPhone2;
    [SerializeField] private GameObject _btnRewardCenter;
    [SerializeField] private GameObject _btnRewardCenter2;
    [SerializeField] private GameObject _btnMenu;
    /// <summary>
    /// The animated red-point form of the reward-center button; RewardCenterStatuCall shows it in
    /// place of _btnRewardCenter.
    /// </summary>
    [SerializeField] private SkeletonGraphic _btnRC;
    [SerializeField] private SkeletonGraphic _btnRC2;
    [SerializeField] private GameObject _btnFhCenter;
    [SerializeField] private GameObject _btnCash;
    [SerializeField] private Image _imgHead;
    [SerializeField] private Image _imgAvatar;
    [SerializeField] private RectTransform _traProgress;
    [SerializeField] private Text _txtCash;
    [SerializeField] private GameObject _objFhMoney;
    [SerializeField] private Text _txtFhMoney;
    [SerializeField] private GameObject _btnLot;
    [SerializeField] private GameObject _btnLot2;
    [SerializeField] private MainMenuPnl _menuPnl;
    [SerializeField] private GameObject _btnOnlineReward;
    [SerializeField] private Timer _txtTimer;
    [SerializeField] private OnlineRewardPnl _onlinePnl;
    [SerializeField] private GameObject _btnInvite;
    [SerializeField] private GameObject _btnOneCash;

    /// <summary>
    /// Built on the first RefreshCash call and kept alive, so later refreshes only restart it.
    /// </summary>
    private Sequence _seqRed;
    /// <summary>
    /// Full bar width read from the layout in Awake; RefreshFhInfo scales it by level/stage.
    /// </summary>
    private float MaxProgress;
    private Vector2 _progressSize;
    /// <summary>
    /// True when the current level equals its stage target, for example level 7 of stage 7.
    /// </summary>
    public bool IsThisFhLevel;
    private void Awake()
    {
        UGUIEventListener.Get(_btnSign, true, true).onClick = SignClick;
        UGUIEventListener.Get(_btnPhone, true, true).onClick = PhoneClick;
        UGUIEventListener.Get(_btnPhone2, true, true).onClick = PhoneClick;
        UGUIEventListener.Get(_btnRewardCenter, true, true).onClick = RewardCenterClick;
        // The plain and red-point variants share the same handlers, so only their visibility
        // differs.
        UGUIEventListener.Get(_btnRC.gameObject, true, true).onClick = RewardCenterClick;
        UGUIEventListener.Get(_btnRewardCenter2, true, true).onClick = RewardCenterClick;
        UGUIEventListener.Get(_btnRC2.gameObject, true, true).onClick = RewardCenterClick;
        UGUIEventListener.Get(_btnCash, true, true).onClick = CashClick;
        UGUIEventListener.Get(_btnFhCenter, true, true).onClick = FhClick;
        UGUIEventListener.Get(_imgHead.gameObject, true, true).onClick = HeadClick;
        UGUIEventListener.Get(_btnLot, true, true).onClick = LotClick;
        UGUIEventListener.Get(_btnLot2, true, true).onClick = LotClick;
        UGUIEventListener.Get(_btnMenu, true, true).onClick = MenuClick;
        UGUIEventListener.Get(_btnOnlineReward, true, true).onClick = OnlineRewardClick;
        UGUIEventListener.Get(_btnInvite, true, true).onClick = InviteClick;
        UGUIEventListener.Get(_btnOneCash, true, true).onClick = OneCashClick;
        // TodayFhNum is read only here, so a later change is not shown until the pad is rebuilt.
        _txtFh.text = StringUtils.Format("{0} 元", UserInfoModel.Instance.TodayFhNum);
        _progressSize = _traProgress.sizeDelta;
        MaxProgress = _progressSize.x;
        // Keeps the designed height but empties the bar until RefreshFhInfo sets the real width.
        _traProgress.sizeDelta = new Vector2(0, _progressSize.y);
        RefreshCash();
        // Each subscription here has a matching removal in OnDestroy, so a new one must be
        // unsubscribed there too.
        UserInfoModel.Instance.RefreshCash += RefreshCash;
        UserInfoModel.Instance.UserInfoRefresh += RefreshHead;
        UserInfoModel.Instance.redPointRefresh_task += RefreshRC;
        RefreshHead();
        // SetLoops(-1) shakes the stage label forever.
        _txtFhStage.transform.DOShakeScale(1, 0.2f, 3, 90, true).SetLoops(-1);
    }
    public void RefreshHead()
    {
        // Skips the download for an empty avatar URL; the sprite is replaced only when the
        // coroutine returns one.
        if (!string.IsNullOrEmpty(UserInfoModel.Instance.WxAvtar))
        {
            StartCoroutine(NetworkUtils.DownloadImage(UserInfoModel.Instance.WxAvtar, (s) => _imgAvatar.sprite = s));
        }
    }
    private void RefreshRC(bool nessesary)
    {
        // Once the red point is showing, non-forced refreshes send no request; only nessesary
        // forces a recheck.
        if (nessesary || !_btnRC.gameObject.activeSelf)
            NetworkUtils.SendHttpPostRequest(NetConstant.CS_RewardCenter, NetworkUtils.GetParamSrc("uid", UserInfoModel.Instance.UserId), RewardCenterStatuCall, false);
    }
    private void RewardCenterStatuCall(UnityWebRequest uwr)
    {
        string text = uwr.downloadHandler.text;
        bool isShowRed = false;
        try
        {
            JsonData jsonData = JsonMapper.ToObject(text);
            if (NetworkUtils.ValidateResponse(ref jsonData))
            {
                jsonData = jsonData["data"];
                isShowRed = jsonData.TryGetBool("today_sign");
                // The sign condition turns the red point on only when the local model says signed
                // today and the server's today_sign is false; every other combination gives false
                // here.
                if (UserInfoModel.Instance.IsTodaySign && !isShowRed)
                    isShowRed = true;
                else
                    isShowRed = false;
                if (!isShowRed)
                {
                    foreach (JsonData item in jsonData["today"]["today_task"])
                    {
                        if (item.TryGetInt("completed") == 1)
                        {
                            isShowRed = true;
                            break;
                        }
                    }
                }
                // The newbie list is read only when the serialized data mentions newbie, so a
                // response without that section is never indexed.
                if (!isShowRed && jsonData.ToJson().Contains("newbie"))
                {
                    foreach (JsonData item in jsonData["newbie"]["newbie_task"])
                    {
                        if (item.TryGetInt("completed") == 1)
                        {
                            isShowRed = true;
                            break;
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            LogUtils.LogError(e.Message, true);
        }
        // Exactly one of the two buttons is visible. After an exception, isShowRed keeps whatever
        // it held when the exception was thrown.
        _btnRewardCenter.SetActive(!isShowRed);
        _btnRC.gameObject.SetActive(isShowRed);
    }
    private void RefreshCash()
    {
        // UserCash is stored in ten-thousandths of a yuan: 12345 shows as 1.23元.
        _txtCash.text = StringUtils.Format("{0}元", Math.Round(UserInfoModel.Instance.UserCash / 10000f, 2));
        if (_seqRed == null)
        {
            _seqRed = DOTween.Sequence();
            // Waits 1 s, then pulses to 1.2 scale and back twice. SetAutoKill(false) keeps the
            // sequence reusable by Restart.
            _seqRed.Append(_txtCash.transform.DOScale(1.2f, 0.05f).SetDelay(1f)).Append(_txtCash.transform.DOScale(1f, 0.1f)).Append(_txtCash.transform.DOScale(1.2f, 0.05f)).Append(_txtCash.transform.DOScale(1f, 0.1f)).SetAutoKill(false);
        }
        else
        {
            _seqRed.Restart();
        }
    }
    public void RefreshFhInfo()
    {
        int level = UserInfoModel.Instance.UserCurLevel;
        int stage;
        // Levels 2 to 19 map to the top of their group of three: 2 to 4 give 4, 5 to 7 give 7, and
        // 17 to 19 give 19.
        if (level == 1)
        {
            stage = 1;
        }
        else if (level < 20)
        {
            stage = ((level - 2) / 3 + 1) * 3 + 1;
        }
        else
        {
            // Integer division truncates toward zero, so levels 20 to 25 give 25, 26 to 30 give
            // 30, and so on in steps of five.
            stage = (level - 21) / 5 * 5 + 20 + 5;
        }
        _txtFhStage.text = stage.ToString();
        _txtPs.text = StringUtils.Format("{0}/{1}", level, stage);
        // The float cast avoids integer division; for example, level 5 of stage 7 fills 5/7 of
        // MaxProgress.
        _progressSize.x = level / (float)stage * MaxProgress;
        _traProgress.sizeDelta = _progressSize;
        IsThisFhLevel = level == stage;
    }
    private void CashClick(GameObject go)
    {
        UIManager.Instance.OpenUiForm<CashUI>();
    }
    private void LotClick(GameObject go)
    {
        UIManager.Instance.OpenUiForm<LotteryUI>();
    }
    private void MenuClick(GameObject go)
    {
        _menuPnl.Open();
    }
    private void SignClick(GameObject go)
    {
        ThirdPartySdkManager.Instance.UmengCollect(Anlytics.click_chick_in);
        UIManager.Instance.OpenUiForm<SignUI>();
    }
    private void HeadClick(GameObject go)
    {
        UIManager.Instance.OpenUiForm<SetUI>();
    }
    private void PhoneClick(GameObject go)
    {
        ThirdPartySdkManager.Instance.UmengCollect(Anlytics.click_phone);
        UIManager.Instance.OpenUiForm<PhoneUI>();
    }
    private void RewardCenterClick(GameObject go)
    {
        ThirdPartySdkManager.Instance.UmengCollect(Anlytics.click_welfare);
        UIManager.Instance.OpenUiForm<RewardCenterUI>();
    }
    private void FhClick(GameObject go)
    {
        UIManager.Instance.OpenUiForm<FHUI>();
    }
    private void OneCashClick(GameObject go)
    {
        UIManager.Instance.OpenUiForm<OneCashUI>();
    }
    private void InviteClick(GameObject go)
    {
        UIManager.Instance.OpenUiForm<InviteUIs>();
    }
    public void GetFhcs()
    {
        // The money panel stays visible until RollFh finishes and hides it.
        _objFhMoney.SetActive(true);
        StartCoroutine(RollFh());
    }
    private IEnumerator RollFh()
    {
        int restTime = (int)(long.Parse(UserInfoModel.Instance.Fh_endTime) - DateUtils.GetCurTimeStamp());
        // Yuan added per second so the total reaches Fh_earn at the deadline, e.g. 36000 over 3600
        // s -> 0.001元 per tick. A deadline already reached counts as one second.
        float money = UserInfoModel.Instance.Fh_earn / (float)Math.Max(restTime, 1) / 10000f;
        float cur = 0;
        _txtFhMoney.text = StringUtils.Format("{0}元", Math.Round(cur, 4));
        // Runs restTime + 1 one-second ticks; a deadline already passed skips the loop and claims
        // at once.
        for (; restTime >= 0; restTime--)
        {
            yield return WaitforUtils.WaitForSeconds(1f);
            cur += money;
            _txtFhMoney.text = StringUtils.Format("{0}元", Math.Round(cur, 4));
        }
        _objFhMoney.SetActive(false);
        // The claim is sent only after the count-up ends, using the Fh_id current at that moment.
        RequestFhcs();
    }
    private void RequestFhcs()
    {
        var dictNeed = new Dictionary<string, string>();
        dictNeed.Add("uid", UserInfoModel.Instance.UserId);
        dictNeed.Add("lb_id", UserInfoModel.Instance.Fh_id);
        NetworkUtils.SendHttpPostRequest(NetConstant.CS_FDGet, NetworkUtils.GetParamSrc(dictNeed), GetFdCallback);
    }
    private void GetFdCallback(UnityWebRequest uwr)
    {
        string text = uwr.downloadHandler.text;
        bool isSuccess = false;
        try
        {
            JsonData jsonData = JsonMapper.ToObject(text);
            if (NetworkUtils.ValidateResponse(ref jsonData))
            {
                isSuccess = true;
            }
        }
        catch (Exception e)
        {
            LogUtils.LogError(e.Message, true);
        }
        if (isSuccess)
        {
            // RewardUI opens only after a validated claim, and it is given SendRequestCs to look
            // for the next round.
            UIManager.Instance.OpenUiForm<RewardUI>().SetFhcs(SendRequestCs);
        }
    }
    private void SendRequestCs()
    {
        NetworkUtils.SendHttpPostRequest(NetConstant.CS_FindCS, NetworkUtils.GetParamSrc("uid", UserInfoModel.Instance.UserId), GetFindCSCallBack);
    }
    private void GetFindCSCallBack(UnityWebRequest uwr)
    {
        string text = uwr.downloadHandler.text;
        bool isFound = false;
        try
        {
            JsonData jsonData = JsonMapper.ToObject(text);
            if (NetworkUtils.ValidateResponse(ref jsonData))
            {
                jsonData = jsonData["data"];
                // Looks for lb_id in the raw response text; a response without it leaves the model
                // unchanged and starts nothing.
                if (text.Contains("lb_id"))
                {
                    UserInfoModel.Instance.Fh_id = jsonData.TryGetString("lb_id");
                    UserInfoModel.Instance.Fh_endTime = jsonData.TryGetString("deadline");
                    // Stored before GetFhcs so that RollFh reads the new deadline and amount.
                    UserInfoModel.Instance.Fh_earn = jsonData.TryGetInt("integral");
                    isFound = true;
                }
            }
        }
        catch (Exception e)
        {
            LogUtils.LogError(e.StackTrace, true);
        }
        if (isFound)
        {
            // MainUI.Open would start a roll of its own as well, so the open form is only asked.
            UIManager.Instance.GetExistsUiForm<MainUI>().GetFhcs();
        }
    }
    private void OnlineRewardClick(GameObject go)
    {
        _onlinePnl.Open();
    }
    public void SetOnlineBtn()
    {
        // The stage panel, a sibling under MainUI, drives the same online timer even while hidden.
        transform.parent.GetComponentInChildren<StagePnl>(true).SetOnlineBtn();
    }
    private void SendRequest2NextOnline()
    {
    }
    public static void SendReportOnline(int min)
    {
    }
    public void OnDestroy()
    {
        // Removes the handlers added in Awake so that UserInfoModel does not keep calling into a
        // destroyed pad.
        UserInfoModel.Instance.RefreshCash -= RefreshCash;
        UserInfoModel.Instance.UserInfoRefresh -= RefreshHead;
        UserInfoModel.Instance.redPointRefresh_task -= RefreshRC;
    }
}
