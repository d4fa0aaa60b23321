/*
 * Wraps the Keygen licensing API for one product: validating a license key, finding or registering
 * a machine, checking out a signed machine certificate, and finding, downloading and checking
 * update packages. Every API call except the update download goes through SendAsync, which
 * attaches the headers, sorts failures into KeygenFailureKind values, checks the response
 * signature through KeygenCrypto.VerifyHttpResponse and parses the JSON. The public methods then
 * check the type and the product, policy, license or account relationships of each returned object
 * against the configured KeygenProduct before using any of its values. The usual sequence is
 * ValidateAsync to get the license id, then FindMachineAsync or ActivateMachineAsync to get a
 * machine id, then CheckOutAsync.
 */
using System.IO;
using System.Net;
using System.Net.Http.Headers;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace ElriVio;

public sealed class KeygenClient : IDisposable
{
    private readonly KeygenProduct _product;
    private readonly HttpClient _http;
    /// <summary>
    /// True only when the constructor built the HttpClient itself, so Dispose never disposes a
    /// client the caller passed in.
    /// </summary>
    private readonly bool _ownsClient;
    /// <summary>
    /// Account-scoped base URL; each request path is appended to it, with the account id escaped
    /// once here.
    /// </summary>
    private readonly string _root;

    public KeygenClient(KeygenProduct product, HttpClient? http = null)
    {
        product.Validate(); _product = product;
        _root = $"https://api.keygen.sh/v1/accounts/{Uri.EscapeDataString(product.AccountId)}";
        // Redirects are turned off because DownloadUpdateAsync has to see the 303 response and its
        // signature itself, so a supplied client must not follow redirects either.
        _http = http ?? new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        _ownsClient = http is null;
    }

    public async Task<KeygenValidation> ValidateAsync(string licenseKey, string fingerprint, CancellationToken cancellationToken)
    {
        // A random value from 1 to int.MaxValue - 1 that the server echoes back in meta, tying the
        // signed response to this request.
        int nonce = RandomNumberGenerator.GetInt32(1, int.MaxValue);
        var request = new { meta = new { key = licenseKey, nonce, scope = new { product = _product.ProductId, policy = _product.PolicyId, fingerprint } } };
        // No license key is passed for the header, because validate-key carries the key in the
        // request body.
        using var document = await SendAsync(HttpMethod.Post, "/licenses/actions/validate-key", null, request, cancellationToken);
        JsonElement meta = document.RootElement.GetProperty("meta");
        if (meta.GetProperty("nonce").GetInt32() != nonce)
            throw new KeygenException("Nonce della risposta Keygen non corrispondente.", KeygenFailureKind.Security);
        bool valid = meta.GetProperty("valid").GetBoolean();
        string code = meta.GetProperty("code").GetString() ?? "";
        string detail = meta.TryGetProperty("detail", out JsonElement detailNode) ? detailNode.GetString() ?? "" : "";

        // These defaults stay when the response has no data object; a machineCount of -1 means the
        // server reported no count.
        string? licenseId = null; DateTimeOffset? expiry = null; int machineCount = -1; bool active = false;
        if (document.RootElement.TryGetProperty("data", out JsonElement data) && data.ValueKind == JsonValueKind.Object)
        {
            // The license has to belong to the configured account, product and policy; otherwise a
            // valid result for another product is rejected.
            if (data.GetProperty("type").GetString() != "licenses" ||
                KeygenCrypto.RelationshipId(data, "product") != _product.ProductId ||
                KeygenCrypto.RelationshipId(data, "policy") != _product.PolicyId ||
                KeygenCrypto.RelationshipId(data, "account") != _product.AccountId)
                throw new KeygenException("Licenza di prodotto o policy inattesi.", KeygenFailureKind.Security);
            licenseId = data.GetProperty("id").GetString();
            JsonElement attributes = data.GetProperty("attributes");
            if (attributes.GetProperty("expiry").ValueKind == JsonValueKind.String)
                expiry = attributes.GetProperty("expiry").GetDateTimeOffset();
            string? status = attributes.GetProperty("status").GetString();
            bool suspended = attributes.GetProperty("suspended").GetBoolean();
            // The license counts as active only if it is not suspended, its status is one of the
            // three listed values and it has a future expiry, so a license with a null expiry is
            // never active here.
            active = !suspended && status is "ACTIVE" or "INACTIVE" or "EXPIRING" &&
                     expiry is { } exp && exp > DateTimeOffset.UtcNow;
            // Example: the server returns valid=true and code VALID but the expiry was yesterday,
            // so active is false and valid becomes false, and the check below does not throw.
            if (!active) valid = false;  // force consistency with expiry/suspension/status
            JsonElement relationships = data.GetProperty("relationships");
            JsonElement machines = relationships.GetProperty("machines");
            if (machines.TryGetProperty("meta", out JsonElement countMeta) && countMeta.TryGetProperty("count", out JsonElement count))
                machineCount = count.GetInt32();
        }
        // A result still marked valid must carry a license id, a future expiry and the VALID code;
        // a response claiming validity without a data object fails here.
        if (valid && (licenseId is null || expiry is null || expiry <= DateTimeOffset.UtcNow || code != "VALID"))
            throw new KeygenException("Risposta di validazione Keygen incoerente.", KeygenFailureKind.Security);
        return new KeygenValidation(valid, code, licenseId, expiry, detail, machineCount, active);
    }

    public async Task<string?> FindMachineAsync(string licenseKey, string licenseId, string fingerprint, CancellationToken cancellationToken)
    {
        // Both values are escaped because they go into the query string.
        string path = "/machines?license=" + Uri.EscapeDataString(licenseId) + "&fingerprint=" + Uri.EscapeDataString(fingerprint);
        using var document = await SendAsync(HttpMethod.Get, path, licenseKey, null, cancellationToken);
        // The server-side filter is checked again on each item, and the first machine that matches
        // on fingerprint, license and product is returned; an empty list gives null.
        foreach (JsonElement machine in document.RootElement.GetProperty("data").EnumerateArray())
        {
            if (machine.GetProperty("type").GetString() == "machines" &&
                machine.GetProperty("attributes").GetProperty("fingerprint").GetString() == fingerprint &&
                KeygenCrypto.RelationshipId(machine, "license") == licenseId &&
                KeygenCrypto.RelationshipId(machine, "product") == _product.ProductId)
                return machine.GetProperty("id").GetString();
        }
        return null;
    }

    public async Task<string> ActivateMachineAsync(string licenseKey, string licenseId, string fingerprint, CancellationToken cancellationToken)
    {
        var request = new
        {
            data = new
            {
                type = "machines",
                attributes = new { fingerprint },
                relationships = new { license = new { data = new { type = "licenses", id = licenseId } } },
            },
        };
        // A Transport or Server failure may happen after the server has already created the
        // machine, so the catch below looks it up instead of failing at once.
        try
        {
            using var document = await SendAsync(HttpMethod.Post, "/machines", licenseKey, request, cancellationToken);
            JsonElement data = document.RootElement.GetProperty("data");
            if (data.GetProperty("type").GetString() != "machines" ||
                data.GetProperty("attributes").GetProperty("fingerprint").GetString() != fingerprint ||
                KeygenCrypto.RelationshipId(data, "license") != licenseId)
                throw new KeygenException("Macchina Keygen creata con dati inattesi.", KeygenFailureKind.Security);
            // The id is read only after the type, fingerprint and license link have been checked.
            return data.GetProperty("id").GetString() ?? throw new KeygenException("ID macchina Keygen mancante.", KeygenFailureKind.Security);
        }
        catch (KeygenException ex) when (ex.Kind is KeygenFailureKind.Transport or KeygenFailureKind.Server)
        {
            // Configuration and Security failures skip this path. If this lookup throws, its
            // exception replaces the original one.
            string? recovered = await FindMachineAsync(licenseKey, licenseId, fingerprint, cancellationToken);
            if (recovered is not null) return recovered;
            // Rethrows the original activation failure with its stack trace when no matching
            // machine turns up.
            ExceptionDispatchInfo.Capture(ex).Throw();
            throw;
        }
    }

    public async Task<(string CertificateLicense, KeygenCertificate Certificate)> CheckOutAsync(string licenseKey, string licenseId, string machineId, string fingerprint, CancellationToken cancellationToken)
    {
        // The ttl of 604800 seconds asks for a certificate valid for seven days; the included
        // license and the base64+ed25519 algorithm are what KeygenCrypto.VerifyMachineCertificate
        // checks.
        string path = "/machines/" + Uri.EscapeDataString(machineId) + "/actions/check-out?ttl=604800&include=license&algorithm=base64%2Bed25519";
        using var document = await SendAsync(HttpMethod.Post, path, licenseKey, null, cancellationToken);
        JsonElement data = document.RootElement.GetProperty("data");
        if (data.GetProperty("type").GetString() != "machine-files")
            throw new KeygenException("Certificato Keygen mancante.", KeygenFailureKind.Security);
        string certificate = data.GetProperty("attributes").GetProperty("certificate").GetString() ?? "";
        KeygenCertificate verified;
        try
        {
            // Parsing and signature errors from the certificate check are caught below and
            // reported as a single Security failure, with the cause as the inner exception.
            verified = KeygenCrypto.VerifyMachineCertificate(certificate, _product, fingerprint, licenseId, DateTimeOffset.UtcNow);
        }
        catch (Exception exception) when (exception is CryptographicException or JsonException or FormatException or InvalidOperationException or KeyNotFoundException)
        {
            throw new KeygenException("Certificato Keygen non autentico o incompleto.", KeygenFailureKind.Security, exception);
        }
        // A certificate signed for a different machine of the same license is rejected here.
        if (verified.MachineId != machineId)
            throw new KeygenException("Certificato Keygen di macchina diversa.", KeygenFailureKind.Security);
        return (certificate, verified);
    }

    public async Task<KeygenUpdate?> FindUpdateAsync(string licenseKey, Version installedVersion, CancellationToken cancellationToken)
    {
        // Only the first 100 releases are fetched; the filters in the query are checked again on
        // each item below.
        string path = "/releases?product=" + Uri.EscapeDataString(_product.ProductId) + "&channel=stable&status=PUBLISHED&limit=100";
        using var document = await SendAsync(HttpMethod.Get, path, licenseKey, null, cancellationToken);
        // Versions that Version.TryParse cannot read, such as "1.2.0-beta", are dropped. The rest
        // that are newer than the installed version are ordered newest first.
        var releases = document.RootElement.GetProperty("data").EnumerateArray()
            .Where(r => r.GetProperty("type").GetString() == "releases" && KeygenCrypto.RelationshipId(r, "product") == _product.ProductId)
            .Select(r => new { Raw = r, Attributes = r.GetProperty("attributes") })
            .Where(r => r.Attributes.GetProperty("channel").GetString() == "stable" && r.Attributes.GetProperty("status").GetString() == "PUBLISHED")
            .Select(r => new { r.Raw, r.Attributes, Version = Version.TryParse(r.Attributes.GetProperty("version").GetString(), out Version? parsed) ? parsed : null })
            .Where(r => r.Version is not null && r.Version > installedVersion)
            .OrderByDescending(r => r.Version);
        // Releases are tried from newest to oldest; a release with no win-x64 zip artifact falls
        // through to the next older one.
        foreach (var release in releases)
        {
            string releaseId = release.Raw.GetProperty("id").GetString() ?? "";
            using var artifactsDocument = await SendAsync(HttpMethod.Get, "/releases/" + Uri.EscapeDataString(releaseId) + "/artifacts?limit=100", licenseKey, null, cancellationToken);
            foreach (JsonElement artifact in artifactsDocument.RootElement.GetProperty("data").EnumerateArray())
            {
                if (artifact.GetProperty("type").GetString() != "artifacts") continue;
                JsonElement attributes = artifact.GetProperty("attributes");
                string filename = attributes.GetProperty("filename").GetString() ?? "";
                if (!filename.Contains("win-x64", StringComparison.OrdinalIgnoreCase) || !filename.EndsWith(".zip", StringComparison.OrdinalIgnoreCase)) continue;
                string checksum = attributes.GetProperty("checksum").GetString() ?? "";
                // An unsupported checksum fails the whole search instead of moving on to an older
                // release.
                if (!IsSupportedChecksum(checksum)) throw new KeygenException("Aggiornamento senza checksum SHA-256 o SHA-512 verificabile.", KeygenFailureKind.Security);
                long size = attributes.GetProperty("filesize").GetInt64();
                // The size must be positive and no larger than 1,500,000,000 bytes;
                // DownloadUpdateAsync later compares the written file to it.
                if (size <= 0 || size > 1_500_000_000L) throw new KeygenException("Dimensione aggiornamento non valida.", KeygenFailureKind.Security);
                string artifactId = artifact.GetProperty("id").GetString() ?? "";
                string notes = release.Attributes.TryGetProperty("description", out var d) ? d.GetString() ?? "" : "";
                return new KeygenUpdate(releaseId, release.Version!, notes, artifactId, filename, checksum, size);
            }
        }
        return null;
    }

    /// <summary>
    /// Two steps: a signed API request that must answer with a 303 redirect, then a plain GET of
    /// the redirect target. The file is kept only if its size and checksum match the manifest.
    /// </summary>
    public async Task<string> DownloadUpdateAsync(string licenseKey, KeygenUpdate update, string destinationFolder, CancellationToken cancellationToken)
    {
        string path = "/releases/" + Uri.EscapeDataString(update.ReleaseId) + "/artifacts/" + Uri.EscapeDataString(update.ArtifactId);
        using var request = new HttpRequestMessage(HttpMethod.Get, _root + path);
        request.Headers.Authorization = new AuthenticationHeaderValue("License", licenseKey);
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/vnd.api+json"));
        request.Headers.TryAddWithoutValidation("Keygen-Accept-Signature", "algorithm=\"ed25519\"");
        using var redirect = await _http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
        // The redirect body is read in full so the signature check can cover the exact bytes.
        byte[] redirectBytes = await redirect.Content.ReadAsByteArrayAsync(cancellationToken);
        try { KeygenCrypto.VerifyHttpResponse(request, redirect, redirectBytes, _product, DateTimeOffset.UtcNow); }
        catch (Exception exception) when (exception is CryptographicException or InvalidOperationException or KeyNotFoundException or FormatException)
        { throw new KeygenException("Download Keygen non autenticato.", KeygenFailureKind.Security, exception); }
        // Only a 303 with an absolute HTTPS Location is followed; any other status, including a
        // direct 200, is rejected.
        if (redirect.StatusCode != HttpStatusCode.RedirectMethod || redirect.Headers.Location is not { } location || location.Scheme != Uri.UriSchemeHttps || !location.IsAbsoluteUri)
            throw new KeygenException("Redirect dell'aggiornamento inatteso.", KeygenFailureKind.Security);
        // The second request carries no License header, so the key is sent only to the API host.
        // This response is not signature-checked; the size and checksum checks below cover it.
        using var downloadRequest = new HttpRequestMessage(HttpMethod.Get, location);
        using var downloaded = await _http.SendAsync(downloadRequest, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
        // A further redirect from the storage host counts as a failed download.
        if (!downloaded.IsSuccessStatusCode || downloaded.Headers.Location is not null)
            throw new KeygenException("Download dell'aggiornamento non riuscito.", KeygenFailureKind.Transport);
        Directory.CreateDirectory(destinationFolder);
        // The name depends only on the version, so downloading the same version again replaces the
        // earlier file.
        string file = Path.Combine(destinationFolder, $"bradetor-update-{update.Version}.zip");
        string temp = file + ".tmp";
        try
        {
            // The inner block closes the output stream before the file length is read.
            await using (var output = File.Create(temp)) { await using var input = await downloaded.Content.ReadAsStreamAsync(cancellationToken); await input.CopyToAsync(output, cancellationToken); }
            if (new FileInfo(temp).Length != update.FileSize) throw new KeygenException("Dimensione dell'aggiornamento diversa dal manifesto.", KeygenFailureKind.Security);
            if (!await FileChecksumMatchesAsync(update.Checksum, temp, cancellationToken)) throw new KeygenException("Checksum dell'aggiornamento non valido.", KeygenFailureKind.Security);
            // The final name appears only after both checks pass.
            File.Move(temp, file, overwrite: true);
            return file;
        }
        finally { if (File.Exists(temp)) File.Delete(temp); }
    }
    /// <summary>
    /// Accepts a 64-character hex SHA-256 or an unpadded base64 string that decodes to 64 bytes
    /// (SHA-512). A base64 value decoding to 32 bytes is not accepted here.
    /// </summary>
    public static bool IsSupportedChecksum(string checksum)
    {
        if (Regex.IsMatch(checksum, "\\A[0-9a-fA-F]{64}\\z")) return true;              // SHA-256 hex
        byte[]? bytes = DecodeBase64NoPadding(checksum);
        return bytes is { Length: 64 };                                                // dual-encoded SHA-512
    }
    public static bool ChecksumMatches(string checksum, ReadOnlySpan<byte> bytes)
    {
        // A 64-character hex string is read as hex first, even though it would also decode as
        // base64. Any other decoded length uses SHA-512, and a length mismatch makes
        // FixedTimeEquals return false.
        byte[]? expected = checksum.Length == 64 && Regex.IsMatch(checksum, "\\A[0-9a-fA-F]{64}\\z") ? Convert.FromHexString(checksum) : DecodeBase64NoPadding(checksum);
        if (expected is null) return false;
        byte[] actual = expected.Length == 32 ? SHA256.HashData(bytes) : SHA512.HashData(bytes);
        return CryptographicOperations.FixedTimeEquals(expected, actual);
    }
    public static async Task<bool> FileChecksumMatchesAsync(string checksum, string path, CancellationToken cancellationToken)
    {
        byte[]? expected = checksum.Length == 64 && Regex.IsMatch(checksum, "\\A[0-9a-fA-F]{64}\\z") ? Convert.FromHexString(checksum) : DecodeBase64NoPadding(checksum);
        // Unlike ChecksumMatches, decoded lengths other than 32 or 64 are refused before the file
        // is opened.
        if (expected is not { Length: 32 or 64 }) return false;
        await using FileStream stream = File.OpenRead(path);
        // The file is streamed into the hash, so a large update is never loaded into memory at
        // once.
        byte[] actual = expected.Length == 32 ? await SHA256.HashDataAsync(stream, cancellationToken) : await SHA512.HashDataAsync(stream, cancellationToken);
        return CryptographicOperations.FixedTimeEquals(expected, actual);
    }
    private static byte[]? DecodeBase64NoPadding(string text)
    {
        // Pads to a multiple of four. Example: 86 characters give ((86 + 3) / 4) * 4 = 88, so two
        // '=' are added and 64 bytes are decoded. A 1-character input becomes "x===", which throws
        // and returns null.
        try { return Convert.FromBase64String(text.PadRight(((text.Length + 3) / 4) * 4, '=')); }
        catch (FormatException) { return null; }
    }

    /// <summary>
    /// Fixed order: transport errors, unsigned error statuses, signature check, signed error
    /// statuses, then JSON parsing. Each stage maps to one KeygenFailureKind.
    /// </summary>
    private async Task<JsonDocument> SendAsync(HttpMethod method, string path, string? licenseKey, object? body, CancellationToken cancellationToken)
    {
        using var request = new HttpRequestMessage(method, _root + path);
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/vnd.api+json"));
        // Asks the server to sign its response with ed25519 so VerifyHttpResponse can check it.
        request.Headers.TryAddWithoutValidation("Keygen-Accept-Signature", "algorithm=\"ed25519\"");
        if (licenseKey is not null) request.Headers.Authorization = new AuthenticationHeaderValue("License", licenseKey);
        if (body is not null)
            request.Content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/vnd.api+json");
        HttpResponseMessage response;
        // Reading headers first lets the body read below fail on its own as a Transport error.
        try { response = await _http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken); }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException) { throw new KeygenException("Servizio Keygen non raggiungibile.", KeygenFailureKind.Transport, ex); }
        using (response)
        {
            byte[] bytes;
            try { bytes = await response.Content.ReadAsByteArrayAsync(cancellationToken); }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException) { throw new KeygenException("Risposta Keygen interrotta.", KeygenFailureKind.Transport, ex); }
            // A gateway or CDN 5xx carries no Keygen-Signature header. It is reported as Server
            // before the missing-signature Configuration check below, so ActivateMachineAsync
            // recovers through FindMachineAsync instead of failing.
            if (!response.Headers.Contains("Keygen-Signature") && (int)response.StatusCode >= 500)
                throw new KeygenException($"Keygen HTTP {(int)response.StatusCode}.", KeygenFailureKind.Server);
            // An unsigned 4xx response is taken as a configuration or permission problem rather
            // than as tampering.
            if (!response.Headers.Contains("Keygen-Signature") && !response.IsSuccessStatusCode)
                throw new KeygenException($"Keygen HTTP {(int)response.StatusCode}: verifica configurazione e permessi.", KeygenFailureKind.Configuration);
            // The signature is checked before the status is used, so a signed error response is
            // classified only after it is authenticated.
            try { KeygenCrypto.VerifyHttpResponse(request, response, bytes, _product, DateTimeOffset.UtcNow); }
            catch (Exception ex) when (ex is CryptographicException or InvalidOperationException or KeyNotFoundException or FormatException)
            { throw new KeygenException("Firma della risposta Keygen non verificabile.", KeygenFailureKind.Security, ex); }
            if (!response.IsSuccessStatusCode)
            {
                // 401, 403, 404 and 429 map to Configuration, signed 5xx responses to Server, and
                // every other non-success status also to Configuration.
                KeygenFailureKind kind = response.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden or HttpStatusCode.NotFound or HttpStatusCode.TooManyRequests
                    ? KeygenFailureKind.Configuration
                    : (int)response.StatusCode >= 500
                        ? KeygenFailureKind.Server
                        : KeygenFailureKind.Configuration;
                throw new KeygenException($"Keygen HTTP {(int)response.StatusCode}.", kind);
            }
            // The parsed bytes are the same ones whose signature was checked.
            try { return JsonDocument.Parse(bytes); }
            catch (JsonException ex) { throw new KeygenException("JSON Keygen non valido.", KeygenFailureKind.Security, ex); }
        }
    }

    /// <summary>
    /// Disposes the HttpClient only when this instance created it.
    /// </summary>
    public void Dispose() { if (_ownsClient) _http.Dispose(); }
}
