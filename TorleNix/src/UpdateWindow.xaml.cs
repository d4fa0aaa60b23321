/*
 * Shows whether a newer build than the running assembly is published and can download and launch
 * it. A caller may pass known metadata to the constructor; otherwise the Loaded handler runs a
 * check. CheckAsync and InstallButton_Click both refuse to start while _busy is set. Each stores
 * its timed CancellationTokenSource in _operation so that closing the window cancels it. Each ends
 * in a finally block that clears _operation and calls SetBusy(false). _available holds the
 * metadata being offered, and it decides whether the install button can be enabled.
 */
using System.Diagnostics;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Media;
using TorleNix;
using MileVik;

namespace TorleNix;

public partial class UpdateWindow : Window
{
    /// <summary>
    /// Metadata of the newer build being offered; null means there is nothing to install, and
    /// SetBusy then keeps the install button disabled.
    /// </summary>
    SiteUpdateMetadata? _available;
    /// <summary>
    /// Token source of the check or download in progress, set only for its duration so
    /// Window_Closing has something to cancel.
    /// </summary>
    CancellationTokenSource? _operation;
    /// <summary>
    /// Re-entrancy guard, because the async void handlers can be triggered again while an earlier
    /// one is awaiting.
    /// </summary>
    bool _busy;

    public UpdateWindow(SiteUpdateMetadata? available = null)
    {
        // Assigned before ApplyLanguage runs, so the "ready" status text is written only when no
        // metadata was supplied.
        _available = available;
        InitializeComponent();
        FontFamily = UiFont.Family;
        ApplyLanguage();
        if (available is not null) ShowAvailable(available);
    }

    private void ApplyLanguage()
    {
        Title = Heading.Text = I18n.T("siteUpdatesTitle");
        // ToString(3) gives major.minor.build; "?" appears when the assembly has no version.
        string version = typeof(App).Assembly.GetName().Version?.ToString(3) ?? "?";
        InstalledVersionText.Text = string.Format(CultureInfo.CurrentCulture, I18n.T("siteInstalledVersion"), version);
        SourceText.Text = I18n.T("siteUpdateSource") + "\nhttps://www.docs-updates.example/aggiornamenti/";
        CheckNowButton.Content = I18n.T("siteCheckNow");
        InstallButton.Content = I18n.T("siteDownloadInstall");
        OpenSiteButton.Content = I18n.T("siteOpenArchive");
        CloseButton.Content = I18n.T("close");
        SafetyText.Text = I18n.T("siteUpdateSafety");
        if (_available is null) StatusText.Text = I18n.T("siteUpdateReady");
    }

    private async void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // Only checks automatically when the caller supplied no metadata, so a known update is not
        // fetched twice.
        if (_available is null) await CheckAsync();
    }

    /// <summary>
    /// Cancelling makes the awaited client call throw OperationCanceledException, which the
    /// handlers' catch filters turn into a status message.
    /// </summary>
    private void Window_Closing(object? sender, CancelEventArgs e) => _operation?.Cancel();
    private async void CheckNowButton_Click(object sender, RoutedEventArgs e) => await CheckAsync();

    private async Task CheckAsync()
    {
        if (_busy) return;
        SetBusy(true);
        StatusText.Foreground = Brushes.SteelBlue;
        StatusText.Text = I18n.T("siteChecking");
        UpdateDetails.Visibility = Visibility.Collapsed;
        // Cleared up front so that a failed check leaves the install button disabled when
        // SetBusy(false) runs.
        _available = null;
        try
        {
            // After 20 seconds the token cancels and the check ends with the failure message.
            using var deadline = new CancellationTokenSource(TimeSpan.FromSeconds(20));
            _operation = deadline;
            using var client = new SiteUpdateClient();
            // Falls back to 1.0.0 when the assembly carries no version.
            Version installed = typeof(App).Assembly.GetName().Version ?? new Version(1, 0, 0);
            SiteUpdateCheck result = await client.CheckAsync(installed, deadline.Token);
            switch (result.Status)
            {
                case SiteUpdateStatus.Current:
                    StatusText.Foreground = Brushes.ForestGreen;
                    StatusText.Text = I18n.T("siteCurrent");
                    break;
                // An Available result without metadata falls through to the default branch and is
                // reported as a missing catalog.
                case SiteUpdateStatus.Available when result.Update is not null:
                    ShowAvailable(result.Update);
                    break;
                default:
                    StatusText.Foreground = Brushes.DarkOrange;
                    StatusText.Text = I18n.T("siteCatalogMissing");
                    break;
            }
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException or CryptographicException or OperationCanceledException or InvalidOperationException)
        {
            StatusText.Foreground = Brushes.Firebrick;
            StatusText.Text = I18n.T("siteCheckFailed") + " " + ex.Message;
        }
        finally
        {
            _operation = null;
            SetBusy(false);
        }
    }

    private void ShowAvailable(SiteUpdateMetadata update)
    {
        _available = update;
        StatusText.Foreground = Brushes.ForestGreen;
        StatusText.Text = I18n.T("siteUpdateAvailable");
        AvailableVersionText.Text = string.Format(CultureInfo.CurrentCulture, I18n.T("siteAvailableVersion"), update.Version);
        // Chinese notes are used only when the UI is Chinese and they are non-blank; otherwise the
        // Italian notes are shown.
        ReleaseNotesText.Text = I18n.Chinese && !string.IsNullOrWhiteSpace(update.NotesZh) ? update.NotesZh : update.NotesIt;
        UpdateDetails.Visibility = Visibility.Visible;
        // During CheckAsync this stays false because _busy is set; SetBusy(false) in the finally
        // block enables it afterwards.
        InstallButton.IsEnabled = !_busy;
    }

    private async void InstallButton_Click(object sender, RoutedEventArgs e)
    {
        if (_busy || _available is null) return;
        // Snapshot, so later changes to _available cannot alter the download that is under way.
        SiteUpdateMetadata update = _available;
        MessageBoxResult result = MessageBox.Show(this, I18n.T("siteInstallConfirm"),
            I18n.T("siteUpdatesTitle"), MessageBoxButton.YesNo, MessageBoxImage.Warning);
        if (result != MessageBoxResult.Yes) return;
        SetBusy(true);
        DownloadProgress.Visibility = Visibility.Visible;
        DownloadProgress.Value = 0;
        try
        {
            using var deadline = new CancellationTokenSource(TimeSpan.FromMinutes(20));
            _operation = deadline;
            using var client = new SiteUpdateClient();
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "BradeTor", "Docs", "Updates");
            var progress = new Progress<double>(value =>
            {
                // Progress arrives as a fraction, for example 0.425 becomes 42.5, and is clamped
                // to 0–100; Progress<T> invokes this on the UI thread it was created on.
                DownloadProgress.Value = Math.Clamp(value * 100, 0, 100);
                StatusText.Text = string.Format(CultureInfo.CurrentCulture, I18n.T("siteDownloading"), DownloadProgress.Value);
            });
            string archive = await client.DownloadAsync(update, folder, progress, deadline.Token);
            StatusText.Text = I18n.T("siteVerifiedInstalling");
            // The metadata is validated again and the result goes to the installer; exceptions of
            // the filtered types end up in the failure message.
            UpdateInstaller.LaunchVerifiedArchive(archive, SiteUpdateProtocol.Validate(update));
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException or CryptographicException or OperationCanceledException or InvalidOperationException or UnauthorizedAccessException)
        {
            StatusText.Foreground = Brushes.Firebrick;
            StatusText.Text = I18n.T("siteInstallFailed") + " " + ex.Message;
        }
        finally
        {
            _operation = null;
            SetBusy(false);
            // The bar is hidden whatever the outcome, including cancellation.
            DownloadProgress.Visibility = Visibility.Collapsed;
        }
    }

    private void SetBusy(bool busy)
    {
        _busy = busy;
        CheckNowButton.IsEnabled = !busy;
        // Install needs both an idle window and metadata to act on.
        InstallButton.IsEnabled = !busy && _available is not null;
        CloseButton.IsEnabled = !busy;
    }

    private void OpenSiteButton_Click(object sender, RoutedEventArgs e)
    {
        // UseShellExecute is required on .NET Core and later for a URL to open in the default
        // browser.
        try { Process.Start(new ProcessStartInfo("https://www.docs-updates.example/aggiornamenti/") { UseShellExecute = true }); }
        catch (Exception ex) when (ex is IOException or System.ComponentModel.Win32Exception or InvalidOperationException) { StatusText.Text = I18n.T("siteOpenFailed") + " " + ex.Message; }
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e) => Close();
}
