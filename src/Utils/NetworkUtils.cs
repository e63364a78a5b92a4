using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityEngine.Networking;

namespace Utils
{
    /// <summary>
    /// Talks to the game server: form POSTs whose replies are {"status":0,"message":..,"data":..},
    /// plus plain text and picture downloads.
    /// </summary>
    public static class NetworkUtils
    {
        /// <summary>
        /// The tip for a request that got no answer (network error, HTTP error or time-out).
        /// </summary>
        private const string NetErrorTip = "网络异常，请检查您的网络环境后重试";

        /// <summary>
        /// POSTs form to url on a hidden runner, so it completes whatever screen sent it. On an
        /// answer, callback gets the request. Without one (network error, HTTP error or timeOut
        /// seconds gone), failCallback gets it; with no failCallback, a request the player started
        /// (isShowLoading) shows a tip and a background one is only logged. isShowLoading is
        /// true for requests a tap starts: the loading ring turns until every such request has
        /// finished; background requests pass false.
        /// </summary>
        public static void SendHttpPostRequest(string url, WWWForm form, Action<UnityWebRequest> callback = null,
            bool isShowLoading = true, Action<UnityWebRequest> failCallback = null, int timeOut = 10)
        {
            UtilsRunner.Instance.StartCoroutine(PostRequest(url, form, callback, isShowLoading, failCallback, timeOut));
        }

        /// <summary>
        /// Counts a request in (+1) or out (-1): the ring opens with the first and closes with the
        /// last.
        /// </summary>
        private static void AddLoading(int delta)
        {
            UtilsRunner runner = UtilsRunner.Instance;
            runner.LoadingCount += delta;
            if (delta > 0 && runner.LoadingCount == 1)
            {
                TipsManager.Instance.OpenLoading();
            }
            else if (runner.LoadingCount <= 0)
            {
                runner.LoadingCount = 0;
                TipsManager.Instance.CloseLoading();
            }
        }

        private static IEnumerator PostRequest(string url, WWWForm form, Action<UnityWebRequest> callback,
            bool isShowLoading, Action<UnityWebRequest> failCallback, int timeOut)
        {
            if (isShowLoading)
            {
                AddLoading(1);
            }
            using (UnityWebRequest uwr = UnityWebRequest.Post(url, form))
            {
                uwr.timeout = timeOut;
                yield return uwr.SendWebRequest();
                if (isShowLoading)
                {
                    AddLoading(-1);
                }
                if (uwr.result == UnityWebRequest.Result.Success)
                {
                    callback?.Invoke(uwr);
                }
                else
                {
                    LogUtils.LogError(StringUtils.Format("POST {0} failed: {1}", url, uwr.error), true);
                    if (failCallback != null)
                    {
                        failCallback(uwr);
                    }
                    else if (isShowLoading)
                    {
                        TipsManager.Instance.OpenTips(NetErrorTip);
                    }
                }
            }
        }

        /// <summary>
        /// A form holding each pair of the dictionary (callers put the uid in themselves). A null
        /// value is sent as an empty field.
        /// </summary>
        public static WWWForm GetParamSrc(Dictionary<string, string> param)
        {
            WWWForm form = new WWWForm();
            foreach (KeyValuePair<string, string> pair in param)
            {
                form.AddField(pair.Key, pair.Value ?? "");
            }
            return form;
        }

        /// <summary>
        /// A form holding one field.
        /// </summary>
        public static WWWForm GetParamSrc(string key, string value)
        {
            WWWForm form = new WWWForm();
            form.AddField(key, value ?? "");
            return form;
        }

        /// <summary>
        /// An empty form, for a request that needs no field (the config list is asked for before
        /// any login, so there is no uid to send).
        /// </summary>
        public static WWWForm GetParamSrc()
        {
            return new WWWForm();
        }

        /// <summary>
        /// True when the server answered status 0. Otherwise the server's message is shown as a
        /// tip (e.g. "今日已签到") and the caller skips the reply.
        /// </summary>
        public static bool ValidateResponse(ref JsonData jd)
        {
            if (jd != null && jd.IsObject && jd.TryGetString("status") == "0")
            {
                return true;
            }
            string message = jd != null && jd.IsObject ? jd.TryGetString("message") : "";
            if (!string.IsNullOrEmpty(message))
            {
                TipsManager.Instance.OpenTips(message);
            }
            return false;
        }

        /// <summary>
        /// Downloads a text file and calls callback(text, name); text is null when the download
        /// fails, so the caller can tell.
        /// </summary>
        public static IEnumerator DownloadText(string url, Action<string, string> callback, string name)
        {
            using (UnityWebRequest uwr = UnityWebRequest.Get(url))
            {
                yield return uwr.SendWebRequest();
                string text = null;
                if (uwr.result == UnityWebRequest.Result.Success)
                {
                    text = uwr.downloadHandler.text;
                }
                else
                {
                    LogUtils.LogError(StringUtils.Format("download {0} failed: {1}", url, uwr.error));
                }
                callback?.Invoke(text, name);
            }
        }

        /// <summary>
        /// Downloads a picture and calls callback with a sprite over all of it, or with null when
        /// the download fails.
        /// </summary>
        public static IEnumerator DownloadImage(string url, Action<Sprite> callback)
        {
            using (UnityWebRequest uwr = UnityWebRequestTexture.GetTexture(url))
            {
                yield return uwr.SendWebRequest();
                Sprite sprite = null;
                if (uwr.result == UnityWebRequest.Result.Success)
                {
                    sprite = MiscUtils.TextureToSprite(DownloadHandlerTexture.GetContent(uwr));
                }
                else
                {
                    LogUtils.LogError(StringUtils.Format("download {0} failed: {1}", url, uwr.error));
                }
                callback?.Invoke(sprite);
            }
        }

        /// <summary>
        /// True while the device has a network (mobile data or Wi-Fi).
        /// </summary>
        public static bool IsNetworkConnecting()
        {
            return Application.internetReachability != NetworkReachability.NotReachable;
        }
    }
}
