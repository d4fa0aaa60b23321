using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;

namespace TorleNix;

public sealed record UsbBackupDrive(string Root, string Display, string MarkerId);
/// <summary>
/// Defaults describe the state when no backup has ever succeeded.
/// </summary>
public sealed record BackupState(DateTimeOffset? LastSuccessfulUtc = null, string LastDestination = "", string LastError = "");
public sealed record BackupAttempt(bool Completed, string Message, string Destination = "");
public sealed record BackupFileEvidence(string Name, long Bytes, string Sha256);
public sealed record BackupManifest(DateTimeOffset CreatedUtc, IReadOnlyList<BackupFileEvidence> Files);

/// <summary>
/// Copies the declaration and VIES logs to the chosen USB drive. The drive is recognised by the id in
/// its marker file, so it is found again when Windows gives it another letter.
/// </summary>
public static class BackupService
{
    /// <summary>File at the drive's root that holds the drive's id (a GUID).</summary>
    public const string MarkerFileName = "TorleNix-backup-id.txt";
    public const string ManifestFileName = "backup-manifest.json";
    private const string BackupFolderName = "TorleNix Backup";

    /// <summary>
    /// The removable drives that are ready. A drive without a marker gets one the first time it is
    /// listed; a drive that cannot be read or written is left out.
    /// </summary>
    public static IReadOnlyList<UsbBackupDrive> AvailableDrives()
    {
        var drives = new List<UsbBackupDrive>();
        foreach (DriveInfo drive in ReadyRemovableDrives())
        {
            try
            {
                string root = drive.RootDirectory.FullName;
                string id = ReadMarker(root);
                if (id.Length == 0)
                {
                    id = Guid.NewGuid().ToString("D");
                    File.WriteAllText(Path.Combine(root, MarkerFileName), id, System.Text.Encoding.UTF8);
                }
                string label = drive.VolumeLabel;
                drives.Add(new UsbBackupDrive(root, label.Length > 0 ? $"{root} ({label})" : root, id));
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
        }
        return drives;
    }

    /// <summary>Whether there is anything to back up yet: a declaration or a VIES log.</summary>
    public static bool HasLogs() => LogFiles().Any(File.Exists);

    public static bool IsOverdue(StudioSettings settings, BackupState state, DateTimeOffset now) =>
        BackupSchedule.IsOverdue(settings, state.LastSuccessfulUtc, FirstLogUtc(), now);

    /// <summary>
    /// Copies the logs into a new dated folder on the chosen drive and stores the outcome. A run that
    /// is not manual does nothing while the backup is neither due nor overdue.
    /// </summary>
    public static BackupAttempt Run(StudioSettings settings, DateTimeOffset now, bool manual = false)
    {
        BackupState previous = BackupStateStore.Load();
        if (!manual && !BackupSchedule.IsDue(settings, previous.LastSuccessfulUtc, now) && !IsOverdue(settings, previous, now))
            return new BackupAttempt(false, "Backup non ancora previsto.");
        if (settings.BackupDriveId.Length == 0) return Fail(previous, I18n.T("backupNotConfigured"));
        string? root = FindDrive(settings);
        if (root is null) return Fail(previous, I18n.T("backupDriveUnavailable"));
        try
        {
            string dated = Path.Combine(root, BackupFolderName,
                now.ToLocalTime().ToString("yyyy-MM-dd_HH-mm-ss", CultureInfo.InvariantCulture));
            // Every run gets a folder of its own; a second run in the same second gets a suffix.
            string destination = dated;
            for (int n = 2; Directory.Exists(destination); n++) destination = dated + "-" + n;
            Directory.CreateDirectory(destination);
            var files = new List<BackupFileEvidence>();
            foreach (string source in LogFiles().Where(File.Exists))
            {
                // The bytes are read once, so the hash describes exactly what was written even if
                // the log grows meanwhile.
                byte[] bytes = File.ReadAllBytes(source);
                string name = Path.GetFileName(source);
                File.WriteAllBytes(Path.Combine(destination, name), bytes);
                files.Add(new BackupFileEvidence(name, bytes.LongLength, Convert.ToHexStringLower(SHA256.HashData(bytes))));
            }
            // The copies are read back from the drive and must match the manifest.
            foreach (BackupFileEvidence file in files)
            {
                byte[] copy = File.ReadAllBytes(Path.Combine(destination, file.Name));
                if (copy.LongLength != file.Bytes || Convert.ToHexStringLower(SHA256.HashData(copy)) != file.Sha256)
                    throw new InvalidDataException("La copia di " + file.Name + " non corrisponde all'originale.");
            }
            File.WriteAllText(Path.Combine(destination, ManifestFileName),
                JsonSerializer.Serialize(new BackupManifest(now.ToUniversalTime(), files), new JsonSerializerOptions { WriteIndented = true }),
                System.Text.Encoding.UTF8);
            BackupStateStore.Save(new BackupState(now.ToUniversalTime(), destination));
            return new BackupAttempt(true, string.Format(CultureInfo.CurrentCulture,
                I18n.T("backupLastSuccess"), now.ToLocalTime().ToString("g", CultureInfo.CurrentCulture), destination), destination);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidDataException)
        {
            return Fail(previous, ex.Message);
        }
    }

    private static BackupAttempt Fail(BackupState previous, string reason)
    {
        // The last success stays recorded; only the error is replaced.
        BackupStateStore.Save(previous with { LastError = reason });
        return new BackupAttempt(false, reason);
    }

    private static string[] LogFiles() => [DeclarationLogStore.FilePath, ViesLogStore.FilePath];

    /// <summary>The saved root first, then every removable drive, by the id in its marker.</summary>
    private static string? FindDrive(StudioSettings settings)
    {
        if (settings.BackupDriveRoot.Length > 0
            && ReadMarker(settings.BackupDriveRoot).Equals(settings.BackupDriveId, StringComparison.OrdinalIgnoreCase))
            return settings.BackupDriveRoot;
        // ReadMarker turns a drive it cannot read into "", so the search itself does not throw.
        return ReadyRemovableDrives().Select(drive => drive.RootDirectory.FullName)
            .FirstOrDefault(root => ReadMarker(root).Equals(settings.BackupDriveId, StringComparison.OrdinalIgnoreCase));
    }

    private static IEnumerable<DriveInfo> ReadyRemovableDrives() =>
        DriveInfo.GetDrives().Where(drive => drive.DriveType == DriveType.Removable && drive.IsReady);

    /// <summary>The GUID in the drive's marker file, or "" when there is none or it cannot be read.</summary>
    private static string ReadMarker(string root)
    {
        try
        {
            string path = Path.Combine(root, MarkerFileName);
            return File.Exists(path) && Guid.TryParse(File.ReadAllText(path, System.Text.Encoding.UTF8).Trim(), out Guid id)
                ? id.ToString("D")
                : "";
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return ""; }
    }

    /// <summary>The time of the oldest entry in either log; a log that cannot be read counts as empty.</summary>
    private static DateTimeOffset? FirstLogUtc()
    {
        static IEnumerable<DateTimeOffset> Read(Func<IEnumerable<DateTimeOffset>> times)
        {
            try { return times().ToArray(); }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidDataException or JsonException) { return []; }
        }
        DateTimeOffset[] times =
        [
            .. Read(() => DeclarationLogStore.ReadAll().Select(entry => entry.GeneratedAt)),
            .. Read(() => ViesLogStore.ReadAll().Select(entry => entry.CheckedAt)),
        ];
        return times.Length == 0 ? null : times.Min().ToUniversalTime();
    }
}
