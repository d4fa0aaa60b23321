/*
 * A modal dialog reports the outcome of a VAT number check and hands the user's choice back to the
 * caller. One constructor presents a VIES lookup result, the other a VAT number whose format is
 * wrong; both can add a suggested correction through ShowCorrection. Callers use ShowDecision,
 * which blocks until a button closes the window and then returns Decision. Continuing is only
 * offered for non-Invalid VIES results, and the malformed-format dialog offers Close alone.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using System.Windows.Navigation;

namespace TorleNix;

public partial class ViesDecisionWindow : Window
{
    /// <summary>
    /// Also checked inside Continue_Click, so an Invalid result cannot yield Continue even if the
    /// button raises a click. It stays false in the malformed-format constructor.
    /// </summary>
    readonly bool _mayContinue;
    /// <summary>
    /// Closing the window any way other than Retry or Continue leaves Cancel.
    /// </summary>
    public ViesDecision Decision { get; private set; } = ViesDecision.Cancel;

    public ViesDecisionWindow(ViesResult result, VatCorrection? correction = null)
    {
        InitializeComponent();
        _mayContinue = result.Status != ViesStatus.Invalid;
        FontFamily = UiFont.Family;
        Title = I18n.T("viesTitle");
        // Any status other than Valid or Invalid gets the "unavailable" texts.
        Heading.Text = I18n.T(result.Status switch
        {
            ViesStatus.Valid => "viesValidTitle",
            ViesStatus.Invalid => "viesInvalidTitle",
            _ => "viesUnavailableTitle"
        });
        Message.Text = I18n.T(result.Status switch
        {
            ViesStatus.Valid => "viesValid",
            ViesStatus.Invalid => "viesInvalid",
            _ => "viesUnavailable"
        });
        ManualViesLabel.Text = I18n.T("viesManualCheck");
        // The manual-check link only appears for Invalid results.
        ManualViesLinkText.Visibility = result.Status == ViesStatus.Invalid ? Visibility.Visible : Visibility.Collapsed;
        // Unlike the texts above, only Valid and Unavailable have their own symbol; Invalid and
        // any other status get the red cross.
        SymbolText.Text = result.Status switch
        {
            ViesStatus.Valid => "✓",
            ViesStatus.Unavailable => "⚠",
            _ => "✕"
        };
        SymbolText.Foreground = result.Status switch
        {
            ViesStatus.Valid => Brushes.ForestGreen,
            ViesStatus.Unavailable => Brushes.DarkOrange,
            _ => Brushes.Firebrick
        };
        // Day/month/year with 24-hour time, in local time.
        var lines = result.CheckedAt.ToLocalTime().ToString("dd/MM/yyyy HH:mm:ss");
        if (!string.IsNullOrWhiteSpace(result.RequestDate))
            lines += "\nVIES request date: " + result.RequestDate;
        // A "---" value is treated like a missing name or address and left out.
        if (!string.IsNullOrWhiteSpace(result.Name) && result.Name != "---") lines += "\n" + result.Name;
        if (!string.IsNullOrWhiteSpace(result.Address) && result.Address != "---") lines += "\n" + result.Address;
        if (!string.IsNullOrWhiteSpace(result.Detail)) lines += "\n" + result.Detail;
        if (correction is not null)
        {
            ShowCorrection(correction, checkedByVies: true);
            // Caps the height at 640, or at the work area minus 60 if smaller; a 600-pixel work
            // area gives 540.
            Height = Math.Min(640, SystemParameters.WorkArea.Height - 60);
        }
        else if (result.Status == ViesStatus.Invalid)
        {
            Height = Math.Min(550, SystemParameters.WorkArea.Height - 60);
        }
        Details.Text = lines;
        RetryButton.Visibility = result.Status == ViesStatus.Unavailable ? Visibility.Visible : Visibility.Collapsed;
        RetryButton.Content = I18n.T("retry");
        ContinueButton.Visibility = _mayContinue ? Visibility.Visible : Visibility.Collapsed;
        // When VIES is unavailable, the label makes clear the user proceeds without a verified
        // number.
        ContinueButton.Content = I18n.T(result.Status == ViesStatus.Unavailable ? "continueWithoutVerification" : "continue");
        CancelButton.Content = I18n.T(result.Status == ViesStatus.Invalid ? "close" : "cancel");
    }

    /// <summary>
    /// The format rule already failed, so no VIES result exists: only Close is shown and Decision
    /// stays Cancel.
    /// </summary>
    public ViesDecisionWindow(VatCheck check, string fullVat, VatCorrection? correction = null)
    {
        InitializeComponent();
        FontFamily = UiFont.Family;
        Title = Heading.Text = I18n.T("vatMalformedTitle");
        SymbolText.Text = "✕";
        SymbolText.Foreground = Brushes.Firebrick;
        Message.Text = I18n.Chinese
            ? $"发票上的增值税识别号：{fullVat}\n此号码的格式不符合 {check.Country} 的规则。"
            : $"ID IVA riportato nella fattura: {fullVat}\nL'ID IVA è formalmente errato per {check.Country}.";
        Details.Text = I18n.Chinese
            ? "应为：" + check.Expected + "\n如不更正发票，入账时可能需要征收增值税。"
            : "Formato atteso: " + check.Expected + "\nSe la fattura non viene corretta, in fase di registrazione contabile potrebbe essere necessario applicare l'IVA.";
        ManualViesLinkText.Visibility = Visibility.Collapsed;
        if (correction is not null)
        {
            ShowCorrection(correction, checkedByVies: false);
            Height = Math.Min(640, SystemParameters.WorkArea.Height - 60);
        }
        RetryButton.Visibility = ContinueButton.Visibility = Visibility.Collapsed;
        CancelButton.Content = I18n.T("close");
    }

    /// <summary>
    /// Original values are upper-cased before formatting; checkedByVies chooses whether the
    /// explanation says VIES was queried with the suggested number or not at all.
    /// </summary>
    void ShowCorrection(VatCorrection correction, bool checkedByVies)
    {
        CorrectionOriginal.Text = string.Format(System.Globalization.CultureInfo.CurrentCulture,
            I18n.T("vatInvoiceId"), correction.OriginalFullVat.ToUpperInvariant(),
            correction.OriginalCountry.ToUpperInvariant(), correction.OriginalIdCodice);
        CorrectionSuggested.Text = string.Format(System.Globalization.CultureInfo.CurrentCulture,
            I18n.T("vatSuggestedId"), correction.CorrectedFullVat);
        CorrectionExplanation.Text = I18n.T(checkedByVies ? "vatViesUsedSuggested" : "vatViesNotChecked");
        CorrectionAction.Text = I18n.T("vatCorrectSource");
        CorrectionNotice.Visibility = Visibility.Visible;
    }

    public ViesDecision ShowDecision()
    {
        // Returns only after one of the handlers below, or the window's own close, has closed the
        // dialog.
        ShowDialog();
        return Decision;
    }

    void Retry_Click(object sender, RoutedEventArgs e) { Decision = ViesDecision.Retry; Close(); }
    void Continue_Click(object sender, RoutedEventArgs e) { if (!_mayContinue) return; Decision = ViesDecision.Continue; Close(); }
    void Cancel_Click(object sender, RoutedEventArgs e) { Decision = ViesDecision.Cancel; Close(); }

    /// <summary>
    /// Marking the event handled stops the hyperlink's default navigation; the link opens through
    /// the shell's default handler instead.
    /// </summary>
    void ManualViesLink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        e.Handled = true;
        try
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
        }
        catch (Exception exception) when (exception is System.ComponentModel.Win32Exception or InvalidOperationException)
        {
            // On failure the URL is shown with the error so the user can still open it manually.
            MessageBox.Show(this, e.Uri.AbsoluteUri + "\n" + exception.Message,
                I18n.T("viesManualCheck"), MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
