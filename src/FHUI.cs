/*
 * A dividend form. Open posts the user id, and the callback copies values from the response's data
 * object into fields and five labels. RefreshView then writes the fields to the texts and the
 * slider. RefreshView runs after every reply, even one that failed to parse, so it can show
 * earlier or default values. The slow and go buttons both open panel 1 with the current progress,
 * and the combine button only shows a tip.
 */
using UnityEngine;
using UnityEngine.UI;
using UIGF;
using Utils;
using DG.Tweening;
using LitJson;
using UnityEngine.Networking;
using System;
public class FHUI : BaseUIForm
{
    [SerializeField] private Text _txtMyFhTit;
    [SerializeField] private Text _txtTotalF;
    [SerializeField] private Text _txtTodayF;
    [SerializeField] private Text _txtFh;
    [SerializeField] private Text _txtSld;
    [SerializeField] private Slider _sld;
    [SerializeField] private GameObject _btnSlow;
    [SerializeField] private GameObject _btngo;
    [SerializeField] private GameObject _btnCombine;
    [SerializeField] private Text _txtLuck;
    [SerializeField] private Text _txtSurprise;
    [SerializeField] private Text _txtWen;
    [SerializeField] private Text _txtWu;
    [SerializeField] private Text _txtJun;
    [SerializeField] private FHPnl1 _pnl1;

    private string _myFhTitle;
    /// <summary>
    /// The total and today amounts are divided by 1000 for display, so 12500 shows as 12.5.
    /// </summary>
    private float _totalFh_my;
    private float _todayFh_my;
    private string _fh;
    /// <summary>
    /// A percent value: it is shown as text with a percent sign and divided by 100 for the slider,
    /// so 45 gives 0.45.
    /// </summary>
    private float _fishProgress;

    public override void Init()
    {
        base.Init();
        UGUIEventListener.Get(_btnSlow).onClick = SlowClick;
        UGUIEventListener.Get(_btngo).onClick = SlowClick;
        UGUIEventListener.Get(_btnCombine).onClick = CombineClick;
    }

    public override void Open()
    {
        base.Open();
        NetworkUtils.SendHttpPostRequest(NetConstant.CS_BounsIndex, NetworkUtils.GetParamSrc("uid", UserInfoModel.Instance.UserId), FHIndexCallback);
    }

    public void RefreshView()
    {
        _txtTotalF.text = StringUtils.Format("{0} 元",  _totalFh_my/1000f);
        _txtTodayF.text = StringUtils.Format("{0} 元", _todayFh_my / 1000f);
        _txtMyFhTit.text = _myFhTitle;
        
        // _fh is shown as the server's string without scaling.
        _txtFh.text = StringUtils.Format("今日财神分红 {0} 元", _fh);
        _txtSld.text = StringUtils.Format(_FormatProgress, _fishProgress);
        _sld.value = _fishProgress / 100;
    }

    private void FHIndexCallback(UnityWebRequest uwr)
    {
        var text = uwr.downloadHandler.text;
        try
        {
            var res = JsonMapper.ToObject(text);
            if (NetworkUtils.ValidateResponse(ref res))
            {
                res = res["data"];
                _fh = res.TryGetString("today_dividends", "");
                _myFhTitle = res.TryGetString("merge_gw", "");
                _todayFh_my = res.TryGetFloat("today_reward", 0);
                _totalFh_my = res.TryGetFloat("reward_total", 0);
                _fishProgress = res.TryGetFloat("schedule", 0);
                // Any exception from here on is caught and logged, and the fields already set keep
                // their new values.
                var dat=res["five_godwealth"];

                _txtLuck.text = dat.TryGetString("lucky_gw", "");
                _txtSurprise.text = dat.TryGetString("surprise_gw", "");
                _txtWen.text = dat.TryGetString("wen_gw", "");
                _txtWu.text = dat.TryGetString("wu_gw", "");
                _txtJun.text = dat.TryGetString("jun_gw", "");
            }
        }
        catch (Exception e)
        {
            LogUtils.LogError(e.Message);
        }

        // Runs after success and failure alike.
        RefreshView();
    }

    private const string _FormatProgress = "{0}%";

    private void SlowClick(GameObject go)
    {
        _pnl1.Open(_fishProgress);
    }

    private void CombineClick(GameObject go)
    {
        // The combine button always shows the same tip.
        TipsManager.Instance.OpenTips("数量不足");
    }
}
