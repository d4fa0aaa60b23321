namespace TorleNix;

public sealed record UsbBackupDrive(string Root, string Display, string MarkerId);
/// <summary>
/// Defaults describe the state when no backup has ever succeeded.
/// </summary>
public sealed record BackupState(DateTimeOffset? LastSuccessfulUtc = null, string LastDestination = "", string LastError = "");
public sealed record BackupAttempt(bool Completed, string Message, string Destination = "");
public sealed record BackupFileEvidence(string Name, long Bytes, string Sha256);
public sealed record BackupManifest(DateTimeOffset CreatedUtc, IReadOnlyList<BackupFileEvidence> Files);
