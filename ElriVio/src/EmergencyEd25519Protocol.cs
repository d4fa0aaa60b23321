/*
 * Builds and checks offline activation codes. Issue packs a 15-byte payload, signs it with Ed25519
 * and Base64Url-encodes the payload followed by the 64-byte signature. Verify rejects a code on
 * length, then header, then signature, and only then passes it to
 * LicenseProtocol.CheckSignedPayload for the PC and expiry checks. Both methods use the same
 * layout constants, so changing any of them invalidates every code already issued.
 */
using System.Buffers.Binary;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;

namespace ElriVio;

public static class EmergencyEd25519Protocol
{
    public const string PublisherPublicKeyHex = "a54d3201539b19a9d28666f755062799a972031519417a17f73ebce606b1d734";
    public const byte CurrentKeyId = 1;

    /// <summary>
    /// Evaluates to 33 (1&lt;&lt;5 plus 1); it is written to byte 0 and must match exactly in
    /// Verify.
    /// </summary>
    private const byte VersionAndProduct = (1 << 5) | 1;
    /// <summary>
    /// Layout: header, key id, 8 PC bytes, 3 license id bytes and 2 day-count bytes.
    /// </summary>
    private const int PayloadSize = 1 + 1 + 8 + 3 + 2;
    private const int SignatureSize = 64;
    private static readonly DateOnly Epoch = new(2020, 1, 1);

    public static string Issue(Ed25519PrivateKeyParameters privateKey, string pcCode, uint licenseId, DateOnly expiry)
    {
        if (!LicenseProtocol.TryDecodePcCode(pcCode, out var pc))
            throw new ArgumentException("Codice PC non valido.", nameof(pcCode));

        // The id must fit in the three bytes at offsets 10–12, so the accepted range is 1 to
        // 16777215.
        if (licenseId is > 0xffffff or 0)
            throw new ArgumentOutOfRangeException(nameof(licenseId));

        // An expiry 400 days after Epoch gives 400, stored big-endian as 0x01 0x90.
        var days = expiry.DayNumber - Epoch.DayNumber;
        if (days is < 0 or > ushort.MaxValue)
            throw new ArgumentOutOfRangeException(nameof(expiry));

        var payload = new byte[PayloadSize];
        payload[0] = VersionAndProduct;
        payload[1] = CurrentKeyId;
        pc.CopyTo(payload, 2);
        payload[10] = (byte)(licenseId >> 16);
        payload[11] = (byte)(licenseId >> 8);
        payload[12] = (byte)licenseId;
        BinaryPrimitives.WriteUInt16BigEndian(payload.AsSpan(13, 2), (ushort)days);

        var signer = new Ed25519Signer();
        signer.Init(true, privateKey);
        signer.BlockUpdate(payload, 0, payload.Length);
        var signature = signer.GenerateSignature();

        var raw = new byte[payload.Length + signature.Length];
        payload.CopyTo(raw, 0);
        signature.CopyTo(raw, payload.Length);
        return LicenseProtocol.Base64UrlEncode(raw);
    }

    /// <summary>Verifica offline con una sola pubkey.</summary>
    public static LicenseCheck Verify(
        string? activationCode,
        string currentPcCode,
        string publicKeyHex,
        DateOnly today)
    {
        var raw = LicenseProtocol.DecodeCode(activationCode);
        // Undecodable input, or anything other than exactly 79 bytes, is InvalidCode.
        if (raw is null || raw.Length != PayloadSize + SignatureSize)
            return new LicenseCheck(false, LicenseFailure.InvalidCode, null);
        if (raw[0] != VersionAndProduct || raw[1] != CurrentKeyId)
            return new LicenseCheck(false, LicenseFailure.WrongProduct, null);

        // The PC binding and expiry are read only from payloads whose signature matched.
        if (!KeygenCrypto.VerifyEd25519(publicKeyHex, raw.AsSpan(0, PayloadSize), raw.AsSpan(PayloadSize, SignatureSize)))
            return new LicenseCheck(false, LicenseFailure.InvalidSignature, null);

        return LicenseProtocol.CheckSignedPayload(raw, currentPcCode, today);
    }
}
