namespace TorleNix;

/// <summary>
/// The notification-area icon that keeps the program reachable while the main window is hidden.
/// A double click or "Open" restores the window; "Exit" ends the program. Disposing removes the
/// icon.
/// </summary>
public sealed class TrayIconService : IDisposable
{
    private readonly System.Windows.Forms.NotifyIcon _notifyIcon;
    private readonly System.Windows.Forms.ToolStripItem _openItem;
    private readonly System.Windows.Forms.ToolStripItem _exitItem;

    public TrayIconService(MainWindow window)
    {
        // The program's icon is read from its own executable, the file the desktop shortcut also
        // points at. It is read first, so a missing file throws before anything else is created.
        System.Drawing.Icon? icon = System.Drawing.Icon.ExtractAssociatedIcon(Path.Combine(AppContext.BaseDirectory, "TorleNix.exe"));
        var menu = new System.Windows.Forms.ContextMenuStrip();
        _openItem = menu.Items.Add("", null, (_, _) => window.RestoreFromTray());
        _exitItem = menu.Items.Add("", null, (_, _) => window.ExitApplication());
        ApplyLanguage();
        _notifyIcon = new System.Windows.Forms.NotifyIcon
        {
            Icon = icon,
            Text = "TorleNix",
            ContextMenuStrip = menu,
            Visible = true
        };
        _notifyIcon.DoubleClick += (_, _) => window.RestoreFromTray();
    }

    /// <summary>
    /// The menu follows the window's language; the window calls this whenever it changes.
    /// </summary>
    public void ApplyLanguage()
    {
        _openItem.Text = I18n.T("trayOpen");
        _exitItem.Text = I18n.T("trayExit");
    }

    public void Dispose()
    {
        _notifyIcon.Visible = false;
        _notifyIcon.ContextMenuStrip?.Dispose();
        _notifyIcon.Icon?.Dispose();
        _notifyIcon.Dispose();
    }
}
