namespace TorleNix;

/// <summary>
/// The notification-area icon that keeps the program reachable while the main window is hidden.
/// A double click or "Open" restores the window; "Exit" ends the program. Disposing removes the
/// icon.
/// </summary>
public sealed class TrayIconService : IDisposable
{
    private readonly System.Windows.Forms.NotifyIcon _notifyIcon;

    public TrayIconService(MainWindow window)
    {
        // The program's icon is read from its own executable, the file the desktop shortcut also
        // points at. It is read first, so a missing file throws before anything else is created.
        System.Drawing.Icon? icon = System.Drawing.Icon.ExtractAssociatedIcon(Path.Combine(AppContext.BaseDirectory, "TorleNix.exe"));
        var menu = new System.Windows.Forms.ContextMenuStrip();
        menu.Items.Add(I18n.T("trayOpen"), null, (_, _) => window.RestoreFromTray());
        menu.Items.Add(I18n.T("trayExit"), null, (_, _) => window.ExitApplication());
        _notifyIcon = new System.Windows.Forms.NotifyIcon
        {
            Icon = icon,
            Text = "TorleNix",
            ContextMenuStrip = menu,
            Visible = true
        };
        _notifyIcon.DoubleClick += (_, _) => window.RestoreFromTray();
    }

    public void Dispose()
    {
        _notifyIcon.Visible = false;
        _notifyIcon.ContextMenuStrip?.Dispose();
        _notifyIcon.Icon?.Dispose();
        _notifyIcon.Dispose();
    }
}
