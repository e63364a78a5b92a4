/*
 * Runs the withdrawal screen: it loads the tier list, points balance and coupon count from the
 * server, lets the user pick a tier and a payout method, and sends the withdrawal. Open starts a
 * scrolling winners ticker, requests the index, and shows the WeChat bind panel when no open id is
 * stored. A WeChat withdrawal needs both a stored open id and union id, otherwise the bind panel
 * opens; an Alipay withdrawal needs a stored account and name, otherwise AliPanel binds them first
 * and then sends the same request. The selected tier index _selIndex is shared by every request
 * and callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using LitJson;
using Managers;
using UIGF;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Utils;

public class CashUI : BaseUIForm
{
    [SerializeField] private List<CashItem> _lstCashItems = new List<CashItem>();
    [SerializeField] private Text _txtMyDiamonds;
    [SerializeField] private Text _txtMoney;
    [SerializeField] private Text _txtCashTimes;
    [SerializeField] private Text _txtCond;
    [SerializeField] private Text _txtCsq;
    [SerializeField] private GameObject _btnCsq;
    [SerializeField] private GameObject _btnCash;
    [SerializeField] private GameObject _btnCashRecord;
    [SerializeField] private Transform _traItems;
    [SerializeField] private CashItem _prefItem;
    [SerializeField] private AliPanel _alipayPnl;
    [SerializeField] private CsqPnl _csqPnl;
    [SerializeField] private List<Text> _lstText;
    /// <summary>
    /// Shown in the daily limit label through _formatLimit; for example, 1 and 3 give "今日提现次数：1/3".
    /// </summary>
    private int TodayCashTimes = 0;
    private int MaxDayCashTimes;
    [SerializeField] private GameObject _btnGouzi;
    [SerializeField] private GameObject _objRight;
    [SerializeField] private GameObject _btnPrivacy;
    [SerializeField] private GameObject _btnContract;
    [SerializeField] private GameObject _btnBind;
    [SerializeField] private GameObject _bindPnl;
    [SerializeField] private GameObject btnCloseBind;
    [SerializeField] private GameObject _btnWx;
    [SerializeField] private GameObject _btnAli;

    private float _canCash;
    /// <summary>
    /// Set from the server's newbie_cash field and after a tier 0 withdrawal; RefreshView disables
    /// tier 0 while it is true.
    /// </summary>
    private bool _isNewbieCashUsed = false;
    /// <summary>
    /// Index into _lstCashItems of the selected tier; CashIndexCallback selects 2 by default.
    /// </summary>
    private int _selIndex;
    //目前财神券数量
    private int _curCsq;
    private string _formatLimit = "今日提现次数：{0}/{1}";
    //提现方式
    private int _cashMethod = 1;
    /// <summary>
    /// Toggled by the hook button, which shows _objRight while this is true.
    /// </summary>
    private bool _isRead = true;
    //微信绑定账号和绑定UID
    private string _wxId = string.Empty;
    private string _wxUid = string.Empty;
    //是否绑定后
    public bool IsBindWx = false;
    /// <summary>
    /// Static flag that is true from an Open until the following Close.
    /// </summary>
    public static bool IsInWeb = false;

    public override void Init()
    {
        base.Init();
        BindListener();
    }

    public override void Open()
    {
        base.Open();
        StartCoroutine(Anima());

        // Loading tier items from the server; RefreshView marks the first item once it exists.
        Utils.NetworkUtils.SendHttpPostRequest(NetConstant.CS_CashIndex, NetworkUtils.GetParamSrc("uid", UserInfoModel.Instance.UserId), CashIndexCallback);

        if (string.IsNullOrEmpty(UserInfoModel.Instance.WxOpenId))
        {
            _bindPnl.SetActive(true);
        }

        IsBindWx = false;
        IsInWeb = true;
    }
    /// <summary>
    /// 监听
    /// </summary>
    private void BindListener()
    {
        UGUIEventListener.Get(_btnCash, true, true).onClick = CashClick;

        UGUIEventListener.Get(_btnCashRecord, true, true).onClick = CashRecordClick;
        UGUIEventListener.Get(_btnCsq, true, true).onClick = (GameObject a) => _csqPnl.Open();

        UGUIEventListener.Get(_btnGouzi).onClick = GouziClick;
        UGUIEventListener.Get(_btnPrivacy).onClick = PrivacyClick;
        UGUIEventListener.Get(_btnContract).onClick = ContractClick;
        UGUIEventListener.Get(_btnBind).onClick = BindClick;
        UGUIEventListener.Get(btnCloseBind).onClick = CloseBindClick;
        // The payout buttons only record the method; nothing is sent until the cash button is
        // pressed.
        UGUIEventListener.Get(_btnWx).onClick = (GameObject a) => _cashMethod = 1;
        UGUIEventListener.Get(_btnAli).onClick = (GameObject a) => _cashMethod = 2;
    }

    private void GouziClick(GameObject go)
    {
        _isRead = !_isRead;
        _objRight.SetActive(_isRead);
    }

    private void PrivacyClick(GameObject go)
    {
        UIManager.Instance.OpenUiForm<ContractUI>().SetProperties((int)PlayDataManager.ContractState.Privacy);
    }

    void ContractClick(GameObject go)
    {
        UIManager.Instance.OpenUiForm<ContractUI>().SetProperties((int)PlayDataManager.ContractState.Contract);
    }

    private void BindClick(GameObject go)
    {
        // Starts the WeChat login, whose reply arrives in WXLoginCallback.
        ThirdPartySdkManager.Instance.WechatLogin(WXLoginCallback);
    }

    private void CloseBindClick(GameObject go)
    {
        _bindPnl.SetActive(false);
        // Dismissing the bind panel without a bound WeChat account closes the whole withdrawal
        // form.
        if (string.IsNullOrEmpty(UserInfoModel.Instance.WxOpenId))
        {
            Close();
        }
    }

    /// <summary>
    /// 中奖动画
    /// </summary>
    /// <returns></returns>
    private IEnumerator Anima()
    {
        JsonData jd = AssetManager.Instance.GetCommonJsonByPath("named");
        // Each line first gets a random entry. Random.Range with ints excludes the upper bound, so
        // keys run from 10001 to 10754, and the amount is 0.3 or 2 with equal odds.
        for (int i = 0; i < _lstText.Count; i++)
        {
            int random = UnityEngine.Random.Range(10001, 10755);
            string sname = JsonUtils.MatchJsonDataByCol(jd, random.ToString())[0].TryGetString("name");
            float scash = UnityEngine.Random.Range(0, 2) == 1 ? 0.3f : 2f;
            _lstText[i].text = StringUtils.Format("恭喜  {0} 成功提现 <color=#ff0000><b>{1}</b></color> 元", sname, scash);
        }
        // Each second, every line starts a one-second tween 40 units upward, so the lines move in
        // steady steps.
        while (true)
        {
            yield return WaitforUtils.WaitForSeconds(1f);
            for (int i = 0; i < _lstText.Count; i++)
            {
                // These are copies made for this iteration, so each completion callback acts on
                // its own line.
                Transform tmp = _lstText[i].transform;
                Text txt = _lstText[i];
                tmp.DOLocalMoveY(tmp.localPosition.y + 40, 1).onComplete = () =>
                {
                    // A line ending above y 40 wraps to -80 with a new entry. For example, a line
                    // at 0 ends at 40 and stays; on the next step it ends at 80 and wraps.
                    if (tmp.localPosition.y > 40)
                    {
                        tmp.localPosition = new Vector3(0, -80, 0);
                        int random = UnityEngine.Random.Range(10001, 10755);
                        string sname = JsonUtils.MatchJsonDataByCol(jd, random.ToString())[0].TryGetString("name");
                        float scash = UnityEngine.Random.Range(0, 2) == 1 ? 0.3f : 2f;
                        txt.text = StringUtils.Format("恭喜  {0} 成功提现 <color=#ff0000><b>{1}</b></color> 元", sname, scash);
                    }
                };
            }
        }
    }

    /// <summary>
    /// 处理提现
    /// </summary>
    /// <param name="go"></param>
    private void CashClick(GameObject go)
    {
        //如果未选中
        if (_selIndex < 0)
        {
            // A negative index means no tier is chosen, so nothing is sent.
            return;
        }
        //如果积分不足
        if (_lstCashItems[_selIndex]._model.Integral > (UserInfoModel.Instance.UserCash))
        {
            // The check compares the tier's integral with UserCash, the same points balance shown
            // in _txtMyDiamonds.
            TipsManager.Instance.OpenTips("您的积分不足");
            return;
        }
        UserInfoModel model = UserInfoModel.Instance;
        if (_cashMethod == 1)
        {
            //如果未绑定微信，弹出绑定界面
            if (string.IsNullOrEmpty(model.WxOpenId) || string.IsNullOrEmpty(model.WxUnionId))
            {
                // Both WeChat ids are required; the bind panel opens, and the withdrawal must be
                // tapped again after binding.
                _bindPnl.SetActive(true);
                return;
            }

            var map = new Dictionary<string, string>();
            map.Add("uid",UserInfoModel.Instance.UserId);
            // gid is the server id of the selected tier, not its list index.
            map.Add("gid", _lstCashItems[_selIndex]._model.Id.ToString());
            NetworkUtils.SendHttpPostRequest(NetConstant.CS_CashRequest, NetworkUtils.GetParamSrc(map), CashRequestCallback);
        }
        else
        {
            //如果信息绑定不为空
            if (!string.IsNullOrEmpty(model.AliAccount) && !string.IsNullOrEmpty(model.AliNick))
            {
                var map = new Dictionary<string, string>();
                map.Add("uid", UserInfoModel.Instance.UserId);
                map.Add("gid", _lstCashItems[_selIndex]._model.Id.ToString());
                NetworkUtils.SendHttpPostRequest(NetConstant.CS_CashRequest,NetworkUtils.GetParamSrc(map), CashRequestCallback);
            }
            else
            {
                // With no stored Alipay details, AliPanel binds them and, on success,
                // SendCashRequest posts the same withdrawal for the tier still selected.
                _alipayPnl.Open(SendCashRequest);
            }
        }
       
    }

    //绑定成功后自动提现
    private void SendCashRequest(bool isBindSuc)
    {
        //如果绑定成功，请求提现
        if(isBindSuc)
        {
            var map = new Dictionary<string, string>();
            map.Add("uid", UserInfoModel.Instance.UserId);
            // Uses _selIndex as it is when the bind reply arrives, so the tier selected at that
            // moment is the one withdrawn.
            map.Add("gid", _lstCashItems[_selIndex]._model.Id.ToString());
            NetworkUtils.SendHttpPostRequest(NetConstant.CS_CashRequest, NetworkUtils.GetParamSrc(map), CashRequestCallback);
        }
        else
        {
            TipsManager.Instance.OpenTips("绑定失败，请稍后重试");
        }
    }

    /// <summary>
    /// 请求提现回调
    /// </summary>
    /// <param name="uwr"></param>
    private void CashRequestCallback(UnityWebRequest uwr)
    {
        string jsonStrData = uwr.downloadHandler.text;
        try
        {
            //反序列化结果
            JsonData jd = JsonMapper.ToObject(jsonStrData);
            //如果状态为成功
            if (NetworkUtils.ValidateResponse(ref jd))
            {
                TipsManager.Instance.OpenTips(jd.TryGetString("message"));
                // Passes the negated tier integral to WithDraw, for example -3000 for a 3000-point
                // tier.
                UserInfoModel.Instance.WithDraw(-_lstCashItems[_selIndex]._model.Integral);

                // After a withdrawal from tier 0 or tier 1, the selection moves to tier 2; tier 0
                // also becomes limited once RefreshView runs below.
                if (_selIndex == 0)
                {
                    _isNewbieCashUsed = true;
                    CashItemClick(2);
                }
                else if (_selIndex == 1)
                {
                    CashItemClick(2);
                }
            }
        }
        catch (Exception e)
        {
            LogUtils.LogError(e.Message);
        }
        // Runs whether or not the request succeeded, so the balance labels show the current
        // UserCash.
        RefreshView();
    }

    /// <summary>
    /// 微信授权绑定回调
    /// </summary>
    /// <param name="json"></param>
    private void WXLoginCallback(string json)
    {
        // The panel is hidden before the reply is inspected, so it closes even when authorisation
        // fails.
        _bindPnl.SetActive(false);
        JsonData jd = JsonMapper.ToObject(json);
        if (jd != null)
        {
            string sOpenid = jd.TryGetString("openid");
            string sName = jd.TryGetString("nickname");
            string sAvatar = jd.TryGetString("headimgurl");
            string sUionid = jd.TryGetString("unionid");
            // Without an open id no bind request is sent, yet ChangeInfo below still runs.
            if (!string.IsNullOrEmpty(sOpenid))
            {
                _wxId = sOpenid;
                _wxUid = sUionid;
                var map = new Dictionary<string, string>();
                map.Add("uid",UserInfoModel.Instance.UserId);
                map.Add("wx_openid", sOpenid);
                map.Add("wx_nickname", sName);
                map.Add("avatar", sAvatar);
                map.Add("wx_unionid", sUionid);

                // The avatar and nickname are stored at once, while the ids wait for the server's
                // answer in WXBindCallback.
                UserInfoModel.Instance.WxAvtar = sAvatar;
                UserInfoModel.Instance.WxNick = sName;
                WWWForm form = NetworkUtils.GetParamSrc(map);
                MiscUtils.LogDictionary(map);
                NetworkUtils.SendHttpPostRequest(NetConstant.CS_WX, form, WXBindCallback);
            }
            UserInfoModel.Instance.ChangeInfo();
        }
        else
        {
            TipsManager.Instance.OpenTips("获取微信授权失败，请尝试更新微信");
        }

    }

    private void WXBindCallback(UnityWebRequest uwr)
    {
        string jsonStrData = uwr.downloadHandler.text;
        JsonData jd = JsonMapper.ToObject(jsonStrData);
        if (NetworkUtils.ValidateResponse(ref jd))
        {
            // The ids saved in WXLoginCallback become the user's binding only here, after
            // validation.
            UserInfoModel.Instance.WxOpenId = _wxId;
            UserInfoModel.Instance.WxUnionId = _wxUid;

            if (IsBindWx)
            {
                _bindPnl.SetActive(false);
                Close();
            }
            else
            {
                TipsManager.Instance.OpenTips("微信绑定成功，点击提现");
            }
        }

        RefreshView();
    }

    /// <summary>
    /// 打开提现记录
    /// </summary>
    /// <param name="go"></param>
    private void CashRecordClick(GameObject go)
    {
        UIManager.Instance.OpenUiForm<CashRecordUI>();
    }

    /// <summary>
    /// Reads coupon, integral and newbie_cash from data, then builds the tiers from
    /// data.cash_config.
    /// </summary>
    private void CashIndexCallback(UnityWebRequest uwr)
    {
        string text = uwr.downloadHandler.text;
        try
        {
            //反序列化结果
            JsonData jd = JsonMapper.ToObject(text);
            //如果状态为成功
            if (NetworkUtils.ValidateResponse(ref jd))
            {
                jd = jd["data"];
                _curCsq = jd.TryGetInt("coupon");
                // The server's integral replaces UserCash, from which both the points label and
                // the money label are derived.
                UserInfoModel.Instance.UserCash = jd.TryGetInt("integral");
                _isNewbieCashUsed = jd.TryGetBool("newbie_cash");
                // Builds one item per entry in cash_config, replacing the items of an earlier open.
                // The item's click handler captures tmpi, a copy made for each entry, so every
                // item keeps its own index.
                jd = jd["cash_config"];
                UIUtils.DestroyChildren(_traItems);
                _lstCashItems.Clear();
                int i = 0;
                foreach (JsonData json in jd)
                {
                    int tmpi = i;
                    CashModel model = new CashModel();
                    model.Id = json.TryGetInt("gid");
                    model.CashText = json.TryGetString("text");
                    model.NewComer = false;
                    model.NewComer = json.TryGetBool("isNew");
                    model.Integral = json.TryGetInt("integral");
                    model.Coupon = json.TryGetInt("coupon");

                    CashItem item = Instantiate<CashItem>(_prefItem, _traItems);
                    item.Init(model);
                    _lstCashItems.Add(item);
                    UGUIEventListener.Get(item.gameObject).onClick = (GameObject a) => CashItemClick(tmpi);
                    i++;
                }
            }
            // Tier 2 is the default selection, made after the items exist; this also runs when
            // validation failed.
            CashItemClick(2);

        }
        catch (Exception e)
        {
            LogUtils.LogError(e.Message);
        }

        RefreshView();
    }

    private void RefreshView()
    {
        // Money is points divided by 10000 and rounded to two decimals: 12345 points gives 1.2345,
        // shown as "1.23 元".
        _txtMoney.text = StringUtils.Format("{0} 元", Math.Round(UserInfoModel.Instance.UserCash/10000f, 2));
        _txtMyDiamonds.text = UserInfoModel.Instance.UserCash.ToString();
        _txtCashTimes.text = StringUtils.Format(_formatLimit, TodayCashTimes, MaxDayCashTimes);
        _txtCsq.text = StringUtils.Format("x {0}", _curCsq);
        // Tier 0 is the newcomer tier and is disabled once newbie_cash is true; no tiers are
        // listed when the tier request failed.
        if (_lstCashItems.Count > 0)
        {
            _lstCashItems[0].SetLimit(_isNewbieCashUsed);
        }
    }

    private void CashItemClick(int index)
    {
        //如果被禁用
        if (index >= 0 && _lstCashItems[index].IsLimit)
        {
            return;
        }

        _selIndex = index;
        // Exactly one item ends up selected; every other item is deselected and redrawn.
        for (int i = 0; i < _lstCashItems.Count; i++)
        {
            if (i == index)
            {
                _lstCashItems[i].MainClick();
            }
            else
            {
                _lstCashItems[i].Deselect();
            }
        }

        // For example, a 3000-point tier with a UserCash of 2000 shows 余额不足, while with 5000 it
        // shows the tier's coupon count.
        if (_lstCashItems[_selIndex]._model.Integral > UserInfoModel.Instance.UserCash)
        {
            _txtCond.text = StringUtils.Format("余额不足", new object[0]);
        }
        else
        {
            _txtCond.text =StringUtils.Format("提现此档位需要财神券 {0} 张", _lstCashItems[index]._model.Coupon);
        }
    }

    public override void Close()
    {
        base.Close();
        // Cleared here, the counterpart of setting it in Open.
        IsInWeb = false;
    }
}
