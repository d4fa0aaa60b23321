using Microsoft.Win32;

namespace TorleNix;

/// <summary>
/// Starts the program when the current user signs in to Windows, through the user's Run key.
/// </summary>
public static class StartupService
{
    private const string RunKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string ValueName = "TorleNix";

    /// <summary>
    /// Enabling writes the program's own path, so it is refreshed when the program has moved;
    /// disabling removes the entry and ignores one that is already gone.
    /// </summary>
    public static void SetEnabled(bool enabled)
    {
        using RegistryKey key = Registry.CurrentUser.CreateSubKey(RunKeyPath, writable: true);
        if (enabled)
            key.SetValue(ValueName, "\"" + (Environment.ProcessPath
                ?? throw new IOException("Percorso del programma non disponibile.")) + "\"");
        else
            key.DeleteValue(ValueName, throwOnMissingValue: false);
    }
}
