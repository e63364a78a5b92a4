using UnityEngine;

public class Test2 : MonoBehaviour
{
    public Timer _tmr;
    // Start is called before the first frame update
    void Start()
    {
        // endAction is assigned after the countdown starts, so it must be in place before the
        // 15-unit timer ends.
        _tmr.StartTime(15);
        _tmr.endAction = () =>
        {
            _tmr.CloseTimer(true);
            _tmr.GetComponent<UnityEngine.UI.Text>().text = "领取";
        };
    }

    public void Click()
    {
        // The timer is reset before it restarts, so each click begins a fresh 15-unit countdown.
        _tmr.ResetTimer(false);
        _tmr.StartTime(15);
    }
}
