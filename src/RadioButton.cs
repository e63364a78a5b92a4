using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// An on/off switch: a click flips isTrue. Every set of isTrue raises onValueChanged, even with the
/// same value, so the owner's handler can draw the switch from the stored state when it sets it.
/// </summary>
public class RadioButton : MonoBehaviour, IPointerClickHandler
{
    public Action<bool> onValueChanged;

    private bool _isTrue;

    public bool isTrue
    {
        get
        {
            return _isTrue;
        }
        set
        {
            _isTrue = value;
            onValueChanged?.Invoke(_isTrue);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        isTrue = !_isTrue;
    }
}
