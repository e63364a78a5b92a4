/*
 * Static wrappers around PlayerPrefs that persist player settings and progress: one-time flags,
 * power and its timestamp, user id, config version, channel and play count. Each property reads or
 * writes its key directly, so values survive restarts and no instance is needed.
 */
using UnityEngine;

public class PlayDataManager
{
    private const string PowerKey = "powerkey";
    private const string UserIdKey = "uidKey";
    private const string PtKey = "powertimekey";
    private const string ConfigVerKey = "configversion";

    public enum ContractState
    {
        Contract = 0,
        Privacy = 1
    }

    /// <summary>
    /// Flag is true once the key exists. The setter writes "1" whatever value is assigned, so
    /// assigning false still turns it on, and nothing here removes it. Is5StepTip, IsOpenTeach,
    /// IsOpenBxBind and PopPrivacy follow the same rule.
    /// </summary>
    public static bool IsMainTeach
    {
        get
        {
            if (PlayerPrefs.HasKey("IsMainTeach"))
            {
                return true;
            }
            return false;
        }
        set
        {
            PlayerPrefs.SetString("IsMainTeach", "1");
        }
    }

    public static bool Is5StepTip
    {
        get
        {
            if (PlayerPrefs.HasKey("Is5StepTip"))
            {
                return true;
            }
            return false;
        }
        set
        {
            PlayerPrefs.SetString("Is5StepTip", "1");
        }
    }

    public static int Power
    {
        get
        {
            return PlayerPrefs.GetInt(PowerKey, 0);
        }
        set
        {
            // Only writes are clamped: 25 is stored as 20 and -3 as 0. The getter returns whatever
            // is stored, or 0 if absent.
            value = Mathf.Clamp(value, 0, 20);
            PlayerPrefs.SetInt(PowerKey, value);
        }
    }

    public static long PowerTime
    {
        get
        {
            // Stored as a string because PlayerPrefs has no long type; long.Parse throws if the
            // stored text is not a number.
            return long.Parse(PlayerPrefs.GetString(PtKey, "0"));
        }
        set
        {
            PlayerPrefs.SetString(PtKey, value.ToString());
        }

    }

    public static string UserId
    {
        get
        {
            return PlayerPrefs.GetString(UserIdKey, string.Empty);
        }
        set
        {
            PlayerPrefs.SetString(UserIdKey, value);
        }
    }

    public static string ConfigVer
    {
        get
        {
            // No default given, so an absent key reads as an empty string.
            return PlayerPrefs.GetString(ConfigVerKey);
        }
        set
        {
            PlayerPrefs.SetString(ConfigVerKey, value);
        }
    }

    public static Channel Channel
    {
        get
        {
            // An existing but empty key falls back to Q1002, and a non-empty value must name a
            // Channel member or Enum.Parse throws. Without the key, the channel comes from
            // ChannelUtils and is not saved.
            if (PlayerPrefs.HasKey("Channels"))
            {
                string str = PlayerPrefs.GetString("Channels");
                if (string.IsNullOrEmpty(str))
                {
                    str = Channel.Q1002.ToString();
                }
                return (Channel)System.Enum.Parse(typeof(Channel), str);
            }
            else
            {
                return ChannelUtils.GetChannelEnum();
            }
        }

        set
        {
            PlayerPrefs.SetString("Channels", value.ToString());
        }
    }

    public static bool IsOpenTeach
    {
        get
        {
            if (PlayerPrefs.HasKey("Teach"))
            {
                return true;
            }
            return false;
        }
        set
        {
            PlayerPrefs.SetString("Teach", "1");
        }
    }

    public static bool IsOpenBxBind
    {
        get
        {
            if (PlayerPrefs.HasKey("BxBind"))
            {
                return true;
            }
            return false;
        }
        set
        {
            PlayerPrefs.SetString("BxBind", "1");
        }
    }

    public static int GameTimes
    {
        get
        {
            return PlayerPrefs.GetInt("GameTimes", 0);
        }
        set
        {
            PlayerPrefs.SetInt("GameTimes", value);
        }
    }

    public static long PropTime
    {
        get
        {
            return long.Parse(PlayerPrefs.GetString("PropTime", "0"));
        }
        set
        {
            PlayerPrefs.SetString("PropTime", value.ToString());
        }
    }

    public static bool PopPrivacy
    {
        get
        {
            if (PlayerPrefs.HasKey("PopPrivacy"))
            {
                return true;
            }
            return false;
        }
        set
        {
            PlayerPrefs.SetString("PopPrivacy", "1");
        }
    }

    public static bool IsNewer
    {
        get
        {
            // Unlike the flags above, an absent key means true and false is stored as "0", so this
            // one can be turned off.
            return PlayerPrefs.GetString("IsNewer", "1") == "1";
        }
        set
        {
            PlayerPrefs.SetString("IsNewer", value ? "1" : "0");
        }
    }
}
