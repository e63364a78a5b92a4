/*
 * Animated pop-up panel. Open activates it and scales its main part from 0 past 1.2 to 1; Close,
 * which Awake also wires to the close button, scales it up to 1.2 and then down to 0.
 */
using DG.Tweening;
using UIGF;
using UnityEngine;
using UnityEngine.Networking;
using Utils;

public class CsqPnl : MonoBehaviour
{
    [SerializeField] private GameObject _btnClose;
    [SerializeField] private Transform _forMain;

    public void Awake()
    {
        UGUIEventListener.Get(_btnClose).onClick = (GameObject a) =>
        {
            Close();
        };
    }

    public void Open()
    {
        gameObject.SetActive(true);
        _forMain.localScale = Vector3.zero;
        _forMain.localScale = Vector3.zero;
        Sequence sequence = DOTween.Sequence();
        sequence.Append(_forMain.DOScale(1.2f, 0.2f));
        sequence.Append(_forMain.DOScale(1f, 0.1f));
    }

    public void Close()
    {
        Sequence sequence = DOTween.Sequence();
        sequence.Append(_forMain.DOScale(1.2f, 0.2f));
        sequence.Append(_forMain.DOScale(0f, 0.1f)).onComplete = () =>
        {
            // Deactivated only when the shrink finishes, so the closing animation stays visible.
            gameObject.SetActive(false);
        };
    }
}
