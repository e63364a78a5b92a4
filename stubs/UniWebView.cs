// Stand-in for the UniWebView plugin: UniWebView (a web view component), UniWebViewMessage and
// UniWebViewNativeResultPayload. It keeps the page URL and shows nothing. A host or test makes the
// page navigate (Navigate): a URL whose scheme was added with AddUrlScheme reaches OnMessageReceived,
// any other URL becomes the page. Written from the game's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UniWebView : MonoBehaviour
{
    public delegate void MessageReceivedDelegate(UniWebView webView, UniWebViewMessage message);
    public delegate bool ShouldCloseDelegate(UniWebView webView);
    public event MessageReceivedDelegate OnMessageReceived;
    public event ShouldCloseDelegate OnShouldClose;

    static readonly List<UniWebView> _all = new List<UniWebView>();
    static UniWebView() { Engine.Resetting += () => _all.Clear(); }

    /// <summary>The web view on screen: the most recently shown live one.</summary>
    public static UniWebView Current => _all.LastOrDefault(v => v && v._shown);

    [NonSerialized] string _url;
    [NonSerialized] bool _shown;
    [NonSerialized] readonly HashSet<string> _schemes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    [NonSerialized] readonly List<string> _scripts = new List<string>();

    public string Url => _url;
    /// <summary>Every script handed to EvaluateJavaScript, in order.</summary>
    public IReadOnlyList<string> Scripts => _scripts;

    void Awake() => Register();
    void OnDestroy() => _all.Remove(this);
    void Register() { if (!_all.Contains(this)) _all.Add(this); }

    public void Load(string url) { Register(); _url = url; }

    public bool Show()
    {
        _all.Remove(this); _all.Add(this);
        _shown = true;
        return true;
    }

    public void AddUrlScheme(string scheme) { if (!string.IsNullOrEmpty(scheme)) _schemes.Add(scheme); }
    public void RemoveUrlScheme(string scheme) { if (scheme != null) _schemes.Remove(scheme); }
    public void CleanCache() { }

    /// <summary>Records the script; the stand-in page answers success (resultCode "0", empty data) next frame.</summary>
    public void EvaluateJavaScript(string jsString, Action<UniWebViewNativeResultPayload> completionHandler = null)
    {
        _scripts.Add(jsString);
        Engine.Post(() => completionHandler?.Invoke(new UniWebViewNativeResultPayload { resultCode = "0", data = "" }));
    }

    /// <summary>The page goes to url: a message when its scheme was added, otherwise the new page.</summary>
    public void Navigate(string url)
    {
        var msg = new UniWebViewMessage(url);
        if (msg.Scheme != "" && _schemes.Contains(msg.Scheme)) OnMessageReceived?.Invoke(this, msg);
        else _url = url;
    }
}

/// <summary>A URL the page navigated to whose scheme was added: scheme://…</summary>
public class UniWebViewMessage
{
    public string Scheme { get; }

    public UniWebViewMessage(string rawMessage)
    {
        int colon = (rawMessage ?? "").IndexOf(':');
        Scheme = colon > 0 ? rawMessage.Substring(0, colon) : "";
    }
}

/// <summary>The answer to EvaluateJavaScript: resultCode "0" on success, and the script's value.</summary>
public class UniWebViewNativeResultPayload
{
    public string resultCode;
    public string data;
}
