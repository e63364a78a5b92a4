// Stand-in for UnityEngine.Networking (UnityWebRequest, its download and upload handlers,
// UnityWebRequestTexture), UnityEngine.WWWForm and Application.internetReachability.
// Requests really go over HTTP with HttpClient on the thread pool; the result is handed to the
// main thread with Engine.Post, so isDone and a coroutine waiting on SendWebRequest() only ever
// see a finished request inside a frame. Written from the game's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// SendWebRequest copies the url, method and upload handler, runs Fetch on the thread pool to
    /// turn the answer or the failure into an Outcome, and posts Complete to the main thread.
    /// Complete copies that Outcome onto the request, gives the body to the download handler's
    /// Receive and Process, then marks the operation done. InFlight counts requests from sending
    /// until that post, and file URIs are read from disk instead of going over HTTP.
    /// </summary>
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    /// <summary>Application.internetReachability; a test may set it to NotReachable.</summary>
    public static class ApplicationNetwork
    {
        public static NetworkReachability Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        extension(Application)
        {
            // Unity's Application.internetReachability is read-only and reports the device's real
            // connection state, while here it only returns the Reachability field, which this
            // setter also writes.
            public static NetworkReachability internetReachability { get => Reachability; set => Reachability = value; }
        }
    }

    /// <summary>Form fields, sent url-encoded (UTF-8) as application/x-www-form-urlencoded.</summary>
    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) => _fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));

        public byte[] data
        {
            get
            {
                var sb = new StringBuilder();
                foreach (var f in _fields)
                {
                    if (sb.Length > 0) sb.Append('&');
                    sb.Append(Uri.EscapeDataString(f.Key)).Append('=').Append(Uri.EscapeDataString(f.Value));
                }
                return Encoding.UTF8.GetBytes(sb.ToString());
            }
        }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public const string kHttpVerbGET = "GET", kHttpVerbPOST = "POST";
        static readonly HttpClient Client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        CancellationTokenSource _cts;
        UnityWebRequestAsyncOperation _op;
        volatile bool _aborted;

        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        /// <summary>Seconds; 0 means no timeout.</summary>
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public bool isDone { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);

        public static UnityWebRequest Post(string uri, WWWForm formData) =>
            new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(),
                new UploadHandlerRaw(formData?.data ?? new byte[0]) { contentType = "application/x-www-form-urlencoded" });


        /// <summary>Starts the request; the returned operation is done (on the main thread) once the answer is in.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_op != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its fields cannot be altered");
            _op = new UnityWebRequestAsyncOperation();
            _cts = new CancellationTokenSource();
            if (timeout > 0) _cts.CancelAfter(TimeSpan.FromSeconds(timeout));
            string u = url, m = string.IsNullOrEmpty(method) ? kHttpVerbGET : method;
            var up = uploadHandler;
            var token = _cts.Token;
            Interlocked.Increment(ref _inFlight);
            Task.Run(() => Fetch(u, m, up, token)).ContinueWith(t =>
            {
                Engine.Post(() => Complete(t.Result));
                Interlocked.Decrement(ref _inFlight);
            });
            return _op;
        }

        static int _inFlight;
        /// <summary>Requests sent whose answer has not yet been handed to the main thread.</summary>
        public static int InFlight => Volatile.Read(ref _inFlight);

        sealed class Outcome
        {
            public Result result = Result.Success;
            public string error;
            public long code;
            public byte[] body;
        }

        async Task<Outcome> Fetch(string u, string m, UploadHandler up, CancellationToken token)
        {
            var o = new Outcome();
            try
            {
                if (!Uri.TryCreate(u, UriKind.Absolute, out var uri)) throw new UriFormatException();
                if (uri.IsFile) { o.body = await File.ReadAllBytesAsync(uri.LocalPath, token); return o; }
                using var req = new HttpRequestMessage(new HttpMethod(m), uri);
                if (up != null)
                {
                    req.Content = new ByteArrayContent(up.data ?? new byte[0]);
                    if (up.contentType != null) req.Content.Headers.TryAddWithoutValidation("Content-Type", up.contentType);
                }
                using var resp = await Client.SendAsync(req, token);
                o.code = (long)resp.StatusCode;
                o.body = await resp.Content.ReadAsByteArrayAsync(token);
                if (o.code >= 400)
                {
                    o.result = Result.ProtocolError;
                    o.error = $"HTTP/1.1 {o.code} {resp.ReasonPhrase}";
                }
            }
            catch (Exception e)
            {
                o.result = Result.ConnectionError; o.code = 0; o.body = null;
                o.error = _aborted ? "Request aborted"
                    : e is OperationCanceledException ? "Request timeout"
                    : e is UriFormatException ? "Malformed URL"
                    : e is FileNotFoundException || e is DirectoryNotFoundException ? "Cannot connect to destination host"
                    : FindSocketError(e) == SocketError.HostNotFound ? "Cannot resolve destination host"
                    : FindSocketError(e) != null ? "Cannot connect to destination host"
                    : e.Message;
            }
            return o;
        }

        static SocketError? FindSocketError(Exception e)
        {
            for (; e != null; e = e.InnerException) if (e is SocketException se) return se.SocketErrorCode;
            return null;
        }

        // Main thread.
        void Complete(Outcome o)
        {
            result = o.result; error = o.error;
            if (downloadHandler != null && o.body != null && !downloadHandler.Receive(o.body) && result == Result.Success)
            {
                result = Result.DataProcessingError;
                error = downloadHandler.error;
            }
            isDone = true;
            _cts.Dispose();
            _op.Done();
        }

        public void Abort()
        {
            if (_op == null || isDone) return;
            _aborted = true;
            try { _cts.Cancel(); } catch (ObjectDisposedException) { }
        }

        public void Dispose()
        {
            Abort();
            downloadHandler?.Dispose();
            uploadHandler?.Dispose();
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal void Done() => Finish();
    }

    public class DownloadHandler : IDisposable
    {
        byte[] _data;
        public string error { get; protected set; }
        public string text
        {
            get
            {
                if (_data == null) return null;
                int skip = _data.Length >= 3 && _data[0] == 0xEF && _data[1] == 0xBB && _data[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(_data, skip, _data.Length - skip);
            }
        }
        /// <summary>Takes the whole body (main thread); false when it cannot be used.</summary>
        internal bool Receive(byte[] body)
        {
            _data = body;
            return Process(body);
        }
        protected virtual bool Process(byte[] body) => true;
        public virtual void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    /// <summary>Turns the downloaded bytes into a Texture2D with LoadImage.</summary>
    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        public Texture2D texture { get; private set; }
        protected override bool Process(byte[] body)
        {
            var t = new Texture2D(2, 2);
            if (!t.LoadImage(body)) { error = "Failed to create texture from downloaded bytes"; return false; }
            texture = t;
            return true;
        }
        public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) =>
            new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(), null);
    }

    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }
}
