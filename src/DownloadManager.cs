using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Threading;
using UnityEngine;

/// <summary>
/// Downloads files on worker threads. Progress and completion are queued and handed to the
/// callers from Update, on the main thread.
/// </summary>
public class DownloadManager : MonoBehaviour
{
    /// <summary>
    /// A file to fetch: where from, where to, and its expected size in bytes (used for progress when
    /// the server sends no length).
    /// </summary>
    public class BundleInfo
    {
        public string Url;
        public string Path;
        public long Length;
    }

    private const int BufferSize = 64 * 1024;

    private static DownloadManager _instance;
    private static readonly HttpClient _client = new HttpClient();
    private readonly ConcurrentQueue<Action> _mainThreadActions = new ConcurrentQueue<Action>();

    public static DownloadManager Instance
    {
        get
        {
            if (_instance == null)
            {
                var go = new GameObject();
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<DownloadManager>();
                go.name = _instance.GetType().ToString();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Starts the download at once. progress gets 0..1 as the file grows and 1 at the end, then done
    /// runs. On failure the error is logged and done does not run.
    /// </summary>
    public void DownloadFileUseThread(BundleInfo info, Action<float> progress, Action done)
    {
        var thread = new Thread(() => Download(info, progress, done));
        thread.IsBackground = true;
        thread.Start();
    }

    private void Download(BundleInfo info, Action<float> progress, Action done)
    {
        try
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(info.Path));
            Directory.CreateDirectory(folder);
            using (var request = new HttpRequestMessage(HttpMethod.Get, info.Url))
            using (HttpResponseMessage response = _client.Send(request, HttpCompletionOption.ResponseHeadersRead))
            {
                response.EnsureSuccessStatusCode();
                long total = response.Content.Headers.ContentLength ?? info.Length;
                using (Stream input = response.Content.ReadAsStream())
                using (var output = new FileStream(info.Path, FileMode.Create, FileAccess.Write))
                {
                    var buffer = new byte[BufferSize];
                    long received = 0;
                    int lastPercent = -1;
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                        received += read;
                        if (total > 0)
                        {
                            // Progress is handed over at each whole percent, not for every block.
                            int percent = (int)Math.Min(100, received * 100 / total);
                            if (percent != lastPercent)
                            {
                                lastPercent = percent;
                                float value = percent / 100f;
                                Post(() => progress?.Invoke(value));
                            }
                        }
                    }
                }
            }
            Post(() =>
            {
                progress?.Invoke(1f);
                done?.Invoke();
            });
        }
        catch (Exception e)
        {
            Post(() => Debug.LogError("下载失败：" + info.Url + "  " + e.Message));
        }
    }

    private void Post(Action action)
    {
        _mainThreadActions.Enqueue(action);
    }

    private void Update()
    {
        while (_mainThreadActions.TryDequeue(out Action action))
        {
            action();
        }
    }
}
