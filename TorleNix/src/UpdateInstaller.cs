using System.Diagnostics;
using System.Text;

namespace TorleNix;

/// <summary>
/// The separate installer module of the terms (clause 6): a PowerShell script written beside the
/// verified archive waits for this process to end, keeps a copy of the installed version, expands
/// the archive over the install folder and starts the program again.
/// </summary>
public static class UpdateInstaller
{
    public static void LaunchVerifiedArchive(string archivePath, Version version)
    {
        string folder = Path.GetDirectoryName(archivePath) ?? throw new InvalidOperationException("Percorso dell'aggiornamento non valido.");
        string installFolder = Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory);
        string installed = typeof(App).Assembly.GetName().Version?.ToString(3) ?? "0.0.0";
        string backupFolder = Path.Combine(folder, "TorleNix-v" + installed + "-backup");
        string executable = Path.Combine(AppContext.BaseDirectory, "TorleNix.exe");
        string scriptPath = Path.Combine(folder, "TorleNix-update-v" + version.ToString(3) + ".ps1");
        // Paths are single-quoted PowerShell literals, where a quote is written twice. The finally
        // starts the program again even when the copy or the expansion fails.
        string script = $$"""
            $ErrorActionPreference = 'Stop'
            Wait-Process -Id {{Environment.ProcessId}} -ErrorAction SilentlyContinue
            try {
                if (Test-Path -LiteralPath {{Quote(backupFolder)}}) { Remove-Item -LiteralPath {{Quote(backupFolder)}} -Recurse -Force }
                Copy-Item -LiteralPath {{Quote(installFolder)}} -Destination {{Quote(backupFolder)}} -Recurse
                Expand-Archive -LiteralPath {{Quote(archivePath)}} -DestinationPath {{Quote(installFolder)}} -Force
            }
            finally {
                Start-Process -FilePath {{Quote(executable)}}
            }
            """;
        // Windows PowerShell reads a script without a byte order mark in the ANSI code page, so the
        // BOM keeps non-ASCII folder names intact.
        File.WriteAllText(scriptPath, script, new UTF8Encoding(true));
        var start = new ProcessStartInfo("powershell.exe")
        {
            UseShellExecute = false,
            CreateNoWindow = true,
            WindowStyle = ProcessWindowStyle.Hidden
        };
        foreach (string argument in new[] { "-NoProfile", "-ExecutionPolicy", "Bypass", "-WindowStyle", "Hidden", "-File", scriptPath })
            start.ArgumentList.Add(argument);
        Process.Start(start)?.Dispose();
        // The script waits for this process, so the program now closes for good instead of hiding
        // in the tray. Before the main window exists, the application is shut down directly.
        if (System.Windows.Application.Current.MainWindow is MainWindow main) main.ExitApplication();
        else System.Windows.Application.Current.Shutdown();
    }

    private static string Quote(string value) => "'" + value.Replace("'", "''", StringComparison.Ordinal) + "'";
}
