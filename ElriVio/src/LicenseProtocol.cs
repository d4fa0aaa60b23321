using System.Buffers.Binary;
using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace ElriVio;

/// <summary>
/// The annual offline code and the PC code that both offline codes are bound to.
/// </summary>
public static class LicenseProtocol
{
    public const byte CurrentKeyId = 1;

    /// <summary>
    /// Evaluates to 65. The emergency code starts with 33, so each format's Verify refuses the
    /// other's codes as WrongProduct.
    /// </summary>
    private const byte VersionAndProduct = (2 << 5) | 1;
    /// <summary>
    /// Same layout as the emergency code: 15 bytes, 79 with the P-256 signature (r and s, 32 bytes
    /// each).
    /// </summary>
    private const int PayloadSize = 1 + 1 + 8 + 3 + 2;
    private const int SignatureSize = 64;
    private static readonly DateOnly Epoch = new(2020, 1, 1);
    /// <summary>
    /// Hashed with the MachineGuid under its own domain, so the PC code does not reveal the Keygen
    /// fingerprint of the same machine.
    /// </summary>
    private const string PcCodeDomain = "torlenix:pc-code";

    /// <summary>
    /// The first 8 bytes of the domain hash as 16 upper-case hex digits in four groups, for
    /// example 1A2B-3C4D-5E6F-7081.
    /// </summary>
    public static string CurrentPcCode()
    {
        var hex = KeygenIdentity.FingerprintFromMachineGuid(PcCodeDomain, KeygenIdentity.MachineGuid())[..16].ToUpperInvariant();
        return string.Join('-', hex.Chunk(4).Select(group => new string(group)));
    }

    /// <summary>
    /// Accepts only the form CurrentPcCode writes, in either case and with surrounding spaces.
    /// </summary>
    public static bool TryDecodePcCode(string pcCode, out byte[] pc)
    {
        var text = (pcCode ?? "").Trim();
        if (!Regex.IsMatch(text, "\\A[0-9A-Fa-f]{4}(-[0-9A-Fa-f]{4}){3}\\z"))
        {
            pc = [];
            return false;
        }
        pc = Convert.FromHexString(text.Replace("-", ""));
        return true;
    }

    /// <summary>Base64url without padding: '-' and '_' in place of '+' and '/'.</summary>
    public static string Base64UrlEncode(byte[] data) => Base64Url.EncodeToString(data);

    /// <summary>Verifica offline del codice annuale con la chiave pubblica P-256.</summary>
    public static LicenseCheck Verify(
        string? code,
        string currentPcCode,
        string publicKeyDer,
        DateOnly today)
    {
        var raw = DecodeCode(code);
        if (raw is null || raw.Length != PayloadSize + SignatureSize)
            return new LicenseCheck(false, LicenseFailure.InvalidCode, null);
        if (raw[0] != VersionAndProduct || raw[1] != CurrentKeyId)
            return new LicenseCheck(false, LicenseFailure.WrongProduct, null);

        using var key = ECDsa.Create();
        try
        {
            key.ImportSubjectPublicKeyInfo(Convert.FromBase64String(publicKeyDer), out _);
        }
        catch (Exception error) when (error is FormatException or CryptographicException)
        {
            return new LicenseCheck(false, LicenseFailure.MissingPublicKey, null);
        }
        // The signature is the fixed 64-byte r||s form over the SHA-256 of the payload.
        if (!key.VerifyData(raw.AsSpan(0, PayloadSize), raw.AsSpan(PayloadSize, SignatureSize), HashAlgorithmName.SHA256))
            return new LicenseCheck(false, LicenseFailure.InvalidSignature, null);

        return CheckSignedPayload(raw, currentPcCode, today);
    }

    /// <summary>
    /// Reads an offline code, annual or emergency: whitespace is dropped first so that codes
    /// pasted with line breaks or spaces still decode, then base64url with its padding restored.
    /// Null where the text is not base64url.
    /// </summary>
    internal static byte[]? DecodeCode(string? code)
    {
        if (string.IsNullOrWhiteSpace(code))
            return null;
        var cleaned = new string(code.Where(c => !char.IsWhiteSpace(c)).ToArray());
        if (cleaned.Any(c => !char.IsAsciiLetterOrDigit(c) && c is not '-' and not '_'))
            return null;
        var p = cleaned.Replace('-', '+').Replace('_', '/');
        // Padding is restored before decoding: 106 characters become 108 with two '='.
        try { return Convert.FromBase64String(p.PadRight((p.Length + 3) / 4 * 4, '=')); }
        catch (FormatException) { return null; }
    }

    /// <summary>
    /// The checks that both offline codes make once their signature holds: PC code, licence id
    /// and expiry, read from the shared payload layout.
    /// </summary>
    internal static LicenseCheck CheckSignedPayload(byte[] raw, string currentPcCode, DateOnly today)
    {
        // The PC code is compared only after the signature holds, so every compared byte is
        // signed.
        if (!TryDecodePcCode(currentPcCode, out var localPc))
            return new LicenseCheck(false, LicenseFailure.InvalidPcCode, null);

        if (!CryptographicOperations.FixedTimeEquals(raw.AsSpan(2, 8), localPc))
            return new LicenseCheck(false, LicenseFailure.WrongPc, null);

        var id = ((uint)raw[10] << 16) | ((uint)raw[11] << 8) | raw[12];
        if (id == 0)
            return new LicenseCheck(false, LicenseFailure.InvalidLicenseId, null);

        var expiry = Epoch.AddDays(BinaryPrimitives.ReadUInt16BigEndian(raw.AsSpan(13, 2)));
        var details = new LicenseDetails(id, expiry, currentPcCode);
        // The expiry day itself is still valid. Details are returned even when the code has
        // expired.
        return today <= expiry
            ? new LicenseCheck(true, LicenseFailure.None, details)
            : new LicenseCheck(false, LicenseFailure.Expired, details);
    }
}
