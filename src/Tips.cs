/*
 * Shows one toast message. SetTips sizes the panel to the text and moves it in front of its
 * siblings. It then plays a pop-in, a two-second hold and a 300-unit rise, after which the object
 * hides itself. The sequence is built once with auto-kill off, so later calls restart it instead
 * of building a new one.
 */
using DG.Tweening;
using UnityEngine;

using UnityEngine.UI;

public class Tips:MonoBehaviour {
    [SerializeField]
    private Text _txtTip;
    [SerializeField]
    private RectTransform _traSelf;
    private Sequence _showAnim;
    private Vector2 _selfSize=Vector2.zero;
    void Awake() {
        // The width read here is kept for every later message; only the height changes.
        _selfSize = _traSelf.sizeDelta;
    }
    public void SetTips(string tipText) {
        _traSelf.SetAsLastSibling();
        _txtTip.text = tipText;
        // Height follows the text plus 30 units of padding.
        _selfSize.y = _txtTip.preferredHeight+30;
        _traSelf.sizeDelta = _selfSize;
        _traSelf.localScale = Vector3.zero;
        _traSelf.localPosition = Vector3.zero;
        this.gameObject.SetActive(true);
        if (_showAnim != null) {
            _showAnim.Restart();


        } else {
            _showAnim = DOTween.Sequence();
            _showAnim.SetAutoKill(false);
            _showAnim.Append(_traSelf.DOScale(1.1f, 0.1f));
            _showAnim.Append(_traSelf.DOScale(1f, 0.05f));
            _showAnim.Append(_traSelf.DOLocalMoveY(300, 0.5f).SetDelay(2f));

            _showAnim.onComplete = () => {
                this.gameObject.SetActive(false);
            };
        }
    }
}
