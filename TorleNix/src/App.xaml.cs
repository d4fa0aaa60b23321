/*
 * Starts the app in one of two ways. With "--backup-only" it runs a scheduled backup and exits
 * without any window. Otherwise it keeps one instance per session through a named mutex, and a
 * later launch only signals a named event that wakes this instance. It then passes the disclaimer
 * and licence gates and finally shows the main window. OnExit releases the wait registration, the
 * event and the mutex.
 */
using System.Threading;
using System.Windows;
using ElriVio;

namespace TorleNix;

/// <summary>
/// Logica di interazione per App.xaml
/// </summary>
public partial class App : Application
{
    private const string InstanceMutexName = @"Local\TorleNix.SingleInstance";
    private const string RestoreEventName = @"Local\TorleNix.Restore";

    private Mutex _instanceMutex;
    private EventWaitHandle _restoreEvent;
    private RegisteredWaitHandle _restoreRegistration;
    private bool _ownsInstanceMutex;

    private void App_Startup(object sender, StartupEventArgs e)
    {
        // Closing the disclaimer or licence dialog must not end the process on its own, so every
        // early exit below calls Shutdown explicitly.
        ShutdownMode = ShutdownMode.OnExplicitShutdown;
        // This path skips the instance check and both gates; with manual false, Run does nothing
        // unless the backup is due or overdue.
        if (e.Args.Contains("--backup-only", StringComparer.OrdinalIgnoreCase))
        {
            BackupService.Run(SettingsStore.Load(), DateTimeOffset.Now, false);
            Shutdown();
            return;
        }

        if (!BecomePrimaryInstance())
        {
            Shutdown();
            return;
        }

        if (!DisclaimerAcceptanceStore.IsAccepted())
        {
            // Until the disclaimer is accepted, the window is the only reachable surface and
            // closing it exits the process.
            if (new DisclaimerWindow(requireAcceptance: true).ShowDialog() != true)
            {
                Shutdown();
                return;
            }
            // If acceptance cannot be stored, the process exits rather than going on without a
            // saved acceptance.
            try
            {
                DisclaimerAcceptanceStore.Save();
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidDataException)
            {
                MessageBox.Show(I18n.T("disclaimerSaveError") + "\n" + ex.Message, I18n.T("error"), MessageBoxButton.OK, MessageBoxImage.Error);
                Shutdown();
                return;
            }
        }

        LicenseCheck startup = LicenseStore.CheckCurrent();
        if (!startup.IsValid && new LicenseWindow().ShowDialog() != true)
        {
            Shutdown();
            return;
        }

        // A shortcut failure does not stop startup; the message is kept so the warning can be
        // owned by the main window once it is shown.
        string desktopShortcutWarning = null;
        try
        {
            DesktopShortcutService.EnsureShortcut();
        }
        catch (Exception ex)
        {
            desktopShortcutWarning = ex.Message;
        }

        MainWindow main = new MainWindow();
        MainWindow = main;
        // From here, closing the last window ends the process.
        ShutdownMode = ShutdownMode.OnLastWindowClose;
        main.Show();
        main.EnableTrayIcon();
        SessionEnding += (_, _) => main.AllowClose();
        main.ShowExpiryAlertIfNeeded();
        if (desktopShortcutWarning is not null)
        {
            MessageBox.Show(main,
                I18n.T("desktopShortcutError") + "\n" + desktopShortcutWarning,
                I18n.T("error"), MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    private bool BecomePrimaryInstance()
    {
        // The event is opened before the mutex, so a losing instance always has a handle it can
        // signal.
        _restoreEvent = new EventWaitHandle(false, EventResetMode.AutoReset, RestoreEventName);
        _instanceMutex = new Mutex(true, InstanceMutexName, out bool createdNew);
        // If the mutex already existed, this process does not own it, and OnExit must then skip
        // ReleaseMutex, which would throw.
        _ownsInstanceMutex = createdNew;
        if (!createdNew)
        {
            _restoreEvent.Set();
            return false;
        }

        // With an AutoReset event and executeOnlyOnce false, every Set from a later launch runs
        // the callback once, on a thread-pool thread.
        _restoreRegistration = ThreadPool.RegisterWaitForSingleObject(
            _restoreEvent,
            (_, timedOut) =>
            {
                if (timedOut)
                {
                    return;
                }

                // The callback is not on the UI thread, so window work is marshalled through the
                // Dispatcher.
                Dispatcher.BeginInvoke(() =>
                {
                    // A visible dialog over the main window is brought forward first. Before the
                    // main window exists, as during the gates, the last window is activated
                    // instead.
                    if (MainWindow is MainWindow main)
                    {
                        Window existing = Windows.Cast<Window>()
                            .LastOrDefault(window => !ReferenceEquals(window, main) && window.IsVisible);
                        if (existing is not null)
                        {
                            existing.Activate();
                        }
                        else
                        {
                            main.RestoreFromTray();
                        }

                        return;
                    }

                    Windows.Cast<Window>().LastOrDefault()?.Activate();
                });
            },
            null,
            Timeout.Infinite,
            false);

        return true;
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // The wait is unregistered before the event is disposed, so no callback runs on a disposed
        // handle.
        _restoreRegistration?.Unregister(null);
        _restoreEvent?.Dispose();
        if (_ownsInstanceMutex)
        {
            _instanceMutex?.ReleaseMutex();
        }

        _instanceMutex?.Dispose();
        base.OnExit(e);
    }
}
