/*
 * Builds every game-server URL the client calls by joining one shared base address with a fixed
 * path. The base is kept in a single static field. That field is filled from the environment when
 * the type initialises and can be replaced later through Server. Every endpoint property reads
 * Server on each call, so a URL fetched after a change uses the new base, while strings a caller
 * already holds keep the old one. No request is sent from here; callers only take the strings.
 */
using System;

/// <summary>
/// The game server's endpoint URLs. Every URL is built on <see cref="Server"/>, a setting: it starts
/// from the GAME_SERVER environment variable when that is set, else this machine on port 8080, and
/// may be changed at run time (a test points it at a server it started on a free port).
/// </summary>
public static class NetConstant
{
    /// <summary>
    /// The initializer runs no later than the first use of any member. After that, changing the
    /// environment variable has no effect, and only the Server setter can move the base.
    /// </summary>
    private static string _server = FromEnvironment();

    /// <summary>
    /// Runs once, from the initializer of _server. The Server setter does not call it, so assigning
    /// Server never restores the environment value or the local default.
    /// </summary>
    private static string FromEnvironment()
    {
        var env = Environment.GetEnvironmentVariable("GAME_SERVER");
        return string.IsNullOrWhiteSpace(env) ? "http://127.0.0.1:8080" : env.Trim().TrimEnd('/');
    }

    /// <summary>Base address of the game server, without a trailing slash.</summary>
    public static string Server
    {
        get
        {
            return _server;
        }
        set
        {
            // The value is normalised the same way as the environment value, but with no fallback:
            // setting "" or "/" leaves an empty base, after which CS_Login reads just "/login". A
            // null value throws NullReferenceException from Trim.
            _server = value.Trim().TrimEnd('/');
        }
    }

    // Start screen
    public static string CS_Login
    {
        get
        {
            return Server + "/login";
        }
    }

    public static string CS_GetUserInfo
    {
        get
        {
            return Server + "/user/info";
        }
    }

    public static string CS_VersionCheck
    {
        get
        {
            return Server + "/version";
        }
    }

    public static string CS_ConfCheck
    {
        get
        {
            return Server + "/conf/check";
        }
    }

    public static string CS_ConfigAdr
    {
        get
        {
            return Server + "/conf/list";
        }
    }

    // Sign-in
    public static string CS_SignIndex
    {
        get
        {
            return Server + "/sign/index";
        }
    }

    public static string CS_Sign
    {
        get
        {
            return Server + "/sign";
        }
    }

    public static string CS_SignDouble
    {
        get
        {
            return Server + "/sign/double";
        }
    }

    // Levels, props and board envelopes
    public static string CS_CheckIntegral
    {
        get
        {
            return Server + "/level/integral";
        }
    }

    public static string CS_CheckRndIntegral
    {
        get
        {
            return Server + "/level/rnd";
        }
    }

    public static string CS_RecvRndIntegral
    {
        get
        {
            return Server + "/level/rnd/recv";
        }
    }

    public static string CS_GameRedEvlop
    {
        get
        {
            return Server + "/redenvelope/game";
        }
    }

    public static string CS_Prop
    {
        get
        {
            return Server + "/prop";
        }
    }

    public static string CS_MissionVideo
    {
        get
        {
            return Server + "/level/mission";
        }
    }

    public static string CS_LevelReward
    {
        get
        {
            return Server + "/level/reward";
        }
    }

    // Stage map, lottery, online-time rewards
    public static string CS_StageReward
    {
        get
        {
            return Server + "/stage/rewards";
        }
    }

    public static string CS_StageRewardRec
    {
        get
        {
            return Server + "/stage/reward/recv";
        }
    }

    public static string CS_LotIndex
    {
        get
        {
            return Server + "/lottery/index";
        }
    }

    public static string CS_Lot
    {
        get
        {
            return Server + "/lottery";
        }
    }

    public static string CS_ReportOnline
    {
        get
        {
            return Server + "/online/report";
        }
    }

    public static string CS_OnlineIndex
    {
        get
        {
            return Server + "/online/index";
        }
    }

    public static string CS_RecvOLReward
    {
        get
        {
            return Server + "/online/recv";
        }
    }

    // Lucky bag and timed dividends
    public static string CS_FD
    {
        get
        {
            return Server + "/fudai";
        }
    }

    public static string CS_FDGet
    {
        get
        {
            // Unlike CS_FD above, which goes to /fudai, this property and CS_FindCS use the
            // /dividend/ prefix.
            return Server + "/dividend/get";
        }
    }

    public static string CS_FindCS
    {
        get
        {
            return Server + "/dividend/find";
        }
    }

    // Reward centre
    public static string CS_RewardCenter
    {
        get
        {
            return Server + "/task/index";
        }
    }

    public static string CS_RCenterTask
    {
        get
        {
            return Server + "/task/recv";
        }
    }

    // Cash withdrawal and account binding
    public static string CS_CashIndex
    {
        get
        {
            return Server + "/cash/index";
        }
    }

    public static string CS_CashRequest
    {
        get
        {
            return Server + "/cash/request";
        }
    }

    public static string CS_CashPage
    {
        get
        {
            return Server + "/cash/records";
        }
    }

    public static string CS_WX
    {
        get
        {
            return Server + "/bind/wx";
        }
    }

    public static string CS_BindAlipay
    {
        get
        {
            return Server + "/bind/alipay";
        }
    }

    public static string CS_BxBind
    {
        get
        {
            return Server + "/bind/bx";
        }
    }

    // Invite and referral
    public static string CS_ApprienIndex
    {
        get
        {
            return Server + "/invite/index";
        }
    }

    public static string CS_Stage
    {
        get
        {
            return Server + "/invite/stage";
        }
    }

    public static string CS_AppList
    {
        get
        {
            return Server + "/invite/list";
        }
    }

    public static string CS_AppEarnList
    {
        get
        {
            return Server + "/invite/earnings";
        }
    }

    public static string CS_AppDetail
    {
        get
        {
            return Server + "/invite/detail";
        }
    }

    public static string CS_UpgradeChannel
    {
        get
        {
            return Server + "/invite/upgrade";
        }
    }

    public static string CS_InviteTips
    {
        get
        {
            // This is the only endpoint under /page/ rather than an API-style path, though it is
            // still built from Server like the rest.
            return Server + "/page/invite-tips";
        }
    }

    // Dividend gods, one-yuan cash, newcomer bonus, red envelope form
    public static string CS_BounsIndex
    {
        get
        {
            return Server + "/bonus/index";
        }
    }

    public static string CS_OneCashIndex
    {
        get
        {
            return Server + "/onecash/index";
        }
    }

    public static string CS_OneCashYuyue
    {
        get
        {
            return Server + "/onecash/book";
        }
    }

    public static string CS_OneCashCash
    {
        get
        {
            return Server + "/onecash/cash";
        }
    }

    public static string CS_Newer
    {
        get
        {
            return Server + "/newer";
        }
    }

    public static string CS_RedEnvlopRec
    {
        get
        {
            return Server + "/redenvelope/recv";
        }
    }

    // Rewarded ads
    public static string CS_UploadAdLogV2
    {
        get
        {
            // Resolves to /ad/networks, which is not a path under /ad/video.
            return Server + "/ad/networks";
        }
    }

    public static string CS_Video
    {
        get
        {
            return Server + "/ad/video";
        }
    }
}
