/*
 * Data records for release updates and license validation results, plus an exception that carries
 * a failure kind.
 */
namespace ElriVio;

public sealed record KeygenUpdate(
    string ReleaseId,
    Version Version,
    string Description,
    string? ArtifactId,
    string FileName,
    string? Checksum,
    long FileSize);

/// <summary>
/// CanActivateMachine is true only when Code is NO_MACHINE or NO_MACHINES, MachineCount is zero or
/// less, LicenseId is set, and the expiry is absent or later than the current UTC time.
/// </summary>
public sealed record KeygenValidation(
    bool IsValid,
    string Code,
    string? LicenseId,
    DateTimeOffset? LicenseExpiresAt,
    string Detail,
    int MachineCount,
    bool LicenseEligible)
{
    /// <summary>True se il server permette "Attiva questa macchina"
    /// (NO_MACHINE/NO_MACHINES, licenza non scaduta).</summary>
    public bool CanActivateMachine =>
        Code is "NO_MACHINE" or "NO_MACHINES" &&
        MachineCount <= 0 &&
        LicenseId is not null &&
        (LicenseExpiresAt is not { } e || e > DateTimeOffset.UtcNow);
}

/// <summary>
/// Kind lets callers branch on the failure category without parsing the message.
/// </summary>
public sealed class KeygenException : Exception
{
    public KeygenException(string message, KeygenFailureKind kind, Exception? inner = null)
        : base(message, inner)
    {
        Kind = kind;
    }

    public KeygenFailureKind Kind { get; }
}
