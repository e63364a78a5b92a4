/*
 * Shows one stage number: isGG true shows _objPrev and _colorPrev, false shows _objNext and
 * _colorNext.
 */
using UnityEngine;
using UnityEngine.UI;

public class StageItem : MonoBehaviour
{
    [SerializeField]
    private Text _txtStage;

    [SerializeField]
    private GameObject _objPrev;

    [SerializeField]
    private GameObject _objNext;

    [SerializeField]
    private Color _colorPrev = Color.white;
    [SerializeField]
    private Color _colorNext = Color.white;

    public void SetData(bool isGG, int num)
    {
        _txtStage.text = num.ToString();
        _objPrev.SetActive(isGG);
        _objNext.SetActive(!isGG);
        _txtStage.color = isGG? _colorPrev: _colorNext;
    }

}
