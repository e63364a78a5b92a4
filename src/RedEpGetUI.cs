using System;
using UIGF;
using UnityEngine;
using UnityEngine.UI;
using Utils;

/// <summary>
/// Red-envelope popup: shows an amount received and the balance, and can offer doubling through
/// a rewarded ad. Amounts are points of 1/10000 yuan. The shown amount reaches the balance once:
/// the form adds it only where the caller has not (SetResult and the level reward).
/// </summary>
public class RedEpGetUI : BaseUIForm
{
    [SerializeField] private Text _txtAmount;
    [SerializeField] private Text _txtBalance;
    [SerializeField] private GameObject _btnDouble;

    private Action<bool> _actDouble;
    private Action _actClose;
    private bool _isLevelReward;

    public override void Init()
    {
        base.Init();
        UGUIEventListener.Get(_btnDouble, true, true).onClick = DoubleClick;
        // Callers pass the balance as it stands when they open the form, some before adding the
        // amount, so the shown balance follows every later change while the form lives.
        UserInfoModel.Instance.RefreshCash += RefreshBalance;
    }

    /// <summary>
    /// integral is the amount received, cash the balance to show. isLevelReward marks the level
    /// reward, which the server paid but nobody added locally, and whose close goes on to the next
    /// level. With doubleAct the double button offers an ad and passes its result on.
    /// </summary>
    public void SetProp(int integral, int cash, bool isLevelReward, Action<bool> doubleAct, Action closeAct = null)
    {
        _isLevelReward = isLevelReward;
        _actDouble = doubleAct;
        _actClose = closeAct;
        _btnDouble.SetActive(doubleAct != null);
        Show(integral, cash);
        if (isLevelReward)
        {
            UserInfoModel.Instance.AddCash(integral);
        }
    }

    /// <summary>
    /// Shows an amount the server has just granted (the random level envelope) and adds it.
    /// </summary>
    public void SetResult(int integral, int cash)
    {
        _isLevelReward = false;
        _actDouble = null;
        _actClose = null;
        _btnDouble.SetActive(false);
        Show(integral, cash);
        UserInfoModel.Instance.AddCash(integral);
    }

    private void Show(int integral, int cash)
    {
        _txtAmount.text = StringUtils.Format("{0}元", Math.Round(integral / 10000f, 2));
        _txtBalance.text = StringUtils.Format("余额：{0}元", Math.Round(cash / 10000f, 2));
    }

    private void RefreshBalance()
    {
        _txtBalance.text = StringUtils.Format("余额：{0}元", Math.Round(UserInfoModel.Instance.UserCash / 10000f, 2));
    }

    private void DoubleClick(GameObject go)
    {
        AdManager.Instance.RequestReward(true, DoubleAdCall, true);
    }

    /// <summary>
    /// The caller hears every result; a completed ad ends the offer and closes the form, otherwise
    /// the button stays for another try.
    /// </summary>
    private void DoubleAdCall(bool isCom)
    {
        var act = _actDouble;
        if (isCom)
        {
            _actDouble = null;
        }
        act?.Invoke(isCom);
        if (isCom)
        {
            Close();
        }
    }

    /// <summary>
    /// Runs the close action once; after the level reward the game goes on to the next level, as
    /// RewardUI does when there is nothing to pay.
    /// </summary>
    public override void Close()
    {
        base.Close();
        _actDouble = null;
        var act = _actClose;
        _actClose = null;
        act?.Invoke();
        if (_isLevelReward)
        {
            _isLevelReward = false;
            UIUtils.DelayExeAction(0.2f, () =>
            {
                UIManager.Instance.GetExistsUiForm<MainUI>().UpLevel();
            });
        }
    }

    private void OnDestroy()
    {
        UserInfoModel.Instance.RefreshCash -= RefreshBalance;
    }
}
