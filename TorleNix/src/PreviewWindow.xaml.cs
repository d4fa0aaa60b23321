using System.Windows;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;

namespace TorleNix;

public partial class PreviewWindow : Window
{
    readonly string _pdfPath;
    readonly string _fileName;
    readonly string? _printPath;
    readonly string? _printFileName;
    /// <summary>
    /// Set once the PDF has finished loading in the viewer; printing waits for it.
    /// </summary>
    bool _loaded;
    /// <summary>
    /// Set on close, when the viewer is disposed, possibly while it is still starting.
    /// </summary>
    bool _closed;

    /// <summary>
    /// The path of the last saved copy; null until the user saves.
    /// </summary>
    public string? SavedPath { get; private set; }

    /// <summary>
    /// The preview of a generated declaration and CMR. The print path, when given, is the short
    /// version offered beside the full PDF.
    /// </summary>
    public PreviewWindow(string pdfPath, Invoice invoice, string? printPath)
        : this(pdfPath, I18n.T("previewTitle"), FileNameFor(invoice, ""))
    {
        _printPath = printPath;
        DraftText.Text = I18n.T(SettingsStore.Load().OmitArrivalDate ? "draftNoArrivalDate" : "draft");
        DraftNotice.Visibility = Visibility.Visible;
        if (printPath is null) return;
        PrintSelectionButton.Content = I18n.T("printShortVersion");
        PrintSelectionButton.Visibility = Visibility.Visible;
        // The short version is saved under the invoice's name as well, marked as such.
        _printFileName = FileNameFor(invoice, "-breve");
    }

    public PreviewWindow(string pdfPath, string title, string fileName)
    {
        _pdfPath = pdfPath;
        _fileName = fileName;
        InitializeComponent();
        FontFamily = UiFont.Family;
        Title = Heading.Text = title;
        PrintButton.Content = I18n.T("print");
        SaveButton.Content = I18n.T("save");
        CloseButton.Content = I18n.T("close");
    }

    /// <summary>
    /// Characters that Windows refuses in a file name, such as the slash of "12/A", become dashes.
    /// </summary>
    static string FileNameFor(Invoice invoice, string suffix)
    {
        string number = string.Concat(invoice.Number.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '-' : c));
        return "Dichiarazione-CMR-fattura-" + number + suffix + ".pdf";
    }

    async void Window_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            // The browser profile lives in the user's profile, since the program folder may not be
            // writable.
            CoreWebView2Environment environment = await CoreWebView2Environment.CreateAsync(null,
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BradeTor", "WebView2"));
            await Viewer.EnsureCoreWebView2Async(environment);
        }
        catch (WebView2RuntimeNotFoundException)
        {
            // Without the WebView2 runtime the PDF cannot be shown or printed here, but it can
            // still be saved and opened elsewhere.
            Viewer.Visibility = Visibility.Collapsed;
            NoPreviewText.Text = I18n.T("noPreview");
            NoPreviewText.Visibility = Visibility.Visible;
            return;
        }
        // A window closed while the viewer was starting has disposed it, and simply stays closed.
        catch (Exception) when (_closed) { return; }
        if (_closed) return;
        Viewer.NavigationCompleted += (_, args) => _loaded = args.IsSuccess;
        Viewer.Source = new Uri(_pdfPath);
    }

    /// <summary>
    /// The viewer is released on close so that the caller can delete the temporary PDF.
    /// </summary>
    void Window_Closed(object? sender, EventArgs e)
    {
        _closed = true;
        Viewer.Dispose();
    }

    void PrintButton_Click(object sender, RoutedEventArgs e)
    {
        if (!_loaded || Viewer.CoreWebView2 is null)
        {
            MessageBox.Show(this, I18n.T("printUnavailable"), Title, MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }
        Viewer.CoreWebView2.ShowPrintUI();
    }

    void PrintSelectionButton_Click(object sender, RoutedEventArgs e)
    {
        if (_printPath is null || _printFileName is null) return;
        new PreviewWindow(_printPath, I18n.T("printSelectionTitle"), _printFileName)
        { Owner = this }.ShowDialog();
    }

    void SaveButton_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new SaveFileDialog
        {
            Filter = "PDF (*.pdf)|*.pdf",
            FileName = _fileName
        };
        // Null (dialog dismissed) and false are both treated as cancel.
        if (dialog.ShowDialog(this) != true) return;
        try
        {
            File.Copy(_pdfPath, dialog.FileName, true);
            SavedPath = dialog.FileName;
            MessageBox.Show(this, I18n.T("saved"), Title, MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            MessageBox.Show(this, ex.Message, I18n.T("error"), MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    void CloseButton_Click(object sender, RoutedEventArgs e) => Close();
}
