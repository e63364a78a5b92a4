/*
 * Shows the user's accumulated red-packet total in yuan. It displays the cached value on open,
 * then refreshes it from the user info request. The withdraw button only shows the requirement
 * message while the total is below 100. The cash button opens the cash form and closes this one.
 */
using System.Collections.Generic;
using DG.Tweening;
using LitJson;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Utils;

public class TotalRedUI:UIGF.BaseUIForm {
    [SerializeField]
    private GameObject _btnCC;
    [SerializeField]
    private GameObject _btnGoCash;
    [SerializeField]
    private Text _txt;

    public override void Init() {
        base.Init();
        UGUIEventListener.Get(_btnCC,true,true).onClick = CCClick;
        UGUIEventListener.Get(_btnGoCash).onClick = CashClick;
    }
    void CCClick(GameObject go) {
        // At 100 or more the click does nothing here.
        if (UserInfoModel.Instance._redEp < 100) {
            TipsManager.Instance.OpenTips(UserInfoModel.Instance.CashReqMsg);
        }
    }
    void CashClick(GameObject go) {
        UIGF.UIManager.Instance.OpenUiForm<CashUI>();
        Close();
    }

    public override void Open() {
        base.Open();
        // The cached value shows first, so the text is filled while the request is in flight.
        _txt.text = StringUtils.Format("{0}<size=100>元</size>", UserInfoModel.Instance._redEp);
        Dictionary<string, string> para = new Dictionary<string, string>();
        para.Add("uid", UserInfoModel.Instance.UserId.ToString());
        var wf = NetworkUtils.GetParamSrc(para);

        NetworkUtils.SendHttpPostRequest(NetConstant.CS_GetUserInfo,
            wf, GetUserInfoCallback);

    }
    void GetUserInfoCallback(UnityWebRequest uwr) {
        JsonData jd = JsonMapper.ToObject(uwr.downloadHandler.text);
        if (NetworkUtils.ValidateResponse(ref jd)) {
            jd = jd["data"];
            var cash_gift = jd["cashGift"];
            // cashGiftCount under data.cashGift replaces the cached total on the shared user
            // model, then the text is redrawn.
            UserInfoModel.Instance._redEp = cash_gift.TryGetFloat("cashGiftCount");
            _txt.text = StringUtils.Format("{0}<size=100>元</size>", UserInfoModel.Instance._redEp);
        }
    }


}
