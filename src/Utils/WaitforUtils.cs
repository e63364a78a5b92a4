using UnityEngine;

/// <summary>
/// Yield instructions for coroutines.
/// </summary>
public static class WaitforUtils
{
    /// <summary>
    /// Waits one frame: yielding null resumes the coroutine on the next frame's update, so a loop
    /// that yields it does one step per frame.
    /// </summary>
    public static object WaitFrame
    {
        get { return null; }
    }

    /// <summary>
    /// Waits the given seconds of game time. A new instruction each call, as the callers pass
    /// random lengths that a cache would keep forever.
    /// </summary>
    public static WaitForSeconds WaitForSeconds(float seconds)
    {
        return new WaitForSeconds(seconds);
    }
}
