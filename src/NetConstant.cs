using System;

/// <summary>
/// The game server's endpoint URLs. Every URL is built on <see cref="Server"/>, a setting: it starts
/// from the GAME_SERVER environment variable when that is set, else this machine on port 8080, and
/// may be changed at run time (a test points it at a server it started on a free port).
/// </summary>
public static class NetConstant
{
    private static string _server = FromEnvironment();

    private static string FromEnvironment()
    {
        var env = Environment.GetEnvironmentVariable("GAME_SERVER");
        return string.IsNullOrWhiteSpace(env) ? "http://127.0.0.1:8080" : env.Trim().TrimEnd('/');
    }

    /// <summary>Base address of the game server, without a trailing slash.</summary>
    public static string Server
    {
        get => _server;
        set => _server = string.IsNullOrWhiteSpace(value) ? FromEnvironment() : value.Trim().TrimEnd('/');
    }

    // Start screen
    public static string CS_Login => Server + "/login";
    public static string CS_GetUserInfo => Server + "/user/info";
    public static string CS_VersionCheck => Server + "/version";
    public static string CS_ConfCheck => Server + "/conf/check";
    public static string CS_ConfigAdr => Server + "/conf/list";

    // Sign-in
    public static string CS_SignIndex => Server + "/sign/index";
    public static string CS_Sign => Server + "/sign";
    public static string CS_SignDouble => Server + "/sign/double";

    // Levels, props and board envelopes
    public static string CS_CheckIntegral => Server + "/level/integral";
    public static string CS_CheckRndIntegral => Server + "/level/rnd";
    public static string CS_RecvRndIntegral => Server + "/level/rnd/recv";
    public static string CS_GameRedEvlop => Server + "/redenvelope/game";
    public static string CS_Prop => Server + "/prop";
    public static string CS_MissionVideo => Server + "/level/mission";
    public static string CS_LevelReward => Server + "/level/reward";

    // Stage map, lottery, online-time rewards
    public static string CS_StageReward => Server + "/stage/rewards";
    public static string CS_StageRewardRec => Server + "/stage/reward/recv";
    public static string CS_LotIndex => Server + "/lottery/index";
    public static string CS_Lot => Server + "/lottery";
    public static string CS_ReportOnline => Server + "/online/report";
    public static string CS_OnlineIndex => Server + "/online/index";
    public static string CS_RecvOLReward => Server + "/online/recv";

    // Lucky bag and timed dividends
    public static string CS_FD => Server + "/fudai";
    public static string CS_FDGet => Server + "/dividend/get";
    public static string CS_FindCS => Server + "/dividend/find";

    // Reward centre
    public static string CS_RewardCenter => Server + "/task/index";
    public static string CS_RCenterTask => Server + "/task/recv";

    // Cash withdrawal and account binding
    public static string CS_CashIndex => Server + "/cash/index";
    public static string CS_CashRequest => Server + "/cash/request";
    public static string CS_CashPage => Server + "/cash/records";
    public static string CS_WX => Server + "/bind/wx";
    public static string CS_BindAlipay => Server + "/bind/alipay";
    public static string CS_BxBind => Server + "/bind/bx";

    // Invite and referral
    public static string CS_ApprienIndex => Server + "/invite/index";
    public static string CS_Stage => Server + "/invite/stage";
    public static string CS_AppList => Server + "/invite/list";
    public static string CS_AppEarnList => Server + "/invite/earnings";
    public static string CS_AppDetail => Server + "/invite/detail";
    public static string CS_UpgradeChannel => Server + "/invite/upgrade";
    public static string CS_InviteTips => Server + "/page/invite-tips";

    // Dividend gods, one-yuan cash, newcomer bonus, red envelope form
    public static string CS_BounsIndex => Server + "/bonus/index";
    public static string CS_OneCashIndex => Server + "/onecash/index";
    public static string CS_OneCashYuyue => Server + "/onecash/book";
    public static string CS_OneCashCash => Server + "/onecash/cash";
    public static string CS_Newer => Server + "/newer";
    public static string CS_RedEnvlopRec => Server + "/redenvelope/recv";

    // Rewarded ads
    public static string CS_UploadAdLogV2 => Server + "/ad/networks";
    public static string CS_Video => Server + "/ad/video";
}
