/*
 * Invite overview form: on Open it asks the server for the player's invite summary and fills its
 * labels with counts, earnings, stage progress, master details and channel state. Stage rows come
 * from the local "profit" JSON at Init, and RefreshView picks one by the stage number the server
 * sends. Money amounts arrive as integers and are shown divided by 10000 with two decimals.
 * Buttons open the list and record panels, other UI forms, the rule popup with text from the
 * server, or the channel upgrade request.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using LitJson;
using UIGF;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Utils;

public class InviteUIs : BaseUIForm
{
    [SerializeField] private Text _txtAppCount; // 徒弟数量+孙子数量
    [SerializeField] private Text _txtStageTotal; // 当前所有阶段收益累计
    [SerializeField] private Text _txtSpeed; // 基础产出速度
    [SerializeField] private Text _txtStage; // 阶段并加速X
    [SerializeField] private Image _imgSlider;
    [SerializeField] private Text _txtProgress;
    [SerializeField] private Text _txtYesterdayMCount; // 徒弟昨日收益
    [SerializeField] private Text _txtYoayMCount; // 徒弟孙子今日收益
    [SerializeField] private Text _txtApp2; // 徒孙今日收益
    [SerializeField] private Text _txtNick; // 师傅昵称
    [SerializeField] private Text _txtTodayCash; // 师傅提供发放
    [SerializeField] private Text _txtQdExtra; // 渠道待领取
    [SerializeField] private Text _txtQdHighst; // 渠道最高领取
    [SerializeField] private Text _txtQdHighst_title; // 渠道最高领取title
    [SerializeField] private Image _imgHead; // 大师傅头像
    [SerializeField] private Image _imgUpgrade; // 升级渠道图片
    [SerializeField] private GameObject _btnMore; // 打开徒弟徒孙页面
    [SerializeField] private GameObject _btnCashRecord; // 打开领取记录页面
    [SerializeField] private GameObject _btnInvite; // 打开邀请页面
    [SerializeField] private GameObject _btnRule; // 打开师徒规则弹窗
    [SerializeField] private GameObject _btnWH1; // 文号 说明弹窗
    [SerializeField] private GameObject _btnWH2;
    [SerializeField] private GameObject _btnQdHelp;
    [SerializeField] private GameObject _btnUpgrade;

    [SerializeField] private GameObject _pnlAppList; // 徒弟徒孙列表界面
    [SerializeField] private GameObject _pnlRecord; // 记录详情页面

    [SerializeField] private Color _canUpgradeColor = Color.white;

    [SerializeField] private GameObject _objMaster; // 师傅存在
    [SerializeField] private GameObject _objMasterNull; // 师傅不存在

    [SerializeField] private InviteRulePops _popRules; // 师徒规则弹窗
    [SerializeField] public AppRecordDetailPnl DetailPanel;

    private const string _cashFormat = "{0} <size=20>元</size>";
    private int _m1Count; // 徒弟数量
    private int _m2Count; // 徒孙数量
    private int _todayCount; // 所有徒弟徒孙产出的收益
    private int _todayM1Count; // 徒弟今日产出的收益
    private int _todayM2Count; // 徒孙产出的收益
    private int _yesterdayMCount; // 徒弟昨日的收益
    private int _stage; // 阶段
    private int _stageEaring; // 阶段推广长度
    private int _todayChannelCount; // 渠道待领取收益
    private int _totalChannelCount; // 渠道领取收益
    /// <summary>
    /// True once the player is a channel; this hides the upgrade button and changes the channel
    /// title text.
    /// </summary>
    private bool _isUpgradeChannel;

    private string _masterNick; // 师傅昵称
    private string _masterUrl; // 师傅头像
    private int _masterCash; // 师傅发放收益

    private string _ruleTotal; // 规则累计说明
    private string _ruleCur; // 规则当前阶段说明

    /// <summary>
    /// Stage rows in file order, so index N-1 is read for stage N in RefreshView.
    /// </summary>
    private List<ProfitModel> _lstModels = new List<ProfitModel>();

    public override void Init()
    {
        base.Init();
        // Listeners are bound and stage rows are loaded in Init, before any reply can reach
        // RefreshView.
        BindListener();
        InitDataModel();
    }

    private void InitDataModel()
    {
        foreach (JsonData json in Managers.AssetManager.Instance.GetCommonJsonByPath("profit"))
        {
            // The row whose Des equals this exact literal is left out, so it never counts as a
            // stage.
            if (json.TryGetString("Des") == "最终阶段")
            {
                continue;
            }
            ProfitModel m = new ProfitModel();
            m.Id = json.TryGetInt("Id");
            m.Desc = json.TryGetString("Des");
            m.Target = json.TryGetInt("Target");
            m.Mutiple = json.TryGetFloat("Multiple");
            m.Diamond = json.TryGetInt("Diamond");
            _lstModels.Add(m);
        }
    }

    public override void Open()
    {
        base.Open();

        Dictionary<string, string> paramDic = new Dictionary<string, string>();
        paramDic.Add("uid", UserInfoModel.Instance.UserId);

        // The summary reply drives RefreshView; the CS_Stage request is sent with no callback, so
        // its reply is not read here.
        NetworkUtils.SendHttpPostRequest(NetConstant.CS_ApprienIndex, NetworkUtils.GetParamSrc(paramDic), RequestInfoCallback, timeOut: 20);
        NetworkUtils.SendHttpPostRequest(NetConstant.CS_Stage, NetworkUtils.GetParamSrc(paramDic), timeOut: 20);
    }

    private void RequestInfoCallback(UnityWebRequest uwr)
    {
        string data = uwr.downloadHandler.text;
        // Each JSON null value becomes an empty string, so the TryGet reads below get text instead
        // of null.
        data = data.Replace(":null", ":\"\"");
        JsonData infoData = null;
        JsonData masterData = null;

        // Parsing happens before the try block, so only validation and the data and teacher
        // lookups are inside the catch.
        JsonData jsonData = JsonMapper.ToObject(data);


        try
        {
            bool bsuccess = NetworkUtils.ValidateResponse(ref jsonData);
            if (bsuccess)
            {
                infoData = jsonData["data"];
                masterData = infoData["teacher"];  // 师傅信息
            }
        }
        catch (Exception e)
        {
            LogUtils.Log(e.Message, true);
        }

        if (infoData != null)
        {
            _m1Count = infoData.TryGetInt("m1Count");
            _todayCount = infoData.TryGetInt("todayCount");
            _todayM1Count = infoData.TryGetInt("todayM1Count");
            _todayM2Count = infoData.TryGetInt("todayM2Count");

            _stage = infoData.TryGetIntInFalse("stage");
            _stageEaring = infoData.TryGetIntInFalse("stageEarning");
            _ruleTotal = infoData.TryGetString("stageAllContent");
            _ruleCur = infoData.TryGetString("stageContent");

            _m2Count = infoData.TryGetInt("m2Count");
            _todayChannelCount = infoData.TryGetInt("channelRevenueToday");
            _totalChannelCount = infoData.TryGetInt("channelRevenue");
            _isUpgradeChannel = infoData.TryGetBool("isChannel");
            _yesterdayMCount = infoData.TryGetInt("yesterdayCount"); // 徒弟的收益

            // 判断师傅是否存在
            if (masterData != null && !string.IsNullOrEmpty(infoData.TryGetString("teacher")))  // 师傅存在
            {
                _masterCash = masterData.TryGetInt("todayCount"); // 师傅提供发放金额
                _masterNick = masterData.TryGetString("nickname");
                _masterUrl = masterData.TryGetString("avatar");

                _objMaster.SetActive(true);
                _objMasterNull.SetActive(false);
            }
            else
            {
                _objMaster.SetActive(false);
                _objMasterNull.SetActive(true);
            }
            // The view is refreshed only after a validated reply; a failed reply leaves the labels
            // as they were.
            RefreshView();
        }
    }

    private void RefreshView()
    {
        // _stage is 1-based: stage 3 reads _lstModels[2], so the stage must be between 1 and the
        // number of rows.
        ProfitModel p = _lstModels[_stage - 1];
        // Shows the sum of both counts, for example 4 and 6 show 10.
        _txtAppCount.text = StringUtils.Format("徒弟数量 {0} 人", (_m1Count + _m2Count));
        // Integer amounts are divided by 10000 and rounded to two decimals, so 12345 shows as
        // 1.23; the labels below use the same rule.
        _txtStageTotal.text = StringUtils.Format("{0}<size=20> 元</size>", Math.Round(_stageEaring / 10000f, 2));
        // The speed label shows the row's Target as it is, without dividing.
        _txtSpeed.text = StringUtils.Format("{0}<size=20> 元</size>", p.Target);
        _txtStage.text = StringUtils.Format("{0}x{1}倍加速", p.Desc, p.Mutiple);
        // Progress compares the raw _stageEaring with the row's Diamond, not the divided value:
        // 5000 over 20000 gives a fill of 0.25 and shows 25 in the text.
        float progress = _stageEaring / (float)p.Diamond;
        _imgSlider.fillAmount = progress;
        _txtProgress.text = StringUtils.Format("已解锁{0}%，满足{1}元后将自动转入钱包", progress * 100, p.Target);

        _txtYesterdayMCount.text = StringUtils.Format("{0}<size=20> 元</size>", Math.Round(_yesterdayMCount / 10000f, 2));
        _txtYoayMCount.text = StringUtils.Format("{0}<size=20> 元</size>", Math.Round((_todayM1Count + _todayM2Count) / 10000f, 2));
        _txtApp2.text = StringUtils.Format("{0}<size=20> 元</size>", Math.Round(_todayM2Count / 10000f, 2));
        _txtNick.text = _masterNick;
        _txtTodayCash.text = StringUtils.Format("{0}<size=20> 元</size>", Math.Round(_masterCash / 10000f, 2));
        _txtQdHighst.text = StringUtils.Format("{0}<size=20> 元</size>", Math.Round(_totalChannelCount / 10000f, 2));
        _txtQdExtra.text = StringUtils.Format("{0}<size=20> 元</size>", Math.Round(_todayChannelCount / 10000f, 2));
        // The title switches between the earned total for a channel and the highest claimable
        // amount for a player who is not yet a channel.
        _txtQdHighst_title.text = _isUpgradeChannel ? "累计渠道收益" :"升为渠道后最高领取";

        // The upgrade button stays until the player is a channel and is greyed up to stage 10.
        // UpgradeClick sends the request only above 10; below, a tap opens the channel help.
        _btnUpgrade.SetActive(!_isUpgradeChannel);
        _imgUpgrade.color = _stage <= 10 ? Color.gray : _canUpgradeColor;

        // The head image is fetched only when a master avatar URL is known; SetUserHead sets the
        // sprite when the download ends.
        if (!string.IsNullOrEmpty(_masterUrl))
        {
            StartCoroutine(NetworkUtils.DownloadImage(_masterUrl, SetUserHead));
        }
    }

    private void SetUserHead(Sprite spr)
    {
        _imgHead.sprite = spr;
    }

    private void BindListener()
    {
        UGUIEventListener.Get(_btnMore, true, true).onClick = MoreClick;
        UGUIEventListener.Get(_btnInvite, true, true).onClick = InviteClick;
        UGUIEventListener.Get(_btnRule, true, true).onClick = RuleClick;
        UGUIEventListener.Get(_btnWH1, true, true).onClick = WH1Click;
        UGUIEventListener.Get(_btnWH2, true, true).onClick = WH2Click;
        UGUIEventListener.Get(_btnQdHelp, true, true).onClick = QdHelpClick;
        UGUIEventListener.Get(_btnCashRecord, true, true).onClick = RecordClick;
        UGUIEventListener.Get(_btnUpgrade).onClick = UpgradeClick; // 升级渠道
    }

    private void MoreClick(GameObject go)
    {
        _pnlAppList.SetActive(true);
    }

    private void UpgradeClick(GameObject go)
    {
        // Uses the same limit as the grey colour in RefreshView: stage 11 and above sends the
        // request, and stage 10 or lower shows the channel help instead.
        if (_stage > 10)
        {
            // The notice appears as soon as the request is sent, before any reply comes back.
            TipsManager.Instance.OpenTips("已发出申请，请等待审批");
            NetworkUtils.SendHttpPostRequest(NetConstant.CS_UpgradeChannel,
            NetworkUtils.GetParamSrc("uid", UserInfoModel.Instance.UserId), UpgradeCall, timeOut: 20);
        }
        else
        {
            // Passing null is harmless because QdHelpClick does not read its argument.
            QdHelpClick(null);        
        }
    }

    /// <summary>
    /// The reply is only validated; any exception is caught and dropped, and the reply changes
    /// nothing in this form.
    /// </summary>
    private void UpgradeCall(UnityWebRequest uwr)
    {
        try
        {
            var data = uwr.downloadHandler.text;
            JsonData jsonData = JsonMapper.ToObject(data);
            NetworkUtils.ValidateResponse(ref jsonData);

        }
        catch (Exception)
        {

        }
    }

    private void InviteClick(GameObject go)
    {
        UIManager.Instance.OpenUiForm<ShareUI>();
    }

    private void RuleClick(GameObject go)
    {
        UIManager.Instance.OpenUiForm<InviteTipUI>();
    }

    private void WH1Click(GameObject go)
    {
        // Shows the stageAllContent text stored by RequestInfoCallback; before the first valid
        // reply it has not been set.
        _popRules.Open("当前阶段总收益", _ruleTotal);
    }

    private void QdHelpClick(GameObject go)
    {
        _popRules.Open("渠道收益", "完成师徒第十阶段收益目标后，联系平台可升级为渠道。\n渠道权益：\n1.一次性获得累计的预估渠道收益。\n\n2.渠道徒子徒孙活跃收益全额分成。\n\n3.升为渠道后不再为师傅贡献分红。");
    }

    private void WH2Click(GameObject go)
    {
        // Shows the stageContent text stored by RequestInfoCallback.
        _popRules.Open("阶段目标说明", _ruleCur);
    }

    private void RecordClick(GameObject go)
    {
        _pnlRecord.SetActive(true);
    }
}

/// <summary>
/// Holds one "profit" row; InitDataModel fills Id, Desc, Target, Mutiple and Diamond from the keys
/// Id, Des, Target, Multiple and Diamond, and does not set RealMuti.
/// </summary>
public class ProfitModel
{
    public int Id;
    public string Desc;
    public int Target;
    public float Mutiple;
    public int Diamond;
    public float RealMuti;
}
