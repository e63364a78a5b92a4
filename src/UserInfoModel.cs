using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

/// <summary>
/// The logged-in player. LoginSuccess fills it from the user-info reply; the forms then change it
/// locally after each server grant. Cash is kept in points of 1/10000 yuan, so 12345 shows as
/// 1.23元. Every change of cash, props or profile raises the matching event.
/// </summary>
public class UserInfoModel
{
    public delegate void UserPropDel();

    private static UserInfoModel _instance;

    public static UserInfoModel Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new UserInfoModel();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Set by the version check: the build is under store review, so ads and splash are skipped.
    /// </summary>
    public static bool IsInCheck;
    public static bool IOSSplash;
    public static bool AndroidSplash;

    public event Action RefreshCash;
    public event UserPropDel RefreshProp;
    public event Action UserInfoRefresh;
    /// <summary>
    /// Raised by the sign form after a sign-in, so these two stay plain delegates callers invoke.
    /// </summary>
    public Action SignRefresh;
    /// <summary>
    /// Asks the pad to re-check the reward-centre alert; true forces the server query.
    /// </summary>
    public Action<bool> redPointRefresh_task;

    public string UserId = string.Empty;
    public string ShowID = string.Empty;
    public string WxNick = string.Empty;
    public string WxAvtar = string.Empty;
    public string WxOpenId = string.Empty;
    public string WxUnionId = string.Empty;
    /// <summary>
    /// The head downloaded from WxAvtar, cached by the share form.
    /// </summary>
    public Sprite HeadSpr;
    public string AliAccount = string.Empty;
    public string AliNick = string.Empty;
    public string BxId = string.Empty;
    public string BxUpdateUrl = string.Empty;
    public string InviteUrl = string.Empty;

    public int UserCurLevel = 1;
    /// <summary>
    /// Phones collected through the board effects.
    /// </summary>
    public int PhoneNumber;
    /// <summary>
    /// The red-envelope total in yuan, with the message shown while it is below the requirement.
    /// </summary>
    public float _redEp;
    public string CashReqMsg = string.Empty;
    public string TodayFhNum = "0";

    public Dictionary<ProperStat, int> PropCount = new Dictionary<ProperStat, int>();
    public int PropGetToday;
    public int PropGetMax;
    public int LeftRedEvlopCount;
    public int FullScreenProb;
    public int VideoLeftTimes;
    public string VideoNoneTips = string.Empty;
    public bool IsTodaySign;
    public bool IsGetNewer;

    /// <summary>
    /// The running timed dividend: its id, deadline timestamp in seconds and amount in points. An
    /// empty id means none is running.
    /// </summary>
    public string Fh_id = string.Empty;
    public string Fh_endTime = string.Empty;
    public int Fh_earn;

    private int _userCash;

    public int UserCash
    {
        get
        {
            return _userCash;
        }
        set
        {
            _userCash = value;
            RefreshCash?.Invoke();
        }
    }

    private UserInfoModel()
    {
        foreach (ProperStat s in Enum.GetValues(typeof(ProperStat)))
        {
            PropCount[s] = 0;
        }
    }

    /// <summary>
    /// Fills the player from the "data" of the user-info reply. Missing fields keep their
    /// defaults, so a short reply still opens the game.
    /// </summary>
    public void LoginSuccess(ref JsonData jd)
    {
        UserId = jd.TryGetString("uid", UserId);
        ShowID = jd.TryGetString("show_id", UserId);
        WxNick = jd.TryGetString("nickname");
        WxAvtar = jd.TryGetString("avatar");
        WxOpenId = jd.TryGetString("wx_openid");
        WxUnionId = jd.TryGetString("wx_unionid");
        AliAccount = jd.TryGetString("ali_account");
        AliNick = jd.TryGetString("ali_nickname");
        BxId = jd.TryGetString("bx_id");
        BxUpdateUrl = jd.TryGetString("bx_update_url");
        InviteUrl = jd.TryGetString("invite_url");
        HeadSpr = null;

        UserCurLevel = jd.TryGetInt("level", 1);
        PropGetToday = jd.TryGetInt("prop_today");
        PropGetMax = jd.TryGetInt("prop_max");
        LeftRedEvlopCount = jd.TryGetInt("red_left");
        FullScreenProb = jd.TryGetInt("full_screen_prob");
        VideoLeftTimes = jd.TryGetInt("video_left");
        TodayFhNum = jd.TryGetString("today_fh", "0");
        CashReqMsg = jd.TryGetString("cash_msg");
        IsTodaySign = jd.TryGetBool("today_sign");
        IsGetNewer = jd.TryGetBool("newer");

        Fh_id = jd.TryGetString("lb_id");
        Fh_endTime = jd.TryGetString("deadline");
        Fh_earn = jd.TryGetInt("fh_earn");

        JsonData gift = jd.ContainsKey("cashGift") ? jd["cashGift"] : null;
        _redEp = gift.TryGetFloat("cashGiftCount");

        // The server numbers props ver, hor, bomb, colorBomb, as ProperStat does.
        JsonData props = jd.ContainsKey("props") ? jd["props"] : null;
        PropCount[ProperStat.Ver] = props.TryGetInt("ver");
        PropCount[ProperStat.Hor] = props.TryGetInt("hor");
        PropCount[ProperStat.Bomb] = props.TryGetInt("bomb");
        PropCount[ProperStat.ColorBomb] = props.TryGetInt("colorBomb");
        RefreshProp?.Invoke();

        UserCash = jd.TryGetInt("integral");
        UserInfoRefresh?.Invoke();
    }

    /// <summary>
    /// Tells the views that the nickname or avatar changed; the cached head belongs to the old
    /// avatar and is dropped.
    /// </summary>
    public void ChangeInfo()
    {
        HeadSpr = null;
        UserInfoRefresh?.Invoke();
    }

    public void AddProp(ProperStat s, int n = 1)
    {
        PropCount[s] += n;
        RefreshProp?.Invoke();
    }

    /// <summary>
    /// Spends one of the prop; the caller has checked that one is left.
    /// </summary>
    public void UseProp(ProperStat s)
    {
        PropCount[s] -= 1;
        RefreshProp?.Invoke();
    }

    /// <summary>
    /// Adds points the server has granted.
    /// </summary>
    public void AddCash(int integral)
    {
        UserCash += integral;
    }

    /// <summary>
    /// Applies a withdrawal the server accepted; the caller passes the tier's points as a negative
    /// change, having checked that the balance covers them.
    /// </summary>
    public void WithDraw(int integral)
    {
        UserCash += integral;
    }
}
