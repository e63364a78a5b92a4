/*
 * Base behaviour for a UI form on the main canvas: Init wires the close button and stretches the
 * form to its parent, Open shows it with a scale pop, and Close hides or destroys it according to
 * CloseMode. Destroy mode also drops the form from UIManager's cache, so the next open builds a
 * fresh copy.
 */
using UnityEngine;
using UGCFramework;
using DG.Tweening;
namespace UIGF
{
    public class BaseUIForm : MonoBehaviour
    {
        public GameObject _btnClose_Base;
        public RectTransform MainForm;
        public UiCloseMode CloseMode;

        public bool CloseAnimation = true;
        private Sequence _closeSeq;

        public virtual void Init()
        {
            // Unity's == reports a destroyed object as null, so a call on a destroyed form returns
            // here.
            if (this == null) return;
            if (_btnClose_Base != null)
                UGUIEventListener.Get(_btnClose_Base).onClick = (go) => Close();
            // The form must sit on a RectTransform; otherwise t is null and setting its position
            // throws.
            RectTransform t = this.transform as RectTransform;
            this.transform.SetAsLastSibling();
            t.localPosition = Vector3.zero;
            // Zero offsets make the rect match its anchors, filling the parent when the anchors
            // span it.
            t.offsetMax = Vector2.zero;
            t.offsetMin = Vector2.zero;
        }

        public virtual void Open()
        {
            if (!this) return;
            this.gameObject.SetActive(true);
            transform.SetAsLastSibling();
            if (MainForm != null)
            {
                // A close still running is stopped, so its end does not hide or destroy the form.
                if (_closeSeq != null) _closeSeq.Kill();
                // The pop runs from 0 to 1.2 in 0.2 s, then down to 1 in 0.1 s.
                MainForm.localScale = Vector3.zero;
                Sequence seq = DOTween.Sequence();
                seq.Append(MainForm.DOScale(1.2f, .2f));
                seq.Append(MainForm.DOScale(1, .1f));
            }
            EffectManager.Instance.SetLastOrder();
        }

        public virtual void Close()
        {
            if (!this) return;
            if (MainForm != null && CloseAnimation)
            {
                Sequence seq = _closeSeq = DOTween.Sequence();
                seq.Append(MainForm.DOScale(1.2f, .2f));
                seq.Append(MainForm.DOScale(0, .1f));
                // The form stays active and cached until the 0.3 s shrink ends. Only then is it
                // hidden or destroyed, unless Open runs first.
                seq.onComplete = () =>
                {
                    if (CloseMode == UiCloseMode.Hide)
                    {
                        gameObject.SetActive(false);
                    }
                    else
                    {
                        UIManager.Instance.RemoveForm(this.gameObject.name);
                        Destroy(this.gameObject);
                    }
                };
            }
            else
            {
                if (CloseMode == UiCloseMode.Hide)
                {
                    gameObject.SetActive(false);
                }
                else
                {
                    UIManager.Instance.RemoveForm(this.gameObject.name);
                    Destroy(this.gameObject);
                }
            }
            // Stops any tweens running on the close button's transform.
            if (_btnClose_Base != null)
                _btnClose_Base.transform.DOKill();
        }
    }
}
