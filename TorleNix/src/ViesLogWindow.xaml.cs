using System.Windows;

namespace TorleNix;

public partial class ViesLogWindow : Window
{
    /// <summary>
    /// Read once in the constructor; later file changes are not shown until the window is reopened.
    /// </summary>
    private IReadOnlyList<ViesLogEntry> _entries;
    public ViesLogWindow()
    {
        InitializeComponent();
        FontFamily = UiFont.Family;
        _entries = ViesLogStore.ReadAll(null);
        EntriesGrid.ItemsSource = _entries;
        Title = Heading.Text = I18n.T("viesLogTitle");
        DescriptionText.Text = I18n.T("viesLogDescription");
        CheckedAtColumn.Header = I18n.T("viesLogCheckedAt");
        InvoiceNumberColumn.Header = I18n.T("logInvoiceNumber");
        CustomerColumn.Header = I18n.T("logCustomer");
        SourceVatColumn.Header = I18n.T("viesLogSourceVat");
        CheckedVatColumn.Header = I18n.T("viesLogCheckedVat");
        OutcomeColumn.Header = I18n.T("viesLogOutcome");
        ViesDateColumn.Header = I18n.T("viesLogViesDate");
        HttpStatusColumn.Header = "HTTP";
        EvidenceHeading.Text = I18n.T("viesLogTechnicalHeading");
        EvidenceNote.Text = I18n.T("viesLogTechnicalNote");
        ResponseExpander.Header = I18n.T("viesLogSoapResponse");
        ExportButton.Content = I18n.T("logExportCsv");
        ClearButton.Content = I18n.T("logClear");
        // Export and clear are enabled only when the log held entries at the time the window
        // opened.
        ExportButton.IsEnabled = ClearButton.IsEnabled = _entries.Count > 0;
        CloseButton.Content = I18n.T("close");
        UpdateCount();
        // Preselects the first entry so the evidence panel is filled on open; with an empty log
        // this is null and the select-entry prompt shows.
        EntriesGrid.SelectedItem = _entries.FirstOrDefault();
        UpdateEvidence();
    }

    private void EntriesGrid_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        => UpdateEvidence();

    private void UpdateEvidence()
    {
        // SelectionChanged can fire during InitializeComponent, before the evidence controls
        // exist, so each control is null-checked before use.
        if (EvidenceDetailsBox is null || EntriesGrid.SelectedItem is not ViesLogEntry entry)
        {
            if (EvidenceDetailsBox is not null)
                EvidenceDetailsBox.Text = I18n.T("viesLogSelectEntry");
            if (ResponseXmlBox is not null)
                ResponseXmlBox.Text = "";
            if (ResponseExpander is not null)
                ResponseExpander.IsEnabled = false;
            return;
        }

        // Entries without technical evidence get a fixed notice instead of blank hash and time
        // fields.
        if (!entry.HasTechnicalEvidence)
        {
            EvidenceDetailsBox.Text = I18n.T("viesLogLegacyEntry");
            ResponseXmlBox.Text = "";
            ResponseExpander.IsEnabled = false;
            return;
        }

        EvidenceDetailsBox.Text = string.Join(Environment.NewLine,
            $"{I18n.T("viesLogLocalId")}: {entry.LocalRequestId}",
            $"{I18n.T("viesLogStarted")}: {Iso(entry.StartedAtUtc)} · {I18n.T("viesLogCompleted")}: {Iso(entry.CompletedAtUtc)}",
            $"API: {entry.Endpoint} · {entry.HttpMethod} SOAP {entry.SoapOperation}",
            $"HTTP: {entry.HttpStatusCode?.ToString() ?? "—"} · {I18n.T("viesLogServerDate")}: {Iso(entry.ServerDateUtc)} · {I18n.T("viesLogViesDate")}: {entry.RequestDate}",
            $"SHA-256 {I18n.T("viesLogRequest")}: {entry.RequestSha256}",
            $"SHA-256 {I18n.T("viesLogResponse")}: {entry.ResponseSha256}",
            $"{I18n.T("viesLogDetails")}: {entry.Detail}");
        ResponseXmlBox.Text = entry.ResponseXml;
        // An empty SOAP reply leaves the expander disabled so it cannot open onto an empty box.
        ResponseExpander.IsEnabled = entry.ResponseXml.Length > 0;
        // Collapsed on every selection so the raw XML never stays open from the previous entry.
        ResponseExpander.IsExpanded = false;
    }

    /// <summary>
    /// Normalises to UTC so values recorded with different offsets read alike; for example 10:00 at
    /// +02:00 shows as "08:00:00 UTC". A null value shows as a dash.
    /// </summary>
    internal static string Iso(DateTimeOffset? value) =>
        value?.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss 'UTC'") ?? "—";

    private void UpdateCount() =>
        PathText.Text = string.Format(I18n.T("viesLogCountPath"), _entries.Count, ViesLogStore.FilePath);

    private void ExportButton_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new Microsoft.Win32.SaveFileDialog { Filter = "CSV (*.csv)|*.csv", FileName = "registro-verifiche-vies.csv" };
        if (dialog.ShowDialog(this) != true)
            return;
        try
        {
            ViesLogStore.ExportCsv(dialog.FileName, _entries);
            _ = MessageBox.Show(this, I18n.T("logExported"), I18n.T("viesLogTitle"), MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or System.Text.Json.JsonException)
        {
            _ = MessageBox.Show(this, ex.Message, I18n.T("error"), MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void ClearButton_Click(object sender, RoutedEventArgs e)
    {
        // No is the default button, so pressing Enter does not delete the log.
        if (MessageBox.Show(this, I18n.T("viesLogClearConfirm"), I18n.T("logClear"),
                MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) != MessageBoxResult.Yes)
            return;
        try
        {
            // The store is cleared before the view is reset, so a failed delete keeps the old view.
            ViesLogStore.Clear(null);
            _entries = [];
            EntriesGrid.ItemsSource = _entries;
            ExportButton.IsEnabled = ClearButton.IsEnabled = false;
            UpdateCount();
            _ = MessageBox.Show(this, I18n.T("viesLogCleared"), I18n.T("viesLogTitle"), MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _ = MessageBox.Show(this, ex.Message, I18n.T("error"), MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e) => Close();
}
