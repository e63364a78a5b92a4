using System.IO;
using UnityEngine;

/// <summary>
/// Hands pictures to the phone's WeChat share. The picture is written as a PNG file under
/// persistentDataPath, and the WeChat class of the Android side shares that file to the chosen
/// scene.
/// </summary>
public class ShareManager
{
    public enum WechatShareScene
    {
        Friend = 0,
        FriendRound = 1
    }

    private const string WechatClass = "com.calrenex.qxc.wx.WechatLogin";
    private const string ShareFileName = "share.png";

    /// <summary>
    /// Which part of the game started the share ("1" is the share screen). It goes with the share
    /// as its transaction, so the WeChat answer can be told apart.
    /// </summary>
    public static string shareComponent = "";

    private static ShareManager _instance;

    public static ShareManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new ShareManager();
            }
            return _instance;
        }
    }

    public void WechatShareImage(WechatShareScene scene, Texture2D texture)
    {
        if (texture == null)
        {
            Debug.LogError("分享图片为空");
            return;
        }
        string path = Path.Combine(Application.persistentDataPath, ShareFileName);
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllBytes(path, texture.EncodeToPNG());
        AndroidJavaClass wechatTool = new AndroidJavaClass(WechatClass);
        wechatTool.CallStatic("ShareImage", new object[] { path, (int)scene, shareComponent });
    }
}
