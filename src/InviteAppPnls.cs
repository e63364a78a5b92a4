/*
 * Shows a paged list of invited users for one of three tiers chosen by tabs, fetching each page
 * from the server and adding one AppItemss per entry under a shared content transform. OnEnable
 * fetches the current page when the panel is shown, the scroll rect calls SendGetOnePage when it
 * wants more, and SetPanelOpen clears the list and starts again from page 1 for a new tier. Every
 * request captures the tier it was sent for, and a reply reaches RequestInfoCallback only while
 * that tier is still current. _curPageNum holds the next page to ask for: it rises after each send
 * and falls back when a reply is empty or fails.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using LitJson;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;
using Utils;
using Random = UnityEngine.Random;

public class InviteAppPnls : MonoBehaviour
{
    [SerializeField] private GameObject _btnApp1;
    [SerializeField] private GameObject _btnApp2;
    [SerializeField] private GameObject _btnApp_Un;

    [SerializeField] private Text _txtApp1;
    [SerializeField] private Text _txtApp2;
    [SerializeField] private Text _txtApp3;

    [SerializeField] private GameObject _btnClose;
    [SerializeField] private GameObject _objNull;

    [SerializeField] private ScrollRectPaged _pageRect1;
    [SerializeField] private RectTransform _traContent1;

    [SerializeField] private GameObject _pnlApp1; // 徒弟列表界面
    [SerializeField] private GameObject _pnlApp2; // 徒孙列表界面
    [SerializeField] private GameObject _pnlApp_un; // 渠道列表界面

    [SerializeField] private AppItemss _prefItem;

    /// <summary>
    /// Items created for the current tier, used here only to tell whether the list is empty; it is
    /// cleared together with destroying the children of _traContent1.
    /// </summary>
    private List<AppItemss> _lstItem = new List<AppItemss>();

    /// <summary>
    /// Grey with equal red, green and blue, used for the labels of unselected tabs.
    /// </summary>
    private Color _colorNormal = new Color(0.5176471f, 0.5176471f, 0.5176471f);

    /// <summary>
    /// Kept across hide and show, so reopening the panel fetches the tier chosen last rather than
    /// going back to 1.
    /// </summary>
    private int _curType = 1; // 0 渠道 1徒弟 2徒孙
    /// <summary>
    /// Next page to request, starting at 1.
    /// </summary>
    private int _curPageNum = 1;

    void Awake()
    {
        UGUIEventListener.Get(_btnApp1).onClick = App1Click;
        UGUIEventListener.Get(_btnApp2).onClick = App2Click;
        UGUIEventListener.Get(_btnApp_Un).onClick = AppUnClick;
        // The close button only hides the panel; OnDisable then empties the list and resets the
        // page.
        UGUIEventListener.Get(_btnClose, true, true).onClick = a => { gameObject.SetActive(false); };

        // The scroll rect calls SendGetOnePage when it needs the next page; no second action is
        // given.
        _pageRect1.SetActions(SendGetOnePage, null);
    }

    /// <summary>
    /// Builds the same request as SendGetOnePage, so showing the panel loads the current page of
    /// the current tier.
    /// </summary>
    private void OnEnable()
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("uid", UserInfoModel.Instance.UserId);
        param.Add("type", _curType.ToString());
        param.Add("page", _curPageNum.ToString());

        // A reply that comes after a tab switch belongs to the old tier and is dropped.
        int type = _curType;
        NetworkUtils.SendHttpPostRequest(NetConstant.CS_AppList, NetworkUtils.GetParamSrc(param), uwr => { if (type == _curType) RequestInfoCallback(uwr); }, timeOut: 20);
        // Moved forward at send time, so sending page 1 leaves the counter at 2;
        // RequestInfoCallback moves it back on an empty or failed reply.
        _curPageNum++;
    }
    void OnDisable()
    {
        // The tier is not reset here, only the items and the page, so the next show starts from
        // page 1 of the same tier.
        _lstItem.Clear();
        UIUtils.DestroyChildren(_traContent1);
        _curPageNum = 1;
    }

    private void RequestInfoCallback(UnityWebRequest uwr)
    {
        var data = uwr.downloadHandler.text;
        // Each JSON null value becomes an empty string before parsing, so the TryGet reads below
        // get text instead of null.
        data = data.Replace(":null", ":\"\"");
        JsonData infoData = null;
        // Parse or validation errors are only logged. infoData then stays null, the page
        // counter is moved back below and the scroll rect may ask again.
        try
        {
            JsonData jsonData = JsonMapper.ToObject(data);
            bool bsuccess = NetworkUtils.ValidateResponse(ref jsonData);
            if (bsuccess)
            {
                infoData = jsonData["data"];
            }
        }
        catch (Exception e)
        {
            LogUtils.Log(e.Message, true);
        }

        if (infoData != null)
        {
            foreach (JsonData cur in infoData)
            {
                string nickName = cur.TryGetString("wx_nickname");
                string avatar = cur.TryGetString("avatar");
                long timeReg = cur.TryGetLong("created_at");
                string lastLogin = cur.TryGetString("login_at");
                string stage = cur.TryGetString("stage");

                AppItemss item = Instantiate(_prefItem, _traContent1);
                // The fourth argument is false only for tier 0 and true for tiers 1 and 2.
                item.Init(avatar, nickName, timeReg, _curType != 0, cur.TryGetString("phone"), lastLogin, stage);
                _lstItem.Add(item);
            }

            // An empty page gives back the page number: after page 2 is sent the counter is 3, and
            // an empty reply sets it to 2, so the same page is asked again next time.
            if (infoData.Count <= 0)
            {
                _curPageNum--;
            }

            // The scroll rect is told the load ended, so it may ask again; the placeholder shows
            // only when the tier has no items at all, not just this page.
            GetPageCallback();
            _objNull.SetActive(_lstItem.Count == 0);
            return;
        }
        // For a failed or invalid reply the page number is moved back the same way as for an empty
        // page.
        _curPageNum--;
        GetPageCallback();
    }

    private void SendGetOnePage()
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("uid", UserInfoModel.Instance.UserId);
        param.Add("type", _curType.ToString());
        param.Add("page", _curPageNum.ToString());

        // A reply that comes after a tab switch belongs to the old tier and is dropped.
        int type = _curType;
        NetworkUtils.SendHttpPostRequest(NetConstant.CS_AppList, NetworkUtils.GetParamSrc(param), uwr => { if (type == _curType) RequestInfoCallback(uwr); }, timeOut: 20);
        _curPageNum++;
    }

    private void GetPageCallback()
    {
        _pageRect1.PageLoadComplete();
    }

    private void App1Click(GameObject go)
    {
        SetPanelOpen(1);
    }
    private void App2Click(GameObject go)
    {
        SetPanelOpen(2);
    }

    private void AppUnClick(GameObject go)
    {
        SetPanelOpen(0);
    }


    private void SetPanelOpen(int click)
    {
        // The first child of each tab button marks the selected tab.
        _btnApp1.transform.GetChild(0).gameObject.SetActive(click == 1);
        _btnApp2.transform.GetChild(0).gameObject.SetActive(click == 2);
        _btnApp_Un.transform.GetChild(0).gameObject.SetActive(click == 0);

        _txtApp1.color = click == 1 ? Color.white : _colorNormal;
        _txtApp2.color = click == 2 ? Color.white : _colorNormal;
        _txtApp3.color = click == 0 ? Color.white : _colorNormal;

        // The old tier's items are removed before _curType changes, and the request goes out last,
        // so the request and its guard carry the new tier; replies still on the way for the old
        // tier are then dropped.
        _lstItem.Clear();
        UIUtils.DestroyChildren(_traContent1);
        _curPageNum = 1;
        _curType = click;
        SendGetOnePage();
    }
}
