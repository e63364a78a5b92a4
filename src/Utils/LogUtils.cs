using UnityEngine;

/// <summary>
/// Debug output that can get past the switch ApplicationController sets from isDebugLog.
/// </summary>
public static class LogUtils
{
    /// <summary>
    /// Debug.Log; with isForce the message is written even while logging is switched off.
    /// </summary>
    public static void Log(string msg, bool isForce = false)
    {
        Write(msg, isForce, false);
    }

    /// <summary>
    /// Debug.LogError; with isForce the message is written even while logging is switched off.
    /// </summary>
    public static void LogError(string msg, bool isForce = false)
    {
        Write(msg, isForce, true);
    }

    private static void Write(string msg, bool isForce, bool isError)
    {
        bool wasEnabled = Debug.unityLogger.logEnabled;
        if (isForce)
        {
            Debug.unityLogger.logEnabled = true;
        }
        if (isError)
        {
            Debug.LogError(msg);
        }
        else
        {
            Debug.Log(msg);
        }
        Debug.unityLogger.logEnabled = wasEnabled;
    }
}
