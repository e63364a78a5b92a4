using System.Globalization;
using System.Numerics;

/// <summary>
/// A whole number of any size kept as its decimal string (coin counts past long's range). Made
/// from a string ("11111111") or an int; ToString gives the plain number.
/// </summary>
public struct ComputeStringInt
{
    private readonly string _value;

    private ComputeStringInt(BigInteger value)
    {
        _value = value.ToString(CultureInfo.InvariantCulture);
    }

    private BigInteger Number
    {
        get { return _value == null ? BigInteger.Zero : BigInteger.Parse(_value, CultureInfo.InvariantCulture); }
    }

    /// <summary>
    /// Throws FormatException when the text is not a whole number.
    /// </summary>
    public static implicit operator ComputeStringInt(string value)
    {
        return new ComputeStringInt(BigInteger.Parse(value.Trim(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture));
    }

    public static implicit operator ComputeStringInt(long value)
    {
        return new ComputeStringInt(new BigInteger(value));
    }

    public static ComputeStringInt operator +(ComputeStringInt a, ComputeStringInt b)
    {
        return new ComputeStringInt(a.Number + b.Number);
    }

    /// <summary>
    /// Whole-number division, dropping the remainder: 11111111 / 2 is 5555555.
    /// </summary>
    public static ComputeStringInt operator /(ComputeStringInt a, ComputeStringInt b)
    {
        return new ComputeStringInt(a.Number / b.Number);
    }

    public static bool operator >(ComputeStringInt a, ComputeStringInt b)
    {
        return a.Number > b.Number;
    }

    public static bool operator <(ComputeStringInt a, ComputeStringInt b)
    {
        return a.Number < b.Number;
    }

    public override string ToString()
    {
        return _value ?? "0";
    }
}

/// <summary>
/// A decimal number kept as its string ("1.5"). Made from a string.
/// </summary>
public struct ComputeStringFloat
{
    private readonly string _value;

    private ComputeStringFloat(decimal value)
    {
        _value = value.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Throws FormatException when the text is not a number.
    /// </summary>
    public static implicit operator ComputeStringFloat(string value)
    {
        return new ComputeStringFloat(decimal.Parse(value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture));
    }
}
