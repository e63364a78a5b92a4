/*
 * Displays one withdrawal tier button from a CashModel, and declares that model. CashUI calls Init
 * when it builds the tier, MainClick and Deselect when the selection changes, and SetLimit to
 * disable the tier; each of these redraws the whole view from the model and the two flags.
 */
using Managers;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class CashItem : MonoBehaviour
{
    [SerializeField] private GameObject _objSelect;
    [SerializeField] private Text _txtCash;
    [SerializeField] private Text _txtDiamond;
    [SerializeField] private GameObject _objNewer;
    [SerializeField] private GameObject _objNewerGray;
    [SerializeField] private GameObject _objCashLimit;
    [SerializeField] private GameObject _objGray;
    [SerializeField] private Color _diableColor = Color.white;
    [SerializeField] private Color _normalFontColor = Color.white;

    public CashModel _model;
    private bool _isSelect = false;
    /// <summary>
    /// CashUI reads this flag to ignore clicks on a disabled tier.
    /// </summary>
    public bool IsLimit = false;

    public void Init(CashModel model)
    {
        _model = model;
        RefreshView();
    }

    public void SetLimit(bool islimit)
    {
        IsLimit = islimit;
        RefreshView();
    }

    private void RefreshView()
    {
        _objNewer.gameObject.SetActive(_model.NewComer && !IsLimit);
        _objSelect.SetActive(_isSelect);
        _objGray.SetActive(IsLimit);
        // Newcomer tiers show the normal badge while usable and the grey badge while limited;
        // other tiers show neither badge.
        if (_model.NewComer)
        {
            _objNewer.SetActive(!IsLimit);
            _objNewerGray.SetActive(IsLimit);
        }
        else
        {
            _objNewer.SetActive(false);
            _objNewerGray.SetActive(false);
        }

        _txtCash.color = _isSelect ? Color.white : _normalFontColor;

        // A limited tier is always grey, overriding the selected or normal colour chosen just
        // above.
        if (IsLimit)
        {
            _txtCash.color = new Color(0.5f, 0.5f, 0.5f);
        }

        _txtCash.text = _model.CashText;
        _txtDiamond.text = StringUtils.Format("{0}积分可兑换", _model.Integral);
    }

    public void MainClick()
    {
        _isSelect = true;
        RefreshView();
    }

    public void Deselect()
    {
        _isSelect = false;
        RefreshView();
    }
}

public class CashModel
{
    public int Id;
    public int Integral;
    public float Cash;
    public string CashText;
    public int Coupon;
    public bool NewComer;
}
