using System;
using System.Collections.Generic;
using System.Globalization;
using System.Numerics;
using System.Text;
using UnityEngine;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;
using Vector2 = UnityEngine.Vector2;

/// <summary>
/// Odds and ends: the device id, numbers written in E notation, sprites and QR codes.
/// </summary>
public static class MiscUtils
{
    /// <summary>
    /// The id of this device, sent as "imei" on login so a guest finds the same account again.
    /// </summary>
    public static string GetDeviceSerialNumber()
    {
        return SystemInfo.deviceUniqueIdentifier;
    }

    /// <summary>
    /// Logs each pair as key=value, joined by '&amp;' like the form that is sent.
    /// </summary>
    public static void LogDictionary(Dictionary<string, string> dict)
    {
        StringBuilder sb = new StringBuilder();
        foreach (KeyValuePair<string, string> pair in dict)
        {
            if (sb.Length > 0)
            {
                sb.Append('&');
            }
            sb.Append(pair.Key).Append('=').Append(pair.Value);
        }
        LogUtils.Log(sb.ToString());
    }

    /// <summary>
    /// A number the server wrote in E notation: "1.5E+3" gives 1500.
    /// </summary>
    public static double GetDoubleFromDecimal(string value)
    {
        return double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// A whole number the server wrote in E notation, kept exact however large: "1.23E+25" gives
    /// 12300000000000000000000000. Digits below the units are dropped.
    /// </summary>
    public static ComputeStringInt GetBigNumberFromDecimal(string value)
    {
        string s = value.Trim().ToUpperInvariant();
        int e = s.IndexOf('E');
        string mantissa = e < 0 ? s : s.Substring(0, e);
        int exponent = e < 0 ? 0 : int.Parse(s.Substring(e + 1), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
        bool negative = mantissa.StartsWith("-");
        mantissa = mantissa.TrimStart('-', '+');
        int point = mantissa.IndexOf('.');
        if (point >= 0)
        {
            exponent -= mantissa.Length - point - 1;
            mantissa = mantissa.Remove(point, 1);
        }
        BigInteger number = BigInteger.Parse(mantissa, CultureInfo.InvariantCulture);
        number = exponent >= 0 ? number * BigInteger.Pow(10, exponent) : number / BigInteger.Pow(10, -exponent);
        return (negative ? -number : number).ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// A sprite over the whole texture, pivot in the centre; null for no texture.
    /// </summary>
    public static Sprite TextureToSprite(Texture2D texture)
    {
        if (texture == null)
        {
            return null;
        }
        return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    }

    /// <summary>
    /// A QR code of text, black modules on white, in a texture of width x height (larger when
    /// the code needs more pixels than that).
    /// </summary>
    public static Texture2D EncodeString2QRCode(string text, int width, int height)
    {
        var hints = new Dictionary<EncodeHintType, object>
        {
            { EncodeHintType.CHARACTER_SET, "UTF-8" },
            { EncodeHintType.MARGIN, 1 }
        };
        BitMatrix matrix = new QRCodeWriter().encode(text, BarcodeFormat.QR_CODE, width, height, hints);
        Texture2D texture = new Texture2D(matrix.Width, matrix.Height);
        for (int x = 0; x < matrix.Width; x++)
        {
            for (int y = 0; y < matrix.Height; y++)
            {
                // The matrix counts rows from the top and a texture from the bottom.
                texture.SetPixel(x, matrix.Height - 1 - y, matrix[x, y] ? Color.black : Color.white);
            }
        }
        texture.Apply();
        return texture;
    }
}
