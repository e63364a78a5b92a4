/// <summary>
/// Reward shown on a stage-map envelope or an online tier. The three rocket and colour props come
/// last, since StageReward shows the colour art for every value from Hor on.
/// </summary>
public enum StageRewardEnum
{
    Bomb,
    Red,
    Item,
    Hor,
    Ver,
    Color
}

/// <summary>
/// Prize of the lottery wheel, as LotRewardPnl shows it.
/// </summary>
public enum LotReward
{
    Bomb,
    Ver,
    Hor,
    Color,
    Red,
    Fhcs
}

/// <summary>
/// Lucky bag panel mode: picking a bag, or showing the prize to get.
/// </summary>
public enum FdPnlOpenMs
{
    Open,
    Get
}

/// <summary>
/// One-yuan cash state, in the order of the server's codes 0–4; the test button steps through
/// them by adding one.
/// </summary>
public enum OneCashStatu
{
    UnActive,
    Actived,
    WaitShare,
    CanCash,
    Cashed
}

namespace UIGF
{
    /// <summary>
    /// What BaseUIForm.Close does once the form is closed: Hide keeps it cached and inactive,
    /// Destroy drops it from UIManager and destroys it.
    /// </summary>
    public enum UiCloseMode
    {
        Hide,
        Destroy
    }
}

/// <summary>
/// 平台
/// </summary>
public enum Platform
{
    Android,
}
