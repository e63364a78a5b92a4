/*
 * Lists the user's earnings records page by page, adding one AppCashListItems row per entry.
 * Activating the object requests the page the counter holds. Later pages come from the paged
 * scroll rect through SendGetOnePage. Each response adds rows, sets the empty marker and reports
 * the page as loaded. Disabling destroys the rows and resets the counter.
 */
using System;
using System.Collections.Generic;
using UIGF;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using LitJson;
using Utils;

public class AppRecordPnls : MonoBehaviour
{
    [SerializeField] private GameObject _btnClose;
    [SerializeField] private ScrollRectPaged _pageRect1;
    [SerializeField] private RectTransform _traContent1;
    [SerializeField] private AppCashListItems _prefItem;
    [SerializeField] private GameObject _objNull;

    private List<AppCashListItems> _lstItem = new List<AppCashListItems>();
    /// <summary>
    /// Holds the next page to request. It starts at 1 and OnDisable sets it back to 1, so each
    /// opening begins with page 1.
    /// </summary>
    private int _curPageNum = 1;
    private void Awake()
    {
        UGUIEventListener.Get(_btnClose).onClick = (a) =>
        {
            gameObject.SetActive(false);
        };
        // The scroll rect calls SendGetOnePage when it needs another page.
        _pageRect1.SetActions(SendGetOnePage);
    }

    private void OnEnable()
    {
        Dictionary<string, string> packedValues = new Dictionary<string, string>();
        packedValues.Add("uid", UserInfoModel.Instance.UserId);
        packedValues.Add("page", _curPageNum.ToString());
        NetworkUtils.SendHttpPostRequest(NetConstant.CS_AppEarnList, NetworkUtils.GetParamSrc(packedValues), RequestInfoCallback);
        _curPageNum++;
    }

    private void OnDisable()
    {
        _lstItem.Clear();
        UIUtils.DestroyChildren(_traContent1);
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
            if (NetworkUtils.ValidateResponse(ref res))
            {
                // Data is read only if ValidateResponse accepts the response; any exception is
                // logged and leaves dat null.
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
                var t = d.TryGetString("title","");
                // The date comes from key d, and the row keeps it for its own detail request.
                var date = d.TryGetString("d", "");
                var amount= d.TryGetFloat("amount", 0);
               var item = Instantiate(_prefItem, _traContent1);
                item.Init(t, date, amount);
                _lstItem.Add(item);
            }

            // An empty page rolls the counter back. For example, when page 3 is sent the counter
            // becomes 4; an empty reply sets it back to 3, so the next scroll retries page 3.
            if (dat.Count <= 0)
            {
                _curPageNum--;
            }
            // _lstItem holds every row added since opening, so the marker shows only when no page
            // has had entries.
            _objNull.SetActive(_lstItem.Count==0);
            GetPageCallback();
        }
        else
        {
            // A failed reply lowers the counter too, and the scroll rect is not told that loading
            // finished.
            _curPageNum--;
        }
    }

    private void SendGetOnePage()
    {
        Dictionary<string, string> packedValues = new Dictionary<string, string>();
        packedValues.Add("uid", UserInfoModel.Instance.UserId);
        packedValues.Add("page", _curPageNum.ToString());
        NetworkUtils.SendHttpPostRequest(NetConstant.CS_AppEarnList, NetworkUtils.GetParamSrc(packedValues), RequestInfoCallback);
        _curPageNum++;
    }

    private void GetPageCallback()
    {
        _pageRect1.PageLoadComplete();
    }
}
