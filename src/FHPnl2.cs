using UnityEngine;
using UnityEngine.UI;
using UIGF;
using Utils;
using DG.Tweening;
using LitJson;
using UnityEngine.Networking;

/// <summary>
/// Popup that scales its main body in when opened and out when closed.
/// </summary>
public class FHPnl2 : MonoBehaviour
{
    [SerializeField] private GameObject _btnClose;
    [SerializeField] private Transform _forMain;
    private Sequence _closeSeq;

    public void Awake()
    {
        UGUIEventListener.Get(_btnClose).onClick = (a)=>
         {
             Close();
         };
    }

    public void Open()
    {
        gameObject.SetActive(true);
        // A close still running is stopped, so its end does not hide the reopened panel.
        if (_closeSeq != null) _closeSeq.Kill();

        // The body starts at zero scale so the open tween grows it from nothing.
        _forMain.localScale = Vector3.zero;
        _forMain.localScale = Vector3.zero;
        var se = DOTween.Sequence();
        // Overshoots to 1.2 over 0.2 s and settles to 1 over 0.1 s, 0.3 s in total.
        se.Append(_forMain.DOScale(1.2f, 0.2f));
        se.Append(_forMain.DOScale(1f, 0.1f));
    }

    public void Close()
    {
        // Grows to 1.2 and then shrinks to 0; the object is hidden only when the sequence
        // completes, unless Open runs first.
        var se = _closeSeq = DOTween.Sequence();
        se.Append(_forMain.DOScale(1.2f, 0.2f));
        se.Append(_forMain.DOScale(0, 0.1f));
        se.onComplete = delegate ()
        {
            gameObject.SetActive(false);
        };
    }
}
