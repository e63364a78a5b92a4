using System.IO;
using UnityEngine;

/// <summary>
/// The app's version, its download folder and the ad placement ids of each ad network.
/// </summary>
public static class ConstantUtils
{
    /// <summary>
    /// The app version, shown on the start and settings screens and sent with the version check.
    /// </summary>
    public const string Version = "1.0.0";

    /// <summary>
    /// The folder (ending in a separator) where upgrade packages are downloaded; made on first use.
    /// </summary>
    public static string APKFolderPath
    {
        get
        {
            string path = Path.Combine(Application.persistentDataPath, "apk");
            Directory.CreateDirectory(path);
            return path + "/";
        }
    }

    // Placement ids registered with each ad network for this app.
    /// <summary>Pangle (CSJ) rewarded video.</summary>
    public const string Ad_reward_csj = "YOUR_CSJ_REWARD_ID";
    /// <summary>Pangle (CSJ) rewarded video used as the fallback.</summary>
    public const string Ad_reward_csj_basic = "YOUR_CSJ_REWARD_BASIC_ID";
    /// <summary>Pangle (CSJ) full-screen video.</summary>
    public const string Ad_Fs_csj = "YOUR_CSJ_FULLSCREEN_ID";
    /// <summary>Pangle (CSJ) splash.</summary>
    public const string Ad_splash_csj = "YOUR_CSJ_SPLASH_ID";
    /// <summary>Pangle (CSJ) banner.</summary>
    public const string Ad_banner_csj = "YOUR_CSJ_BANNER_ID";
    /// <summary>Sigmob rewarded video used as the fallback.</summary>
    public const string SigMob_basic = "YOUR_SIGMOB_REWARD_ID";
    /// <summary>Kuaishou rewarded video.</summary>
    public const string KSVideo = "YOUR_KS_REWARD_ID";
    /// <summary>Tencent GDT rewarded video.</summary>
    public const string GDT_AD_VIDEOID = "YOUR_GDT_REWARD_ID";
}
