/*
 * Validates Chinese resident identity numbers and derives birthday and gender from them.
 * ValidateIdCard checks the checksum on 18-character numbers, requires 15 plain digits for the
 * older form, then checks the two-digit region prefix and the birth date. The other two methods
 * run it first and return Unknown or 1753-01-01 when it fails.
 */
using System.Globalization;

namespace Rendanix.Core;

/// <summary>
/// 居民身份证号码扩展（18 位及旧 15 位）
/// </summary>
public static class IdCardExtensions
{
    /// <summary>
    /// Weights for the first 17 digits. The weighted sum modulo 11 indexes CheckCodes, so a
    /// remainder of 0 needs a final '1' and a remainder of 2 needs 'X'.
    /// </summary>
    private static readonly int[] Weights = [7, 9, 10, 5, 8, 4, 2, 1, 6, 3, 7, 9, 10, 5, 8, 4, 2];
    private const string CheckCodes = "10X98765432";
    private static readonly int[] Provinces =
        [11, 12, 13, 14, 15, 21, 22, 23, 31, 32, 33, 34, 35, 36, 37, 41, 42, 43, 44, 45, 46, 50, 51, 52, 53, 54, 61, 62, 63, 64, 65, 71, 81, 82];

    /// <summary>校验身份证号码（地区、出生日期、校验码）</summary>
    public static bool ValidateIdCard(this string idCard)
    {
        if (string.IsNullOrWhiteSpace(idCard)) return false;
        // Upper-casing lets a lowercase 'x' check character pass.
        idCard = idCard.Trim().ToUpperInvariant();
        if (idCard.Length == 18)
        {
            if (!idCard[..17].All(char.IsAsciiDigit)) return false;
            var sum = 0;
            for (var i = 0; i < 17; i++) sum += (idCard[i] - '0') * Weights[i];
            if (CheckCodes[sum % 11] != idCard[17]) return false;
        }
        else if (idCard.Length != 15 || !idCard.All(char.IsAsciiDigit)) return false;
        // The first two digits must be a listed region code, and the birth date must parse, be no
        // later than today and fall in year 1800 or later.
        return Provinces.Contains(int.Parse(idCard[..2])) && TryBirthday(idCard, out _);
    }

    /// <summary>由身份证号码取性别（倒数第二位/第十五位奇数为男）</summary>
    public static Gender Gender(this string idCard)
    {
        if (!idCard.ValidateIdCard()) return Enums.Gender.Unknown;
        idCard = idCard.Trim();
        // The sex digit is the 17th character of 18-digit numbers and the 15th of 15-digit
        // numbers. Odd means male.
        var digit = idCard[idCard.Length == 18 ? 16 : 14] - '0';
        return digit % 2 == 1 ? Enums.Gender.Male : Enums.Gender.Female;
    }

    /// <summary>由身份证号码取出生日期，无效时为 1753-01-01</summary>
    public static DateTime IdCardToBirthday(this string idCard) =>
        idCard.ValidateIdCard() && TryBirthday(idCard.Trim(), out var date) ? date : new DateTime(1753, 1, 1);

    private static bool TryBirthday(string idCard, out DateTime date)
    {
        // 15-digit numbers store a six-digit date from the 1900s, so "19" is prefixed. "450101"
        // becomes 19450101.
        var text = idCard.Length == 18 ? idCard.Substring(6, 8) : "19" + idCard.Substring(6, 6);
        return DateTime.TryParseExact(text, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
               && date <= DateTime.Today && date.Year >= 1800;
    }
}
