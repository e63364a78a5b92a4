/*
 * Extension methods read typed values from a LitJson JsonData object by key, all built on
 * TryGetString, which returns the default text when the object is null, the key is absent or its
 * value is null. The numeric readers parse that text, so the default is turned into a string and
 * parsed back, and text that does not parse makes Parse throw.
 */
using LitJson;
using System;

public static class JsonExtension
{
    /// <summary>
    /// LitJson 0.19 names it ContainsKey.
    /// </summary>
    public static bool Contains(this JsonData self, string key)
    {
        return self.ContainsKey(key);
    }

    public static string TryGetString(this JsonData self, string key, string defaultValue = "")
    {
        if (self == null || !self.Contains(key))
        {
            return defaultValue;
        }
        if (self[key] != null)
        {
            return self[key].ToString();
        }
        else
        {
            return defaultValue;
        }
    }

    public static int TryGetInt(this JsonData self, string key, int defaultValue = 0)
    {
        return int.Parse(self.TryGetString(key, defaultValue.ToString()));
    }

    public static long TryGetLong(this JsonData self, string key, int defaultValue = 0)
    {
        var str = self.TryGetString(key, defaultValue.ToString());
        // A literal false in any letter case yields defaultValue here, while TryGetIntInFalse and
        // TryGetDoubleWithFalse yield 0 instead.
        if (str.ToLower() == "false")
            return defaultValue;
        else
            return long.Parse(self.TryGetString(key, defaultValue.ToString()));
    }

    public static int TryGetIntInFalse(this JsonData self, string key, int defaultValue = 0)
    {
        var str = self.TryGetString(key, defaultValue.ToString());
        if (str.ToLower() == "false")
            return 0;
        else
            return int.Parse(self.TryGetString(key, defaultValue.ToString()));
    }

    public static double TryGetDouble(this JsonData self, string key, int defaultValue = 0)
    {
        var result = self.TryGetString(key, defaultValue.ToString());
        // Only an uppercase E sends the text to MiscUtils for exponent handling; all other text
        // goes straight to double.Parse.
        if (result.Contains("E"))
        {
            return MiscUtils.GetDoubleFromDecimal(result);
        }
        return double.Parse(result);
    }

    public static ComputeStringInt TryGetBigNumber(this JsonData self, string key, int defaultValue = 0)
    {
        var result = self.TryGetString(key, defaultValue.ToString());
        if (result.Contains("E"))
        {
            return MiscUtils.GetBigNumberFromDecimal(result);
        }
        // Text without E converts through ComputeStringInt's explicit cast from string.
        return (ComputeStringInt)result;
    }

    public static double TryGetDoubleWithFalse(this JsonData self, string key, int defaultValue = 0)
    {
        var str = self.TryGetString(key, defaultValue.ToString());
        if (str.ToLower() == "false")
            return 0f;
        else
            return double.Parse(self.TryGetString(key, defaultValue.ToString()));
    }

    public static float TryGetFloat(this JsonData self, string key, float defaultValue = 0)
    {
        var str = self.TryGetString(key, defaultValue.ToString());
        if (str.ToLower() == "false")
            return defaultValue;
        else
            return float.Parse(self.TryGetString(key, defaultValue.ToString()));
    }

    public static bool TryGetBool(this JsonData self, string key, bool defaultValue = false)
    {
        string strBool = string.Empty;
        if (!defaultValue)
        {
            strBool = self.TryGetString(key, "0");
        }
        else
        {
            strBool = self.TryGetString(key, "1");
        }
        // Only the exact text 1 counts as true, so a stored true or 2 reads as false; a missing
        // key yields defaultValue because it is first encoded as 1 or 0.
        return strBool.Equals("1");
    }
}
