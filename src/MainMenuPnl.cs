/*
 * Pops a pause menu in and out, places an ad banner over the rect of _traAd measured in screen
 * pixels, and routes Exit and Restart to the main form after closing. Close always removes the
 * banner before the close animation.
 */
using UnityEngine;
using DG.Tweening;
using UIGF;
public class MainMenuPnl : MonoBehaviour
{
    [SerializeField]
    private Transform _forMain;

    [SerializeField]
    private RectTransform _traAd;
    [SerializeField]
    private GameObject _btnClose;
    [SerializeField]
    private GameObject _btnRestart;
    [SerializeField]
    private GameObject _btnExit;

    [SerializeField]
    private MainUI _main;

    private void Awake()
    {
        UGUIEventListener.Get(_btnClose).onClick = (a) => Close();
        UGUIEventListener.Get(_btnExit).onClick = ExitClick;
        UGUIEventListener.Get(_btnRestart).onClick = RestartClick;
    }

    /// <summary>
    /// Returns a rect whose four fields hold left, top, right and bottom in screen pixels, with y
    /// counted down from the top edge.
    /// </summary>
    public Rect CalcuAdViewRect(RectTransform rt)
    {
        Camera main = Camera.main;

        Matrix4x4 localToWorldMatrix = _traAd.parent.localToWorldMatrix;
        // Corners come from rt's local position and size, measured in the space of _traAd's
        // parent.
        var min = new Vector2(rt.localPosition.x - rt.rect.width / 2, rt.localPosition.y - rt.rect.height * 0.5f);
        var max = new Vector2(rt.localPosition.x + rt.rect.width / 2, rt.localPosition.y + rt.rect.height / 2);


        // 将UI的世界坐标转化为屏幕坐标
        min = main.WorldToScreenPoint(localToWorldMatrix.MultiplyPoint(min));
        max = main.WorldToScreenPoint(localToWorldMatrix.MultiplyPoint(max));
        // Screen y is flipped: with a screen 1920 high, min.y 100 and max.y 300 give top 1620 and
        // bottom 1820.
        return new Rect((int)min.x, (int)(Screen.height - max.y), (int)max.x, (int)(Screen.height - min.y));
    }
    public void Open()
    {
        gameObject.SetActive(true);
        _forMain.localScale = Vector3.zero;
        _forMain.localScale = Vector3.zero;

        var seq = DOTween.Sequence();
        seq.Append(_forMain.DOScale(1.2f, 0.2f));
        seq.Append(_forMain.DOScale(1, 0.1f));

        Rect rect=CalcuAdViewRect(_traAd);
        
        AdManager.Instance.SetBannerRect((int)rect.x, (int)rect.y, (int)rect.width, (int)rect.height);
        // The rect's width field holds the right edge, so the left edge is taken off for the width.
        AdManager.Instance.LoadBanner((int)(rect.width - rect.x));
        
    }

    private void ExitClick(GameObject go)
    {
        // Closes the menu first, then tells the main form to show the stage view.
        Close();
        _main.OpenStage(false);
    }
    private void RestartClick(GameObject go)
    {
        Close();
        _main.StartLevel();
    }

    public void Close()
    {
        AdManager.Instance.CloseBanner();
        var seq = DOTween.Sequence();
        seq.Append(_forMain.DOScale(1.2f, 0.2f));
        seq.Append(_forMain.DOScale(0, 0.1f)).onComplete = () =>
        {
            gameObject.SetActive(false);
        };
    }


}
