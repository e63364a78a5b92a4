/*
 * Renders one withdrawal record row from a RecordModel, and declares that model. Init stores the
 * model and fills the texts once; the status code picks the status label and which text is
 * recoloured.
 */
using Managers;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class CRItem : MonoBehaviour
{
    [SerializeField] private Text _txtCash;
    [SerializeField] private Text _txtAccount;
    //提现成功/提现中/已拒绝
    [SerializeField] private Text _txtStatus;
    [SerializeField] private Text _txtDate;

    private RecordModel _mode;

    /// <summary>
    /// Status codes from the server's status field: 1 pending, 2 completed, 3 refused; any other
    /// value leaves the account and status texts as the prefab had them.
    /// </summary>
    public const int StatusReview = 1;
    public const int StatusComplete = 2;
    public const int StatusRefuse = 3;

    public void Init(RecordModel model)
    {
        _mode = model;
        RefreshView();
    }

    private void RefreshView()
    {
        _txtCash.text = StringUtils.Format("+ {0} 元", _mode.Cash);
        if (_mode.Status == StatusReview)
        {
            _txtAccount.text = StringUtils.Format("提现至{0}", _mode.Channel);
            _txtStatus.text = "(审核中)";
            // Only status 1 recolours the status text; completed and refused recolour the cash
            // text instead.
            _txtStatus.color = Color.black;
        }
        else if (_mode.Status == StatusComplete)
        {
            _txtAccount.text = StringUtils.Format("提现至{0}", _mode.Channel);
            _txtStatus.text = "(提现成功)";
            _txtCash.color = Color.green;
        }
        else if(_mode.Status == StatusRefuse)
        {
            _txtAccount.text = StringUtils.Format("提现至{0}", _mode.Channel);
            if (string.IsNullOrEmpty(_mode.Remark))
            {
                _txtStatus.text = "(已拒绝)";
            }
            else
            {
                // For example, remark "abc" gives "(已拒绝，abc)", while an empty remark gives the
                // plain label.
                _txtStatus.text = StringUtils.Format("(已拒绝，{0})", _mode.Remark);
            }
            _txtCash.color = Color.red;
        }
        _txtDate.text = _mode.Date;
    }
}

public class RecordModel
{
    public float Cash;
    public string Account;
    public string Channel;
    //提现成功/提现中/已拒绝
    public int Status;
    public string Date;
    public string Remark;
}
