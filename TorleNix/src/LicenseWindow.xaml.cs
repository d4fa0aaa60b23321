/*
 * A WPF dialog for licensing the program in two ways: offline, with an activation code bound to a
 * PC code, or online, with a Keygen key bound to a machine fingerprint. The constructor fills both
 * identity boxes, sets the localized text and shows the stored licence check. ShowStatus reports
 * offline checks and ShowKeygenResult reports Keygen results; both refresh the Keygen expiry
 * banner first. The two async Keygen handlers share the _busy flag through SetBusy, so only one
 * server call runs at a time. A successful activation ends the dialog with DialogResult true.
 */
using System.Windows;
using System.Windows.Media;
using ElriVio;

namespace TorleNix;

public partial class LicenseWindow : Window
{
    /// <summary>
    /// When true, the close button reads "close" instead of the exit text, and a valid Keygen
    /// activation or renewal leaves the window open. An offline activation closes the window either
    /// way.
    /// </summary>
    private readonly bool _allowClose;
    /// <summary>
    /// Changed only through SetBusy while a Keygen call is awaited; the handlers that test it
    /// return at once, so a second click cannot start an overlapping call or open the update
    /// window.
    /// </summary>
    private bool _busy;

    public LicenseWindow(bool allowClose = false)
    {
        _allowClose = allowClose;
        InitializeComponent();
        FontFamily = UiFont.Family;

        try
        {
            // If the PC code cannot be computed, the box shows the error text and offline
            // activation is disabled; CopyPcButton_Click tests that button's state so the error
            // text is not copied as a code.
            PcCodeBox.Text = LicenseProtocol.CurrentPcCode();
        }
        catch (Exception ex)
        {
            PcCodeBox.Text = ex.Message;
            ActivateButton.IsEnabled = false;
        }

        try
        {
            // Same pattern as above: a failed fingerprint shows the error and disables both Keygen
            // activation and the copy button that CopyKeygenPcButton_Click tests.
            KeygenFingerprintBox.Text = KeygenIdentity.CurrentFingerprint(KeygenDeployment.Product.FingerprintDomain);
        }
        catch (Exception ex)
        {
            KeygenFingerprintBox.Text = ex.Message;
            ActivateKeygenButton.IsEnabled = false;
            CopyKeygenPcButton.IsEnabled = false;
        }

        ApplyLanguage();
        ShowStatus(LicenseStore.CheckCurrent());
    }

    private void ApplyLanguage()
    {
        Heading.Text = I18n.T("licenseWindowTitle");
        VersionText.Text = "v" + (typeof(App).Assembly.GetName().Version?.ToString(3) ?? "?");
        Title = Heading.Text + " · " + VersionText.Text;
        HelpText.Text = I18n.T("licenseHelp");
        PcLabel.Text = I18n.T("licensePcCode");
        CopyPcButton.Content = I18n.T("licenseCopyPc");
        ActivationLabel.Text = I18n.T("licenseActivationCode");
        ActivateButton.Content = I18n.T("licenseActivateOffline");
        KeygenLabel.Text = I18n.T("keygenCodeLabel");
        KeygenPcLabel.Text = I18n.T("keygenPcLabel");
        CopyKeygenPcButton.Content = I18n.T("keygenCopyPc");
        ActivateKeygenButton.Content = I18n.T("keygenActivate");
        VerifyRenewalButton.Content = I18n.T("keygenRenewal");
        SiteUpdatesLabel.Text = I18n.T("siteUpdatesSection");
        SiteUpdatesHint.Text = I18n.T("siteUpdatesSectionHint");
        CheckUpdatesButton.Content = I18n.T("siteCheckNow");
        CheckUpdatesButton.ToolTip = "https://www.docs-portal.example/aggiornamenti/";
        RemoteSupportButton.Content = I18n.T("remoteSupport");
        RemoteSupportButton.ToolTip = I18n.T("remoteSupportHint");
        CloseButton.Content = I18n.T(_allowClose ? "close" : "licenseExit");
        OfflineNote.Text = I18n.T("licenseOfflineNote");
    }

    private void ShowStatus(LicenseCheck check)
    {
        UpdateKeygenExpiryBanner();
        StatusText.Foreground = check.IsValid ? Brushes.ForestGreen : Brushes.Firebrick;
        // A valid licence with details shows a base message or a Keygen message with only the
        // expiry date, and any other licence shows its ID and expiry date. Dates use the current
        // culture's short "d" format.
        if (check.IsValid && check.Details is not null)
        {
            StatusText.Text = LicenseStore.IsBase(check)
                ? string.Format(System.Globalization.CultureInfo.CurrentCulture, I18n.T("licenseBaseValid"), check.Details.ExpiresOn.ToString("d", System.Globalization.CultureInfo.CurrentCulture))
                : LicenseStore.IsKeygen(check)
                    ? string.Format(System.Globalization.CultureInfo.CurrentCulture, I18n.T("keygenValid"), check.Details.ExpiresOn.ToString("d", System.Globalization.CultureInfo.CurrentCulture))
                    : string.Format(System.Globalization.CultureInfo.CurrentCulture, I18n.T("licenseValid"), check.Details.LicenseId, check.Details.ExpiresOn.ToString("d", System.Globalization.CultureInfo.CurrentCulture));
            return;
        }

        if (check.Failure == LicenseFailure.Expired && check.Details is not null)
        {
            StatusText.Text = string.Format(
                System.Globalization.CultureInfo.CurrentCulture,
                I18n.T(LicenseStore.IsBase(check) ? "licenseBaseExpired" : "licenseExpired"),
                check.Details.ExpiresOn.ToString("d", System.Globalization.CultureInfo.CurrentCulture));

            return;
        }

        // The resource key is built from the enum name, so a failure named Expired that arrives
        // without details looks up "licenseFailureExpired".
        StatusText.Text = I18n.T("licenseFailure" + check.Failure);
    }

    private void CopyPcButton_Click(object sender, RoutedEventArgs e)
    {
        // Copies only when the PC code was computed, because otherwise the box holds an exception
        // message.
        if (ActivateButton.IsEnabled)
        {
            Clipboard.SetText(PcCodeBox.Text);
        }
    }

    private void CopyKeygenPcButton_Click(object sender, RoutedEventArgs e)
    {
        if (CopyKeygenPcButton.IsEnabled)
        {
            Clipboard.SetText(KeygenFingerprintBox.Text);
        }
    }

    private void ActivateButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            LicenseCheck check = LicenseStore.Activate(ActivationBox.Text);
            ShowStatus(check);
            if (check.IsValid)
            {
                // Setting DialogResult on a window opened with ShowDialog closes it, so the caller
                // learns of the activation from the return value.
                DialogResult = true;
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException)
        {
            // Only I/O, access and invalid-operation errors, such as a failed save, are shown here
            // in red after the save-error text; other exceptions propagate out of the handler.
            StatusText.Foreground = Brushes.Firebrick;
            StatusText.Text = I18n.T("licenseSaveError") + " " + ex.Message;
        }
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }

    private void RemoteSupportButton_Click(object sender, RoutedEventArgs e)
    {
        RemoteSupportUi.Launch(this);
    }

    private async void ActivateKeygenButton_Click(object sender, RoutedEventArgs e)
    {
        if (_busy)
        {
            return;
        }

        // Disabling every action button before the await keeps the UI consistent with _busy until
        // the finally block resets it.
        SetBusy(true);
        try
        {
            KeygenAccess result = await LicenseStore.ActivateKeygenAsync(KeygenKeyBox.Text, CancellationToken.None);
            ShowKeygenResult(result);
            if (result.IsValid && !_allowClose)
            {
                DialogResult = true;
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException or System.Security.Cryptography.CryptographicException)
        {
            // The listed exception types are turned into a NetworkError result carrying the
            // exception message, so they appear through the same path as server answers.
            ShowKeygenResult(new KeygenAccess(KeygenAccessKind.NetworkError, ex.Message, null, null, false));
        }
        finally
        {
            SetBusy(false);
        }
    }

    private async void VerifyRenewalButton_Click(object sender, RoutedEventArgs e)
    {
        if (_busy)
        {
            return;
        }

        SetBusy(true);
        try
        {
            // The renewal check reads no key from the box; it works from what LicenseStore already
            // holds, with the default, never-cancelled token.
            KeygenAccess result = await LicenseStore.RefreshKeygenAsync(default);
            ShowKeygenResult(result);
            if (result.IsValid && !_allowClose)
            {
                DialogResult = true;
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException or System.Security.Cryptography.CryptographicException)
        {
            ShowKeygenResult(new KeygenAccess(KeygenAccessKind.NetworkError, ex.Message, null, null, false));
        }
        finally
        {
            SetBusy(false);
        }
    }

    private void CheckUpdatesButton_Click(object sender, RoutedEventArgs e)
    {
        if (_busy)
        {
            return;
        }

        // Opened as an owned modal window, so this dialog stays blocked until the update window
        // closes.
        var win = new UpdateWindow(available: null) { Owner = this };
        win.ShowDialog();
    }

    private void ShowKeygenResult(KeygenAccess result)
    {
        UpdateKeygenExpiryBanner();
        // The stored licence is checked again so the colour and text can account for a licence
        // that stays valid while the Keygen answer is negative.
        LicenseCheck annualCheck = LicenseStore.CheckCurrent();
        bool annualValid = annualCheck.IsValid;
        // Green when either the Keygen result or the stored licence is valid; red only when both
        // fail.
        StatusText.Foreground = result.IsValid || annualValid ? Brushes.ForestGreen : Brushes.Firebrick;
        // Annual Keygen licence expired but stored licence valid gives the base note or the
        // licence ID and expiry; expired with no valid stored licence gives the annual-expired
        // text; in every other case the Keygen message is shown.
        StatusText.Text = result.AnnualLicenseExpired && annualValid
            ? LicenseStore.IsBase(annualCheck)
                ? I18n.T("keygenAnnualNotActiveBase")
                : string.Format(System.Globalization.CultureInfo.CurrentCulture, I18n.T("licenseValid"), annualCheck.Details?.LicenseId, annualCheck.Details?.ExpiresOn.ToString("d", System.Globalization.CultureInfo.CurrentCulture))
            : result.AnnualLicenseExpired
                ? I18n.T("keygenAnnualExpired")
                : result.Message;
 }

    /// <summary>
    /// Shows the annual Keygen expiry, which is not the offline certificate's: a current licence
    /// shows both, otherwise the last signed certificate gives the last known date. A state that
    /// cannot be read shows its error in the note instead of throwing.
    /// </summary>
    private void UpdateKeygenExpiryBanner()
    {
        // Both labels are reset on every call so that text from an earlier state does not survive
        // a change of state.
        KeygenExpiryLabel.Text = I18n.T("keygenExpiryLabel");
        KeygenExpiryDate.Text = I18n.T("keygenExpiryUnknown");
        try
        {
            KeygenLicenseManager keygen = LicenseStore.Keygen;
            DateTimeOffset now = DateTimeOffset.UtcNow;
            KeygenAccess access = keygen.CheckLocal(now);
            if (access.IsValid)
            {
                // A valid state puts the licence expiry in the date field and the certificate's
                // offline limit in the note, or clears the note when no certificate expiry is
                // known.
                if (access.LicenseExpiresAt is { } licenseExpiry) KeygenExpiryDate.Text = FormatTimestamp(licenseExpiry);
                KeygenExpiryNote.Text = access.ExpiresAt is { } certificateExpiry
                    ? string.Format(System.Globalization.CultureInfo.CurrentCulture, I18n.T("keygenOfflineUntil"), FormatTimestamp(certificateExpiry))
                    : "";
                return;
            }

            if (access.Kind == KeygenAccessKind.NoActivation)
            {
                KeygenExpiryNote.Text = I18n.T("keygenExpiryNotActivated");
                return;
            }

            // With no current licence, the last signed certificate still gives the last known
            // expiry; without one, the note falls back to the access message.
            if (keygen.LastSignedCertificate(now) is { } last)
            {
                KeygenExpiryLabel.Text = I18n.T("keygenLastKnownExpiryLabel");
                KeygenExpiryDate.Text = FormatTimestamp(last.LicenseExpiresAt);
                // Suspended and Revoked come from a denial stored by Keygen; an offline certificate
                // that has only run out is not one.
                KeygenExpiryNote.Text = I18n.T(access.Kind is KeygenAccessKind.Suspended or KeygenAccessKind.Revoked
                    ? "keygenLastKnownDenied" : "keygenLastKnownNote");
            }
            else
            {
                KeygenExpiryNote.Text = access.Message;
            }
        }
        catch (Exception ex)
        {
            // The error goes into the note instead of reaching the caller, and the base-licence
            // suffix below is still added. Trim drops the leading space when the note was empty.
            KeygenExpiryNote.Text = ex.Message;
        }

        // Without a current Keygen licence, the base licence still grants use until it ends.
        if (DateOnly.FromDateTime(DateTime.Now) <= LicenseStore.BaseExpiresOn)
            KeygenExpiryNote.Text = (KeygenExpiryNote.Text + " " + I18n.T("keygenBaseStillValid")).Trim();
    }

    private void SetBusy(bool busy)
    {
        // Every Keygen call passes through here twice, once to set the flag and once in its
        // finally block to clear it.
        _busy = busy;
        ActivateKeygenButton.IsEnabled = !busy;
        VerifyRenewalButton.IsEnabled = !busy;
        CheckUpdatesButton.IsEnabled = !busy;
        ActivateButton.IsEnabled = !busy;
    }

    internal static string FormatTimestamp(DateTimeOffset value)
    {
        // Converted to the machine's local time and printed with a fixed pattern and invariant
        // culture, so the layout is day/month/year, 24-hour time and UTC offset in every language.
        return value.ToLocalTime().ToString("dd/MM/yyyy HH:mm zzz", System.Globalization.CultureInfo.InvariantCulture);
    }
}
