using System;

/// <summary>
/// String helpers for the texts the screens show.
/// </summary>
public static class StringUtils
{
    /// <summary>
    /// string.Format: "{0}元" with 1.5 gives "1.5元".
    /// </summary>
    public static string Format(string format, params object[] args)
    {
        return string.Format(format, args);
    }

    /// <summary>
    /// Cuts a longer text to maxLength characters, the last of them an ellipsis, so a long
    /// nickname fits its row: "abcdefghijkl" with 10 gives "abcdefghi…". A text that fits, or
    /// null, comes back unchanged.
    /// </summary>
    public static string ReduceStringToLength(this string self, int maxLength)
    {
        if (self == null || self.Length <= maxLength || maxLength <= 0)
        {
            return self;
        }
        return self.Substring(0, maxLength - 1) + "…";
    }
}
