/*
 * MonoBehaviour holding serialized references to a timer, label and image.
 */
using UnityEngine;
using UnityEngine.UI;

public class PowerManager : MonoBehaviour
{
    [SerializeField] private Timer _tmrStrength;
    [SerializeField] private Text _txtPower;
    [SerializeField] private Image _imgPower;



}
