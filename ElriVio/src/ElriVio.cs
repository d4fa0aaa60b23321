/*
 * Keeps a licence activation for this PC and decides whether the program may run. KeygenStateStore
 * saves the activation record as JSON encrypted with Windows DPAPI for the current user.
 * KeygenLicenseManager reads and rewrites that record. ActivateAsync validates a key with the
 * licensing server, activates or finds this machine, checks out a machine certificate and writes
 * the first record. RefreshAsync later repeats validation and checkout and records any denial.
 * CheckLocal answers offline from the stored certificate alone, and each path reports a
 * KeygenAccess whose Kind says whether access is granted.
 */
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Win32;

namespace ElriVio;

/// <summary>
/// Denied and DenialCode are set together when RefreshAsync gets a refused validation, and cleared
/// together after a successful checkout; while Denied is true, CheckLocal reports the denial
/// without looking at Certificate.
/// </summary>
public sealed record KeygenActivationState(
    string LicenseKey,
    string LicenseId,
    string MachineId,
    string Certificate,
    DateTimeOffset LastOnlineVerification,
    DateTimeOffset LastSeenAt,
    bool Denied,
    string? DenialCode,
    string? ConfigurationFault = null
);

/// <summary>
/// Owns one encrypted state file at PathName. Read returns null only when the file is absent; a
/// file that cannot be decrypted or parsed throws.
/// </summary>
public sealed class KeygenStateStore
{
    /// <summary>
    /// Extra DPAPI input that must be identical for Protect and Unprotect, so changing these bytes
    /// makes every existing state file unreadable.
    /// </summary>
    private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("BradeTor-Keygen-State-v1");
    public KeygenStateStore(string path) => PathName = path;
    public string PathName { get; }

    public KeygenActivationState? Read()
    {
        if (!File.Exists(PathName)) return null;
        var protectedBytes = File.ReadAllBytes(PathName);
        // CurrentUser scope means a file written under another Windows account, or a damaged file,
        // fails here with CryptographicException, which CheckLocal turns into a Fault result.
        var plain = ProtectedData.Unprotect(protectedBytes, Entropy, DataProtectionScope.CurrentUser);
        // A file holding the JSON literal null deserializes to null and is rejected as empty. The
        // finally block wipes the decrypted bytes once the record has been built from them.
        try { return JsonSerializer.Deserialize<KeygenActivationState>(plain) ?? throw new InvalidDataException("Stato Keygen vuoto."); }
        finally { CryptographicOperations.ZeroMemory(plain); }
    }

    public void Write(KeygenActivationState state)
    {
        var plain = JsonSerializer.SerializeToUtf8Bytes(state);
        byte[] encrypted;
        // The plaintext is wiped whether or not Protect succeeds, before anything touches the
        // disk.
        try { encrypted = ProtectedData.Protect(plain, Entropy, DataProtectionScope.CurrentUser); }
        finally { CryptographicOperations.ZeroMemory(plain); }
        Directory.CreateDirectory(Path.GetDirectoryName(PathName) ?? throw new InvalidOperationException("Percorso non valido."));
        // A unique temporary name per write keeps two concurrent writers from sharing one temp
        // file.
        var temp = PathName + "." + Guid.NewGuid().ToString("N") + ".tmp";
        // Writing the temp file first and then moving it over the target means an interrupted
        // write leaves the previous state file whole. If the move never happens, the finally block
        // removes the leftover temp file.
        try { File.WriteAllBytes(temp, encrypted); File.Move(temp, PathName, true); }
        finally { if (File.Exists(temp)) File.Delete(temp); }
    }
}

public sealed record KeygenAccess(
    KeygenAccessKind Kind,
    string Message,
    DateTimeOffset? ExpiresAt = null,
    DateTimeOffset? LicenseExpiresAt = null,
    bool AnnualLicenseExpired = false
)
{
    /// <summary>
    /// Only Online and Offline grant access; every other kind, such as Denied, NetworkError or
    /// Fault, does not.
    /// </summary>
    public bool IsValid => Kind is KeygenAccessKind.Online or KeygenAccessKind.Offline;
}

public sealed class KeygenLicenseManager
{
    public const string ExpiredLicenseMessage = "La tua licenza è scaduta: contatta BradeTor per il rinnovo";

    private readonly KeygenProduct _product;
    private readonly KeygenStateStore _store;
    /// <summary>
    /// Builds a client for each online operation; RefreshAsync and ActivateAsync dispose the client
    /// they create when they return.
    /// </summary>
    private readonly Func<KeygenProduct, KeygenClient> _clientFactory;

    public KeygenLicenseManager(
        KeygenProduct product,
        KeygenStateStore store,
        Func<KeygenProduct, KeygenClient>? clientFactory = null)
    {
        _product = product;
        _store = store;
        _clientFactory = clientFactory ?? (configured => new KeygenClient(configured));
    }

    /// <summary>
    /// True for the code EXPIRED in any letter case, or for any code whose expiry has already
    /// passed. For example, code VALID with an expiry of yesterday gives true. The &amp;&amp; is
    /// evaluated before the ||.
    /// </summary>
    private static bool IsAnnualExpiry(string code, DateTimeOffset? expiry = null) =>
        string.Equals(code, "EXPIRED", StringComparison.OrdinalIgnoreCase)
        || expiry.HasValue && expiry.Value <= DateTimeOffset.UtcNow;

    public KeygenCertificate? LastSignedCertificate(DateTimeOffset now)
    {
        var state = _store.Read();
        if (state is null)
            return null;

        var fingerprint = KeygenIdentity.CurrentFingerprint(_product.FingerprintDomain);
        var inspected = KeygenCrypto.InspectMachineCertificate(
            state.Certificate,
            _product,
            fingerprint,
            state.LicenseId,
            now);
        // The certificate is handed back only when its machine matches the stored MachineId;
        // otherwise null, as when no state exists.
        return inspected.MachineId == state.MachineId ? inspected : null;
    }

    /// <summary>
    /// Offline status from the stored state; runs on every start and every minute, so a bad state
    /// file becomes a Fault result instead of an exception.
    /// </summary>
    public KeygenAccess CheckLocal(DateTimeOffset now)
    {
        // A misconfigured product is reported as ProductMissing before the state file is even
        // read.
        try { _product.Validate(); }
        catch (InvalidOperationException error) { return new KeygenAccess(KeygenAccessKind.ProductMissing, error.Message); }

        try
        {
            var state = _store.Read();
            if (state is null)
                return new KeygenAccess(KeygenAccessKind.NoActivation, "Nessuna licenza Keygen attivata su questo PC.");
            // A stored denial outlasts any certificate still on file, until a refresh succeeds.
            if (state.Denied)
                return Denial(state.DenialCode ?? "", IsAnnualExpiry(state.DenialCode ?? ""));

            // The fingerprint is recomputed on every check, so the certificate is tested against
            // this PC as it is now.
            var fingerprint = KeygenIdentity.CurrentFingerprint(_product.FingerprintDomain);
            KeygenCertificate certificate;
            try
            {
                certificate = KeygenCrypto.VerifyMachineCertificate(state.Certificate, _product, fingerprint, state.LicenseId, now);
            }
            catch (CryptographicException)
            {
                // A certificate that fails only for its dates still gives the licence expiry; any
                // other fault throws again below and is reported as Fault.
                var inspected = KeygenCrypto.InspectMachineCertificate(state.Certificate, _product, fingerprint, state.LicenseId, now);
                // AnnualLicenseExpired is set when the licence's own expiry has passed. For
                // example, a certificate whose offline window ended but whose licence runs until
                // next year gives false: only a renewed checkout is needed.
                return new KeygenAccess(
                    KeygenAccessKind.Denied,
                    "Il certificato Keygen per l'uso offline non è più valido: premi «Verifica rinnovo» con la connessione attiva.",
                    inspected.ExpiresAt,
                    inspected.LicenseExpiresAt,
                    inspected.LicenseExpiresAt <= now);
            }
            // A certificate that verifies but names a different machine than the stored record is
            // treated as a fault, not a denial.
            if (certificate.MachineId != state.MachineId)
                return new KeygenAccess(KeygenAccessKind.Fault, "Certificato Keygen di macchina diversa.");
            return new KeygenAccess(
                KeygenAccessKind.Offline,
                "Licenza Keygen valida offline.",
                certificate.ExpiresAt,
                certificate.LicenseExpiresAt);
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or CryptographicException
            or JsonException or InvalidDataException or FormatException or InvalidOperationException
            or KeyNotFoundException or ArgumentException or PlatformNotSupportedException)
        {
            // Only the listed exception types become Fault; any other exception propagates to the
            // caller.
            return new KeygenAccess(KeygenAccessKind.Fault, error.Message);
        }
    }

    public async Task<KeygenAccess> RefreshAsync(CancellationToken cancellationToken)
    {
        var state = _store.Read();
        if (state is null)
            return new KeygenAccess(KeygenAccessKind.NoActivation, "Nessuna licenza Keygen attivata su questo PC.");

        var fingerprint = KeygenIdentity.CurrentFingerprint(_product.FingerprintDomain);
        using var client = _clientFactory(_product);
        try
        {
            // The stored key and the current fingerprint are sent together, so the server judges
            // this PC, not only the key.
            var validation = await client.ValidateAsync(state.LicenseKey, fingerprint, cancellationToken);
            if (!validation.IsValid)
            {
                // The denial is stored so that CheckLocal keeps reporting it offline. A lapsed
                // licence can come back as "VALID", so its expiry is stored as EXPIRED; a
                // suspension keeps its own code.
                var expired = IsAnnualExpiry(validation.Code, validation.LicenseExpiresAt);
                // For example, code VALID with a past LicenseExpiresAt is stored as EXPIRED.
                // SUSPENDED with a past expiry stays SUSPENDED, so a later CheckLocal reports
                // Suspended without the expiry message.
                _store.Write(state with
                {
                    Denied = true,
                    DenialCode = expired && validation.Code != "SUSPENDED" ? "EXPIRED" : validation.Code
                });
                // The returned result uses the live code. A VALID code that is refused for expiry
                // therefore maps to Revoked with the expiry message.
                return Denial(validation.Code, expired);
            }

            // The raw certificate string is what gets stored; the parsed cert only supplies the
            // expiry dates returned now.
            var (certificate, cert) = await client.CheckOutAsync(state.LicenseKey, state.LicenseId, state.MachineId, fingerprint, cancellationToken);
            var now = DateTimeOffset.UtcNow;
            // A successful checkout clears any stored denial, so the next CheckLocal works from
            // the new certificate.
            _store.Write(state with
            {
                Certificate = certificate,
                LastOnlineVerification = now,
                LastSeenAt = now,
                Denied = false,
                DenialCode = null
            });
            return new KeygenAccess(
                KeygenAccessKind.Online,
                "Licenza Keygen attiva.",
                cert.ExpiresAt,
                cert.LicenseExpiresAt);
        }
        catch (KeygenException error) when (error.Kind is KeygenFailureKind.Transport or KeygenFailureKind.Server)
        {
            // An unreachable server leaves the stored state as it was, so the offline certificate
            // keeps working until it expires.
            return new KeygenAccess(KeygenAccessKind.NetworkError, error.Message);
        }
        catch (KeygenException error)
        {
            // Other client failures also leave the stored state unchanged.
            return new KeygenAccess(KeygenAccessKind.Fault, error.Message);
        }
    }

    /// <summary>
    /// Suspended is chosen only for the exact code SUSPENDED (case-sensitive, unlike the EXPIRED
    /// test); every other code maps to Revoked.
    /// </summary>
    private static KeygenAccess Denial(string code, bool expired) => new(
        code == "SUSPENDED" ? KeygenAccessKind.Suspended : KeygenAccessKind.Revoked,
        expired ? ExpiredLicenseMessage : $"Keygen ha rifiutato la licenza: {code}. Contatta BradeTor.",
        AnnualLicenseExpired: expired);

    public async Task<KeygenAccess> ActivateAsync(string licenseKey, CancellationToken cancellationToken)
    {
        // Unlike CheckLocal, a product configuration error here is thrown to the caller rather
        // than returned.
        _product.Validate();
        if (string.IsNullOrWhiteSpace(licenseKey))
            return new KeygenAccess(KeygenAccessKind.NoActivation, "Inserisci il codice licenza fornito da BradeTor.");

        var fingerprint = KeygenIdentity.CurrentFingerprint(_product.FingerprintDomain);
        using var client = _clientFactory(_product);
        KeygenValidation validation;
        string licenseId;
        try
        {
            validation = await client.ValidateAsync(licenseKey.Trim(), fingerprint, cancellationToken);
            // The pattern reads as (NO_MACHINE or NO_MACHINES) and cannot activate: the licence
            // has no machine for this fingerprint and will not accept a new one.
            if (validation.Code is "NO_MACHINE" or "NO_MACHINES" && !validation.CanActivateMachine)
            {
                var expired = IsAnnualExpiry(validation.Code, validation.LicenseExpiresAt);
                string message;
                // Expiry is tested first, so an expired licence gets the renewal message even when
                // the licence ID is also missing.
                if (expired)
                    message = ExpiredLicenseMessage;
                else if (validation.LicenseId is null)
                    message = "Keygen non ha restituito l'identificativo della licenza necessario per associare il PC.";
                else if (validation.MachineCount > 0)
                    message = "Keygen segnala una macchina già associata alla licenza. Contatta BradeTor per verificare il trasferimento.";
                else
                    message = "La licenza non può essere associata a questo PC.";

                return new KeygenAccess(
                    KeygenAccessKind.Denied,
                    message,
                    AnnualLicenseExpired: expired);
            }

            // Execution continues when the licence is valid for this fingerprint or when a new
            // machine may be activated.
            if (!validation.IsValid && !validation.CanActivateMachine)
            {
                var expired = IsAnnualExpiry(validation.Code, validation.LicenseExpiresAt);
                return new KeygenAccess(
                    KeygenAccessKind.Denied,
                    expired ? ExpiredLicenseMessage : $"Keygen: {validation.Code}. {validation.Detail}",
                    AnnualLicenseExpired: expired);
            }

            licenseId = validation.LicenseId;
        }
        catch (KeygenException error)
        {
            return new KeygenAccess(KeygenAccessKind.Fault, error.Message);
        }

        try
        {
            string machineId;
            // A licence that can take a machine gets this PC activated; otherwise the machine
            // already registered for this fingerprint is looked up.
            if (validation.CanActivateMachine)
            {
                machineId = await client.ActivateMachineAsync(licenseKey, licenseId, fingerprint, cancellationToken);
                // Validating again confirms that the server now accepts this fingerprint for the
                // same licence before a certificate is requested.
                validation = await client.ValidateAsync(licenseKey, fingerprint, cancellationToken);
                if (!validation.IsValid || validation.LicenseId != licenseId)
                {
                    var expired = IsAnnualExpiry(validation.Code, validation.LicenseExpiresAt);
                    return new KeygenAccess(
                        KeygenAccessKind.Denied,
                        expired ? ExpiredLicenseMessage : $"Attivazione non confermata: {validation.Code}",
                        AnnualLicenseExpired: expired);
                }
            }
            else
            {
                // A null lookup result is treated as an empty ID, which means no machine on this
                // licence matches the fingerprint.
                machineId = await client.FindMachineAsync(licenseKey, licenseId, fingerprint, cancellationToken) ?? "";
                if (machineId.Length == 0)
                    return new KeygenAccess(KeygenAccessKind.Denied, "La licenza è associata a un altro PC.");
            }

            var (certificate, cert) = await client.CheckOutAsync(licenseKey, licenseId, machineId, fingerprint, cancellationToken);
            var now = DateTimeOffset.UtcNow;
            // State is written only after checkout succeeds. Any earlier failure leaves the
            // existing file, if there is one, untouched.
            _store.Write(new KeygenActivationState(licenseKey.Trim(), licenseId, machineId, certificate, now, now, false, null));
            return new KeygenAccess(
                KeygenAccessKind.Online,
                "Licenza Keygen attiva.",
                cert.ExpiresAt,
                cert.LicenseExpiresAt);
        }
        catch (KeygenException error)
        {
            return new KeygenAccess(KeygenAccessKind.Fault, error.Message);
        }
    }
}

/// <summary>
/// ExpiresOn is a calendar day with no time or offset, unlike the DateTimeOffset expiries carried
/// by KeygenAccess.
/// </summary>
public sealed record LicenseDetails(
    uint LicenseId,
    DateOnly ExpiresOn,
    string PcCode
);
