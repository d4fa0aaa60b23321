using System.Text;
using System.Text.Json;

namespace TorleNix;

/// <summary>
/// Keeps the settings page as JSON beside the other stores. A missing or unreadable file gives the
/// defaults of a first run.
/// </summary>
public static class SettingsStore
{
    public static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BradeTor", "Docs", "settings.json");

    public static StudioSettings Load(string? path = null)
    {
        path ??= FilePath;
        // A file holding only "null" also yields the defaults.
        try { return File.Exists(path) ? JsonSerializer.Deserialize<StudioSettings>(File.ReadAllText(path, Encoding.UTF8)) ?? new() : new(); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException) { return new(); }
    }

    public static void Save(StudioSettings settings, string? path = null)
    {
        path ??= FilePath;
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // Writing to a temporary file and then moving it over the target avoids leaving a
        // half-written settings file.
        string temp = path + ".tmp";
        File.WriteAllText(temp, JsonSerializer.Serialize(settings), Encoding.UTF8);
        File.Move(temp, path, true);
    }
}
