/*
 * Runs a pick-one-of-six prize bag panel: in Open mode a pulsing hand wanders over six slots until
 * the player taps one, which sends a request carrying the user id. The reply lists the prizes; the
 * chosen prize is placed under the tapped slot, the others are shuffled onto the remaining slots,
 * and the panel switches to Get mode with the prize text. Any dividend data in the reply is stored
 * on the user model, and the open main form is asked to refresh it. Get pays out a pending cash
 * amount, and both buttons close the panel and run the callback given to Open once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using LitJson;
using DG.Tweening;
using UIGF;
using Utils;

public class FudaiPnl : MonoBehaviour
{
    /// <summary>
    /// The six tappable slot positions; HandMove and SetPosition assume exactly six entries.
    /// </summary>
    [SerializeField]
    private List<Transform> _lstTraPos;
    [SerializeField]
    private Transform _traHand;
    [SerializeField]
    private Transform _traLight;
    [SerializeField]
    private GameObject _objSelectFd;
    [SerializeField]
    private GameObject _objPickReward;
    [SerializeField]
    private Text _txtPick;
    [SerializeField]
    private GameObject _objJun;
    [SerializeField]
    private GameObject _objluck;
    [SerializeField]
    private GameObject _objwen;
    [SerializeField]
    private GameObject _objjingxi;
    [SerializeField]
    private GameObject _objWu;
    [SerializeField]
    private GameObject _objCash;
    [SerializeField]
    private GameObject _objlinshi;
    /// <summary>
    /// Prize objects indexed from zero: the reply's 1-based id minus one, the CaiShen value cast to
    /// int, and the shuffle counter in SetPosition all index this list.
    /// </summary>
    [SerializeField]
    private List<GameObject> _lstObjs;

    [SerializeField]
    private GameObject _btnGet;
    [SerializeField]
    private GameObject _btnGiveup;
    [SerializeField]
    private Transform _forMain;

    
    /// <summary>
    /// Index of the tapped slot, or -1 while nothing has been picked; it blocks further taps until
    /// Open(Open) resets it.
    /// </summary>
    private int _selIndex = -1;
    private FdPnlOpenMs _curMs;
    /// <summary>
    /// Prize text per prize kind; the cash entry has a {0} slot that SetPosition fills with
    /// _integer.
    /// </summary>
    private Dictionary<CaiShen, string> _dictGetIntro = new Dictionary<CaiShen, string>();

    /// <summary>
    /// Cash amount from the last reply, held until GetClick pays it out.
    /// </summary>
    private int _integer;

    /// <summary>
    /// Callback run once after the close animation finishes.
    /// </summary>
    private Action _actClose;

    private void Awake()
    {
        // Runs once per component, so the dictionary entries are added only once; a second call
        // would make Add throw on existing keys.
        BindListener();
    }

    private void BindListener()
    {
        for (int i = 0; i < _lstTraPos.Count; i++)
        {
            // Copies the loop counter so each click handler keeps its own slot index instead of
            // sharing the final value of i.
            int tmp = i;
            UGUIEventListener.Get(_lstTraPos[i].gameObject).onClick = (a) =>
            {
                FdClick(tmp);
            };
        }
        UGUIEventListener.Get(_btnGet).onClick = GetClick;
        UGUIEventListener.Get(_btnGiveup).onClick = GiveupClick;

        _dictGetIntro.Add(CaiShen.Cash, "获得现金券*{0}");
        _dictGetIntro.Add(CaiShen.Jingxi, "获得惊喜财神");
        _dictGetIntro.Add(CaiShen.Linshi, "10分钟限时分红财神");
        _dictGetIntro.Add(CaiShen.Lucky, "获得幸运财神");
        _dictGetIntro.Add(CaiShen.Wen, "获得文财神");
        _dictGetIntro.Add(CaiShen.Wu, "获得武财神");

        // The light spins 720 degrees every 10 seconds forever, and the hand pulses between scale
        // 1.1 and 1.0, half a second each way, forever.
        Vector3 vec = new Vector3(0, 0, 720);
        _traLight.DORotate(vec, 10, RotateMode.WorldAxisAdd).SetLoops(-1);
        var rt = DOTween.Sequence();
        rt.Append(_traHand.DOScale(1.1f, 0.5f));
        rt.Append(_traHand.DOScale(1.0f, 0.5f));
        rt.SetLoops(-1);
    }

    private void GetClick(GameObject go)
    {
        // Pays the amount once and zeroes it, so closing again cannot credit it twice.
        if (_integer > 0)
        {
            UserInfoModel.Instance.AddCash(_integer);
            _integer = 0;
        }
        Close();
    }
    private void GiveupClick(GameObject go)
    {
        Close();
    }
    private void FdClick(int index)
    {
        if (_selIndex != -1)//每次只能点击一张
            return;
        _selIndex = index;
        // Moves the hand and light onto the tapped slot before the request, so they stay put there
        // while the reply is awaited.
        _traHand.localPosition = _lstTraPos[index].localPosition;
        _traLight.localPosition = _traHand.localPosition;
        RequestGetFd();
    }

    /// <summary>
    /// Every 1.2 seconds glides the hand in 0.2 seconds to one of the six slots chosen at random;
    /// it runs until Open(Get) calls StopAllCoroutines or the object is deactivated.
    /// </summary>
    private IEnumerator HandMove()
    {
        while (true)
        {
            int randomIndex = UnityEngine.Random.Range(0, 6);
            _traHand.DOLocalMove(_lstTraPos[randomIndex].localPosition, 0.2f);
            yield return WaitforUtils.WaitForSeconds(1.2f);
        }
    }
    private void RequestGetFd()
    {
        NetworkUtils.SendHttpPostRequest(NetConstant.CS_FD, NetworkUtils.GetParamSrc("uid", UserInfoModel.Instance.UserId),
            GetFdCallback, true, null);
    }

    /// <summary>
    /// Shuffles the six prizes over the six slots, then swaps so that prize getId sits under the
    /// tapped slot.
    /// </summary>
    private void SetPosition(int getId)
    {
        if (_selIndex == -1)
            return;
        List<int> _lstIndex = new List<int>();
        _lstIndex.Add(0);
        _lstIndex.Add(1);
        _lstIndex.Add(2);
        _lstIndex.Add(3);
        _lstIndex.Add(4);
        _lstIndex.Add(5);

        int _unpickIndex = 0;
        // Each prize k takes a random slot still left in _lstIndex; _unpickIndex records which
        // prize landed on the tapped slot. Example: tapped slot 2 goes to prize 4 and getId is 1,
        // so prize 4 then takes prize 1's slot and prize 1 moves to slot 2.
        for (int k = 0; k < 6; k++)
        {
            int random = UnityEngine.Random.Range(0, _lstIndex.Count);
            if (_lstIndex[random] == _selIndex)
            {
                _unpickIndex = k;
            }
            _lstObjs[k].transform.localPosition = _lstTraPos[_lstIndex[random]].localPosition;
            _lstIndex.RemoveAt(random);
        }

        Vector3 vec = _lstObjs[getId].transform.localPosition;
        _lstObjs[getId].transform.localPosition = _lstTraPos[_selIndex].localPosition;
        _lstObjs[_unpickIndex].transform.localPosition = vec;

        _txtPick.gameObject.SetActive(true);
        // The cash prize shows its amount in the text; every other kind uses its fixed line.
        if (getId == (int)CaiShen.Cash)
        {
            _txtPick.text = StringUtils.Format(_dictGetIntro[CaiShen.Cash], _integer);
        }
        else
        {
            _txtPick.text = _dictGetIntro[(CaiShen)getId];
        }
    }
    private void GetFdCallback(UnityWebRequest uwr)
    {
        bool state = false;
        bool fhState = false;
        string text = uwr.downloadHandler.text;
        int chooseId = -1;
       
        try
        {
            JsonData json = JsonMapper.ToObject(text);
            if (NetworkUtils.ValidateResponse(ref json))
            {
                state = true;
                json = json["data"];
                // Each entry's 1-based id turns on the matching prize object; the entry with
                // status 1 is the chosen prize, stored as a zero-based index.
                foreach (JsonData item in json)
                {
                    
                    int id = item.TryGetInt("id");
                    _lstObjs[id - 1].SetActive(true);
                    if (item.TryGetInt("status") == 1)//选择了这个
                    {
                        chooseId = id - 1;//position;
                    }
                    string fhId = item.TryGetString("lb_id");
                    // A non-empty lb_id carries dividend data, which is copied to the user model
                    // and flags the main form for a refresh below.
                    if (!string.IsNullOrEmpty(fhId))
                    {
                        UserInfoModel.Instance.Fh_id = fhId;
                        UserInfoModel.Instance.Fh_endTime = item.TryGetString("deadline");
                        UserInfoModel.Instance.Fh_earn = item.TryGetInt("integral");
                        fhState = true;

                    }
                    // The cash amount is stored until the Get button pays it out, when it is the chosen prize.
                    if (id == 6 && chooseId == (int)CaiShen.Cash)//奖励金额
                    {
                        _integer = item.TryGetInt("integral");
                    }
                }
               

            }
        }
        catch (Exception ex)
        {
            // A parse error is only logged; state stays false, so the panel does not switch to Get
            // mode.
            LogUtils.LogError(ex.StackTrace);
        }
        // Positions are laid out before Open(Get); Open(Get) leaves _selIndex as it is, so
        // SetPosition's check passes.
        if (chooseId >= 0)
        {
            SetPosition(chooseId);
        }
        if (state)
            Open(FdPnlOpenMs.Get);
        if (fhState)
        {
            // MainUI.Open would start a roll of its own as well, so the open form is only asked.
            UIManager.Instance.GetExistsUiForm<MainUI>().GetFhcs();
        }
    }

    public void Open(FdPnlOpenMs ms, Action act = null)
    {
        // A null callback keeps any one stored earlier rather than clearing it.
        if (act != null)
        {
            _actClose = act;
        }
   

        // Open mode clears the pick and hides every prize object, so only the prizes listed in the
        // next reply are shown again.
        if (ms == FdPnlOpenMs.Open)//为了在客户端验证时，财神重新生成
        {
            _selIndex = -1;
            for (int i = 0; i < _lstObjs.Count; i++)
            {
                _lstObjs[i].SetActive(false);
            }
        }
        gameObject.SetActive(true);
        // Pops the panel in from scale 0 to 1.2 over 0.2 seconds, then settles to 1 over 0.1
        // seconds.
        _forMain.localScale = Vector3.zero;
        _forMain.localScale = Vector3.zero;
        var seq = DOTween.Sequence();
        seq.Append(_forMain.DOScale(1.2f, 0.2f));
        seq.Append(_forMain.DOScale(1, 0.1f));
        for (int i = 0; i < _lstTraPos.Count; i++)
        {
            _lstTraPos[i].gameObject.SetActive(ms == FdPnlOpenMs.Open);
        }

        _objCash.SetActive(ms == FdPnlOpenMs.Get);
        // The expression ends with "&& false", so this object is always hidden.
        _objJun.SetActive(ms == FdPnlOpenMs.Open && false);//关于军神注:去掉该界面
        _objluck.SetActive(ms == FdPnlOpenMs.Get);
        _objwen.SetActive(ms == FdPnlOpenMs.Get);
        _objjingxi.SetActive(ms == FdPnlOpenMs.Get);
        _objWu.SetActive(ms == FdPnlOpenMs.Get);
        _objlinshi.SetActive(ms == FdPnlOpenMs.Get);
        _traLight.gameObject.SetActive(false);

        _objPickReward.SetActive(ms == FdPnlOpenMs.Get);
        _objSelectFd.SetActive(ms == FdPnlOpenMs.Open);

        _btnGiveup.SetActive(ms == FdPnlOpenMs.Open);
        _btnGet.SetActive(ms == FdPnlOpenMs.Get);
        _traLight.gameObject.SetActive(ms == FdPnlOpenMs.Get);

        _traHand.gameObject.SetActive(ms == FdPnlOpenMs.Open);
        _txtPick.gameObject.SetActive(ms == FdPnlOpenMs.Get);

        // Open mode starts the wandering hand, plays the bag sound and records an analytics event;
        // Get mode stops the wandering so the hand and light stay on the tapped slot.
        if (ms == FdPnlOpenMs.Open)
        {
            StartCoroutine(HandMove());
            AudioManager.Instance.PlayOneShot("fudai");
            ThirdPartySdkManager.Instance.UmengCollect(Anlytics.Blessing_bag);
        }
        else
        {
            StopAllCoroutines();
        }
    }

    public void Close()
    {
        // Grows to 1.2 then shrinks to 0; deactivation and the callback wait for the end of the
        // animation, and the callback is cleared so it runs only once.
        var seq = DOTween.Sequence();
        seq.Append(_forMain.DOScale(1.2f, 0.2f));
        seq.Append(_forMain.DOScale(0, 0.1f)).onComplete = () =>
          {
              gameObject.SetActive(false);
              _actClose?.Invoke();
              _actClose=null;
          };

    }

}
