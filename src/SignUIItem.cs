/*
 * Renders one day cell of the sign-in grid. SetData picks which of three state overlays is
 * visible, applies that state's text colors and shows either the amount or a signed label. The
 * claimable cell also gets a looping pulse. Day 7 gets its own label with the amount and a value
 * derived from it.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class SignUIItem:MonoBehaviour {
    [SerializeField]
    private GameObject _objReceived;
    [SerializeField]
    private GameObject _objNormal;
    [SerializeField]
    private Transform _traMain;
    [SerializeField]
    private GameObject _objDisable;
    [SerializeField]
    private Text _txtDiamonds;
    [SerializeField]
    private Text _txtDays;
    [SerializeField]
    private Color _expireColor;
    [SerializeField]
    private Color _arriveColor;
    [SerializeField]
    private Color _UnArrivalColor;
    [SerializeField]
    private Color _expireColor_count;
    [SerializeField]
    private Color _arriveColor_count;
    [SerializeField]
    private Color _UnArrivalColor_count;
    /// <summary>
    /// Last amount passed to SetData.
    /// </summary>
    public int DiaCount;
    public int ID;

    public void SetData(int count,int day,SignStatu statu) {
        DiaCount = count;
        // Exactly one of the three overlays is active for any state.
        _objNormal.SetActive(SignStatu.Arrival==statu);
        _objDisable.SetActive(SignStatu.UnArrival==statu);
        _objReceived.SetActive(SignStatu.Received==statu);
        // A later SetData on the same cell first stops the pulse of an earlier one.
        _traMain.DOKill();
        _traMain.localScale = Vector3.one;
        if (SignStatu.Arrival == statu) {
            // Arrival cells pulse between scale 1.1 and 1 forever, until the cell is set again.
            var sequence = DOTween.Sequence();
            sequence.Append(_traMain.DOScale(1.1f,0.3f));
            sequence.Append(_traMain.DOScale(1f,0.3f));
            sequence.SetLoops(-1).SetTarget(_traMain);         
        }
        if (SignStatu.Arrival == statu) {
            _txtDays.color = _arriveColor;
            _txtDiamonds.color = _arriveColor_count;
            _txtDiamonds.text = count.ToString();
        }else if (SignStatu.UnArrival == statu) {
            _txtDays.color = _UnArrivalColor;
            _txtDiamonds.color = _UnArrivalColor_count;
            _txtDiamonds.text = count.ToString();
        }
        else {
            _txtDays.color = _expireColor;
            _txtDiamonds.color = _expireColor_count;
            _txtDiamonds.text="已签到";
        }
        if (day==7) {
            // The amount is divided by 10000 and rounded to one decimal: 15000 gives 1.5, and
            // 12345 gives 1.2.
            var rmb=System.Math.Round(count / 10000f,1);
            // This label replaces whatever text the state set above, including the signed label.
            _txtDiamonds.text=StringUtils.Format("连续7天签到\n{0}≈{1}元",count,rmb);
        }  
        _txtDays.text = day.ToString();
       
    }

}
/// <summary>
/// UnArrival is a future day, Received a signed day, and Arrival the day that can be claimed now,
/// as SignUI assigns them.
/// </summary>
public enum SignStatu {
    UnArrival,
    Received,
    Arrival
}
