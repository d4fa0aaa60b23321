/*
 * Shows the usage terms in Chinese or Italian, in one of two modes chosen at construction. In
 * acceptance mode, Accept returns a dialog result of true only once both checkboxes are ticked,
 * and Decline returns false. In read-only mode the acceptance controls are hidden and the one
 * remaining button closes the window. Changing the language box writes the shared I18n.Chinese
 * flag and then rewrites every text through ApplyLanguage.
 */
using System.Windows;

namespace TorleNix;

public partial class DisclaimerWindow : Window
{
    private readonly bool _requireAcceptance;

    public DisclaimerWindow(bool requireAcceptance = true)
    {
        _requireAcceptance = requireAcceptance;
        InitializeComponent();
        FontFamily = UiFont.Family;
        DisclaimerLanguageBox.SelectedIndex = I18n.Chinese ? 1 : 0;
        if (!requireAcceptance)
        {
            AcceptancePanel.Visibility = Visibility.Collapsed;
            AcceptButton.Visibility = Visibility.Collapsed;
            DeclineButton.Content = I18n.T("close");
        }
        ApplyLanguage();
    }

    private void ApplyLanguage()
    {
        Title = Heading.Text = I18n.Chinese ? "使用条款、许可及责任分配" : "Condizioni d'uso, licenza e responsabilità";
        VersionText.Text = I18n.Chinese ? "BradeTor Srl · 版本 2026-10-12.2" : "BradeTor Srl · versione 2026-10-12.2";
        DisclaimerText.Text = DisclaimerTerms.Text(I18n.Chinese);
        GeneralAcceptanceCheck.Content = I18n.Chinese ? "我已阅读并接受使用条款" : "Ho letto e accetto le condizioni d'uso";
        LiabilityAcceptanceCheck.Content = I18n.Chinese ? "我另行确认关于更新、保证和责任的第 6、8、9 条" : "Approvo specificamente le clausole 6, 8 e 9 su aggiornamenti, garanzie e responsabilità";
        AcceptButton.Content = I18n.Chinese ? "接受并继续" : "Accetto e continuo";
        DeclineButton.Content = _requireAcceptance
            ? I18n.Chinese ? "不接受 · 退出" : "Non accetto · Esci"
            : I18n.T("close");
    }

    private void DisclaimerLanguageBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        // DisclaimerText is null only until InitializeComponent assigns it, so this skips
        // selection events raised while the XAML is still loading.
        if (DisclaimerText is null)
        {
            return;
        }

        I18n.Chinese = DisclaimerLanguageBox.SelectedIndex == 1;
        ApplyLanguage();
    }

    private void AcceptanceChanged(object sender, RoutedEventArgs e)
    {
        if (AcceptButton is not null)
        {
            // IsChecked is a nullable bool, so an indeterminate box counts as unticked.
            AcceptButton.IsEnabled = GeneralAcceptanceCheck.IsChecked == true && LiabilityAcceptanceCheck.IsChecked == true;
        }
    }

    private void Accept_Click(object sender, RoutedEventArgs e)
    {
        // This check means true is only returned in acceptance mode with both boxes ticked.
        if (!_requireAcceptance || !AcceptButton.IsEnabled)
        {
            return;
        }

        DialogResult = true;
    }

    private void Decline_Click(object sender, RoutedEventArgs e)
    {
        if (_requireAcceptance)
        {
            DialogResult = false;
        }
        else
        {
            // In read-only mode the window closes without setting DialogResult.
            Close();
        }
    }
}
