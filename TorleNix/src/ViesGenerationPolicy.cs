namespace TorleNix;

/// <summary>Deterministic permission rule for enterprise generation after a VIES check.</summary>
public static class ViesGenerationPolicy
{
    /// <summary>Invalid receives no deliberate bypass. Unavailable still permits PDF generation.</summary>
    public static bool AllowsPdf(ViesStatus status, ViesDecision decision)
        => (status == ViesStatus.Valid || status == ViesStatus.Unavailable) && decision == ViesDecision.Continue;
}
