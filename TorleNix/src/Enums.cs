/*
 * Declares four enums whose members carry explicit integer values starting at zero, so casts to
 * and from numbers keep fixed meanings.
 */
namespace TorleNix;

public enum RemoteSupportStatus
{
    Ready=0,
    Missing=1,
    Modified=2,
}

public enum VatCorrectionKind
{
    RepeatedCountryPrefix=0,
    ValidatedSeparatorRemoval=1,
    LeadingZeroRestoration=2,
}

public enum ViesDecision
{
    Continue=0,
    Retry=1,
    Cancel=2,
}

public enum ViesStatus
{
    Valid=0,
    Invalid=1,
    Unavailable=2,
}
