/*
 * A settings form that shows the player's nickname, ID, cash, avatar and app version, with two
 * switches for music and sound. Init binds the buttons and switches, sets the switches from
 * AudioManager, and subscribes RefreshHead to UserInfoRefresh so the name and avatar update
 * whenever user info changes. Open refills the profile texts on every showing. Each switch handler
 * recolours and slides its knob, writes the new value to AudioManager and saves the preferences.
 */
using DG.Tweening;
using UIGF;
using UnityEngine;
using UnityEngine.UI;
using Utils;



public class SetUI : BaseUIForm
{
    [SerializeField]
    private Color _normalColor = Color.white;
    [SerializeField]
    private Color _trueColor = Color.white;
    [SerializeField]
    private RadioButton _rdMusic;
    [SerializeField]
    private Image _imgMusicTog;
    [SerializeField]
    private RadioButton _rdSound;
    [SerializeField]
    private Image _imgSoundTog;

    [SerializeField]
    private GameObject _btnPrivacy,_btnContract;
    [SerializeField]
    private Text _txtVersion;
    [SerializeField]
    private Text _txtCash;
    [SerializeField]
    private Text _txtShowId;
    [SerializeField]
    private Text _txtName;
    [SerializeField]
    private Image _imgHead;

    [SerializeField]
    private GameObject _btnCash;

    private float _curtogX;
    /// <summary>
    /// False until ChangeSoundClick first runs; until then both knobs jump with a zero-length tween
    /// instead of sliding. ChangeMusicClick never sets it.
    /// </summary>
    private bool isOpen;
    public override void Init()
    {
        base.Init();
        BindListener();
        _rdMusic.isTrue = AudioManager.Instance.IsMusicOn;
        _rdSound.isTrue = AudioManager.Instance.IsSoundOn;

        _txtVersion.text =ConstantUtils.Version ;
        UserInfoModel.Instance.UserInfoRefresh += RefreshHead;
    }

    public override void Open()
    {
        base.Open();
        _txtName.text = UserInfoModel.Instance.WxNick;
        _txtShowId.text = UserInfoModel.Instance.ShowID;
        // Cash is stored in 1/10000 yuan, so 25000 shows as 2.5 元.
        _txtCash.text = StringUtils.Format("{0} 元",System.Math.Round( UserInfoModel.Instance.UserCash/10000f,2));
        RefreshHead();
    }

    public void RefreshHead()
    {
        _txtName.text = UserInfoModel.Instance.WxNick;
        if (!string.IsNullOrEmpty(UserInfoModel.Instance.WxAvtar))
        {
            // The avatar is downloaded again on each call, and the sprite is set only when the
            // download callback runs.
            StartCoroutine(Utils.NetworkUtils.DownloadImage(UserInfoModel.Instance.WxAvtar, (s) => { _imgHead.sprite = s; }));
        }
    }

    private void BindListener()
    {
        UGUIEventListener.Get(_btnPrivacy, true, true).onClick = PrivacyClick;
        UGUIEventListener.Get(_btnContract, true, true).onClick = TkClick;

        UGUIEventListener.Get(_btnCash, true, true).onClick =CashClick;

        _rdMusic.onValueChanged +=ChangeMusicClick;
        _rdSound.onValueChanged += ChangeSoundClick;

    }

    private void CashClick(GameObject go)
    {
        UIManager.Instance.OpenUiForm<CashUI>();
    }

    private void PrivacyClick(GameObject go)
    {
        UIManager.Instance.OpenUiForm<ContractUI>().SetProperties(ContractUI.ShowPrivacy);
    }

    private void TkClick(GameObject go)
    {
        UIManager.Instance.OpenUiForm<ContractUI>().SetProperties(ContractUI.ShowContract);
    }

    private void ChangeMusicClick(bool isTrue)
    {
        _imgMusicTog.color = isTrue ? _trueColor : _normalColor;
        // The knob sits at x -17 when on and x 17 when off.
        _imgMusicTog.transform.DOLocalMoveX(isTrue ? -17 : 17, isOpen?0.2f:0);
        AudioManager.Instance.IsMusicOn = isTrue;
        AudioManager.Instance.SaveBGMPreferences();
    }

    private void ChangeSoundClick(bool isTrue)
    {
        _imgSoundTog.color = isTrue ? _trueColor : _normalColor;
        _imgSoundTog.transform.DOLocalMoveX(isTrue?-17:17, isOpen ? 0.2f : 0);
        AudioManager.Instance.IsSoundOn = isTrue;
        // Sound changes also go through SaveBGMPreferences, the same save the music switch uses.
        AudioManager.Instance.SaveBGMPreferences();
        isOpen = true;
    }



}
