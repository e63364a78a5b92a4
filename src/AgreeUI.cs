/*
 * Shows the agreement form, whose two buttons open ContractUI on either the privacy text or the
 * user-agreement text. Closing it sets PlayDataManager.PopPrivacy and then opens SignUI when the
 * user has not signed in today.
 */
using UIGF;
using UnityEngine;

/// <summary>
/// 此界面关闭后弹出签到界面
/// </summary>
public class AgreeUI : BaseUIForm
{
    [SerializeField] private GameObject _btnPrivacy;
    [SerializeField] private GameObject _btnContract;

    public override void Init()
    {
        base.Init();
        UGUIEventListener.Get(_btnPrivacy).onClick = PrivacyClick;
        UGUIEventListener.Get(_btnContract).onClick = ContractClick;
    }

    // 隐私协议
    private void PrivacyClick(GameObject go)
    {
        UIManager.Instance.OpenUiForm<ContractUI>().SetProperties((int)PlayDataManager.ContractState.Privacy);
    }

    // 用户协议
    void ContractClick(GameObject go)
    {
        UIManager.Instance.OpenUiForm<ContractUI>().SetProperties((int)PlayDataManager.ContractState.Contract);
    }

    public override void Close()
    {
        base.Close();
        // The flag is set on every close, before the sign-in check, whether or not SignUI follows.
        PlayDataManager.PopPrivacy = true;
        //如果用户未签到
        if (!UserInfoModel.Instance.IsTodaySign)
        {
            UIManager.Instance.OpenUiForm<SignUI>();
        }
    }
}
