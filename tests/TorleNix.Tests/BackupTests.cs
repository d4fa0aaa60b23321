/*
 * Tests the backup of the two JSON Lines logs to a marked drive folder, the schedule that decides
 * when a backup is due or overdue, and the reading of PowerShell error output. The tests write
 * into the real store paths of DeclarationLogStore, ViesLogStore and BackupStateStore, and the
 * copies are compared with same-named files under TestProfile.Docs. Each test that writes them
 * deletes them again in a finally block, so the next test starts from an empty profile.
 */
using System.Security.Cryptography;
using System.Text.Json;

namespace TorleNix.Tests;

public class BackupTests
{
    /// <summary>
    /// Builds a local-time instant on the given day of a fixed month, so the "18:00" backup time is
    /// compared in local time.
    /// </summary>
    static DateTimeOffset Local(int day, int hour, int minute = 0) =>
        new(new DateTime(2024, 5, day, hour, minute, 0, DateTimeKind.Local));

    /// <summary>
    /// Appends one line to each log at the given time; the declaration log's line also gives the
    /// schedule its starting point when nothing has succeeded yet.
    /// </summary>
    static void AppendLogs(DateTimeOffset at)
    {
        DeclarationLogStore.Append(new DeclarationLogEntry(at, new DateOnly(2024, 5, 3), "FT-1", 10m, "EUR", "Cliente", "Nessuno"));
        ViesLogStore.Append(new ViesLogEntry(at, "FT-1", "Cliente", "DE123", "DE123", "Valido", "2024-05-03", ""));
    }

    static void DeleteStores()
    {
        // Removes both logs and the backup state so no test sees another test's files.
        foreach (string path in new[] { DeclarationLogStore.FilePath, ViesLogStore.FilePath, BackupStateStore.FilePath })
            File.Delete(path);
    }

    [Fact]
    public void Run_CopiesLogsWithManifest_SkipsWhenNotDue_StoresMissingDrive()
    {
        // The drive is recognized by a marker file whose content must equal
        // settings.BackupDriveId; changing the ID later makes this same folder count as missing.
        string drive = TestProfile.NewFolder();
        string id = Guid.NewGuid().ToString("D");
        File.WriteAllText(Path.Combine(drive, BackupService.MarkerFileName), id);
        var settings = new StudioSettings { BackupDriveId = id, BackupDriveRoot = drive };
        int Files() => Directory.GetFiles(drive, "*", SearchOption.AllDirectories).Length;
        try
        {
            AppendLogs(DateTimeOffset.Now.AddDays(-1));
            DateTimeOffset now = DateTimeOffset.Now;
            // The first copy is a manual run; the later call without the flag is the scheduled
            // case.
            BackupAttempt attempt = BackupService.Run(settings, now, manual: true);
            Assert.True(attempt.Completed, attempt.Message);
            var manifest = JsonSerializer.Deserialize<BackupManifest>(
                File.ReadAllText(Path.Combine(attempt.Destination, BackupService.ManifestFileName)))!;
            // Only the two log files are listed in the manifest; Order() makes the check
            // independent of the order they were written in.
            Assert.Equal(["declaration-log.jsonl", "vies-log.jsonl"], manifest.Files.Select(file => file.Name).Order());
            foreach (BackupFileEvidence file in manifest.Files)
            {
                byte[] copy = File.ReadAllBytes(Path.Combine(attempt.Destination, file.Name));
                // Each copy must match its source byte for byte, and the manifest records its
                // length and its lowercase hex SHA-256.
                Assert.Equal(File.ReadAllBytes(Path.Combine(TestProfile.Docs, file.Name)), copy);
                Assert.Equal(copy.LongLength, file.Bytes);
                Assert.Equal(Convert.ToHexStringLower(SHA256.HashData(copy)), file.Sha256);
            }
            // Success stores the run time in UTC together with the destination folder.
            Assert.Equal(new BackupState(now.ToUniversalTime(), attempt.Destination), BackupStateStore.Load());
            int copied = Files();

            // Just backed up, so a scheduled run is neither due nor overdue.
            Assert.False(BackupService.Run(settings, now.AddMinutes(1)).Completed);
            // The skipped run copied nothing.
            Assert.Equal(copied, Files());

            settings.BackupDriveId = Guid.NewGuid().ToString("D");
            // With an unknown ID the drive counts as absent: the run fails, the error text is
            // stored, and the last success time is kept, not cleared.
            BackupAttempt missing = BackupService.Run(settings, now.AddMinutes(2), manual: true);
            Assert.False(missing.Completed);
            BackupState state = BackupStateStore.Load();
            Assert.Equal(I18n.T("backupDriveUnavailable"), state.LastError);
            Assert.Equal(now.ToUniversalTime(), state.LastSuccessfulUtc);
            Assert.Equal(copied, Files());
        }
        finally { DeleteStores(); }
    }

    [Fact]
    public void Schedule_DueFromTimeThenInterval_OverdueAfterSevenDays()
    {
        // Every two days at 18:00; with no success yet, the check is due from 18:00 on the current
        // day and not a minute before.
        var settings = new StudioSettings { BackupIntervalDays = 2, BackupTime = "18:00" };
        Assert.False(BackupSchedule.IsDue(settings, null, Local(3, 17, 59)));
        Assert.True(BackupSchedule.IsDue(settings, null, Local(3, 18)));
        // Success on 3 May: the next slot is 5 May at 18:00.
        Assert.False(BackupSchedule.IsDue(settings, Local(3, 18, 30), Local(5, 17, 59)));
        Assert.True(BackupSchedule.IsDue(settings, Local(3, 18, 30), Local(5, 18)));
        // Overdue means more than seven days past the next slot: the slot on day 5 at 18:00 plus
        // seven days is day 12 at 18:00, which is not yet overdue, while one minute later is.
        Assert.False(BackupSchedule.IsOverdue(settings, Local(3, 18, 30), null, Local(12, 18)));
        Assert.True(BackupSchedule.IsOverdue(settings, Local(3, 18, 30), null, Local(12, 18, 1)));

        // Nothing succeeded: the first log at 19:00 on 3 May makes 4 May 18:00 the first slot.
        try
        {
            // With no success and no log line there is nothing to back up, so nothing is overdue
            // even much later.
            Assert.False(BackupService.IsOverdue(settings, new BackupState(), Local(20, 0)));
            AppendLogs(Local(3, 19));
            // Seven days after the first slot on day 4 at 18:00 is day 11 at 18:00, the last
            // minute that is not overdue.
            Assert.False(BackupService.IsOverdue(settings, new BackupState(), Local(11, 18)));
            Assert.True(BackupService.IsOverdue(settings, new BackupState(), Local(11, 18, 1)));
        }
        finally { DeleteStores(); }
    }

    [Fact]
    public void ReadableError_DecodesCliXmlErrorStrings()
    {
        // Progress records are dropped and only the S="Error" strings are kept; their _x0027_,
        // _x000D_ and _x000A_ escapes become a quote and line ends, blank error strings and
        // trailing line ends go, and the lines are joined with Environment.NewLine.
        const string text = "#< CLIXML\r\n<Objs Version=\"1.1.0.1\" xmlns=\"http://schemas.microsoft.com/powershell/2004/04\">"
            + "<Obj S=\"progress\" RefId=\"0\"><MS><PR N=\"Record\"><AV>Preparing modules for first use.</AV></PR></MS></Obj>"
            + "<S S=\"Error\">Register-ScheduledTask : Accesso negato all_x0027_attività._x000D__x000A_</S>"
            + "<S S=\"Error\">At line:5 char:1_x000D__x000A_</S><S S=\"Error\">_x000D__x000A_</S></Objs>";
        Assert.Equal("Register-ScheduledTask : Accesso negato all'attività." + Environment.NewLine + "At line:5 char:1",
            BackupTaskScheduler.ReadableError(text));
    }
}
