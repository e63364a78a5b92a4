/*
 * Pages through the entries for one date in a scroll view and adds a detail row per entry. Open
 * stores the date and activates the object, which makes OnEnable request page 1. Later pages are
 * requested when the paged scroll rect calls SendGetOnePage. Each response adds rows, sets the
 * empty marker and reports the page as loaded. OnDisable destroys the rows and resets the page
 * counter, so every reopening starts from page 1.
 */
using System;
using System.Collections.Generic;
using UIGF;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using LitJson;
using Utils;

public class AppRecordDetailPnl : MonoBehaviour
{
    [SerializeField] private GameObject _btnClose;
    [SerializeField] private ScrollRectPaged _pageRect1;
    [SerializeField] private RectTransform _traContent1;
    [SerializeField] private AppCashDetailItem _prefItem;
    [SerializeField] private GameObject _objNull;
    [SerializeField] private Text _txtDate;

    private List<AppCashDetailItem> _lstItem = new List<AppCashDetailItem>();
    /// <summary>
    /// Holds the next page to request. Each send raises it by one, and an empty or failed reply
    /// lowers it again so the same page number is asked for next time.
    /// </summary>
    private int _curPageNum = 1;
    private string _date;

    private void Awake()
    {
        UGUIEventListener.Get(_btnClose).onClick = (a) =>
        {
            gameObject.SetActive(false);
        };
        // The scroll rect calls SendGetOnePage whenever it needs another page.
        _pageRect1.SetActions(SendGetOnePage);
    }

    public void Open(string date)
    {
        // _date must be set before SetActive, because activation runs OnEnable, which reads _date.
        _date = date;
        gameObject.SetActive(true);
        _txtDate.text = date;
    }

    private void SendGetOnePage()
    {
        Dictionary<string, string> packedValues = new Dictionary<string, string>();
        packedValues.Add("uid", UserInfoModel.Instance.UserId);
        packedValues.Add("page", _curPageNum.ToString());
        packedValues.Add("date", _date.Replace('.', '-'));
        NetworkUtils.SendHttpPostRequest(NetConstant.CS_AppDetail, NetworkUtils.GetParamSrc(packedValues), RequestInfoCallback);
        _curPageNum++;
    }

    private void OnEnable()
    {
        Dictionary<string, string> packedValues = new Dictionary<string, string>();
        packedValues.Add("uid", UserInfoModel.Instance.UserId);
        // Always page 1 here; the counter then moves from 1 to 2, so the scroll rect's first
        // request asks for page 2.
        packedValues.Add("page", "1");
        packedValues.Add("date", _date.Replace('.', '-'));
        NetworkUtils.SendHttpPostRequest(NetConstant.CS_AppDetail, NetworkUtils.GetParamSrc(packedValues), RequestInfoCallback);
        _curPageNum++;
    }

    private void OnDisable()
    {
        _lstItem.Clear();
        UIUtils.DestroyChildren(_traContent1);
        // Back to 1, matching the page 1 that OnEnable sends on the next opening.
        _curPageNum = 1;
    }

    private void RequestInfoCallback(UnityWebRequest uwr)
    {
        var text = uwr.downloadHandler.text;
        // JSON null values become empty strings before parsing.
        text = text.Replace(":null", ":\"\"");
        JsonData dat = null;
        try
        {
            var res = JsonMapper.ToObject(text);
            // Data is read only if ValidateResponse accepts the response; a parse exception is
            // logged and leaves dat null.
            if (NetworkUtils.ValidateResponse(ref res))
            {
                dat = res["data"];
            }
        }
        catch (Exception e)
        {
            LogUtils.Log(e.Message);
        }

        if (dat != null)
        {
            foreach (JsonData d in dat)
            {
                var phone = d.TryGetString("phone", "");
                var avatar = d.TryGetString("avatar", "");
                var nickname = d.TryGetString("wx_nickname", "");
                var amount = d.TryGetFloat("amount", 0);
                var mlevel = d.TryGetInt("level", 0);
                var item = Instantiate(_prefItem, _traContent1);
                item.Init(nickname, avatar, phone, amount, mlevel);
                _lstItem.Add(item);
            }

            // An empty page undoes the earlier increment. For example, if page 2 is sent, the
            // counter is 3; an empty reply sets it back to 2, so the next scroll asks for page 2
            // again.
            if (dat.Count <= 0)
            {
                _curPageNum--;
            }
            // _lstItem holds every row added since opening, so the marker shows only when no page
            // has had entries.
            _objNull.SetActive(_lstItem.Count == 0);
            // PageLoadComplete is called only when data arrived; a failed reply skips it.
            GetPageCallback();
        }
        else
        {
            // A failed or rejected reply also rolls the page counter back by one.
            _curPageNum--;
        }
    }

    private void GetPageCallback()
    {
        _pageRect1.PageLoadComplete();
    }
}
