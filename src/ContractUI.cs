/*
 * A form that shows either the contract panel or the privacy panel. SetProperties picks the panel
 * from its way value and, after 0.1 seconds, grows four rect transforms by one unit in each
 * direction. Close shows one pair of those transforms and hides the other, depending on
 * UserInfoModel.IsInCheck.
 */
using UnityEngine;
using UnityEngine.UI;
using UIGF;
using Utils;
using DG.Tweening;
using LitJson;
using UnityEngine.Networking;
using Spine.Unity;
using Spine;


public class ContractUI : BaseUIForm
{
    [SerializeField] private GameObject _objPanelPrivacy;
    [SerializeField] private GameObject _objPanelContract;
    [SerializeField] private RectTransform _traA;
    [SerializeField] private RectTransform _traB;
    [SerializeField] private RectTransform _traA1;
    [SerializeField] private RectTransform _traB1;


    public const int ShowContract = 0;
    public const int ShowPrivacy = 1;

    public override void Close()
    {
        base.Close();
        // The A and B pair is visible when IsInCheck is false, and the A1 and B1 pair when it is
        // true.
        _traA.gameObject.SetActive(!UserInfoModel.IsInCheck);
        _traB.gameObject.SetActive(!UserInfoModel.IsInCheck);
        _traA1.gameObject.SetActive(UserInfoModel.IsInCheck);
        _traB1.gameObject.SetActive(UserInfoModel.IsInCheck);
    }

    public override void Open()
    {
        base.Open();
    }

    public void SetProperties(int way)
    {
        // way 0 shows only the contract panel and way 1 only the privacy panel; any other value
        // hides both.
        _objPanelContract.SetActive(way == ShowContract);
        _objPanelPrivacy.SetActive(way == ShowPrivacy);
        // Each call adds another 1 by 1 to the sizes, so repeated calls keep growing them.
        UIUtils.DelayExeAction(0.1f, () =>
        {
            _traA.sizeDelta += new Vector2(1, 1);
            _traB.sizeDelta += new Vector2(1, 1);
            _traA1.sizeDelta += new Vector2(1, 1);
            _traB1.sizeDelta += new Vector2(1, 1);
        });
    }
}
