/*
 * Shows a one-time new-player reward. Clicking the receive button posts the user id to the server.
 * A validated reply swaps the unopened view for the received view, shows the amount in yuan and
 * credits it to the user's cash. A callback set through SetClose runs on the next Close.
 */
using DG.Tweening;
using LitJson;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class NewerUI : UIGF.BaseUIForm
{
    [SerializeField] GameObject _btnReceive;

    [SerializeField] GameObject _objOpen;
    [SerializeField] GameObject _objGet;
    [SerializeField] Text _txt;
    public override void Init()
    {
        base.Init();
        UGUIEventListener.Get(_btnReceive).onClick = ReceiveClick;

        CloseAnimation = false;
    }

    System.Action _actionClose;
    public override void Open()
    {
        base.Open();
        _objOpen.SetActive(true);
        _objGet.SetActive(false);
    }

    void ReceiveClick(GameObject go)
    {
        Utils.NetworkUtils.SendHttpPostRequest(NetConstant.CS_Newer, Utils.NetworkUtils.GetParamSrc("uid", UserInfoModel.Instance.UserId), NewerCallback, true);
    }
    void NewerCallback(UnityWebRequest uwr)
    {
        //{"status":0,"message":"选举成功","data":{"integral":1}}
        string ret = uwr.downloadHandler.text;
        try
        {
            JsonData tmpData = LitJson.JsonMapper.ToObject(ret);
            if (Utils.NetworkUtils.ValidateResponse(ref tmpData))
            {
                tmpData = tmpData["data"];

                int integral = tmpData.TryGetInt("integral", 0);
                // integral is in ten-thousandths of a yuan: 12345 becomes 1.2345, which rounds to
                // 1.23元.
                _txt.text = StringUtils.Format("{0}元", System.Math.Round(integral / 10000f, 2));

                _objOpen.SetActive(false);
                _objGet.SetActive(true);

                UserInfoModel.Instance.AddCash(integral);
                UserInfoModel.Instance.IsGetNewer = true;
            }
        }
        catch (System.Exception ex)
        {
            LogUtils.LogError(ex.Message);
        }
    }

    public void SetClose(System.Action act)
    {
        _actionClose = act;
    }
    public override void Close()
    {
        base.Close();
        _actionClose?.Invoke();
        // Cleared after it runs, so a callback registered once fires on one close only.
        _actionClose = null;
    }
}
