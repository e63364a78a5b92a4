using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Click listener for any UI object: Get adds it once per GameObject and returns it, and onClick
/// receives the clicked object. Buttons ask for a click sound and a press scale; board cells pass
/// false for both, since they play their own sounds and animations.
/// </summary>
public class UGUIEventListener : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
{
    private const string ClickSound = "click";
    private const float PressScale = 0.9f;

    public Action<GameObject> onClick;

    private bool _isPlaySound;
    private bool _isScale;
    private bool _isPressed;
    private Vector3 _normalScale;

    /// <summary>
    /// The flags of the latest call are kept, so calling Get again on the same object changes them.
    /// </summary>
    public static UGUIEventListener Get(GameObject go, bool isPlaySound = false, bool isScale = false)
    {
        UGUIEventListener listener = go.GetComponent<UGUIEventListener>();
        if (listener == null)
        {
            listener = go.AddComponent<UGUIEventListener>();
        }
        listener._isPlaySound = isPlaySound;
        listener._isScale = isScale;
        return listener;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (!_isScale || _isPressed)
        {
            return;
        }
        _isPressed = true;
        _normalScale = transform.localScale;
        transform.localScale = _normalScale * PressScale;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // Only a press this listener shrank is restored, so an up without a down changes nothing.
        if (!_isPressed)
        {
            return;
        }
        _isPressed = false;
        transform.localScale = _normalScale;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (_isPlaySound)
        {
            AudioManager.Instance.PlayOneShot(ClickSound);
        }
        onClick?.Invoke(gameObject);
    }
}
