/*
 * Lists the user's withdrawal records page by page. Open removes earlier rows, resets to page 1
 * and requests it, and SetActions registers RequestRecord with the ScrollRectPaged. Each validated
 * reply adds one CRItem row per record before PageLoadComplete is signalled. The page number
 * advances only when a page returned rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using Managers;
using UIGF;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Utils;

public class CashRecordUI : BaseUIForm
{
    [SerializeField] private RectTransform _traContent;
    [SerializeField] private CRItem _prefRecordItem;
    [SerializeField] private GameObject _objNull;
    [SerializeField] private ScrollRectPaged _pageRect;
    /// <summary>
    /// Page to fetch next; it stays 0 until Open sets it to 1.
    /// </summary>
    private int _curPageNum = 0;

    public void Awake()
    {
        BindListener();
    }

    private void BindListener()
    {
        _pageRect.SetActions(RequestRecord);
    }

    public override void Open()
    {
        base.Open();
        // A form opened again starts from page 1, so the rows it listed before are removed.
        UIUtils.DestroyChildren(_traContent);
        _lstItems.Clear();
        _curPageNum = 1;
        RequestRecord();

    }

    private List<CRItem> _lstItems = new List<CRItem>();

    private void RequestRecord()
    {
        var map = new Dictionary<string, string>();
        map.Add("uid", UserInfoModel.Instance.UserId); 
        map.Add("page", _curPageNum.ToString());
        WWWForm form = NetworkUtils.GetParamSrc(map);
        NetworkUtils.SendHttpPostRequest(NetConstant.CS_CashPage, form, RequestRecordCallback);

    }

    private void RequestRecordCallback(UnityWebRequest uwr)
    {
        string jsonStrData = uwr.downloadHandler.text;
        //替换null为空
        jsonStrData = jsonStrData.Replace(":null", ":\"\"");
        JsonData jd = null;

        try
        {
            //反序列化结果
            jd = JsonMapper.ToObject(jsonStrData);
            //如果状态为成功
            if (NetworkUtils.ValidateResponse(ref jd))
            {
                // On success jd becomes the "data" array. A failed validation is treated as a
                // failed parse below.
                jd = jd["data"];
            }
            else
            {
                jd = null;
            }
        }
        catch (Exception e)
        {
            LogUtils.LogError(e.Message);
        }

        if (jd != null)
        {
            if (jd.Count > 0)
            {
                // Advance only on a non-empty page; after an empty reply the next request asks for
                // the same page again.
                _curPageNum++;
            }
            else
            {
                // The empty marker appears only when no page has produced a row, so an empty later
                // page leaves the existing list visible.
                _objNull.SetActive(_lstItems.Count <= 0);
            }

            foreach(JsonData childjd in jd)
            {
                RecordModel remodel = new RecordModel();
                // The channel label is fixed to 微信 for every record, whatever its account.
                remodel.Channel = "微信";
                remodel.Account = childjd.TryGetString("account");
                remodel.Cash = childjd.TryGetFloat("amount");
                remodel.Date = childjd.TryGetString("created_at");
                remodel.Status = childjd.TryGetInt("status");
                remodel.Remark = childjd.TryGetString("remark");
                CRItem crItem = Instantiate<CRItem>(_prefRecordItem, _traContent);
                crItem.Init(remodel);
                _lstItems.Add(crItem);
            }
            // Called only for a parsed, validated reply; the failure branch below does not signal
            // it.
            _pageRect.PageLoadComplete();
        }
        else
        {
            // A failed parse or validation keeps the rows already listed and shows the empty
            // marker only when there are none.
            if (_lstItems.Count <= 0)
            {
                _objNull.SetActive(true);
            }
        }
    }
}
