/*
 * Shows the declaration log in a grid with translated headers and lets the user export those
 * entries to CSV or delete the log file. _entries is a snapshot read once in the constructor,
 * newest first. The grid, the export and the count text all use this snapshot, so entries appended
 * while the window is open are neither shown nor exported. Clearing deletes the file and resets
 * the snapshot and controls together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace TorleNix;

public partial class DeclarationLogWindow : Window
{
    /// <summary>
    /// Replaced only by ClearButton_Click after a successful delete.
    /// </summary>
    IReadOnlyList<DeclarationLogEntry> _entries;

    public DeclarationLogWindow()
    {
        InitializeComponent();
        FontFamily = UiFont.Family;
        // An exception from ReadAll on a damaged log is not caught here, so it propagates out of
        // the constructor.
        _entries = DeclarationLogStore.ReadAll();
        EntriesGrid.ItemsSource = _entries;
        Title = Heading.Text = I18n.T("declarationLogTitle");
        DescriptionText.Text = I18n.T("declarationLogDescription");
        GeneratedColumn.Header = I18n.T("logGeneratedAt");
        InvoiceDateColumn.Header = I18n.T("logInvoiceDate");
        NumberColumn.Header = I18n.T("logInvoiceNumber");
        AmountColumn.Header = I18n.T("logAmount");
        CurrencyColumn.Header = I18n.T("logCurrency");
        CustomerColumn.Header = I18n.T("logCustomer");
        ViesOutcomeColumn.Header = I18n.T("viesLogOutcome");
        WarningColumn.Header = I18n.T("logWarning");
        ExportButton.Content = I18n.T("logExportCsv");
        ClearButton.Content = I18n.T("logClear");
        // With an empty log both buttons start disabled, so their handlers only run when at least
        // one entry was loaded.
        ExportButton.IsEnabled = _entries.Count > 0;
        ClearButton.IsEnabled = _entries.Count > 0;
        CloseButton.Content = I18n.T("close");
        // The count and the file path are passed, in that order, as the format arguments.
        PathText.Text = string.Format(I18n.T("logCountPath"), _entries.Count, DeclarationLogStore.FilePath);
    }

    void ExportButton_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new SaveFileDialog
        {
            Filter = "CSV (*.csv)|*.csv",
            FileName = "registro-dichiarazioni.csv"
        };
        // ShowDialog returns a nullable bool, and anything but true, such as a cancel, returns
        // without writing a file.
        if (dialog.ShowDialog(this) != true) return;
        try
        {
            DeclarationLogStore.ExportCsv(dialog.FileName, _entries);
            MessageBox.Show(this, I18n.T("logExported"), I18n.T("declarationLogTitle"),
                MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex) when (
            ex is IOException or UnauthorizedAccessException or System.Text.Json.JsonException)
        {
            MessageBox.Show(this, ex.Message, I18n.T("error"), MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    void ClearButton_Click(object sender, RoutedEventArgs e)
    {
        // No is the default result, so only an explicit Yes goes on to delete the log.
        if (MessageBox.Show(this, I18n.T("logClearConfirm"), I18n.T("logClear"),
                MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) != MessageBoxResult.Yes)
            return;
        try
        {
            DeclarationLogStore.Clear();
            // The window is updated to match the deleted file without reading it again.
            _entries = [];
            EntriesGrid.ItemsSource = _entries;
            ExportButton.IsEnabled = false;
            ClearButton.IsEnabled = false;
            PathText.Text = string.Format(I18n.T("logCountPath"), 0, DeclarationLogStore.FilePath);
            MessageBox.Show(this, I18n.T("logCleared"), I18n.T("declarationLogTitle"),
                MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            MessageBox.Show(this, ex.Message, I18n.T("error"), MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    void CloseButton_Click(object sender, RoutedEventArgs e) => Close();
}
