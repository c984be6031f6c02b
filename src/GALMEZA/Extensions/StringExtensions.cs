using System.Globalization;

namespace GALMEZA.Extensions;

public static class StringExtensions
{
    /// <summary>
    /// Converts text to string, int, sbyte, byte, uint, short, ushort, long, ulong, double, decimal,
    /// char or bool, with the invariant culture.
    /// </summary>
    /// <exception cref="FormatException">The text is not a value of that type.</exception>
    /// <exception cref="OverflowException">The value is out of the type's range.</exception>
    public static T Parse<T>(this string value)
        => (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);

    /// <summary>
    /// Normalizes hexadecimal text: an optional "0x" prefix and white space are dropped, letters
    /// become upper case and an odd digit count gets a leading zero ("0xa1f" gives "0A1F").
    /// </summary>
    /// <exception cref="FormatException">The text holds no digits or a non-hexadecimal one.</exception>
    public static string GetValidHexValue(this string value)
    {
        string hex = string.Concat(value.Where(c => !char.IsWhiteSpace(c)));
        if (hex.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
        {
            hex = hex[2..];
        }
        if (hex.Length == 0 || !hex.All(char.IsAsciiHexDigit))
        {
            throw new FormatException($"'{value}' is not a hexadecimal value.");
        }

        return (hex.Length % 2 == 1 ? "0" + hex : hex).ToUpperInvariant();
    }

    /// <summary>
    /// Converts hexadecimal text (see <see cref="GetValidHexValue"/>) to its bytes, first byte
    /// first, or last byte first when <paramref name="reverseOrder"/> is true.
    /// </summary>
    public static byte[] HexStringToByteArray(this string value, bool reverseOrder)
    {
        byte[] bytes = Convert.FromHexString(value.GetValidHexValue());
        if (reverseOrder)
        {
            Array.Reverse(bytes);
        }

        return bytes;
    }
}
