using System.ComponentModel;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Windows;

namespace TorleNix;

/// <summary>
/// Starts the Supremo Studio remote-support program shipped in the Support folder, only on request
/// and only when it is the exact file of the distribution.
/// </summary>
public static class RemoteSupportUi
{
    /// <summary>
    /// SHA-256 of the Supremo Studio executable that the distribution ships, filled in at
    /// deployment like the ids in KeygenDeployment. The placeholder matches no file, so nothing is
    /// started until a deployment sets it.
    /// </summary>
    public const string ExpectedSha256 = "<SUPREMO_STUDIO_SHA256>";

    public static string ExecutablePath => Path.Combine(AppContext.BaseDirectory, "Support", "Supremo Studio.exe");

    /// <summary>
    /// The hash is compared case-insensitively, so the constant may be written in either case.
    /// </summary>
    public static RemoteSupportStatus CheckExecutable(string path, string expectedSha256)
    {
        if (!File.Exists(path)) return RemoteSupportStatus.Missing;
        using FileStream stream = File.OpenRead(path);
        string actual = Convert.ToHexStringLower(SHA256.HashData(stream));
        return string.Equals(actual, expectedSha256, StringComparison.OrdinalIgnoreCase)
            ? RemoteSupportStatus.Ready : RemoteSupportStatus.Modified;
    }

    public static void Launch(Window owner)
    {
        try
        {
            RemoteSupportStatus status = CheckExecutable(ExecutablePath, ExpectedSha256);
            if (status != RemoteSupportStatus.Ready)
            {
                MessageBox.Show(owner,
                    I18n.T(status == RemoteSupportStatus.Missing ? "remoteSupportMissing" : "remoteSupportModified"),
                    I18n.T("remoteSupport"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            Process.Start(new ProcessStartInfo(ExecutablePath)
            {
                UseShellExecute = true,
                WorkingDirectory = Path.GetDirectoryName(ExecutablePath)
            })?.Dispose();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or Win32Exception or InvalidOperationException)
        {
            MessageBox.Show(owner, I18n.T("remoteSupportError") + "\n" + ex.Message,
                I18n.T("remoteSupport"), MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
