/*
 * Offers one prop and grants it after a rewarded ad. Open places a banner ad over the _traAd area,
 * sets the prop's sprite and intro text from lists indexed by the ProperStat value, and stores
 * that prop. The buy button plays a rewarded ad; on completion SendRequestBuyProp asks the server
 * to add the prop. PropCallback adds it locally only on a valid reply, then updates the daily
 * count and PropTime and closes the panel. Close removes the banner.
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

public class PropBuyPnl : MonoBehaviour
{
    [SerializeField]
    private GameObject _btnClose;

    [SerializeField]
    private GameObject _btnBuy;

    [SerializeField]
    private Transform _forMain;
    [SerializeField]
    private Text _txtPropIntro;

    [SerializeField]
    private Image _imgProp;

    [SerializeField]
    private List<Sprite> _lstProp;

    [SerializeField]
    private Transform _traLight;

    [SerializeField]
    private RectTransform _traAd;

    /// <summary>
    /// Filled in Awake in the same order as _lstProp; both are indexed by (int)ProperStat.
    /// </summary>
    private List<string> _lstPropIntroStr = new List<string>();

    private ProperStat _curProp;

    public void Awake()
    {
        UGUIEventListener.Get(this._btnClose).onClick = delegate (GameObject a)
        {
            this.Close();
        };

        UGUIEventListener.Get(this._btnBuy).onClick = this.BuyClick;

        _lstPropIntroStr.Add("消除一行");
        _lstPropIntroStr.Add("消除一列");
        _lstPropIntroStr.Add("消除周围8个格子");
        _lstPropIntroStr.Add("随机消除一种颜色的方块");

        Vector3 endValue = new Vector3(0f, 0f, 720f);
        // The light spins 720 degrees every 5 seconds forever, and the buy button pulses between
        // scale 1 and 1.1 every 0.6 seconds.
        this._traLight.DORotate(endValue, 5f, RotateMode.LocalAxisAdd).SetLoops(-1);


        Sequence sequence = DOTween.Sequence();
        sequence.Append(this._btnBuy.transform.DOScale(1.1f, 0.3f));
        sequence.Append(this._btnBuy.transform.DOScale(1f, 0.3f));
        sequence.SetLoops(-1);
    }

    /// <summary>
    /// 发送请求购买道具
    /// </summary>
    private void SendRequestBuyProp()
    {
        Dictionary<string, string> dictionary = new Dictionary<string, string>();
        dictionary.Add("uid", UserInfoModel.Instance.UserId);
        dictionary.Add("op", "inc");
        // The server's type is the ProperStat value plus one, so value 0 is sent as 1.
        dictionary.Add("type", ((int)(_curProp + 1)).ToString());
        dictionary.Add("video", "1");
        NetworkUtils.SendHttpPostRequest(NetConstant.CS_Prop, NetworkUtils.GetParamSrc(dictionary), this.PropCallback, true, null, 20);
    }

    /// <summary>
    /// 解析道具请求
    /// </summary>
    /// <param name="uwr"></param>
    private void PropCallback(UnityWebRequest uwr)
    {
        bool isSuccess = false;
        string text = uwr.downloadHandler.text;
        try
        {
            JsonData jsonData = JsonMapper.ToObject(text);
            if (NetworkUtils.ValidateResponse(ref jsonData))
            {
                isSuccess = true;
            }
        }
        catch (Exception ex)
        {
            LogUtils.LogError(ex.Message, true);
        }
        if (isSuccess)
        {
            UserInfoModel.Instance.AddProp(this._curProp);
            ThirdPartySdkManager.Instance.BuyProp(this._curProp);
            ThirdPartySdkManager.Instance.UmengCollect(Anlytics.get_props);
        }
        // These run whether or not the reply validated. A failed request still counts toward the
        // day, still sets PropTime 60 seconds past now, and still closes the panel.
        UserInfoModel.Instance.PropGetToday++;
        PlayDataManager.PropTime = DateUtils.GetCurTimeStamp() + 60L;
        this.Close();
    }

    /// <summary>
    /// 购买点击
    /// </summary>
    private void BuyClick(GameObject go)
    {
         AdManager.Instance.RequestReward(true, BuyPropAd, true);
    }

    /// <summary>
    /// 购买道具广告
    /// </summary>
    /// <param name="isCom"></param>
    private void BuyPropAd(bool isCom)
    {
        if (isCom)
        {
            SendRequestBuyProp();
        }
    }

    /// <summary>
    /// Finds the screen area of rectTran for the banner, treating its localPosition as the rect's
    /// centre in _traAd.parent's space. Corners go from local to world to screen, and y is flipped
    /// so the origin is the top-left. The result holds left, top, right and bottom, not width and
    /// height.
    /// </summary>
    public Rect CalcuAdViewRect(RectTransform rectTran)
    {
        Camera c = Camera.main; //本地坐标转世界坐标的转换矩阵
        Matrix4x4 martix = _traAd.parent.localToWorldMatrix; //左下角坐标 
        Vector2 posLD = new Vector2(rectTran.localPosition.x - rectTran.rect.width / 2,
            rectTran.localPosition.y - rectTran.rect.height * 0.5f); //右上角坐标  
        Vector2 posRT = new Vector2(rectTran.localPosition.x + rectTran.rect.width / 2,
            rectTran.localPosition.y + rectTran.rect.height / 2); 
        posLD = c.WorldToScreenPoint(martix.MultiplyPoint(posLD));
        posRT = c.WorldToScreenPoint(martix.MultiplyPoint(posRT)); 
        return new Rect((int)posLD.x, (int)(Screen.height - posRT.y), (int)posRT.x, (int)(Screen.height - posLD.y));
    }

    /// <summary>
    /// 打开面板
    /// </summary>
    public void Open(ProperStat prop)
    {
        var rect = CalcuAdViewRect(this._traAd);
         
        AdManager.Instance.SetBannerRect((int)rect.x, (int)rect.y, (int)rect.width, (int)rect.height);
        // width − x is right minus left, the banner width in pixels; a left of 100 and right of
        // 500 give 400.
        AdManager.Instance.LoadBanner((int)(rect.width - rect.x));
        this.gameObject.SetActive(true);
        this._forMain.localScale = Vector3.zero;

        this._forMain.localScale = Vector3.zero;
        Sequence sequence = DOTween.Sequence();
        sequence.Append(_forMain.DOScale(1.2f, 0.2f));
        sequence.Append(_forMain.DOScale(1, 0.1f));


        // prop indexes both lists, so each needs an entry for every ProperStat value passed in.
        this._imgProp.sprite = this._lstProp[(int)prop];
        this._txtPropIntro.text = this._lstPropIntroStr[(int)prop];
        _curProp = prop;

    }

    /// <summary>
    /// 关闭面板
    /// </summary>
    public void Close()
    {
        // The banner is removed at once; the panel hides after the 0.3-second tween.
        AdManager.Instance.CloseBanner();
        Sequence sequence = DOTween.Sequence();
        sequence.Append(_forMain.DOScale(1.2f, 0.2f));
        sequence.Append(_forMain.DOScale(0, 0.1f));
        sequence.onComplete = delegate
        {
            this.gameObject.SetActive(false);
        };
    }
}
