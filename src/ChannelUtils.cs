/// <summary>
/// 区分平台
/// </summary>
public class ChannelUtils
{
    /// <summary>
    /// 获取平台
    /// </summary>
    /// <returns></returns>
    public static Platform GetPlatform()
    {
        // Fixed to Android whatever device runs the code, so GetPlatformString and GetPlatformCode
        // return matching fixed values.
        return Platform.Android;
    }

    /// <summary>
    /// 获取平台字符串
    /// </summary>
    /// <returns></returns>
    public static string GetPlatformString()
    {
        return "android";
    }

    public static string GetPlatformCode()
    {
        return "2";
    }

    /// <summary>
    /// 获取渠道
    /// </summary>
    /// <returns></returns>
    public static string GetChannel()
    {
        return ThirdPartySdkManager.Instance.GetChannelName();
    }

    /// <summary>
    /// 获取渠道枚举
    /// </summary>
    /// <returns></returns>
    public static Channel GetChannelEnum()
    {
        var name = GetChannel();
        // A null or empty channel name falls back to Q1002; any other name must match a Channel
        // member exactly, since Enum.Parse is case-sensitive and throws ArgumentException
        // otherwise.
        if (string.IsNullOrEmpty(name))
        {
            name = Channel.Q1002.ToString();
        }

        return (Channel) System.Enum.Parse(typeof(Channel), name);
    }
}
