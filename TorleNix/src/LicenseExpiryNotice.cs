/*
 * Gives the days until a valid license expires, but only within the final 30 days.
 */
using ElriVio;

namespace TorleNix;

public static class LicenseExpiryNotice
{
    public static int? DaysRemaining(LicenseCheck check, DateOnly today)
    {
        if (!check.IsValid || check.Details is null) return null;
        var days = check.Details.ExpiresOn.DayNumber - today.DayNumber;
        // Expiring today gives 0 and 30 days ahead gives 30. Already expired or 31 days ahead
        // gives null.
        return days < 0 || days > 30 ? null : days;
    }
}
