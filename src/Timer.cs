using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Countdown shown on the Text it sits on as HH:mm:ss, one step a second of game time. The end
/// time is kept, so a timer hidden for a while shows the right time again when it is shown. When
/// it reaches zero, endAction runs once; it is read then, so it may be set after StartTime.
/// </summary>
[RequireComponent(typeof(Text))]
public class Timer : MonoBehaviour
{
    public UnityAction endAction;

    private Text _txtTime;
    private bool _isRunning;
    private double _endTime;
    private long _leftSeconds;

    private Text TxtTime
    {
        get
        {
            if (_txtTime == null)
            {
                _txtTime = GetComponent<Text>();
            }
            return _txtTime;
        }
    }

    /// <summary>
    /// Starts counting down from the given seconds. Zero or less ends on the next frame.
    /// </summary>
    public void StartTime(long seconds)
    {
        if (seconds < 0)
        {
            seconds = 0;
        }
        _endTime = Time.time + (double)seconds;
        _isRunning = true;
        ShowTime(seconds);
    }

    /// <summary>
    /// Stops the countdown and shows zero. By default the end action is dropped too, so an old
    /// countdown's action cannot run for the next one; false keeps it for the next StartTime.
    /// </summary>
    public void ResetTimer(bool isClearEndAction = true)
    {
        _isRunning = false;
        if (isClearEndAction)
        {
            endAction = null;
        }
        ShowTime(0);
    }

    /// <summary>
    /// Stops the countdown where it is, keeping the end action. True also blanks the text.
    /// </summary>
    public void CloseTimer(bool isClearText)
    {
        _isRunning = false;
        if (isClearText)
        {
            SetTimeText("");
        }
    }

    /// <summary>
    /// Shows a word in place of the time (a running countdown writes over it on its next step).
    /// </summary>
    public void SetTimeText(string text)
    {
        TxtTime.text = text;
    }

    private void Update()
    {
        if (!_isRunning)
        {
            return;
        }
        long left = (long)System.Math.Ceiling(_endTime - Time.time - 1e-4);
        if (left < 0)
        {
            left = 0;
        }
        if (left != _leftSeconds)
        {
            ShowTime(left);
        }
        if (left == 0)
        {
            _isRunning = false;
            UnityAction action = endAction;
            action?.Invoke();
        }
    }

    private void ShowTime(long seconds)
    {
        _leftSeconds = seconds;
        TxtTime.text = string.Format("{0:D2}:{1:D2}:{2:D2}", seconds / 3600, seconds / 60 % 60, seconds % 60);
    }
}
