/*
 * Encrypts and decrypts text according to the Cryptogram configuration section, and exposes the
 * password-policy settings stored there. When the configured type is SM2 (compared
 * case-insensitively), text goes through BouncyCastle's SM2 engine on curve sm2p256v1 in C1C3C2
 * mode, with keys read from configuration as hex. Otherwise Encrypt produces a one-way MD5 hash
 * and Decrypt returns its input unchanged.
 */
using System.Text;
using Furion.DataEncryption;
using Org.BouncyCastle.Asn1.GM;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Encoders;

namespace Rendanix.Core;

/// <summary>
/// 加密方式
/// </summary>
public enum Cryptogram
{
    /// <summary>
    /// CryptoType is compared against these member names as text, so renaming a member changes
    /// which configuration value selects it.
    /// </summary>
    MD5,
    SM2
}

/// <summary>
/// 加解密工具，配置节 Cryptogram
/// </summary>
public static class CryptogramUtil
{
    /// <summary>
    /// Every setting is read as a string under "Cryptogram:". A missing key gives null, which each
    /// property handles: MD5 default, false, or null.
    /// </summary>
    private static string Config(string key) => App.GetConfig<string>("Cryptogram:" + key);

    /// <summary>加密方式（MD5、SM2）</summary>
    public static string CryptoType => Config(nameof(CryptoType)) ?? Cryptogram.MD5.ToString();

    /// <summary>是否开启密码强度验证</summary>
    public static bool StrongPassword => bool.TryParse(Config(nameof(StrongPassword)), out var v) && v;

    /// <summary>密码强度验证正则</summary>
    public static string PasswordStrengthValidation => Config(nameof(PasswordStrengthValidation));

    /// <summary>密码强度验证提示</summary>
    public static string PasswordStrengthValidationMsg => Config(nameof(PasswordStrengthValidationMsg));

    private static bool IsSM2 => string.Equals(CryptoType, Cryptogram.SM2.ToString(), StringComparison.OrdinalIgnoreCase);

    /// <summary>按配置的加密方式加密（MD5 不可逆）</summary>
    public static string Encrypt(string plainText) => IsSM2 ? SM2Encrypt(plainText) : MD5Encryption.Encrypt(plainText);

    /// <summary>按配置的加密方式解密（MD5 原样返回）</summary>
    public static string Decrypt(string cipherText) => IsSM2 ? SM2Decrypt(cipherText) : cipherText;

    /// <summary>SM2 加密，返回十六进制密文（C1C3C2）</summary>
    public static string SM2Encrypt(string plainText)
    {
        var curve = GMNamedCurves.GetByName("sm2p256v1");
        var domain = new ECDomainParameters(curve);
        // The public key setting is a hex-encoded curve point. It is decoded each call, and a
        // fresh SecureRandom supplies the per-encryption randomness.
        var point = curve.Curve.DecodePoint(Hex.Decode(Config("PublicKey")));
        var engine = new SM2Engine(SM2Engine.Mode.C1C3C2);
        engine.Init(true, new ParametersWithRandom(new ECPublicKeyParameters(point, domain), new SecureRandom()));
        // Null plain text is encrypted as an empty string.
        var data = Encoding.UTF8.GetBytes(plainText ?? string.Empty);
        return Hex.ToHexString(engine.ProcessBlock(data, 0, data.Length));
    }

    /// <summary>SM2 解密十六进制密文（C1C3C2）</summary>
    public static string SM2Decrypt(string cipherText)
    {
        var curve = GMNamedCurves.GetByName("sm2p256v1");
        // The private key setting is parsed as a base-16 integer on the same curve.
        var key = new ECPrivateKeyParameters(new BigInteger(Config("PrivateKey"), 16), new ECDomainParameters(curve));
        var engine = new SM2Engine(SM2Engine.Mode.C1C3C2);
        engine.Init(false, key);
        var data = Hex.Decode(cipherText);
        return Encoding.UTF8.GetString(engine.ProcessBlock(data, 0, data.Length));
    }
}
