/*
 * Creates a Windows .lnk file on the Desktop that points at the application's executable. It uses
 * the WScript.Shell COM automation object, found by ProgID and driven through late binding. Both
 * the Desktop folder and the executable path have defaults that callers can override. The
 * executable is checked before any COM work starts. COM references are released in a finally
 * block, so they are released whether Save succeeds or throws.
 */
using System.IO;

namespace TorleNix;

/// <summary>Creates a Desktop shortcut to the application executable.</summary>
public static class DesktopShortcutService
{
    /// <summary>
    /// Only the file name is fixed here. If a shortcut already exists at this path, CreateShortcut
    /// opens it, so a repeat call rewrites its properties instead of adding a second file.
    /// </summary>
    public const string ShortcutName = "TorleNix.lnk";

    /// <summary>Creates an absolute Desktop shortcut to the already installed executable.</summary>
    public static string EnsureShortcut(string? desktopDirectory = null, string? executablePath = null)
    {
        // A null argument falls back to the current user's Desktop. GetFolderPath can return an
        // empty string, and the whitespace check below catches that case.
        desktopDirectory ??= Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        executablePath ??= Path.Combine(AppContext.BaseDirectory, "TorleNix.exe");
        // A missing executable is reported before the Desktop check, so a bad install fails first
        // with the target path attached.
        if (!File.Exists(executablePath)) throw new FileNotFoundException("Eseguibile dell'app non trovato.", executablePath);
        if (string.IsNullOrWhiteSpace(desktopDirectory)) throw new InvalidOperationException("Cartella Desktop non disponibile.");
        // Directory.CreateDirectory does nothing if the folder already exists.
        Directory.CreateDirectory(desktopDirectory);
        string shortcutPath = Path.Combine(desktopDirectory, ShortcutName);
        // GetTypeFromProgID returns null when the ProgID is not registered, and that becomes an
        // explicit error here.
        var shellType = Type.GetTypeFromProgID("WScript.Shell") ?? throw new InvalidOperationException("Servizio collegamenti di Windows non disponibile.");
        object? shell = null;
        object? shortcut = null;
        try
        {
            shell = Activator.CreateInstance(shellType) ?? throw new InvalidOperationException("Impossibile creare il servizio collegamenti di Windows.");
            // Member calls on dynamic values are resolved at run time through COM dispatch, so a
            // misspelled member only fails when this code runs.
            dynamic shellDynamic = shell;
            shortcut = shellDynamic.CreateShortcut(shortcutPath);
            dynamic shortcutDynamic = shortcut;
            shortcutDynamic.TargetPath = executablePath;
            // GetDirectoryName returns null for a root path, and the base directory is used as the
            // working folder in that case.
            shortcutDynamic.WorkingDirectory = Path.GetDirectoryName(executablePath) ?? AppContext.BaseDirectory;
            shortcutDynamic.Description = "TorleNix - documenti di trasporto e CMR";
            // The ",0" suffix selects the first icon resource inside the executable.
            shortcutDynamic.IconLocation = executablePath + ",0";
            // Nothing is written to disk until Save runs.
            shortcutDynamic.Save();
            return shortcutPath;
        }
        finally
        {
            // FinalReleaseComObject drops the runtime wrappers at once instead of waiting for
            // garbage collection. The shortcut is released before the shell object that created
            // it.
            if (shortcut is not null && System.Runtime.InteropServices.Marshal.IsComObject(shortcut))
                System.Runtime.InteropServices.Marshal.FinalReleaseComObject(shortcut);
            if (shell is not null && System.Runtime.InteropServices.Marshal.IsComObject(shell))
                System.Runtime.InteropServices.Marshal.FinalReleaseComObject(shell);
        }
    }
}
