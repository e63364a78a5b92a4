/*
 * Fills one invited-user row with a shortened nickname beside a masked phone number, how long ago
 * the user last logged in, the join time, an earning stage label and an avatar. Init sets every
 * text in one pass and then starts a coroutine that downloads the avatar. The coroutine's callback
 * replaces the head image only when a sprite arrives.
 */
using System;
using UIGF;
using UnityEngine;
using UnityEngine.UI;
using Utils;
public class AppItemss : MonoBehaviour
{
    [SerializeField] private Image _imgHead;
    [SerializeField] private Text _txtNick;
    [SerializeField] private Text _txtDate;
    [SerializeField] private Text _txtLevel;
    [SerializeField] private Text _txtPhone;
    [SerializeField] private Text _txtTimeLogin;
    [SerializeField] private Text _txtStage;
    [SerializeField] private GameObject _objStatus;
    [SerializeField] private GameObject _objPhone;

    /// <summary>
    /// Index 0 holds the no-stage label and indexes 1 to 13 hold their own numbers, so a parsed
    /// stage indexes this array directly.
    /// </summary>
    private string[] stages = new string[] { "无", "1", "2", "3", "4", "5", "6", "7", "8", "9", "10", "11", "12", "13" };

    public void Init(string url, string nick, long date,  bool isActive, string phone, string loginAt,string stage)
    {
        // Question marks in the nickname are shown as asterisks.
        nick = nick.Replace("?", "*");
        if (!string.IsNullOrEmpty(loginAt))
        {
            _txtTimeLogin.gameObject.SetActive(true);
            var now = DateUtils.GetCurTimeStamp();
            // The gap divided by 60 is treated as minutes. Below 60 it shows minutes, below 1440
            // whole hours, and otherwise whole days; for example, 125 shows 2 hours and 3000 shows
            // 2 days.
            var delta = (int)((now - long.Parse(loginAt))/60);
            string nowLogin;
            if (delta < 60)
            {
                nowLogin = StringUtils.Format("最近登录： {0}分钟前", delta);
            }else if (delta < 1440)
            {
                nowLogin=StringUtils.Format("最近登录： {0}小时前", delta/60);
            }
            else
            {
                nowLogin = StringUtils.Format("最近登录： {0}天前", delta/60/24);
            }
            // A login time of zero or less replaces the computed age with the not-logged-in label.
            if (long.Parse(loginAt) <= 0)
            {
                _txtTimeLogin.text = "未登录";
            }
            else
            {
                _txtTimeLogin.text =nowLogin;
            }
        }
        else
        {
            _txtTimeLogin.gameObject.SetActive(false);
        }
        if (!string.IsNullOrEmpty(phone))
        {
            // The phone keeps its first three characters and everything from the eighth on, with
            // four stars between; an 11-digit number therefore shows 3 digits, the stars, then the
            // last 4.
            _txtNick.text = StringUtils.Format("{0} ({1}****{2})", nick.ReduceStringToLength(10), phone.Substring(0, 3),
                phone.Substring(7));
        }
        else
        {
            _txtNick.text = StringUtils.Format("{0}", nick.ReduceStringToLength(10));
        }

        _txtDate.text =DateUtils.GetDateTimeByTimeStamp(date).ToString("yyyy-MM-dd HH:mm:ss");
        int s = 0;
        // If the stage string fails to parse, s stays 0 and the first label is shown.
        int.TryParse(stage, out s);
        _txtStage.text = StringUtils.Format("当前收益阶段   {0}阶段", stages[s]);
        // The status object is visible only when the user is not active.
        _objStatus.SetActive(!isActive);
        Debug.LogError("set head img1:"+url);
        StartCoroutine(NetworkUtils.DownloadImage(url, SetHeadImg));
    }

    private void SetHeadImg(Sprite spr)
    {
        if (spr != null)
        {
            Debug.LogError("set head img2");
            _imgHead.sprite = spr;
        }
    }
}
