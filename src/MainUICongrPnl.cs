/*
 * Shows a congratulation panel and asks the server whether a video should follow. Open resets
 * three flags, posts the level to CS_MissionVideo, slides _objTar in and out, and starts TimeOutC.
 * TimeOutC passes _isVideo to the caller's callback once both the slide and the request have
 * finished, or after about three seconds.
 */
using DG.Tweening;
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using UIGF;
using UnityEngine;
using UnityEngine.Networking;
using Utils;

public class MainUICongrPnl : MonoBehaviour
{
    [SerializeField] private GameObject _objTar;
    /// <summary>
    /// Starts true on each Open and changes only after a valid response, so a failed or late
    /// request reports true.
    /// </summary>
    private bool _isVideo = true;
    private bool _isAnimateDone;
    private bool _isRequestDone;

    private Action<bool> _act;
    public void Open(Action<bool> closeAct)
    {
        _isVideo = true;
        _isAnimateDone = false;
        _isRequestDone = false;
        AudioManager.Instance.PlayOneShot("congra");
        _act = closeAct;
        var dictNeed = new Dictionary<string, string>();
        dictNeed.Add("uid", UserInfoModel.Instance.UserId);
        dictNeed.Add("level", UserInfoModel.Instance.UserCurLevel.ToString());
        NetworkUtils.SendHttpPostRequest(NetConstant.CS_MissionVideo, NetworkUtils.GetParamSrc(dictNeed), LevelUpCallback);
        gameObject.SetActive(true);
        var seq = DOTween.Sequence();
        // Slides down to y 0 in 0.5 s, holds 1 s, then slides up to 1250 in 0.5 s, so about two
        // seconds pass before _isAnimateDone is set.
        seq.Append(_objTar.transform.DOLocalMoveY(0, 0.5f).SetEase(Ease.InQuad)).Append(_objTar.transform.DOLocalMoveY(1250, 0.5f).SetEase(Ease.InQuad).SetDelay(1)).onComplete = () =>
        {
            _isAnimateDone = true;
        };
        StartCoroutine(TimeOutC());
    }

    private IEnumerator TimeOutC()
    {
        // Checks 30 times at 0.1 s intervals, which caps the wait at roughly 3 s even if
        // LevelUpCallback never arrives or fails validation.
        for (int i = 30; i > 0; i--)
        {
            yield return WaitforUtils.WaitForSeconds(.1f);
            if (_isAnimateDone && _isRequestDone)
            {
                break;
            }
        }
        _act?.Invoke(_isVideo);
        gameObject.SetActive(false);
    }
    private void LevelUpCallback(UnityEngine.Networking.UnityWebRequest uwr)
    {
        string text = uwr.downloadHandler.text;
        try
        {
            JsonData jsonData = JsonMapper.ToObject(text);
            if (NetworkUtils.ValidateResponse(ref jsonData))
            {
                jsonData = jsonData["data"];
                _isVideo = jsonData.TryGetBool("video");
                // Set only on a valid response; any other outcome leaves TimeOutC to run until its
                // limit.
                _isRequestDone = true;
            }
        }
        catch (Exception ex)
        {
            LogUtils.LogError(ex.Message, true);
        }
    }
}
