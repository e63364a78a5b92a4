/*
 * Shows a name and the hour and minute of a timestamp, converted with the GetDateTimeByTimeStamp
 * extension.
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
public class FHItem : MonoBehaviour
{
    [SerializeField] private Text _txtTime;

    [SerializeField] private Text _txtNick;

    public void SetData( string name,  long t)
    {
        _txtNick.text = name;
        _txtTime.text = t.GetDateTimeByTimeStamp().ToString("HH:mm");
    }
}
