namespace ElriVio;

/// <summary>
/// Details is null when the check fails before the payload is read. An Expired result still carries
/// them.
/// </summary>
public sealed record LicenseCheck(bool IsValid, LicenseFailure Failure, LicenseDetails? Details);

public enum LicenseFailure
{
    None,
    Missing,
    InvalidCode,
    WrongProduct,
    InvalidPcCode,
    InvalidSignature,
    MissingPublicKey,
    WrongPc,
    InvalidLicenseId,
    Expired,
    DeniedByKeygen,
    BaseExpired,
    ValidationUnavailable
}

public enum KeygenAccessKind
{
    Online,
    Offline,
    NoActivation,
    Denied,
    Fault,
    Suspended,
    Revoked,
    ProductMissing,
    NetworkError
}

public enum KeygenFailureKind
{
    Security,
    Transport,
    Server,
    Configuration
}
