/*
 * Shows a progress value on a slider and a percentage label, and routes four buttons: close hides
 * this panel, video requests a reward ad, lottery swaps the FHUI form for PhoneUI, and game closes
 * FHUI. Awake wires the handlers; Open shows the panel and sets the display.
 */
using UnityEngine;
using UnityEngine.UI;

public class FHPnl1 : MonoBehaviour
{
    [SerializeField]
    private GameObject _btnClose;
    [SerializeField]
    private GameObject _btnVideo;
    [SerializeField]
    private GameObject _btnGame;
    [SerializeField]
    private GameObject _btnLot;
    [SerializeField]
    private Slider _sldProgress;
    [SerializeField]
    private Text _txtSld;

    public void Awake()
    {
        // Each handler is assigned with "=", so it replaces any handler already on that listener.
        UGUIEventListener.Get(_btnClose).onClick = (go) => {
            Close();
        };
        UGUIEventListener.Get(_btnVideo).onClick = VideoClick;
        UGUIEventListener.Get(_btnLot).onClick = LotoClick;
        UGUIEventListener.Get(_btnGame).onClick = GameClick;
    }

    private void VideoClick(GameObject go)
    {
        AdManager.Instance.RequestReward(true);
    }

    private void LotoClick(GameObject go)
    {
        // FHUI is closed first, and PhoneUI is opened in its place.
        UIGF.UIManager.Instance.CloseUiForm<FHUI>();
        UIGF.UIManager.Instance.OpenUiForm<PhoneUI>();
    }

    private void GameClick(GameObject go)
    {
        UIGF.UIManager.Instance.CloseUiForm<FHUI>();
    }

    public void Open(float progress)
    {
        gameObject.SetActive(true);
        // Progress arrives on a 0 to 100 scale, so 45 puts the slider at 0.45 while the label
        // reads "45%".
        _sldProgress.value = progress / 100;
        _txtSld.text = StringUtils.Format("{0}%", progress);
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }
}
