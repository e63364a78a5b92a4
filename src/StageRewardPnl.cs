/*
 * Shows the result of a claimed level reward. Open pops the panel in and shows the icon for the
 * reward kind, the cash amount and a count. Close hides it and credits the cash only for a red
 * envelope.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

//进入关卡获得红包包

public class StageRewardPnl : MonoBehaviour
{

    [SerializeField] GameObject _objMain;
    [SerializeField] GameObject _objRed;
    [SerializeField] GameObject _objBomb;
    [SerializeField] GameObject _objVer;
    [SerializeField] GameObject _objHor;
    [SerializeField] GameObject _objColor;
    [SerializeField] GameObject _objFhcs;
    [SerializeField] GameObject _objSp;
    [SerializeField] GameObject _btnGet;
    [SerializeField] Transform _traLight;

    [SerializeField] Text _txtName;
    [SerializeField] Text _txtCont;

    StageRewardEnum _curLot;


    int _getIntegral;
    void Awake()
    {
        UGUIEventListener.Get(_btnGet).onClick = (a) =>
        {
            Close();
        };
        Vector3 endVect = new Vector3(0, 0, 720);
        // Two full turns every 10 seconds, looping for the panel's lifetime.
        _traLight.DORotate(endVect, 10, RotateMode.FastBeyond360).SetLoops(-1);
    }

    public void Open(StageRewardEnum rType, int rewardInt,string url,int count)
    {
        AudioManager.Instance.PlayOneShot("getprop");
        gameObject.SetActive(true);
        // The scale starts at 0, grows to 1.1, then settles at 1, each step taking 0.1 seconds.
        _objMain.transform.localScale = Vector3.zero;

        //这儿每次都是新的关卡 
        Sequence seq = DOTween.Sequence();
        seq.Append(_objMain.transform.DOScale(new Vector3(1.1f, 1.1f), 0.1f));
        seq.Append(_objMain.transform.DOScale(Vector3.one, 0.1f));

        if(!string.IsNullOrEmpty( url))
        {
            // The item image is downloaded in a coroutine and set on the sprite when it arrives.
            StartCoroutine(Utils.NetworkUtils.DownloadImage(url, (s)=>
            {
                _objSp.GetComponent<Image>().sprite = s;
            }));
        }


        _curLot = rType;
        _objBomb.SetActive(rType == StageRewardEnum.Bomb);
        _objVer.SetActive(rType == StageRewardEnum.Ver);
        _objHor.SetActive(rType == StageRewardEnum.Hor);
        _objColor.SetActive(rType == StageRewardEnum.Color);
        _objRed.SetActive(rType == StageRewardEnum.Red);
        _objSp.SetActive(rType == StageRewardEnum.Item);
        // The count line is hidden for a red envelope, which has only a cash amount.
        _txtCont.gameObject.SetActive( rType != StageRewardEnum.Red);

        _objFhcs.SetActive(false);

        // The amount is converted from ten-thousandths of a yuan and shown for every reward kind.
        _txtName.text = StringUtils.Format("{0}元红包",System.Math.Round(rewardInt/10000f,2));

        _getIntegral = rewardInt;
        _txtCont.text = StringUtils.Format("x {0}", count);
    }

    void Close()
    {
        gameObject.SetActive(false);
        _objBomb.SetActive(false);
        _objVer.SetActive(false);
        _objHor.SetActive(false);
        _objColor.SetActive(false);
        _objRed.SetActive(false);
        _objSp.SetActive(false);

        //同时刷新去掉红包
        if (_curLot == StageRewardEnum.Red)
        {
            // Red-envelope cash is added here, on close, rather than in StagePnl's reply handler.
            UserInfoModel.Instance.AddCash(_getIntegral);
        }
        // Reset after crediting, so a second Close before the next Open credits nothing.
        _getIntegral = 0;

    }
}
