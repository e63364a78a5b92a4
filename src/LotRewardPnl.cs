/*
 * Reward popup that shows the icon for one LotReward type along with the given name, plays a sound
 * and a short pop-in, and grants the reward when the get button closes it. Only two types grant
 * something here: Fhcs calls GetFhcs on the open MainUI, and Red adds the stored amount as cash.
 */
using DG.Tweening;
using UIGF;
using UnityEngine;
using UnityEngine.UI;

public class LotRewardPnl : MonoBehaviour
{
    [SerializeField] private GameObject _objMain;

    [SerializeField] private GameObject _objRed;
    [SerializeField] private GameObject _objBomb;
    [SerializeField] private GameObject _objVer;
    [SerializeField] private GameObject _objHor;
    [SerializeField] private GameObject _objColor;
    [SerializeField] private GameObject _objFhcs;

    [SerializeField] private GameObject _btnGet;
    [SerializeField] private Transform _traLight;
    [SerializeField] private Text _txtName;

    private LotReward _curLot;
    private int _getIntegral;

    void Awake()
    {
        UGUIEventListener.Get(_btnGet).onClick = a =>
        {
            Close();
        };

        var v3 = new Vector3(0, 0, 720);
        // The light turns 720 degrees every 10 seconds and loops forever (-1), started once in
        // Awake.
        _traLight.DORotate(v3, 10, RotateMode.FastBeyond360).SetLoops(-1);
    }

    public void Open(string name, LotReward lotType, int rewardInt)
    {
        AudioManager.Instance.PlayOneShot("getprop");
        gameObject.SetActive(true);
        _objMain.transform.localScale = Vector3.zero;
        Sequence sq = DOTween.Sequence();
        // Pop-in: scale goes from 0 to 1.1 in 0.1 s, then back to 1 in another 0.1 s.
        sq.Append(_objMain.transform.DOScale(new Vector3(1.1f, 1.1f), 0.1f));
        sq.Append(_objMain.transform.DOScale(1f, 0.1f));

        _curLot = lotType;
        _objBomb.SetActive(lotType == LotReward.Bomb);
        _objVer.SetActive(lotType == LotReward.Ver);
        _objHor.SetActive(lotType == LotReward.Hor);
        _objColor.SetActive(lotType == LotReward.Color);
        _objRed.SetActive(lotType == LotReward.Red);
        _objFhcs.SetActive(lotType == LotReward.Fhcs);
        _txtName.text = name;
        _getIntegral = rewardInt;
    }

    private void Close()
    {
        gameObject.SetActive(false);
        _objBomb.SetActive(false);
        _objVer.SetActive(false);
        _objHor.SetActive(false);
        _objColor.SetActive(false);
        _objRed.SetActive(false);
        _objFhcs.SetActive(false);
        // The reward is applied when the popup closes, not when it opens; afterwards _getIntegral
        // is set to 0, while _curLot keeps its value until the next Open.
        if (_curLot == LotReward.Fhcs)
        {
            UIManager.Instance.GetExistsUiForm<MainUI>().GetFhcs();
        }
        else if (_curLot == LotReward.Red)
        {
            UserInfoModel.Instance.AddCash(_getIntegral);
        }
        _getIntegral = 0;
    }
}
