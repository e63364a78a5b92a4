/*
 * Drives the daily sign-in form. Opening it asks the server for the sign state and the reward
 * table, then fills one SignUIItem per configured day. Signing is allowed only when today is
 * unsigned and the next claimable day was found. A sign click posts the sign request; on success
 * it opens the reward form, marks the user as signed and adds the granted amount to cash. The
 * doubling request sends back the record id kept from the sign response, so it can only follow a
 * successful sign. _isTodaySign and _signIndex, set by the index response, gate both the button
 * overlay and the click.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using LitJson;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using Utils;

public class SignUI:UIGF.BaseUIForm {
    [SerializeField]
    private List<SignUIItem> _lstItems;
    [SerializeField]
    private GameObject _btnSign;
    [SerializeField]
    private GameObject _btnSignDiable;

    private bool _isTodaySign=false;
    private int _signDays = 0;
    /// <summary>
    /// Day number of the cell that can be claimed now. It is set only when the index response shows
    /// the day right after the signed count and today is unsigned; while it stays at -1, signing is
    /// blocked.
    /// </summary>
    private int _signIndex=-1;
    private int _rewardNum=0;
    /// <summary>
    /// Record id from the sign response, sent back by the doubling request.
    /// </summary>
    private string _signId;
    public override void Init() {
        base.Init();
        _btnSignDiable.SetActive(false);
        BindListener();
    }
    void BindListener() {
        UGUIEventListener.Get(_btnSign).onClick = SignClick;
    }
    void SignClick(GameObject go) {
        // Refuses when today is already signed or no claimable day was found (index -1 or 0). The
        // already-signed tip and the disabled overlay show instead, and no request goes out.
        if (_isTodaySign || _signIndex <=0) {
            TipsManager.Instance.OpenTips("今日已签到");
            _btnSignDiable.SetActive(true);
            return;
        }
        _btnSignDiable.SetActive(false);
        SignCall(true);
    }
    /// <summary>
    /// isCom reports whether the preceding step completed. When it is false, only the ad-failure
    /// tip shows and nothing is sent.
    /// </summary>
    void SignCall(bool isCom) {
        if (isCom) {
            NetworkUtils.SendHttpPostRequest(NetConstant.CS_Sign, NetworkUtils.GetParamSrc("uid", UserInfoModel.Instance.UserId), SignCallback);
        }
        else {
            TipsManager.Instance.OpenTips("广告播放失败，请检查网络环境并重试");
        }
    }
    /// <summary>
    /// A parse error or an invalid response leaves suc false, so no cash is added and no reward
    /// form opens. Refresh and the red-point callback still run either way.
    /// </summary>
    void SignCallback(UnityWebRequest uwr) {
        ThirdPartySdkManager.Instance.UmengCollect(Anlytics.get_chickin_welfare);
        bool suc = false;
        var jsStr = uwr.downloadHandler.text;
        int num = 0;
        try {
            JsonData jd = JsonMapper.ToObject(jsStr);
            if (NetworkUtils.ValidateResponse(ref jd)) {
                jd = jd["data"];
                num = jd.TryGetInt("integral");
                _signId = jd.TryGetString("rid");
                _rewardNum = num;
                suc = true;
            }
        } catch (Exception e) {
            LogUtils.LogError(e.Message);
        }
        if (suc) {
            // The reward form gets the granted amount and the current cash, with SignDoubleCall
            // and Close as its callbacks. _isTodaySign is set right after, so a second click is
            // refused while this form stays open.
            UIGF.UIManager.Instance.OpenUiForm<RedEpGetUI>().SetProp(num, UserInfoModel.Instance.UserCash,false, SignDoubleCall,Close);
            _isTodaySign = true;
            UserInfoModel.Instance.IsTodaySign = true;
            UserInfoModel.Instance.SignRefresh?.Invoke();
            UserInfoModel.Instance.AddCash(num);
        }
        Refresh();
        UserInfoModel.Instance.redPointRefresh_task?.Invoke(false);
    }

    /// <summary>
    /// Sends the uid plus the rid saved by SignCallback. A false from the caller only shows the
    /// ad-failure tip.
    /// </summary>
    void SignDoubleCall(bool isCom) {
        if (isCom) {
            Dictionary<string, string> para = new Dictionary<string, string>();
            para.Add("uid", UserInfoModel.Instance.UserId);
            para.Add("rid", _signId);
            NetworkUtils.SendHttpPostRequest(NetConstant.CS_SignDouble, NetworkUtils.GetParamSrc(para), SignDoubleCallback);
        }
        else {
            TipsManager.Instance.OpenTips("广告播放失败，请检查网络环境并重试");
        }
    }

    void SignDoubleCallback(UnityWebRequest uwr) {
        ThirdPartySdkManager.Instance.UmengCollect(Anlytics.double_chick_in);
        bool suc = false;
        var jsStr = uwr.downloadHandler.text;
        int num = 0;
        try {
            JsonData jd = JsonMapper.ToObject(jsStr);
            if (NetworkUtils.ValidateResponse(ref jd)) {
                jd = jd["data"];
                num = jd.TryGetInt("integral");
                suc = true;
            }
        } catch (Exception e) {
            LogUtils.LogError(e.Message);
        }
        // On success the extra amount is added to cash and this form closes. On failure nothing is
        // added and the form stays open.
        if (suc) {
            UserInfoModel.Instance.AddCash(num);
            Close();
        }
    }
    public override void Open() {
        base.Open();
        // Each open re-requests the sign state, so the cells follow the server rather than the
        // values left from the last open.
        NetworkUtils.SendHttpPostRequest(NetConstant.CS_SignIndex, NetworkUtils.GetParamSrc("uid", UserInfoModel.Instance.UserId), SignIndexCallback);
    }
    void SignIndexCallback(UnityWebRequest uwr) {
        var jsStr = uwr.downloadHandler.text;
        try {
            JsonData jd = JsonMapper.ToObject(jsStr);
            if (NetworkUtils.ValidateResponse(ref jd)) {
                // The payload is nested twice under data: today is the signed-today flag, has is
                // the count of signed days, and configs holds one entry per day.
                jd = jd["data"]["data"];
                _isTodaySign = jd.TryGetBool("today");
                _signDays = jd.TryGetInt("has");
                jd = jd["configs"];
                // Worked example: with has=3 and today=false, days 1–3 become Received, day 4
                // becomes Arrival with _signIndex=4, and days 5 onward become UnArrival. With
                // today=true, day 4 falls through to UnArrival instead.
                foreach (JsonData t in jd) {
                    int count = t.TryGetInt("integral");
                    int day = t.TryGetInt("day");
                    if (day < _signDays) {
                        // Cells are indexed by day-1, so each day must lie between 1 and the
                        // number of items. A day outside that range throws, and the catch stops
                        // filling the remaining cells.
                        _lstItems[day - 1].SetData(count, day, SignStatu.Received);
                    }
                    else if (day == _signDays) {
                        if (_isTodaySign) {
                            _lstItems[day - 1].SetData(count, day, SignStatu.Received);
                        }
                        else {
                            _lstItems[day - 1].SetData(count, day, SignStatu.Received);
                        }
                    }
                    else if (_signDays + 1 == day && !_isTodaySign) {
                        _signIndex = day;
                        _lstItems[day - 1].SetData(count, day, SignStatu.Arrival);
                    }
                    else {
                        _lstItems[day - 1].SetData(count, day, SignStatu.UnArrival);
                    }
               }
            }
       
        }
        catch (Exception e) {
            LogUtils.LogError(e.Message);
        }
        Refresh();
    }

        void Refresh(){

        // Only ever shows the disabled overlay. Hiding it happens in Init and on a permitted
        // click.
        if (_isTodaySign || _signIndex <= 0) {
            _btnSignDiable.SetActive(true);
            return;
        }
    }
    public override void Close() {
        base.Close();
    }
}
