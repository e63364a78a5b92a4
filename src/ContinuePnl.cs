/*
 * Shows a failure popup where Open stores a restart and a continue callback, and each button runs
 * one of them. Continue first requests a rewarded ad and runs its callback only on a true result;
 * each used callback is cleared and the panel hides.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ContinuePnl : MonoBehaviour
{
    [SerializeField]
    private GameObject _objMain;

    [SerializeField]
    private GameObject _btnRestart;
    [SerializeField]
    private GameObject _btnContinue;

    [SerializeField]
    private Transform _traLight;

    Action _restartAct;
    Action _continueAct;

    void Awake()
    {
        UGUIEventListener.Get(_btnRestart).onClick = RestartClick;
        UGUIEventListener.Get(_btnContinue).onClick = ContinueClick;

        Vector3 v = new Vector3(0, 0, 720);
        // FastBeyond360 keeps the full 720 degrees, so the light spins two turns every 10 seconds,
        // looping forever.
        _traLight.DORotate(v, 10, RotateMode.FastBeyond360).SetLoops(-1);
        Sequence sequence = DOTween.Sequence();
        sequence.Append(_btnContinue.transform.DOScale(1.1f, 0.3f));
        sequence.Append(_btnContinue.transform.DOScale(1f, 0.3f));

        sequence.SetLoops(-1);
    }

    public void Open(Action restart, Action contin)
    {
        AudioManager.Instance.PlayOneShot("Fail", Vector2.zero, 1, 1, null);
        _restartAct = restart;
        _continueAct = contin;

        gameObject.SetActive(true);

        // Reset to zero so each Open replays the pop-in: 0 to 1.1, then back to 1.
        _objMain.transform.localScale = Vector3.zero;

        Sequence seq = DOTween.Sequence();
        seq.Append(_objMain.transform.DOScale(new Vector3(1.1f, 1.1f), 0.1f));
        seq.Append(_objMain.transform.DOScale(Vector3.one, 0.1f));
    }
    void Close()
    {
        gameObject.SetActive(false);
    }

    void RestartClick(GameObject go)
    {
        _restartAct?.Invoke();
        // Cleared so a repeat click cannot rerun the callback before Open supplies a new one.
        _restartAct = null;
        Close();
        ThirdPartySdkManager.Instance.UmengCollect(Anlytics.Play_again);
    }
    void ContinueAdShow(bool isCom)
    {
        // On false the panel stays open and the continue callback is kept for another try.
        if (isCom)
        {
            _continueAct?.Invoke();
            _continueAct = null;
            Close();
            ThirdPartySdkManager.Instance.UmengCollect(Anlytics.f5steps);
        }
    }



    void ContinueClick(GameObject go)
    {
        AdManager.Instance.RequestReward(true, ContinueAdShow, true);
    }
}
