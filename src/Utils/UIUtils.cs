using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// UI helpers that need no screen of their own: delayed actions, clearing a list, screen capture.
/// Their coroutines run on a hidden runner object, so they go on when the calling form is hidden.
/// </summary>
public static class UIUtils
{
    /// <summary>
    /// Runs action after the given seconds of game time.
    /// </summary>
    public static void DelayExeAction(float seconds, Action action)
    {
        UtilsRunner.Instance.StartCoroutine(DelayExe(seconds, action));
    }

    /// <summary>
    /// Destroys every child of parent (they go at the end of the frame, as Destroy does).
    /// </summary>
    public static void DestroyChildren(Transform parent)
    {
        for (int i = parent.childCount - 1; i >= 0; i--)
        {
            UnityEngine.Object.Destroy(parent.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// At the end of this frame, once everything is drawn, copies the screen pixels inside rect
    /// into a new texture and hands it to callback.
    /// </summary>
    public static void PrintScreenNextFrame(Action<Texture2D> callback, Rect rect)
    {
        UtilsRunner.Instance.StartCoroutine(PrintScreen(callback, rect));
    }

    private static IEnumerator DelayExe(float seconds, Action action)
    {
        yield return WaitforUtils.WaitForSeconds(seconds);
        action?.Invoke();
    }

    private static IEnumerator PrintScreen(Action<Texture2D> callback, Rect rect)
    {
        yield return new WaitForEndOfFrame();
        Texture2D texture = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGB24, false);
        texture.ReadPixels(rect, 0, 0);
        texture.Apply();
        callback?.Invoke(texture);
    }
}

/// <summary>
/// The hidden object whose coroutines UIUtils and NetworkUtils start; it also counts the pending
/// requests that keep the loading ring up. Made on first use and kept across scenes.
/// </summary>
internal sealed class UtilsRunner : MonoBehaviour
{
    private static UtilsRunner _instance;
    internal int LoadingCount;

    public static UtilsRunner Instance
    {
        get
        {
            if (_instance == null)
            {
                var go = new GameObject("UtilsRunner");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<UtilsRunner>();
            }
            return _instance;
        }
    }
}
