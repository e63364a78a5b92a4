using System;
using LitJson;
using UIGF;
using UnityEngine;
using UnityEngine.Networking;
using Utils;

/// <summary>
/// Reward centre: lists today's tasks, then the newbie tasks while the server still sends them,
/// each as a TaskItem that claims its own reward after an ad.
/// </summary>
public class RewardCenterUI : BaseUIForm
{
    [SerializeField] private TaskItem _prefItem;
    [SerializeField] private Transform _traContent;

    public override void Init()
    {
        base.Init();
        // A task's go button closes this form through UIManager.CloseUiForm, which drops the cached
        // entry, so a hidden copy would be left behind; the form is destroyed instead.
        CloseMode = UiCloseMode.Destroy;
    }

    public override void Open()
    {
        base.Open();
        NetworkUtils.SendHttpPostRequest(NetConstant.CS_RewardCenter, NetworkUtils.GetParamSrc("uid", UserInfoModel.Instance.UserId), RewardCenterCallback);
    }

    private void RewardCenterCallback(UnityWebRequest uwr)
    {
        string text = uwr.downloadHandler.text;
        try
        {
            JsonData jsonData = JsonMapper.ToObject(text);
            if (NetworkUtils.ValidateResponse(ref jsonData))
            {
                jsonData = jsonData["data"];
                UIUtils.DestroyChildren(_traContent);
                AddItems(jsonData["today"]["today_task"]);
                if (jsonData.ContainsKey("newbie"))
                {
                    AddItems(jsonData["newbie"]["newbie_task"]);
                }
            }
        }
        catch (Exception e)
        {
            LogUtils.LogError(e.Message, true);
        }
    }

    private void AddItems(JsonData tasks)
    {
        foreach (JsonData t in tasks)
        {
            TaskItemModel model = new TaskItemModel();
            model.Id = t.TryGetString("id");
            model.Type = t.TryGetString("type");
            model.TaskTitle = t.TryGetString("title");
            model.RequireCount = t.TryGetInt("need");
            model.CurCount = t.TryGetInt("num");
            // 0 not done, 1 claimable, 2 claimed, as TaskItem and the pad's alert read it.
            model.status = t.TryGetInt("completed");
            TaskItem item = Instantiate(_prefItem, _traContent);
            item.SetData(model, TaskReceived);
        }
    }

    /// <summary>
    /// A claimed task pays pieces: the reply names the prize and the player's piece count. The
    /// claim may clear the pad's alert, so the pad asks the server again.
    /// </summary>
    private void TaskReceived(int pid, int userPieces)
    {
        TipsManager.Instance.OpenTips(StringUtils.Format("领取成功，碎片 x{0}", userPieces));
        UserInfoModel.Instance.redPointRefresh_task?.Invoke(true);
    }
}
