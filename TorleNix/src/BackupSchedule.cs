/*
 * Decides from the "HH:mm" backup time and the interval in days whether a backup is due, and
 * whether it is more than seven days late. Both checks compare in local time. An invalid time
 * makes both return false.
 */
using System.Globalization;

namespace TorleNix;

public static class BackupSchedule
{
    public static bool IsValidTime(string value) => TimeOnly.TryParseExact(
        value, "HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out _);

    public static bool IsDue(StudioSettings settings, DateTimeOffset? lastSuccessUtc, DateTimeOffset now)
    {
        if (!IsValidTime(settings.BackupTime)) return false;
        TimeOnly time = TimeOnly.ParseExact(settings.BackupTime, "HH:mm", CultureInfo.InvariantCulture);
        DateTime local = now.ToLocalTime().DateTime;
        // With no success yet, a backup is due on any day once the clock reaches the time. With
        // 18:00, 17:59 gives false and 18:00 gives true.
        if (lastSuccessUtc is null) return TimeOnly.FromDateTime(local) >= time;
        // The next slot is the local date of the last success plus the interval, at the set time.
        // A success on day D at 22:00, with interval 7 and time 18:00, is due from D+7 at 18:00.
        DateTime next = DateOnly.FromDateTime(lastSuccessUtc.Value.ToLocalTime().DateTime)
            .AddDays(settings.BackupIntervalDays).ToDateTime(time);
        return local >= next;
    }

    public static bool IsOverdue(StudioSettings settings, DateTimeOffset? lastSuccessUtc, DateTimeOffset? firstLogUtc, DateTimeOffset now)
    {
        if (!IsValidTime(settings.BackupTime) || (lastSuccessUtc ?? firstLogUtc) is not DateTimeOffset since) return false;
        TimeOnly time = TimeOnly.ParseExact(settings.BackupTime, "HH:mm", CultureInfo.InvariantCulture);
        DateTime sinceLocal = since.ToLocalTime().DateTime;
        DateOnly day = lastSuccessUtc is null
            ? DateOnly.FromDateTime(sinceLocal)
            : DateOnly.FromDateTime(sinceLocal).AddDays(settings.BackupIntervalDays);
        DateTime dueSlot = day.ToDateTime(time);
        // A first log written at 19:00 with the time set to 18:00 moves the first slot to the next
        // day's 18:00.
        if (lastSuccessUtc is null && dueSlot < sinceLocal) dueSlot = dueSlot.AddDays(1);
        return now.ToLocalTime().DateTime > dueSlot.AddDays(7);
    }
}
