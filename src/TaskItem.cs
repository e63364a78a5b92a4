/*
 * Shows one reward-center task row and handles claiming its reward. SetData stores the model and
 * an update callback, then RefreshView shows one of three buttons by status and fills in the title
 * and progress. Clicking receive requests a reward ad, and on success the task type is posted to
 * the server. A validated reply passes the returned pid and user_pieces to the callback and marks
 * the task received. The go button closes the reward center UI.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UIGF;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Utils;

public class TaskItem : MonoBehaviour
{
    [SerializeField]
    private Text _txtName;

    [SerializeField]
    private Text _txtProgress;

    [SerializeField]
    private Slider _sldProgress;

    [SerializeField]
    private GameObject _btnReceive;

    [SerializeField]
    private GameObject _btnDoit;

    [SerializeField]
    private GameObject _btnGeted;
    /// <summary>
    /// Values of TaskItemModel.status that pick which button RefreshView shows.
    /// </summary>
    private const int UnComplete = 0;
    private const int Completed = 1;
    private const int Received = 2;
    private Action<int, int> _act;
    private TaskItemModel _model;

    public void Start()
    {
        UGUIEventListener.Get(_btnReceive).onClick = ReceiveClick;
        UGUIEventListener.Get(_btnDoit).onClick = GoClick;
    }

    private void ReceiveClick(GameObject go)
    {
        AdManager.Instance.RequestReward(true, GetRewardRequest);
    }

    private void GetRewardRequest(bool isCOm)
    {
        // Nothing is sent unless the ad callback reports true, so the claim only follows a
        // completed ad.
        if (isCOm)
        {
            var paraDict = new Dictionary<string, string>();
            paraDict.Add("uid", UserInfoModel.Instance.UserId);
            paraDict.Add("type", _model.Type);
            NetworkUtils.SendHttpPostRequest(NetConstant.CS_RCenterTask,
                NetworkUtils.GetParamSrc(paraDict), TaskCallback);
        }
    }

    private void TaskCallback(UnityWebRequest uwr)
    {
        var content = uwr.downloadHandler.text;
        try
        {
            var data = JsonMapper.ToObject(content);
            if (NetworkUtils.ValidateResponse(ref data))
            {
                data = data["data"];
                _act?.Invoke(data.TryGetInt("pid"), data.TryGetInt("user_pieces"));
                _model.status = Received;
            }
        }
        catch (Exception e)
        {
            LogUtils.LogError(e.StackTrace);
        }

        // This runs even after an invalid response or an exception, so the buttons keep matching
        // the model's current status.
        RefreshView();
        ThirdPartySdkManager.Instance.UmengCollect(Anlytics.get_welfare);
    }

    private void GoClick(GameObject go)
    {
        UIManager.Instance.CloseUiForm<RewardCenterUI>();
    }
    
    /// <summary>
    /// Must run before RefreshView, which dereferences _model.
    /// </summary>
    public void SetData(TaskItemModel model,Action<int,int> updateAct)
    {
        this._act = updateAct;
        this._model = model;
        RefreshView();
    }

    public void RefreshView()
    {
        _btnDoit.SetActive(_model.status == UnComplete);
        _btnReceive.SetActive(_model.status == Completed);
        _btnGeted.SetActive(_model.status == Received);
        if (_txtProgress != null)
        {
            // The shown count is clamped: CurCount 7 with RequireCount 5 displays 5/5.
            _txtProgress.text = StringUtils.Format("{0}/{1}", Math.Min(_model.CurCount,_model.RequireCount),
                _model.RequireCount);
            _sldProgress.value = (float) _model.CurCount / _model.RequireCount;
        }

        _txtName.text = _model.TaskTitle;
    }
}
