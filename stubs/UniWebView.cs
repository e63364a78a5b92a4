// Stand-in for the UniWebView plugin: UniWebView (a web view component), UniWebViewMessage and
// UniWebViewNativeResultPayload. It keeps the page URL and shows nothing. A host or test makes the
// page navigate (Navigate): a URL whose scheme was added with AddUrlScheme reaches OnMessageReceived,
// any other URL becomes the page. Back() is the Android back key (asks OnShouldClose).
// Written from the game's calls.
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

    /// <summary>Live web views, the most recently shown last.</summary>
    public static IReadOnlyList<UniWebView> All => _all.Where(v => v).ToList();
    /// <summary>The web view on screen: the most recently shown live one that is not hidden.</summary>
    public static UniWebView Current => _all.LastOrDefault(v => v && v.IsShown);

    [NonSerialized] string _url;
    [NonSerialized] bool _shown;
    [NonSerialized] readonly HashSet<string> _schemes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    [NonSerialized] readonly List<string> _scripts = new List<string>();
    [NonSerialized] int _cacheCleared;

    public string Url => _url;
    public bool IsShown => _shown;
    public IEnumerable<string> Schemes => _schemes.ToList();
    /// <summary>Every script handed to EvaluateJavaScript, in order.</summary>
    public IReadOnlyList<string> Scripts => _scripts;
    public int CacheCleared => _cacheCleared;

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

    public bool Hide() { _shown = false; return true; }

    public void AddUrlScheme(string scheme) { if (!string.IsNullOrEmpty(scheme)) _schemes.Add(scheme); }
    public void RemoveUrlScheme(string scheme) { if (scheme != null) _schemes.Remove(scheme); }
    public void CleanCache() => _cacheCleared++;

    /// <summary>Records the script; the stand-in page answers success (resultCode "0", empty data) next frame.</summary>
    public void EvaluateJavaScript(string jsString, Action<UniWebViewNativeResultPayload> completionHandler = null)
    {
        _scripts.Add(jsString);
        var id = Guid.NewGuid().ToString();
        Engine.Post(() => completionHandler?.Invoke(new UniWebViewNativeResultPayload { identifier = id, resultCode = "0", data = "" }));
    }

    /// <summary>The page goes to url: a message when its scheme was added, otherwise the new page.</summary>
    public void Navigate(string url)
    {
        var msg = new UniWebViewMessage(url);
        if (msg.Scheme != "" && _schemes.Contains(msg.Scheme)) OnMessageReceived?.Invoke(this, msg);
        else _url = url;
    }

    /// <summary>The Android back key: hides the view unless an OnShouldClose handler answers false.</summary>
    public bool Back()
    {
        bool close = OnShouldClose == null || OnShouldClose(this);
        if (close && this) Hide();
        return close;
    }
}

/// <summary>A URL the page navigated to whose scheme was added: scheme://path?key=value&amp;…</summary>
public class UniWebViewMessage
{
    public string RawMessage { get; }
    public string Scheme { get; }
    public string Path { get; }
    public Dictionary<string, string> Args { get; } = new Dictionary<string, string>();

    public UniWebViewMessage(string rawMessage)
    {
        RawMessage = rawMessage ?? "";
        string rest = RawMessage;
        int colon = rest.IndexOf(':');
        Scheme = colon > 0 ? rest.Substring(0, colon) : "";
        rest = colon > 0 ? rest.Substring(colon + 1) : rest;
        if (rest.StartsWith("//")) rest = rest.Substring(2);
        int q = rest.IndexOf('?');
        string query = q >= 0 ? rest.Substring(q + 1) : "";
        Path = Uri.UnescapeDataString(q >= 0 ? rest.Substring(0, q) : rest).TrimEnd('/');
        foreach (var pair in query.Split('&'))
        {
            if (pair == "") continue;
            int eq = pair.IndexOf('=');
            string k = Uri.UnescapeDataString((eq >= 0 ? pair.Substring(0, eq) : pair).Replace('+', ' '));
            Args[k] = eq >= 0 ? Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' ')) : "";
        }
    }
}

/// <summary>The answer to EvaluateJavaScript: resultCode "0" on success, and the script's value.</summary>
public class UniWebViewNativeResultPayload
{
    public string identifier;
    public string resultCode;
    public string data;
}
