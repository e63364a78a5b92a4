/*
 * Shows one dated earnings row. When its detail button is clicked, it opens the detail panel of
 * the already open InviteUIs form for that row's date.
 */
using System;
using UIGF;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class AppCashListItems : MonoBehaviour
{
    [SerializeField] private Text _txtType;
    [SerializeField] private Text _txtDate;
    [SerializeField] private Text _txtCash;
    [SerializeField] private GameObject _btnDetail;
    /// <summary>
    /// Kept so that DetailClick, which runs after Init, knows which date to open.
    /// </summary>
    private string _date;

    public void Init(string title, string date, float  amount)
    {
        _date = date;
        _txtType.text = title;
        _txtDate.text = date;
        // The amount is scaled down by 10000, so 1500 shows as ￥0.15.
        _txtCash.text = StringUtils.Format("￥{0}", amount/10000.0f);
        UGUIEventListener.Get(_btnDetail).onClick = DetailClick;
    }

    private void DetailClick(GameObject go)
    {
        var ui = UIManager.Instance.GetExistsUiForm<InviteUIs>();
        if (ui != null)
        {
            // Dots in the date become dashes before the panel opens; if no InviteUIs form exists,
            // the click does nothing.
            ui.DetailPanel.Open(_date.Replace('.', '-'));
        }
    }
}
