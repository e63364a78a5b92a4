/*
 * Fills one row of a cash detail list with a nickname tagged by level, an amount scaled down by
 * 10000 and shown after a yuan sign, and an avatar that a coroutine downloads. The phone text is
 * always hidden.
 */
using UIGF;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class AppCashDetailItem : MonoBehaviour
{
    [SerializeField] private Text _txtNick;
    [SerializeField] private Text _txtPhone;
    [SerializeField] private Text _txtCash;
    [SerializeField] private Image _imgHead;
    private const string _formatNick = "{0} <size=20><color=#656265>({1})</color></size>";

    public void Init(string nickname, string avatar, string phone, float amount, int mlevel)
    {
        // Level 1 gets the first tag and every other level, including 0, gets the second; the
        // nickname is first cut by ReduceStringToLength(10).
        _txtNick.text = StringUtils.Format(_formatNick, nickname.ReduceStringToLength(10), mlevel==1?"徒弟":"徒孙");
        _txtPhone.gameObject.SetActive(false);
        // For example, an amount of 25000 shows as ￥2.5.
        _txtCash.text = StringUtils.Format("￥{0}", amount / 10000.0f);
        StartCoroutine(NetworkUtils.DownloadImage(avatar, SetHead));
    }

    private void SetHead(Sprite spr)
    {
        // A null sprite leaves the current head image in place.
        if (spr != null)
        {
            _imgHead.sprite = spr;
        }
    }
}
