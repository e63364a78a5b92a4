/*
 * Declares a form with a free button, a coin text and a light transform, and adds no methods of
 * its own.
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
public class FreeCoinUI : BaseUIForm
{
    [SerializeField] private GameObject _btnFree;
    [SerializeField] private Text _txtCoins;
    [SerializeField] private RectTransform _traLight;
}
