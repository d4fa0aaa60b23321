/*
 * Stores the backup state as JSON. Load gives a default state when the file is missing or holds
 * null, and turns a read or parse failure into a state that carries only LastError. Save writes a
 * temporary file and moves it over the old one.
 */
using System.IO;

namespace TorleNix;

public static class BackupStateStore
{
    public static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BradeTor", "Docs", "backup-state.json");

    public static BackupState Load(string path = null)
    {
        path ??= FilePath;
        try { return File.Exists(path) ? System.Text.Json.JsonSerializer.Deserialize<BackupState>(File.ReadAllText(path, System.Text.Encoding.UTF8)) ?? new() : new(); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or System.Text.Json.JsonException) { return new BackupState(LastError: "Impossibile leggere lo stato del backup: " + ex.Message); }
    }

    public static void Save(BackupState state, string path = null)
    {
        path ??= FilePath;
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        string temp = path + ".tmp";
        File.WriteAllText(temp, System.Text.Json.JsonSerializer.Serialize(state), System.Text.Encoding.UTF8);
        // The move replaces the existing file, so a write that fails partway leaves the previous
        // state intact.
        File.Move(temp, path, true);
    }
}
