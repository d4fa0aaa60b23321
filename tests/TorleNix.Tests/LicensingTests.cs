/*
 * Exercises the licence checks end to end with keys made fresh for each run. It covers offline
 * activation codes in two formats (Ed25519 emergency codes and P-256 annual codes), machine
 * fingerprints, download checksums, and signed machine files shaped like a Keygen check-out. Issue
 * and Verify choose the format from one flag, so one theory runs the same rules against both
 * formats. MachineFile signs with KeygenKey, whose public half sits in Product, so the file only
 * verifies against keys made in the same run.
 */
using System.Buffers.Binary;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using ElriVio;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

namespace TorleNix.Tests;

public class LicensingTests
{
    /// <summary>
    /// The two PC codes differ only in their last character, so a code bound to Pc must be refused
    /// for OtherPc even though the two look almost alike.
    /// </summary>
    const string Pc = "1A2B-3C4D-5E6F-7081";
    const string OtherPc = "1A2B-3C4D-5E6F-7082";
    static readonly DateOnly Expiry = new(2027, 6, 30);

    /// <summary>
    /// Generated when the class loads, so no real signing key appears in the tests. Each verifier
    /// gets only the public half: hex for Ed25519 and base64 SubjectPublicKeyInfo DER for P-256.
    /// </summary>
    static readonly Ed25519PrivateKeyParameters EmergencyKey = new(new SecureRandom());
    static readonly string EmergencyKeyHex = Convert.ToHexString(EmergencyKey.GeneratePublicKey().GetEncoded());
    static readonly ECDsa AnnualKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
    static readonly string AnnualKeyDer = Convert.ToBase64String(AnnualKey.ExportSubjectPublicKeyInfo());

    /// <summary>
    /// Nothing issues annual codes, so the test lays one out as the emergency code is laid out:
    /// first byte 65, key id, PC code, licence id, days after 2020-01-01, then the P-256 signature.
    /// </summary>
    static string AnnualCode(string pc, uint id, DateOnly expiry)
    {
        Assert.True(LicenseProtocol.TryDecodePcCode(pc, out var pcBytes));
        // Fifteen bytes: one format byte, one key id byte, eight PC-code bytes, a three-byte
        // licence id and a two-byte day count.
        var payload = new byte[15];
        payload[0] = (2 << 5) | 1;
        payload[1] = 1;
        pcBytes.CopyTo(payload, 2);
        // The licence id is written big-endian in 24 bits, so ids above 16777215 lose their top
        // byte; 4242 puts 0x00, 0x10 and 0x92 in bytes 10 to 12.
        payload[10] = (byte)(id >> 16); payload[11] = (byte)(id >> 8); payload[12] = (byte)id;
        // The day count is a 16-bit big-endian number, so the cast keeps only the low 16 bits of
        // any span over 65535 days.
        BinaryPrimitives.WriteUInt16BigEndian(payload.AsSpan(13), (ushort)(expiry.DayNumber - new DateOnly(2020, 1, 1).DayNumber));
        // ECDsa.SignData gives the 64-byte IEEE P1363 form for P-256, so an annual code is 79
        // bytes before base64url encoding.
        return LicenseProtocol.Base64UrlEncode([.. payload, .. AnnualKey.SignData(payload, HashAlgorithmName.SHA256)]);
    }

    static string Issue(bool annual, string pc) =>
        annual ? AnnualCode(pc, 4242, Expiry) : EmergencyEd25519Protocol.Issue(EmergencyKey, pc, 4242, Expiry);

    static LicenseCheck Verify(bool annual, string? code, string pc, DateOnly today) =>
        annual ? LicenseProtocol.Verify(code, pc, AnnualKeyDer, today) : EmergencyEd25519Protocol.Verify(code, pc, EmergencyKeyHex, today);

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void OfflineCode_IssuedThenVerified_KeepsItsRules(bool annual)
    {
        var code = Issue(annual, Pc);
        // On the expiry day itself the code still passes, and a passing check returns the licence
        // id, the expiry and the PC code read from the payload.
        Assert.Equal(new LicenseCheck(true, LicenseFailure.None, new LicenseDetails(4242, Expiry, Pc)), Verify(annual, code, Pc, Expiry));
        Assert.Equal(LicenseFailure.WrongPc, Verify(annual, code, OtherPc, Expiry).Failure);
        // One day later the check fails as Expired but still reports the decoded details.
        Assert.Equal(new LicenseCheck(false, LicenseFailure.Expired, new LicenseDetails(4242, Expiry, Pc)), Verify(annual, code, Pc, Expiry.AddDays(1)));
        // "PC?" does not decode as a PC code, so the result is InvalidPcCode rather than WrongPc.
        Assert.Equal(LicenseFailure.InvalidPcCode, Verify(annual, code, "PC?", Expiry).Failure);
        // Dropping the last two characters cuts the signature short, and both verifiers report
        // that as InvalidCode, not InvalidSignature.
        Assert.Equal(LicenseFailure.InvalidCode, Verify(annual, code[..^2], Pc, Expiry).Failure);
        // A changed licence-id byte breaks the signature.
        var raw = Convert.FromBase64String(code.Replace('-', '+').Replace('_', '/') + "==");
        // Byte 12 is the last byte of the licence id, so the length and layout stay valid and only
        // the signature check can catch the change.
        raw[12] ^= 1;
        Assert.Equal(LicenseFailure.InvalidSignature, Verify(annual, LicenseProtocol.Base64UrlEncode(raw), Pc, Expiry).Failure);
        // Each format refuses the other's codes as another product, which is what sends an annual
        // code past the emergency check on activation.
        Assert.Equal(LicenseFailure.WrongProduct, Verify(!annual, code, Pc, Expiry).Failure);
    }

    [Fact]
    public void AnnualCode_KeyThatCannotBeImported_IsMissingPublicKey()
    {
        // "AAAA" is valid base64, but three zero bytes are no key, and "non base64!" does not
        // decode at all; both give MissingPublicKey instead of an exception.
        Assert.Equal(LicenseFailure.MissingPublicKey, LicenseProtocol.Verify(Issue(true, Pc), Pc, "AAAA", Expiry).Failure);
        Assert.Equal(LicenseFailure.MissingPublicKey, LicenseProtocol.Verify(Issue(true, Pc), Pc, "non base64!", Expiry).Failure);
    }

    [Theory]
    [InlineData("6f9619ff-8b86-d011-b42d-00c04fc964ff")]
    [InlineData("{6F9619FF-8B86-D011-B42D-00C04FC964FF}")]
    [InlineData(" 6F9619FF8B86D011B42D00C04FC964FF ")]
    public void FingerprintFromMachineGuid_SameGuidAnyForm_SameFingerprint(string guid)
    {
        // The fingerprint is the lower-case hex SHA-256 of the prefix, a bar and the GUID in
        // lower-case hyphenated form. Every row must therefore normalize to that form: braces,
        // upper case, missing hyphens and surrounding spaces all collapse to the same GUID.
        var expected = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes("torlenix:v1|6f9619ff-8b86-d011-b42d-00c04fc964ff")));
        Assert.Equal(expected, KeygenIdentity.FingerprintFromMachineGuid("torlenix:v1", guid));
    }

    [Fact]
    public void Checksums_Sha256HexAndSha512Base64()
    {
        var data = "artifact"u8.ToArray();
        var sha256 = Convert.ToHexString(SHA256.HashData(data));
        var sha512 = Convert.ToBase64String(SHA512.HashData(data)).TrimEnd('=');
        // SHA-256 is accepted as hex in either case and SHA-512 as base64 without its trailing
        // padding. Each form must match the data and reject other bytes.
        foreach (var checksum in new[] { sha256, sha256.ToLowerInvariant(), sha512 })
        {
            Assert.True(KeygenClient.IsSupportedChecksum(checksum));
            Assert.True(KeygenClient.ChecksumMatches(checksum, data));
            Assert.False(KeygenClient.ChecksumMatches(checksum, "other"u8));
        }
        // The same SHA-256 digest in base64 is not a supported form, and neither is a prefixed
        // "md5:" value.
        Assert.False(KeygenClient.IsSupportedChecksum(Convert.ToBase64String(SHA256.HashData(data))));
        Assert.False(KeygenClient.IsSupportedChecksum("md5:abc"));
    }

    static readonly Ed25519PrivateKeyParameters KeygenKey = new(new SecureRandom());
    /// <summary>
    /// Random ids and a fresh Ed25519 public key. MachineFile writes the same ids into its
    /// relationships, so the file agrees with this product.
    /// </summary>
    static readonly KeygenProduct Product = new(Guid.NewGuid().ToString(), Guid.NewGuid().ToString(), Guid.NewGuid().ToString(),
        Convert.ToHexString(KeygenKey.GeneratePublicKey().GetEncoded()), "torlenix:v1");
    static readonly DateTimeOffset Issued = new(2026, 3, 1, 0, 0, 0, TimeSpan.Zero);
    const string Fingerprint = "fp-1";

    /// <summary>A machine file as Keygen's check-out returns it, signed with the test product's key.</summary>
    static string MachineFile()
    {
        // Rel builds the { data: { id } } shape that each relationship uses.
        object Rel(string id) => new { data = new { id } };
        var content = JsonSerializer.SerializeToUtf8Bytes(new
        {
            meta = new { issued = Issued, expiry = Issued.AddDays(7) },
            data = new
            {
                type = "machines", id = "machine-1", attributes = new { fingerprint = Fingerprint },
                relationships = new { license = Rel("lic-1"), product = Rel(Product.ProductId), account = Rel(Product.AccountId) },
            },
            included = new[]
            {
                new
                {
                    // The licence runs 100 days from issue while the file lasts 7, so the two
                    // expiries can be told apart in the result.
                    type = "licenses", id = "lic-1", attributes = new { status = "ACTIVE", suspended = false, expiry = Issued.AddDays(100) },
                    relationships = new { product = Rel(Product.ProductId), policy = Rel(Product.PolicyId), account = Rel(Product.AccountId) },
                },
            },
        });
        // The signature covers "machine/" followed by this base64 text rather than the raw JSON,
        // so any change to enc breaks it.
        var enc = Convert.ToBase64String(content);
        var signer = new Org.BouncyCastle.Crypto.Signers.Ed25519Signer();
        signer.Init(true, KeygenKey);
        var message = Encoding.UTF8.GetBytes("machine/" + enc);
        signer.BlockUpdate(message, 0, message.Length);
        var outer = JsonSerializer.SerializeToUtf8Bytes(new { alg = "base64+ed25519", enc, sig = Convert.ToBase64String(signer.GenerateSignature()) });
        // The outer JSON is base64 encoded again and wrapped between BEGIN and END lines, as the
        // file appears on disk.
        return "-----BEGIN MACHINE FILE-----\n" + Convert.ToBase64String(outer) + "\n-----END MACHINE FILE-----\n";
    }

    [Fact]
    public void MachineCertificate_ReadForThisPc_RefusedForOtherPcOrWhenExpired()
    {
        var file = MachineFile();
        // One day after issue falls inside the file's 7-day life.
        var now = Issued.AddDays(1);
        // The certificate carries the licence and machine ids, the fingerprint, the issue time,
        // the file's own 7-day expiry and the licence's 100-day expiry.
        Assert.Equal(new KeygenCertificate("lic-1", "machine-1", Fingerprint, Issued, Issued.AddDays(7), Issued.AddDays(100)),
            KeygenCrypto.VerifyMachineCertificate(file, Product, Fingerprint, "lic-1", now));
        // A fingerprint other than the one signed into the file is refused with
        // CryptographicException.
        Assert.Throws<CryptographicException>(() => KeygenCrypto.VerifyMachineCertificate(file, Product, "fp-2", "lic-1", now));
        var later = Issued.AddDays(8);
        // Day 8 is one day past the file's expiry, so verification throws even though the licence
        // itself has 92 days left.
        Assert.Throws<CryptographicException>(() => KeygenCrypto.VerifyMachineCertificate(file, Product, Fingerprint, "lic-1", later));
        // An expired file still gives its dates, which CheckLocal reports.
        Assert.Equal(Issued.AddDays(100), KeygenCrypto.InspectMachineCertificate(file, Product, Fingerprint, "lic-1", later).LicenseExpiresAt);
    }

    [Fact]
    public async Task CheckLocalAndRefresh_WithoutStoredState_NoActivation_DeploymentProduct_ProductMissing()
    {
        // A fresh folder means the store file does not exist yet, so no activation is stored.
        var store = new KeygenStateStore(Path.Combine(TestProfile.NewFolder(), "keygen-activation.dpapi"));
        var manager = new KeygenLicenseManager(Product, store);
        Assert.Equal(KeygenAccessKind.NoActivation, manager.CheckLocal(DateTimeOffset.UtcNow).Kind);
        // RefreshAsync also reports NoActivation when nothing is stored.
        Assert.Equal(KeygenAccessKind.NoActivation, (await manager.RefreshAsync(default)).Kind);

        // KeygenDeployment.Product is the program's own product configuration; in this build it is
        // incomplete, and CheckLocal reports that with the message below.
        var missing = new KeygenLicenseManager(KeygenDeployment.Product, store).CheckLocal(DateTimeOffset.UtcNow);
        Assert.Equal(KeygenAccessKind.ProductMissing, missing.Kind);
        Assert.Equal("Configurazione pubblica Keygen incompleta o non valida.", missing.Message);
    }
}
