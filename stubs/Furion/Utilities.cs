// Stand-in for the Furion framework: JSON helpers, MD5 and value validation.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Furion.JsonSerialization
{
    /// <summary>JSON helpers (System.Text.Json, case-insensitive names).</summary>
    public static class JSON
    {
        private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web);

        /// <summary>True when the text parses as JSON.</summary>
        public static bool IsValid(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return false;
            try { using var _ = JsonDocument.Parse(json); return true; }
            catch (JsonException) { return false; }
        }

        public static T Deserialize<T>(string json) => JsonSerializer.Deserialize<T>(json, Options);
    }
}

namespace Furion.DataEncryption
{
    /// <summary>MD5 hashing.</summary>
    public static class MD5Encryption
    {
        /// <summary>The 32-digit hex MD5 of the UTF-8 text.</summary>
        public static string Encrypt(string text, bool uppercase = false)
        {
            var hex = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text ?? "")));
            return uppercase ? hex : hex.ToLowerInvariant();
        }
    }
}

namespace Furion.DataValidation
{
    /// <summary>The outcome of TryValidate.</summary>
    public sealed class DataValidationResult
    {
        public bool IsValid { get; init; }
    }

    public static class DataValidationExtensions
    {
        /// <summary>Valid when the value's text matches every regular expression given.</summary>
        public static DataValidationResult TryValidate(this object value, params string[] regexPatterns) =>
            new() { IsValid = value != null && regexPatterns.All(p => Regex.IsMatch(value.ToString()!, p)) };
    }
}
