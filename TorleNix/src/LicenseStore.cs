/*
 * Works out the current license in priority order. A local Keygen state comes first, then
 * activation codes stored under LocalApplicationData, then a built-in base license. Activate
 * checks a typed code as an emergency code first and then as an annual code, saving whichever is
 * valid. The Keygen async calls add their own timeouts.
 */
using System.IO;
using System.Threading;
using ElriVio;

namespace TorleNix;

public static class LicenseStore
{
    /// <summary>
    /// The base license is valid through this date inclusive, because ResolveForDate compares with
    /// &lt;=.
    /// </summary>
    public static readonly DateOnly BaseExpiresOn = new(2027, 1, 31);
    /// <summary>
    /// Sentinel LicenseId that marks checks coming from Keygen. Base checks use 0 instead.
    /// </summary>
    public const uint KeygenLicenseId = uint.MaxValue;

    public static KeygenStateStore KeygenState => new(Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "BradeTor", "Docs", "keygen-activation.dpapi"));

    /// <summary>
    /// Each access builds a new manager over a new state store.
    /// </summary>
    public static KeygenLicenseManager Keygen => new(KeygenDeployment.Product, KeygenState, null);

    public static string PathName => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "BradeTor", "Docs", "activation.txt");

    public static string EmergencyPathName => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "BradeTor", "Docs", "emergency-activation.txt");

    public static LicenseCheck CheckCurrent()
    {
        const string annualPublicKeyDer =
            "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAE8qDu2FdbDeJsT+9YxZh/f9A4BYXrvAZgSYftOx5Mo7eSLoV27QFZRYbDj22qUI511Royao6MpIPDw72e9BPxCw==";
        const string emergencyPublicKey =
            "a54d3201539b19a9d28666f755062799a972031519417a17f73ebce606b1d734";
        var today = DateOnly.FromDateTime(DateTime.Now);
        var keygenCode = Keygen.CheckLocal(DateTimeOffset.UtcNow);
        // A suspension skips the stored codes. Up to the base date, ResolveForDate still grants
        // the base license. After it, the DeniedByKeygen failure is returned, since only Missing
        // becomes BaseExpired.
        if (keygenCode.Kind == KeygenAccessKind.Suspended)
            return ResolveForDate(new LicenseCheck(false, LicenseFailure.DeniedByKeygen, null), today);
        // Keygen's expiry is converted to a local calendar date for the details.
        if (keygenCode.IsValid && keygenCode.LicenseExpiresAt is { } ents)
            return new LicenseCheck(true, LicenseFailure.None,
                new LicenseDetails(KeygenLicenseId, DateOnly.FromDateTime(ents.LocalDateTime), LicenseProtocol.CurrentPcCode()));
        var best = new LicenseCheck(false, LicenseFailure.Missing, null);
        try
        {
            if (File.Exists(PathName))
                best = LicenseProtocol.Verify(File.ReadAllText(PathName), LicenseProtocol.CurrentPcCode(), annualPublicKeyDer, today);
            if (File.Exists(EmergencyPathName))
            {
                var emergency = EmergencyEd25519Protocol.Verify(File.ReadAllText(EmergencyPathName),
                    LicenseProtocol.CurrentPcCode(), emergencyPublicKey, today);
                // A valid emergency code wins when the annual one is invalid or expires earlier.
                // An invalid one still replaces an invalid annual result unless it is merely
                // Missing, so a real failure reason is kept.
                if (emergency.IsValid && (!best.IsValid || emergency.Details!.ExpiresOn > best.Details!.ExpiresOn))
                    best = emergency;
                else if (!best.IsValid && emergency.Failure != LicenseFailure.Missing)
                    best = emergency;
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException)
        {
            // Read errors count as Missing, which lets the base license apply.
            best = new LicenseCheck(false, LicenseFailure.Missing, null);
        }
        return ResolveForDate(best, today);
    }

    public static bool IsBase(LicenseCheck check) => check.Details?.LicenseId == 0u;
    public static bool IsKeygen(LicenseCheck check) => check.Details?.LicenseId == KeygenLicenseId;

    public static async Task<KeygenAccess> ActivateKeygenAsync(string code, CancellationToken token)
    {
        // Combines the caller's token with a 30 second limit. The refresh below allows 10 seconds.
        using var deadline = CancellationTokenSource.CreateLinkedTokenSource(token);
        deadline.CancelAfter(TimeSpan.FromSeconds(30));
        return await Keygen.ActivateAsync(code, deadline.Token);
    }

    public static async Task<KeygenAccess> RefreshKeygenAsync(CancellationToken token = default)
    {
        using var deadline = CancellationTokenSource.CreateLinkedTokenSource(token);
        deadline.CancelAfter(TimeSpan.FromSeconds(10));
        return await Keygen.RefreshAsync(deadline.Token);
    }

    /// <summary>
    /// A failed check after the base date returns the base details with BaseExpired when the code
    /// was Missing. Otherwise it returns the original failure.
    /// </summary>
    public static LicenseCheck ResolveForDate(LicenseCheck annual, DateOnly today)
    {
        if (annual.IsValid) return annual;
        var baseLicense = new LicenseDetails(0u, BaseExpiresOn, "");
        if (today <= BaseExpiresOn) return new LicenseCheck(true, LicenseFailure.None, baseLicense);
        return annual.Failure == LicenseFailure.Missing
            ? new LicenseCheck(false, LicenseFailure.BaseExpired, baseLicense) : annual;
    }

    public static LicenseCheck Activate(string activationCode)
    {
        // While Keygen is suspended, no code is checked or saved.
        if (Keygen.CheckLocal(DateTimeOffset.UtcNow).Kind == KeygenAccessKind.Suspended)
            return new LicenseCheck(false, LicenseFailure.DeniedByKeygen, null);
        const string annualPublicKeyDer =
            "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAE8qDu2FdbDeJsT+9YxZh/f9A4BYXrvAZgSYftOx5Mo7eSLoV27QFZRYbDj22qUI511Royao6MpIPDw72e9BPxCw==";
        const string emergencyPublicKey =
            "a54d3201539b19a9d28666f755062799a972031519417a17f73ebce606b1d734";
        var emergency = EmergencyEd25519Protocol.Verify(activationCode, LicenseProtocol.CurrentPcCode(),
            emergencyPublicKey, DateOnly.FromDateTime(DateTime.Now));
        // A code that the emergency format does not recognise (InvalidCode, WrongProduct) or that
        // names another PC goes on to the annual check; any other result is the emergency one.
        if (emergency.Failure is not (LicenseFailure.WrongPc or LicenseFailure.InvalidCode or LicenseFailure.WrongProduct))
        {
            if (!emergency.IsValid) return emergency;
            SaveCode(EmergencyPathName, activationCode);
            return emergency;
        }
        var check = LicenseProtocol.Verify(activationCode, LicenseProtocol.CurrentPcCode(),
            annualPublicKeyDer, DateOnly.FromDateTime(DateTime.Now));
        // An emergency code for another PC fails the annual check by its first byte alone, so
        // the emergency check's WrongPc is the answer then.
        if (!check.IsValid) return emergency.Failure == LicenseFailure.WrongPc ? emergency : check;
        SaveCode(PathName, activationCode);
        return check;
    }

    /// <summary>
    /// Writes the trimmed code to a .tmp file and moves it over the target. The finally block
    /// removes the temp file if the write or move failed.
    /// </summary>
    private static void SaveCode(string path, string activationCode)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        var temp = path + ".tmp";
        try { File.WriteAllText(temp, activationCode.Trim()); File.Move(temp, path, true); }
        finally { if (File.Exists(temp)) File.Delete(temp); }
    }
}
