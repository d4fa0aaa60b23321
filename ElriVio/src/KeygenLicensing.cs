/*
 * Verifies license data issued by the Keygen API. KeygenProduct holds the public product
 * configuration, KeygenCrypto checks Ed25519 signatures on HTTP responses and on armored machine
 * files, and KeygenIdentity derives the machine fingerprint that those files are bound to. A
 * caller computes the fingerprint, then passes it with the expected license id to
 * VerifyMachineCertificate or InspectMachineCertificate, which return a KeygenCertificate once the
 * signature, time window and ownership all check out. Each verification path calls
 * KeygenProduct.Validate first, so a malformed configuration fails with InvalidOperationException
 * before any cryptographic work.
 */
using System.Globalization;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace ElriVio;

/// <summary>
/// IsConfigured only checks that the four identifiers are present, while Validate also checks their
/// format; FingerprintDomain is checked by neither.
/// </summary>
public sealed record KeygenProduct(
    string AccountId,
    string ProductId,
    string PolicyId,
    string PublicKeyHex,
    string FingerprintDomain
)
{
    public bool IsConfigured =>
        !string.IsNullOrWhiteSpace(AccountId)
        && !string.IsNullOrWhiteSpace(ProductId)
        && !string.IsNullOrWhiteSpace(PolicyId)
        && !string.IsNullOrWhiteSpace(PublicKeyHex);

    public void Validate()
    {
        // The public key must be exactly 64 hex characters, which is the 32-byte length
        // VerifyEd25519 requires. The \A and \z anchors reject any surrounding text, including a
        // trailing newline.
        if (
            !IsConfigured
            || !Guid.TryParse(AccountId, out _)
            || !Guid.TryParse(ProductId, out _)
            || !Guid.TryParse(PolicyId, out _)
            || !Regex.IsMatch(PublicKeyHex, "\\A[0-9a-fA-F]{64}\\z")
        )
            throw new InvalidOperationException("Configurazione pubblica Keygen incompleta o non valida.");
    }
}

/// <summary>
/// ExpiresAt is the effective expiry: the earliest of the certificate expiry, issue time plus 7
/// days, and the license expiry. LicenseExpiresAt is the license's own expiry.
/// </summary>
public sealed record KeygenCertificate(
    string LicenseId,
    string MachineId,
    string Fingerprint,
    DateTimeOffset IssuedAt,
    DateTimeOffset ExpiresAt,
    DateTimeOffset LicenseExpiresAt
);

public static class KeygenCrypto
{
    /// <summary>
    /// Captures only the name="value" pairs for these four names and ignores any other parameters.
    /// If a name repeats, ToDictionary throws ArgumentException.
    /// </summary>
    private static readonly Regex HeaderPart = new(
        "(?<name>keyid|algorithm|signature|headers)=\"(?<value>[^\"]+)\"",
        RegexOptions.CultureInvariant | RegexOptions.Compiled
    );

    public static bool VerifyEd25519(string publicKeyHex, ReadOnlySpan<byte> data, ReadOnlySpan<byte> signature)
    {
        // Bad input returns false instead of throwing: a signature that is not 64 bytes, a key
        // that is not valid hex, or a key that is not 32 bytes.
        if (signature.Length != 64)
            return false;
        byte[] key;
        try
        {
            key = Convert.FromHexString(publicKeyHex);
        }
        catch (FormatException)
        {
            return false;
        }
        if (key.Length != 32)
            return false;
        var verifier = new Org.BouncyCastle.Crypto.Signers.Ed25519Signer();
        verifier.Init(false, new Org.BouncyCastle.Crypto.Parameters.Ed25519PublicKeyParameters(key, 0));
        // BouncyCastle's signer takes arrays, so the spans are copied before hashing.
        byte[] dataArray = data.ToArray();
        verifier.BlockUpdate(dataArray, 0, dataArray.Length);
        return verifier.VerifySignature(signature.ToArray());
    }

    public static void VerifyHttpResponse(
        HttpRequestMessage request,
        HttpResponseMessage response,
        ReadOnlySpan<byte> body,
        KeygenProduct product,
        DateTimeOffset now
    )
    {
        product.Validate();
        // All three headers are required because each one feeds the signing string or the
        // freshness and digest checks.
        if (
            !response.Headers.TryGetValues("Keygen-Signature", out var signatureValues)
            || !response.Headers.TryGetValues("Digest", out var digestValues)
            || !response.Headers.TryGetValues("Date", out var dateValues)
        )
            throw new CryptographicException("Firma HTTP Keygen assente.");
        // Multiple header values are joined so the regex scans them as a single parameter list.
        string signatureHeader = string.Join(",", signatureValues);
        var fields = HeaderPart.Matches(signatureHeader).ToDictionary(x => x.Groups["name"].Value, x => x.Groups["value"].Value, StringComparer.Ordinal);
        // A count of exactly 4 means every expected name is present, so the dictionary lookups
        // below cannot miss. The headers list must match the order used to build the signing
        // string.
        if (
            fields.Count != 4
            || fields["keyid"] != product.AccountId
            || fields["algorithm"] != "ed25519"
            || fields["headers"] != "(request-target) host date digest"
        )
            throw new CryptographicException("Formato della firma HTTP Keygen inatteso.");
        string dateText = dateValues.Single();
        // The Date header must fall within 5 minutes either side of now, so a response dated 6
        // minutes earlier is rejected. AssumeUniversal applies when the header carries no offset.
        if (
            !DateTimeOffset.TryParse(dateText, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var date)
            || Math.Abs((now - date).TotalMinutes) > 5
        )
            throw new CryptographicException("La risposta Keygen non è recente.");
        // The digest is recomputed over the received body and compared as exact text with its
        // "sha-256=" prefix. Single() throws if the Digest header holds more than one value.
        string digest = "sha-256=" + Convert.ToBase64String(SHA256.HashData(body));
        if (digestValues.Single() != digest)
            throw new CryptographicException("Digest della risposta Keygen errato.");
        Uri uri =
            request.RequestUri
            ?? throw new CryptographicException("URI della richiesta assente.");
        if (uri.Scheme != Uri.UriSchemeHttps || uri.Host != "api.keygen.sh")
            throw new CryptographicException("Host Keygen inatteso.");
        string target = uri.PathAndQuery;
        // The lines are joined by \n with no trailing newline, and the method is lowercased, so a
        // GET starts with "(request-target): get ". The raw Date text is used because the
        // signature covers the exact bytes, and Authority includes a port only when it is
        // non-default.
        string signingString =
            $"(request-target): {request.Method.Method.ToLowerInvariant()} {target}\n" +
            $"host: {uri.Authority}\ndate: {dateText}\ndigest: {digest}";
        byte[] signature;
        try
        {
            signature = Convert.FromBase64String(fields["signature"]);
        }
        catch (FormatException ex)
        {
            throw new CryptographicException("Firma HTTP Keygen malformata.", ex);
        }
        if (!VerifyEd25519(product.PublicKeyHex, Encoding.UTF8.GetBytes(signingString), signature))
            throw new CryptographicException("Firma HTTP Keygen non valida.");
    }

    /// <summary>
    /// Rejects a certificate whose effective expiry has passed.
    /// </summary>
    public static KeygenCertificate VerifyMachineCertificate(
        string armored,
        KeygenProduct product,
        string expectedFingerprint,
        string expectedLicenseId,
        DateTimeOffset now
    ) =>
        ParseMachineCertificate(
            armored,
            product,
            expectedFingerprint,
            expectedLicenseId,
            now,
            requireCurrent: true
        );

    /// <summary>
    /// Applies the same signature, binding and period-shape checks, but still returns the data when
    /// the certificate or license has expired.
    /// </summary>
    public static KeygenCertificate InspectMachineCertificate(
        string armored,
        KeygenProduct product,
        string expectedFingerprint,
        string expectedLicenseId,
        DateTimeOffset now
    ) =>
        ParseMachineCertificate(
            armored,
            product,
            expectedFingerprint,
            expectedLicenseId,
            now,
            requireCurrent: false
        );

    private static KeygenCertificate ParseMachineCertificate(
        string armored,
        KeygenProduct product,
        string expectedFingerprint,
        string expectedLicenseId,
        DateTimeOffset now,
        bool requireCurrent
    )
    {
        product.Validate();
        // Strips the armor markers and all whitespace, leaving the Base64 text of a JSON envelope
        // with alg, enc and sig fields.
        string compact = string.Concat(
            armored.Trim().Replace("-----BEGIN MACHINE FILE-----", "", StringComparison.Ordinal).Replace("-----END MACHINE FILE-----", "", StringComparison.Ordinal).Where(c => !char.IsWhiteSpace(c))
        );
        byte[] envelopeBytes = Convert.FromBase64String(compact);
        using var envelope = JsonDocument.Parse(envelopeBytes);
        var outer = envelope.RootElement;
        if (outer.GetProperty("alg").GetString() != "base64+ed25519")
            throw new CryptographicException("Algoritmo del certificato Keygen inatteso.");
        string encoded = outer.GetProperty("enc").GetString() ?? "";
        byte[] signature = Convert.FromBase64String(outer.GetProperty("sig").GetString() ?? "");
        // The signature covers "machine/" plus the still-encoded payload text, so the payload is
        // authenticated before it is decoded and parsed.
        if (!VerifyEd25519(product.PublicKeyHex, Encoding.UTF8.GetBytes("machine/" + encoded), signature))
            throw new CryptographicException("Firma del certificato Keygen non valida.");
        using var content = JsonDocument.Parse(Convert.FromBase64String(encoded));
        var root = content.RootElement;
        var metaElement = root.GetProperty("meta");
        var issuedElement = metaElement.GetProperty("issued");
        DateTimeOffset issued = issuedElement.GetDateTimeOffset();
        var expiryElement = metaElement.GetProperty("expiry");
        DateTimeOffset expiry = expiryElement.GetDateTimeOffset();
        // Checks the issue time and lifetime. The certificate may be issued at most 5 minutes in
        // the future and must last no more than 7 days plus 5 minutes. For example, expiry at
        // issue time plus 7 days and 10 minutes fails.
        if (issued > now.AddMinutes(5) || expiry <= issued || expiry > issued.AddDays(7).AddMinutes(5) || (requireCurrent && expiry <= now))
            throw new CryptographicException("Certificato Keygen scaduto o con periodo non valido.");
        var data = root.GetProperty("data");
        var dataType = data.GetProperty("type");
        // RelationshipId throws KeyNotFoundException when a relationship path is missing, so
        // absent links fail with an exception rather than a mismatch.
        if (
            dataType.GetString() != "machines"
            || data.GetProperty("attributes").GetProperty("fingerprint").GetString() != expectedFingerprint
            || RelationshipId(data, "license") != expectedLicenseId
            || RelationshipId(data, "product") != product.ProductId
            || RelationshipId(data, "account") != product.AccountId
        )
            throw new CryptographicException("Il certificato Keygen appartiene a un altro PC o prodotto.");
        // SingleOrDefault throws if two included licenses share the id. When none match, it yields
        // a default element whose ValueKind is Undefined, which the next check catches.
        JsonElement license = root.GetProperty("included").EnumerateArray()
            .SingleOrDefault(x =>
                x.GetProperty("type").GetString() == "licenses"
                && x.GetProperty("id").GetString() == expectedLicenseId
            );
        if (
            license.ValueKind == JsonValueKind.Undefined
            || RelationshipId(license, "product") != product.ProductId
            || RelationshipId(license, "policy") != product.PolicyId
            || RelationshipId(license, "account") != product.AccountId
        )
            throw new CryptographicException("Licenza non inclusa o di prodotto diverso.");
        var licenseAttributes = license.GetProperty("attributes");
        var status = licenseAttributes.GetProperty("status");
        string statusText = status.GetString() ?? "";
        var suspended = licenseAttributes.GetProperty("suspended");
        // A JSON null license expiry is rejected here, so every accepted license carries a
        // concrete expiry date.
        if (
            suspended.GetBoolean()
            || statusText is not ("ACTIVE" or "INACTIVE" or "EXPIRING")
            || licenseAttributes.GetProperty("expiry").ValueKind != JsonValueKind.String
        )
            throw new CryptographicException("Licenza Keygen sospesa o senza scadenza annuale.");
        var licenseExpiryElement = licenseAttributes.GetProperty("expiry");
        DateTimeOffset licenseExpiry = licenseExpiryElement.GetDateTimeOffset();
        // With issue time T, certificate expiry T+7d+3min and license expiry T+2d, the effective
        // expiry is T+2d. If the license expiry were later, T+7d would cap it and drop the
        // 5-minute tolerance.
        DateTimeOffset effectiveExpiry = new[] { expiry, issued.AddDays(7), licenseExpiry }.Min();
        // Checked again because the license or the 7-day cap can end before the certificate expiry
        // tested above.
        if (requireCurrent && effectiveExpiry <= now)
            throw new CryptographicException("Licenza Keygen scaduta.");
        var idElement = data.GetProperty("id");
        return new(
            expectedLicenseId,
            idElement.GetString() ?? "",
            expectedFingerprint,
            issued,
            effectiveExpiry,
            licenseExpiry
        );
    }

    /// <summary>
    /// Follows relationships.name.data.id and throws if any level is absent. A JSON null id comes
    /// back as null despite the null-forgiving operator, and null never equals the expected ids.
    /// </summary>
    internal static string RelationshipId(JsonElement element, string name) =>
        element.GetProperty("relationships").GetProperty(name).GetProperty("data").GetProperty("id").GetString()!;
}

public static class KeygenIdentity
{
    public static string CurrentFingerprint(string productDomain) =>
        FingerprintFromMachineGuid(productDomain, MachineGuid());

    /// <summary>
    /// Also the source of the offline PC code, so both identities follow the same registry value.
    /// </summary>
    internal static string MachineGuid()
    {
        // The explicit 64-bit view makes 32-bit and 64-bit processes read the same MachineGuid.
        using var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
        using var key = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
        if (key?.GetValue("MachineGuid") is not string guid || string.IsNullOrWhiteSpace(guid))
            throw new InvalidOperationException("MachineGuid non leggibile dal registro Windows a 64 bit.");
        return guid;
    }

    public static string FingerprintFromMachineGuid(string productDomain, string machineGuid)
    {
        // The domain may contain only lowercase ASCII letters, digits, '-', ':' and '|'.
        if (string.IsNullOrWhiteSpace(productDomain) || productDomain.Any(c => !(char.IsAsciiLetterLower(c) || c is '-' or ':' or '|' or >= '0' and <= '9')))
            throw new ArgumentException("Dominio prodotto non valido.", nameof(productDomain));
        if (!Guid.TryParse(machineGuid.Trim(), out Guid parsed))
            throw new ArgumentException("MachineGuid non valido.", nameof(machineGuid));
        // Reformatting the GUID as lowercase "D" gives braced or uppercase registry values the
        // same fingerprint.
        string normalized = parsed.ToString("D").ToLowerInvariant();
        byte[] bytes = SHA256.HashData(Encoding.UTF8.GetBytes(productDomain + "|" + normalized));
        // Produces 64 lowercase hex characters from SHA-256 over the domain, "|", and the
        // normalized GUID.
        return Convert.ToHexStringLower(bytes);
    }
}
