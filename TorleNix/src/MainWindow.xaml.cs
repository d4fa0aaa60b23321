/*
 * Runs the main window of a WPF app that turns XML invoices into transport documents, and also
 * hosts the settings page, USB backups, licence status and tray behaviour. The constructor fills
 * the controls from the saved settings, and ApplyLanguage then draws every text and redraws the
 * parts that depend on state. All parts read _settings, and only SaveContacts replaces it after a
 * successful save. Generate checks the licence, saves the page, validates the inputs and the buyer
 * VAT number, then loops over VIES checks. It builds the PDFs in a temporary folder, logs them,
 * shows a preview and deletes the files. Closing the window only minimizes it, or hides it to the
 * tray, unless an exit was requested first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Win32;
using ElriVio;
using MileVik;

namespace TorleNix;

public partial class MainWindow : Window
{
    /// <summary>
    /// The invoice on screen, taken from _invoices by SelectInvoice. It stays null until a file is
    /// parsed, and Generate and the redraws do nothing while it is null. Generate never modifies
    /// it: a corrected VAT number goes into a local copy.
    /// </summary>
    private Invoice? _invoice;
    /// <summary>
    /// Every invoice parsed from the current file, in file order. BodyBox lists them with the same
    /// indexes, so a selected index can be used directly as an index into this list.
    /// </summary>
    private IReadOnlyList<Invoice> _invoices = [];
    /// <summary>
    /// Loaded once at construction. SaveContacts replaces the whole object only after the store has
    /// written it, so an invalid or unsaved page never reaches the code that reads it.
    /// </summary>
    private StudioSettings _settings = SettingsStore.Load();
    /// <summary>
    /// Empty until a file loads. ApplyLanguage shows the translated "no file" text only while it is
    /// empty, so a loaded path is never overwritten.
    /// </summary>
    private string _filePath = "";
    private bool _showSettings;
    /// <summary>
    /// The status is kept as a translation key, not as text, so ApplyLanguage can show it again in
    /// the new language. Null means no status is shown.
    /// </summary>
    private string? _importStatusKey;
    /// <summary>
    /// True while a scheduled backup is running on the thread pool. Timer ticks that arrive during
    /// the run return at once, so two scheduled runs never overlap.
    /// </summary>
    private bool _backupRunning;
    /// <summary>
    /// MinValue makes the 15-minute gap in RunBackupIfDue pass on the first check after start-up.
    /// </summary>
    private DateTimeOffset _lastBackupAttempt = DateTimeOffset.MinValue;
    /// <summary>
    /// The last error from configuring the scheduled task or from a scheduled run, shown under the
    /// backup status. Only a successful BackupTaskScheduler.Apply clears it.
    /// </summary>
    private string _backupTaskError = "";
    /// <summary>
    /// Keeps RefreshKeygenInBackground from starting while an earlier call is still awaiting.
    /// </summary>
    private bool _keygenRefreshing;
    /// <summary>
    /// Makes sure the revocation message box appears at most once per session.
    /// </summary>
    private bool _revocationAlertShown;
    private DateTimeOffset _lastKeygenAttempt = DateTimeOffset.MinValue;
    /// <summary>
    /// Null until the background update check finds an available version. ApplyLanguage uses it to
    /// rebuild the banner text, and the update window receives it.
    /// </summary>
    private SiteUpdateMetadata? _availableSiteUpdate;
    /// <summary>
    /// DispatcherTimer ticks on the UI thread, so the handlers can touch controls directly. Both
    /// timers start in Window_Loaded and stop in OnClosed.
    /// </summary>
    private readonly DispatcherTimer _licenseTimer = new() { Interval = TimeSpan.FromMinutes(1) };
    private readonly DispatcherTimer _backupTimer = new() { Interval = TimeSpan.FromMinutes(1) };
    /// <summary>
    /// Null unless EnableTrayIcon managed to create it. OnClosing hides the window only when it
    /// exists, so without it the window stays minimized on the taskbar.
    /// </summary>
    private TrayIconService? _trayIcon;
    /// <summary>
    /// Set by AllowClose. Until it is set, OnClosing turns every close into a minimize.
    /// </summary>
    private bool _exitRequested;

    public MainWindow()
    {
        InitializeComponent();
        FontFamily = UiFont.Family;
        // The sidebar: the EU flag, the studio's telephone and WhatsApp lines as the about text
        // gives them, and the WeChat QR code.
        EuropeanFlagImage.Source = new BitmapImage(new Uri(Path.Combine(AppContext.BaseDirectory, "Assets", "eu-flag.png")));
        // The about text is split into lines. First throws InvalidOperationException when no line
        // starts with the prefix, so the translation must contain a "Tel." line and a "WhatsApp"
        // line.
        string[] about = I18n.T("aboutText").Split('\n');
        StudioPhoneText.Text = about.First(line => line.StartsWith("Tel.", StringComparison.Ordinal));
        StudioWhatsAppText.Text = about.First(line => line.StartsWith("WhatsApp", StringComparison.Ordinal));
        WeChatQrImage.Source = new BitmapImage(new Uri(Path.Combine(AppContext.BaseDirectory, "Assets", "wechat-qr.png")));
        EmailBox.Text = _settings.Contacts.Email;
        WhatsAppBox.Text = _settings.Contacts.WhatsApp;
        WeChatBox.Text = _settings.Contacts.WeChat;
        XmlFolderBox.Text = _settings.XmlFolder;
        // A copy count of 1 selects index 0. SaveContacts adds the one back, and ApplyLanguage
        // labels three items.
        DeclarationCopiesBox.SelectedIndex = _settings.DeclarationCopies - 1;
        CmrCopiesBox.SelectedIndex = _settings.CmrCopies - 1;
        ManualGoodsDescriptionsCheck.IsChecked = _settings.ManualGoodsDescriptions;
        // The invariant culture matches the invariant parse in SaveContacts, so the value reads
        // back the same under any regional format.
        BackupIntervalDaysBox.Text = _settings.BackupIntervalDays
            .ToString(CultureInfo.InvariantCulture);
        BackupTimeBox.Text = _settings.BackupTime;
        // The first fill selects the saved drive by its marker id. ApplyLanguage refreshes the
        // list again with translated placeholder texts.
        RefreshBackupDrives();
        UseBuyerLanguageCheck.IsChecked = _settings.UseBuyerLanguage;
        OmitArrivalDateCheck.IsChecked = _settings.OmitArrivalDate;
        AdvancedCmrModeCheck.IsChecked = _settings.AdvancedCmrMode;
        BuyerLanguageBox.ItemsSource = DeclarationLanguages.Choices;
        StartWithWindowsCheck.IsChecked = _settings.StartWithWindows;
        AutoCorrectVatCheck.IsChecked = _settings.AutoCorrectVatIds;
        // This runs before the window is loaded, so LanguageBox_SelectionChanged ignores it, and
        // ApplyLanguage is called explicitly on the next line.
        LanguageBox.SelectedIndex = I18n.Chinese ? 1 : 0;
        ApplyLanguage();
        UpdateLicenseStatus();
        // The handlers are attached here, but the timers tick only after Window_Loaded starts
        // them.
        _licenseTimer.Tick += LicenseTimer_Tick;
        _backupTimer.Tick += BackupTimer_Tick;
    }

    private void LanguageBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Selection events raised while the window is still being built are ignored, because the
        // constructor calls ApplyLanguage itself.
        if (!IsLoaded) return;
        // Index 1 is Chinese and any other index is the default language. The same mapping is used
        // when the combo is set from I18n.Chinese.
        I18n.Chinese = LanguageBox.SelectedIndex == 1;
        ApplyLanguage();
    }

    /// <summary>
    /// Sets every text of the window in the current language, then redraws the parts that format
    /// their own texts. The chosen vehicle country is kept across the new list of choices.
    /// </summary>
    private void ApplyLanguage()
    {
        Title = I18n.T("windowTitle");
        PageTitle.Text = I18n.T(_showSettings ? "settingsTitle" : "pageTitle");
        SiteUpdatesButton.Content = I18n.T("siteCheckNow");
        AboutButton.Content = I18n.T("about");
        AboutAppMenuItem.Header = I18n.T("aboutApp");
        ConditionsMenuItem.Header = I18n.T("conditionsMenu");
        GuideButton.Content = I18n.T("guide");
        CustomerInfoButton.Content = I18n.T("customerInfo");
        DocumentsTabButton.Content = I18n.T("documentsTab");
        SettingsTabButton.Content = I18n.T("settingsTab");
        LicenseButton.Content = I18n.T("licenseButton");
        RemoteSupportButton.Content = I18n.T("remoteSupport");
        RemoteSupportButton.ToolTip = I18n.T("remoteSupportHint");

        ContactTitle.Text = I18n.T("contactTitle");
        ContactHint.Text = I18n.T("contactHint");
        EmailLabel.Text = I18n.T("emailLabel");
        WhatsAppLabel.Text = I18n.T("whatsAppLabel");
        WeChatLabel.Text = I18n.T("weChatLabel");
        XmlFolderLabel.Text = I18n.T("xmlFolderLabel");
        BrowseXmlFolderButton.ToolTip = I18n.T("browseFolder");
        XmlFolderHint.Text = I18n.T("xmlFolderHint");
        DeclarationCopiesLabel.Text = I18n.T("declarationCopies");
        // Zip pairs the combo items with the three keys in order and stops at the shorter list, so
        // it never reads past either one.
        foreach ((ComboBoxItem item, string key) in DeclarationCopiesBox.Items.Cast<ComboBoxItem>()
            .Zip(new[] { "oneCopy", "twoCopies", "threeCopies" }))
            item.Content = I18n.T(key);
        CmrCopiesLabel.Text = I18n.T("cmrCopies");
        CmrCopiesHint.Text = I18n.T("cmrCopiesHint");
        ManualGoodsDescriptionsCheck.Content = I18n.T("manualGoodsDescriptions");
        ManualGoodsDescriptionsHint.Text = I18n.T("manualGoodsDescriptionsHint");
        UseBuyerLanguageCheck.Content = I18n.T("useBuyerLanguage");
        UseBuyerLanguageHint.Text = I18n.T("useBuyerLanguageHint");
        OmitArrivalDateCheck.Content = I18n.T("omitArrivalDate");
        OmitArrivalDateHint.Text = I18n.T("omitArrivalDateHint");
        AdvancedCmrModeCheck.Content = I18n.T("advancedCmrMode");
        AdvancedCmrModeHint.Text = I18n.T("advancedCmrModeHint");
        StartWithWindowsCheck.Content = I18n.T("startWithWindows");
        AutoCorrectVatCheck.Content = I18n.T("autoCorrectVat");
        AutoCorrectVatHint.Text = I18n.T("autoCorrectVatHint");
        BackupTitle.Text = I18n.T("backupTitle");
        BackupHint.Text = I18n.T("backupHint");
        BackupDriveLabel.Text = I18n.T("backupDriveLabel");
        RefreshBackupDrivesButton.ToolTip = I18n.T("backupRefreshDrives");
        BackupEveryLabel.Text = I18n.T("backupEvery");
        BackupDaysLabel.Text = I18n.T("backupDaysAt");
        BackupTimeHint.Text = I18n.T("backupTimeHint");
        BackupNowButton.Content = I18n.T("backupNow");
        SaveContactsButton.Content = I18n.T("saveContacts");
        ViewDeclarationLogButton.Content = I18n.T("viewDeclarationLog");
        ViewViesLogButton.Content = I18n.T("viewViesLog");

        OpenBackupSettingsButton.Content = I18n.T("openBackupSettings");
        OpenSiteUpdateButton.Content = I18n.T("siteOpenUpdate");
        // Only the text is rebuilt here. The background check makes the banner visible when it
        // finds an update.
        if (_availableSiteUpdate is { } update)
            SiteUpdateBannerText.Text = string.Format(
                CultureInfo.CurrentCulture, I18n.T("siteHomeAvailable"), update.Version);
        ImportTitle.Text = I18n.T("importTitle");
        DropHint.Text = I18n.T("dropHint");
        ImportButtonTitle.Text = I18n.T("importButton");
        ImportButtonHint.Text = I18n.T("importButtonHint");
        LatestXmlButtonTitle.Text = I18n.T("latestXmlButton");
        LatestXmlButtonHint.Text = I18n.T("latestXmlButtonHint");
        ConfiguredFolderText.Text = string.IsNullOrWhiteSpace(_settings.XmlFolder)
            ? I18n.T("xmlFolderNotSet")
            : string.Format(CultureInfo.CurrentCulture, I18n.T("configuredXmlFolder"), _settings.XmlFolder);
        // Shows the stored key again, so an import status follows the language change.
        ShowImportStatus(_importStatusKey);
        if (_filePath.Length == 0) FileText.Text = I18n.T("noFile");
        InvoiceTitle.Text = I18n.T("invoiceTitle");
        DomesticAlertTitle.Text = I18n.T("domesticAlertTitle");
        DomesticAlertBody.Text = I18n.T("domesticAlertBody");
        ExtraEuAlertTitle.Text = I18n.T("extraEuAlertTitle");
        ExtraEuAlertBody.Text = I18n.T("extraEuAlertBody");
        InputTitle.Text = I18n.T("inputTitle");
        PickupLabel.Text = I18n.T("pickup");
        AlternateDeliveryCheck.Content = I18n.T("alternateDelivery");
        RequiredFieldsTitle.Text = I18n.T("requiredFieldsTitle");
        PackagesLabel.Text = I18n.T("packages");
        PlateLabel.Text = I18n.T("plate");
        VehicleCountryLabel.Text = I18n.T("vehicleCountry");
        OmitReceiverNameText.Text = I18n.T("omitReceiverName");
        GenericReceiverHint.Text = I18n.T("genericReceiverHint");
        ReceiverFirstNameLabel.Text = I18n.T("receiverFirstName");
        ReceiverLastNameLabel.Text = I18n.T("receiverLastName");
        ReceiverDocumentLabel.Text = I18n.T("receiverDocument");
        BuyerLanguageLabel.Text = I18n.T("buyerLanguageLabel");
        BuyerLanguageHint.Text = I18n.T("buyerLanguageHint");
        ManualGoodsTitle.Text = I18n.T("manualGoodsTitle");
        ManualGoodsHint.Text = I18n.T("manualGoodsHint");
        DeclarationGoodsLabel.Text = I18n.T("declarationGoodsLabel");
        CmrGoodsLabel.Text = I18n.T("cmrGoodsLabel");
        AdvancedCmrTitle.Text = I18n.T("advancedCmr");
        AdvancedCmrHint.Text = I18n.T("advancedCmrHint");
        DocumentsLabel.Text = I18n.T("cmrDocuments");
        MarksLabel.Text = I18n.T("cmrMarks");
        PackingLabel.Text = I18n.T("cmrPacking");
        StatNumberLabel.Text = I18n.T("cmrStatNumber");
        GrossWeightLabel.Text = I18n.T("cmrGrossWeight");
        SenderInstructionsLabel.Text = I18n.T("cmrSenderInstructions");
        FreightPaymentLabel.Text = I18n.T("cmrFreightPayment");
        CashOnDeliveryLabel.Text = I18n.T("cmrCashOnDelivery");
        SuccessiveCarriersLabel.Text = I18n.T("cmrSuccessiveCarriers");
        CarrierReservationsLabel.Text = I18n.T("cmrCarrierReservations");
        SpecialAgreementsLabel.Text = I18n.T("cmrSpecialAgreements");
        CarriageChargesLabel.Text = I18n.T("cmrCarriageCharges");
        ActualReceiptDateLabel.Text = I18n.T("cmrActualReceiptDate");
        // This reads the saved OmitArrivalDate, not the checkbox, so the note changes only after
        // the settings are saved.
        DraftNote.Text = I18n.T(_settings.OmitArrivalDate ? "draftNoArrivalDate" : "draft");
        GenerateButton.Content = I18n.T("generate");
        // Assigning a new ItemsSource clears the selection, so the chosen country is read first
        // and put back by value. It survives as long as the new list has an item with the same
        // value.
        object? vehicleCountry = VehicleCountryBox.SelectedValue;
        VehicleCountryBox.ItemsSource = VehicleCountryCatalog.Choices(I18n.Chinese);
        VehicleCountryBox.SelectedValue = vehicleCountry;
        _trayIcon?.ApplyLanguage();

        UpdateDeliveryLabels();
        RefreshBackupDrives();
        RefreshBackupStatus();
        UpdateLicenseStatus();
        // resetAddresses is false, so everything the user typed for the current invoice stays;
        // only the computed texts and visibilities are redrawn.
        RefreshInvoice(resetAddresses: false);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        _licenseTimer.Start();
        _backupTimer.Start();
        // The four tasks start without being awaited. Each one resumes on the UI thread after its
        // awaits and updates controls directly. Their own try blocks handle the failures they
        // list.
        _ = RunBackupIfDue();
        _ = ConfigureBackupTaskInBackground();
        _ = RefreshKeygenInBackground();
        _ = CheckSiteUpdatesInBackground();
        // On a first run with no contacts, the settings page opens with the email box focused.
        // Startup registration is only re-applied when contacts already exist.
        if (!_settings.Contacts.HasAny)
        {
            ShowSection(true);
            ContactPanel.BringIntoView();
            EmailBox.Focus();
        }
        else if (_settings.StartWithWindows)
        {
            // Re-applies the startup registration at each launch while the setting is on. A
            // failure is written to the settings status line instead of a dialog.
            try { StartupService.SetEnabled(true); }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                ContactStatus.Text = I18n.T("startupError") + exception.Message;
            }
        }
    }

    private async Task CheckSiteUpdatesInBackground()
    {
        try
        {
            using CancellationTokenSource timeout = new(TimeSpan.FromSeconds(15));
            using SiteUpdateClient client = new();
            // An assembly with no version is treated as 1.0.0 in the comparison.
            Version currentVersion = typeof(App).Assembly.GetName().Version ?? new Version(1, 0, 0);
            SiteUpdateCheck check = await client.CheckAsync(currentVersion, timeout.Token);
            // Every status other than Available, and a missing update object, leaves the banner
            // hidden and the field null.
            if (check.Status != SiteUpdateStatus.Available || check.Update is null) return;
            _availableSiteUpdate = check.Update;
            SiteUpdateBannerText.Text = string.Format(
                CultureInfo.CurrentCulture, I18n.T("siteHomeAvailable"), check.Update.Version);
            SiteUpdateBanner.Visibility = Visibility.Visible;
        }
        catch (Exception exception) when (
            exception is HttpRequestException or IOException or System.Security.Cryptography.CryptographicException
                or OperationCanceledException or InvalidOperationException) { }
    }

    private void SiteUpdatesButton_Click(object sender, RoutedEventArgs e)
    {
        // Passes the update found by the background check, which is null if none was found or the
        // check has not finished.
        new UpdateWindow(_availableSiteUpdate) { Owner = this }.ShowDialog();
    }

    private void DocumentsTabButton_Click(object sender, RoutedEventArgs e) => ShowSection(false);
    private void SettingsTabButton_Click(object sender, RoutedEventArgs e) => ShowSection(true);

    private void ShowSection(bool settings)
    {
        // Remembered so ApplyLanguage can choose the matching page title.
        _showSettings = settings;
        SettingsSection.Visibility = settings ? Visibility.Visible : Visibility.Collapsed;
        DocumentsSection.Visibility = settings ? Visibility.Collapsed : Visibility.Visible;
        PageTitle.Text = I18n.T(settings ? "settingsTitle" : "pageTitle");
        // The active tab gets the filled accent brush with white text, and the other tab gets
        // white with dark text. New brushes are created on every call.
        DocumentsTabButton.Background = settings ? Brushes.White : new SolidColorBrush(Color.FromRgb(8, 127, 140));
        DocumentsTabButton.Foreground = settings ? new SolidColorBrush(Color.FromRgb(23, 52, 67)) : Brushes.White;
        SettingsTabButton.Background = settings ? new SolidColorBrush(Color.FromRgb(8, 127, 140)) : Brushes.White;
        SettingsTabButton.Foreground = settings ? Brushes.White : new SolidColorBrush(Color.FromRgb(23, 52, 67));
    }

    private void SaveContactsButton_Click(object sender, RoutedEventArgs e)
    {
        // Returns to the documents page only when the save succeeded. On failure the settings page
        // stays open with the reason shown.
        if (SaveContacts()) ShowSection(false);
    }

    /// <summary>
    /// Reads the settings page into _settings and saves it. Nothing is saved while the page holds
    /// no contact, an XML folder that is not an existing full path, or a schedule outside 1–365
    /// days at HH:mm. Only when showErrors is set is the reason written to ContactStatus, with the
    /// settings page shown and the field at fault brought into view.
    /// </summary>
    private bool SaveContacts(bool showErrors = true)
    {
        // Values are trimmed, so a box holding only spaces counts as empty for contacts.HasAny.
        SellerContacts contacts = new()
        {
            Email = EmailBox.Text.Trim(),
            WhatsApp = WhatsAppBox.Text.Trim(),
            WeChat = WeChatBox.Text.Trim()
        };
        string xmlFolder = XmlFolderBox.Text.Trim();
        string backupTime = BackupTimeBox.Text.Trim();
        // NumberStyles.None rejects signs, inner spaces and separators: "7" passes, while "+7",
        // "1,000", "0" and "366" fail. The time must also pass BackupSchedule.IsValidTime.
        bool scheduleValid = int.TryParse(BackupIntervalDaysBox.Text.Trim(), NumberStyles.None,
                CultureInfo.InvariantCulture, out int intervalDays)
            && intervalDays is >= 1 and <= 365 && BackupSchedule.IsValidTime(backupTime);
        // The checks run in order (contacts, then folder, then schedule), and only the first
        // failure is reported. An empty folder is allowed, but a relative path such as "docs" or a
        // missing directory is rejected.
        string? error = !contacts.HasAny ? "contactsRequired"
            : xmlFolder.Length > 0 && !(Path.IsPathFullyQualified(xmlFolder) && Directory.Exists(xmlFolder))
                ? "xmlFolderInvalid"
            : !scheduleValid ? "backupScheduleInvalid"
            : null;
        if (error is not null)
        {
            if (showErrors)
                ShowSettingsError(I18n.T(error), error == "contactsRequired" ? EmailBox
                    : error == "xmlFolderInvalid" ? XmlFolderBox : BackupIntervalDaysBox);
            return false;
        }

        // The "no drive" placeholder has an empty id and root, which store "no backup". A
        // "missing" entry keeps the saved id and root, so an unplugged drive stays configured.
        UsbBackupDrive? drive = BackupDriveBox.SelectedItem as UsbBackupDrive;
        // The copy counts are the combo index plus one, the inverse of the constructor.
        StudioSettings settings = new()
        {
            Contacts = contacts,
            XmlFolder = xmlFolder,
            DeclarationCopies = DeclarationCopiesBox.SelectedIndex + 1,
            CmrCopies = CmrCopiesBox.SelectedIndex + 1,
            ManualGoodsDescriptions = ManualGoodsDescriptionsCheck.IsChecked == true,
            BackupIntervalDays = intervalDays,
            BackupTime = backupTime,
            BackupDriveId = drive?.MarkerId ?? "",
            BackupDriveRoot = drive?.Root ?? "",
            UseBuyerLanguage = UseBuyerLanguageCheck.IsChecked == true,
            OmitArrivalDate = OmitArrivalDateCheck.IsChecked == true,
            AdvancedCmrMode = AdvancedCmrModeCheck.IsChecked == true,
            StartWithWindows = StartWithWindowsCheck.IsChecked == true,
            AutoCorrectVatIds = AutoCorrectVatCheck.IsChecked == true
        };
        try
        {
            SettingsStore.Save(settings);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // On a failed write, _settings keeps the old values and false is returned, so Generate
            // and Backup now stop.
            if (showErrors) ShowSettingsError(exception.Message, SaveContactsButton);
            return false;
        }
        // Replaced only after the store accepted the new values.
        _settings = settings;
        ContactStatus.Text = I18n.T("contactsSaved");
        // A startup registration failure overwrites the "saved" text, even though the settings
        // themselves were saved.
        try { StartupService.SetEnabled(settings.StartWithWindows); }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            ContactStatus.Text = I18n.T("startupError") + exception.Message;
        }
        // The scheduled task is rebuilt from the new settings without blocking the UI, and its
        // error shows up in the backup status.
        _ = ConfigureBackupTaskInBackground();
        // ApplyLanguage redraws every text that follows the settings: the XML folder line, the
        // draft note, the backup drives and status, the licence status and the loaded invoice.
        ApplyLanguage();
        return true;
    }

    /// <summary>
    /// Generate saves the settings too, while their page may be hidden, so the page is shown, the
    /// field at fault brought into view and focused, and then the reason beside the save button.
    /// </summary>
    private void ShowSettingsError(string message, Control field)
    {
        // The message is set before ShowSection, which does not touch ContactStatus.
        ContactStatus.Text = message;
        ShowSection(true);
        field.BringIntoView();
        field.Focus();
        // The status is scrolled into view last, after the field, so the message stays visible.
        ContactStatus.BringIntoView();
    }

    private void RefreshBackupDrivesButton_Click(object sender, RoutedEventArgs e)
    {
        RefreshBackupDrives();
    }

    private void RefreshBackupDrives()
    {
        // Returns while the combo box is not available.
        if (BackupDriveBox is null) return;
        // The on-screen choice is kept, so a refresh does not drop a selection that has not been
        // saved yet.
        UsbBackupDrive? previous = BackupDriveBox.SelectedItem as UsbBackupDrive;
        List<UsbBackupDrive> drives =
        [
            new UsbBackupDrive("", I18n.T("backupNoDrive"), "")
        ];
        drives.AddRange(BackupService.AvailableDrives());
        // The placeholder has MarkerId "" rather than null, so choosing "no drive" on screen gives
        // wantedId "". The saved id is then ignored and nothing is marked missing.
        string wantedId = previous?.MarkerId ?? _settings.BackupDriveId;
        // If no detected drive carries the wanted id, a "missing" entry with the saved root and
        // that id is added. Saving then keeps the configuration.
        if (wantedId.Length > 0 && drives.All(choice => !choice.MarkerId.Equals(wantedId, StringComparison.OrdinalIgnoreCase)))
            drives.Add(new UsbBackupDrive(_settings.BackupDriveRoot, string.Format(
                CultureInfo.CurrentCulture, I18n.T("backupDriveMissing"),
                _settings.BackupDriveRoot), wantedId));
        BackupDriveBox.ItemsSource = drives;
        // Match order: the same root as the previous choice, then the same marker id, then the
        // placeholder. For example, drive "E:\" chosen on screen and still plugged in stays
        // selected.
        BackupDriveBox.SelectedItem = drives.FirstOrDefault(choice =>
            previous?.Root is { Length: > 0 } && choice.Root.Equals(previous.Root, StringComparison.OrdinalIgnoreCase))
            ?? drives.FirstOrDefault(choice =>
                wantedId.Length > 0 && choice.MarkerId.Equals(wantedId, StringComparison.OrdinalIgnoreCase))
            ?? drives[0];
    }

    private void RefreshBackupStatus()
    {
        // Returns while the status controls are not available.
        if (BackupStatusText is null || BackupWarningBanner is null) return;
        BackupState state = BackupStateStore.Load();
        DateTimeOffset now = DateTimeOffset.Now;
        // The warning banner follows BackupService.IsOverdue at the current moment, so each timer
        // tick can show or hide it.
        bool overdue = BackupService.IsOverdue(_settings, state, now);
        BackupWarningBanner.Visibility = overdue ? Visibility.Visible : Visibility.Collapsed;
        BackupWarningText.Text = overdue ? I18n.T("backupOverdue") : "";
        // With no drive set, the line reads "not configured". Otherwise it shows the last success
        // in local time (short "g" format) and its destination, or "never completed".
        string last = _settings.BackupDriveId.Length == 0
            ? I18n.T("backupNotConfigured")
            : state.LastSuccessfulUtc is { } success
                ? string.Format(CultureInfo.CurrentCulture, I18n.T("backupLastSuccess"),
                    success.ToLocalTime().ToString("g", CultureInfo.CurrentCulture), state.LastDestination)
                : I18n.T("backupNeverCompleted");
        string lastError = state.LastError;
        // Both stored errors are appended on their own lines after the status, each passed through
        // FriendlyBackupError.
        if (lastError.Length > 0) last += "\n" + I18n.T("backupLastError") + FriendlyBackupError(lastError);
        if (_backupTaskError.Length > 0)
            last += "\n" + I18n.T("backupTaskError") + FriendlyBackupError(_backupTaskError);
        BackupStatusText.Text = last;
    }

    private static string FriendlyBackupError(string error)
    {
        // Error text containing the marker goes to BackupTaskScheduler.ReadableError. Any other
        // text is shown as it is.
        return error.Contains("#< CLIXML", StringComparison.OrdinalIgnoreCase)
            ? BackupTaskScheduler.ReadableError(error)
            : error;
    }

    private async void BackupNowButton_Click(object sender, RoutedEventArgs e)
    {
        // Saves the page silently first, so the backup uses what is on screen. If the page is
        // invalid, nothing happens and no message is shown.
        if (!SaveContacts(showErrors: false)) return;
        // Disabled until the finally block, so a second click cannot start a parallel run.
        BackupNowButton.IsEnabled = false;
        try
        {
            // Runs on the thread pool. Unlike the scheduled path, this does not check or set
            // _backupRunning.
            BackupAttempt attempt = await Task.Run(() =>
                BackupService.Run(_settings, DateTimeOffset.Now, true));
            // The status is refreshed before any warning, so the line behind the dialog is already
            // up to date.
            RefreshBackupStatus();
            if (!attempt.Completed)
                MessageBox.Show(this, attempt.Message, I18n.T("backupTitle"),
                    MessageBoxButton.OK, MessageBoxImage.Warning);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or InvalidDataException)
        {
            MessageBox.Show(this, exception.Message, I18n.T("backupTitle"),
                MessageBoxButton.OK, MessageBoxImage.Warning);
        }
        finally
        {
            BackupNowButton.IsEnabled = true;
        }
    }

    private void OpenBackupSettingsButton_Click(object sender, RoutedEventArgs e)
    {
        ShowSection(true);
        BackupSettingsPanel.BringIntoView();
    }

    private async void BackupTimer_Tick(object? sender, EventArgs e)
    {
        // Fires every minute. Whether a backup actually runs is decided in RunBackupIfDue.
        await RunBackupIfDue();
    }

    private async Task RunBackupIfDue()
    {
        // Skips when a run is underway, no drive is configured, or BackupService.HasLogs is false.
        // The status is still refreshed, so the overdue banner follows the clock.
        if (_backupRunning || _settings.BackupDriveId.Length == 0 || !BackupService.HasLogs())
        {
            RefreshBackupStatus();
            return;
        }
        DateTimeOffset now = DateTimeOffset.Now;
        BackupState attemptState = BackupStateStore.Load();
        // && binds tighter than ||. The check skips when the last attempt was under 15 minutes
        // ago, or when the backup is neither due nor overdue. For example, after a failed attempt
        // at 10:00, ticks until 10:14 skip and 10:15 retries.
        if (now - _lastBackupAttempt < TimeSpan.FromMinutes(15)
            || !BackupSchedule.IsDue(_settings, attemptState.LastSuccessfulUtc, now)
            && !BackupService.IsOverdue(_settings, attemptState, now))
        {
            RefreshBackupStatus();
            return;
        }
        // Both are set before the await, so ticks during the run see the flag, and a failing run
        // is not retried for 15 minutes.
        _backupRunning = true;
        _lastBackupAttempt = now;
        try
        {
            // The returned attempt is not used here. The status line reads back the stored state
            // instead.
            await Task.Run(() => BackupService.Run(_settings, now));
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or InvalidDataException)
        {
            // A thrown failure is kept and shown under the task error label until the next
            // successful task configuration.
            _backupTaskError = exception.Message;
        }
        finally
        {
            // Cleared in finally, so a failed run does not block later ticks.
            _backupRunning = false;
            RefreshBackupStatus();
        }
    }

    private async Task ConfigureBackupTaskInBackground()
    {
        try
        {
            // Apply runs on the thread pool. A successful run clears any earlier task error.
            await Task.Run(() => BackupTaskScheduler.Apply(_settings));
            _backupTaskError = "";
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException
            or System.ComponentModel.Win32Exception or InvalidOperationException)
        {
            _backupTaskError = exception.Message;
        }
        RefreshBackupStatus();
    }

    private void ImportButton_Click(object sender, RoutedEventArgs e)
    {
        OpenFileDialog dialog = new() { Filter = I18n.T("xmlFilter"), Multiselect = false };
        // Opens in the configured XML folder when it still exists; otherwise the dialog's default
        // folder is used.
        if (Directory.Exists(_settings.XmlFolder)) dialog.InitialDirectory = _settings.XmlFolder;
        if (dialog.ShowDialog() == true) LoadXml(dialog.FileName);
    }

    private void BrowseXmlFolderButton_Click(object sender, RoutedEventArgs e)
    {
        OpenFolderDialog dialog = new() { Title = I18n.T("xmlFolderLabel") };
        if (Directory.Exists(XmlFolderBox.Text)) dialog.InitialDirectory = XmlFolderBox.Text;
        // Only fills the box. The folder takes effect after SaveContacts validates and stores it.
        if (dialog.ShowDialog(this) == true) XmlFolderBox.Text = dialog.FolderName;
    }

    private void LatestXmlButton_Click(object sender, RoutedEventArgs e)
    {
        // Uses the saved folder, not the text in the box, so unsaved edits do not count.
        string folder = _settings.XmlFolder;
        if (string.IsNullOrWhiteSpace(folder))
        {
            ShowImportStatus("xmlFolderNotSet");
            return;
        }
        if (!Directory.Exists(folder))
        {
            ShowImportStatus("xmlFolderUnavailable");
            return;
        }

        try
        {
            // A null result means the folder holds no file that LatestXmlFinder accepts.
            string? latest = LatestXmlFinder.FindLatest(folder);
            if (latest is null)
            {
                ShowImportStatus("xmlFolderEmpty");
            }
            else
            {
                ShowImportStatus(null);
                LoadXml(latest);
            }
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // Read failures only set the status key; the exception text is not shown.
            ShowImportStatus("xmlFolderReadError");
        }
    }

    private void ShowImportStatus(string? key)
    {
        _importStatusKey = key;
        // A null key hides the line and clears it.
        ImportStatusText.Visibility = key is null ? Visibility.Collapsed : Visibility.Visible;
        ImportStatusText.Text = key is null ? "" : I18n.T(key);
    }

    private void ViewDeclarationLogButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // The catch covers the log window's construction as well as ShowDialog, so a log that
            // cannot be read shows an error box.
            new DeclarationLogWindow { Owner = this }.ShowDialog();
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException
            or JsonException or InvalidDataException)
        {
            MessageBox.Show(this, exception.Message, I18n.T("declarationLogTitle"),
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void ViewViesLogButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            new ViesLogWindow { Owner = this }.ShowDialog();
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException
            or JsonException or InvalidDataException)
        {
            MessageBox.Show(this, exception.Message, I18n.T("viesLogTitle"),
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void Window_DragOver(object sender, DragEventArgs e)
    {
        // The drop cursor is shown only for file drops, and only once contacts are saved.
        e.Effects = _settings.Contacts.HasAny && e.Data.GetDataPresent(DataFormats.FileDrop)
            ? DragDropEffects.Copy : DragDropEffects.None;
        e.Handled = true;
    }

    private void Window_Drop(object sender, DragEventArgs e)
    {
        // Only the first dropped file is used, and a drop with no files does nothing.
        if (e.Data.GetData(DataFormats.FileDrop) is not string[] files || files.Length == 0) return;
        // The extension test ignores case, so ".XML" is accepted.
        if (Path.GetExtension(files[0]).Equals(".xml", StringComparison.OrdinalIgnoreCase)) LoadXml(files[0]);
        else MessageBox.Show(this, I18n.T("xmlOnly"), I18n.T("error"), MessageBoxButton.OK, MessageBoxImage.Warning);
    }

    private void LoadXml(string path)
    {
        // Contacts are required before anything is parsed. The user is sent to the email box, the
        // same way as on a first run.
        if (!_settings.Contacts.HasAny)
        {
            ContactStatus.Text = I18n.T("contactsRequired");
            ShowSection(true);
            ContactPanel.BringIntoView();
            EmailBox.Focus();
            return;
        }

        try
        {
            // A single file can contain several invoices. When Parse throws, the state below stays
            // untouched and the previous invoice remains on screen.
            IReadOnlyList<Invoice> invoices = InvoiceParser.Parse(path);
            _invoices = invoices;
            _filePath = path;
            ShowImportStatus(null);
            FileText.Text = path;
            // Each entry reads as a 1-based position, the translated word "invoice", the number
            // and the formatted date.
            BodyBox.ItemsSource = invoices.Select((invoice, index) =>
                $"{index + 1}. {I18n.T("invoice")} {invoice.Number} · {invoice.FormattedDate}").ToList();
            // The picker appears only when the file holds more than one invoice.
            BodyBox.Visibility = invoices.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
            BodyBox.SelectedIndex = 0;
            // Setting SelectedIndex to 0 raises no event when it was already 0, so the first
            // invoice is selected explicitly. SelectInvoice ignores index 0 on an empty list.
            SelectInvoice(0);
            ShowSection(false);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException
            or System.Xml.XmlException or InvalidDataException)
        {
            MessageBox.Show(this, exception.Message, I18n.T("error"), MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void BodyBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Replacing ItemsSource can briefly set the index to -1, which the bounds check ignores.
        if (BodyBox.SelectedIndex >= 0 && BodyBox.SelectedIndex < _invoices.Count)
            SelectInvoice(BodyBox.SelectedIndex);
    }

    private void SelectInvoice(int index)
    {
        if (index < 0 || index >= _invoices.Count) return;
        _invoice = _invoices[index];
        // Choosing another invoice resets every input to that invoice's defaults.
        RefreshInvoice(resetAddresses: true);
    }

    private void RefreshInvoice(bool resetAddresses)
    {
        if (_invoice is not { } invoice) return;
        BuyerLanguagePanel.Visibility = _settings.UseBuyerLanguage
            ? Visibility.Visible : Visibility.Collapsed;
        // A new invoice, or an empty combo, takes the language inferred from the buyer. A plain
        // redraw keeps the user's choice.
        if (resetAddresses || BuyerLanguageBox.SelectedValue is null)
            BuyerLanguageBox.SelectedValue = DeclarationLanguages.InferCode(invoice.Buyer.Nation, invoice.Buyer.VatCountry);
        InvoicePanel.Visibility = Visibility.Visible;
        // The total always uses the it-IT number format, whatever the UI language: 1234.5 shows as
        // "1.234,50".
        InvoiceInfoText.Text = $"{I18n.T("invoice")} {invoice.Number} · {invoice.FormattedDate} · {invoice.DocumentType} · {invoice.Currency} {invoice.Total.ToString("N2", CultureInfo.GetCultureInfo("it-IT"))}\n{invoice.Seller.Name} ({invoice.Seller.FullVat}) → {invoice.Buyer.Name} ({invoice.Buyer.FullVat})";
        // "0.##" shows at most two decimals without trailing zeros, so 3 shows as "3" and 2.456 as
        // "2.46".
        GoodsText.Text = $"{I18n.T("goods")}: {invoice.GoodsQuantity:0.##} {I18n.T("units")}, {invoice.Goods.Count} {I18n.T("lines")}.";
        // Names are deduplicated after mapping, so MP19 and MP21 on the same invoice produce the
        // SEPA text once.
        string payment = invoice.Payments.Count == 0 ? I18n.T("noPayment")
            : string.Join(", ", invoice.Payments.Select(x => PaymentName(x.Code)).Distinct());
        PaymentText.Text = $"{I18n.T("payment")}: {payment}";

        string? blockingError = InvoiceValidation.ErrorCode(invoice);
        bool domesticBuyer = InvoiceValidation.HasDomesticBuyer(invoice);
        bool extraEuBuyer = InvoiceValidation.HasExtraEuBuyer(invoice);
        DomesticAlert.Visibility = domesticBuyer ? Visibility.Visible : Visibility.Collapsed;
        ExtraEuAlert.Visibility = extraEuBuyer ? Visibility.Visible : Visibility.Collapsed;
        VatCheck format = VatFormat.Validate(invoice.Buyer.VatCountry, invoice.Buyer.VatNumber);
        VatCorrection? correction = VatFormat.SuggestCorrection(
            invoice.Buyer.VatCountry, invoice.Buyer.VatNumber);
        // Amber styling and the correction title are used only when a suggestion exists and
        // auto-correction is on. Otherwise the alert is red.
        bool autoCorrecting = correction is not null && _settings.AutoCorrectVatIds;
        // The format alert is shown only for buyers that are neither domestic nor outside the EU.
        VatFormatAlert.Visibility = !domesticBuyer && !extraEuBuyer && !format.IsValid
            ? Visibility.Visible : Visibility.Collapsed;
        VatFormatAlertTitle.Text = I18n.T(autoCorrecting
            ? "vatCorrectionTitle" : "vatFormatAlertTitle");
        VatFormatAlert.Background = new SolidColorBrush(autoCorrecting
            ? Color.FromRgb(255, 245, 229)
            : Color.FromRgb(255, 240, 240));
        VatFormatAlert.BorderBrush = new SolidColorBrush(autoCorrecting
            ? Color.FromRgb(197, 107, 18)
            : Color.FromRgb(186, 27, 27));
        VatFormatAlertTitle.Foreground = new SolidColorBrush(autoCorrecting
            ? Color.FromRgb(147, 75, 8) : Color.FromRgb(159, 17, 17));
        VatFormatAlertBody.Foreground = new SolidColorBrush(autoCorrecting
            ? Color.FromRgb(122, 62, 10) : Color.FromRgb(126, 17, 17));
        // The body lists the invoice id, the expected format, the suggested id when there is one,
        // and then a single line saying whether the correction will be applied.
        string vatBody = string.Format(CultureInfo.CurrentCulture, I18n.T("vatInvoiceId"),
            (invoice.Buyer.VatCountry + invoice.Buyer.VatNumber).ToUpperInvariant(),
            invoice.Buyer.VatCountry.ToUpperInvariant(), invoice.Buyer.VatNumber);
        vatBody += "\n" + string.Format(CultureInfo.CurrentCulture, I18n.T("vatExpectedId"),
            format.Country, format.Expected);
        if (correction is not null)
            vatBody += "\n" + string.Format(CultureInfo.CurrentCulture, I18n.T("vatSuggestedId"),
                correction.CorrectedFullVat);
        vatBody += "\n" + I18n.T(correction is null ? "vatNoSuggestion"
            : (autoCorrecting ? "vatCorrectionActive" : "vatCorrectionDisabled"));
        VatFormatAlertBody.Text = vatBody;
        VatCorrectionAction.Visibility = autoCorrecting ? Visibility.Visible : Visibility.Collapsed;
        VatCorrectionAction.Text = I18n.T("vatCorrectSource");

        List<string> warnings = [];
        // These two codes are left out of the warning text, while any other blocking code is
        // listed. The input panel still hides for them, because it checks blockingError alone.
        if (blockingError is not null and not ("buyerForeignVat" or "buyerExtraEu"))
            warnings.Add(I18n.T(blockingError));
        if (invoice.Buyer.Postcode == "00000") warnings.Add(I18n.T("postcodeWarning"));
        if (invoice.ShippingLineCount > 0) warnings.Add(I18n.T("shippingWarning"));
        InvoiceWarningText.Text = string.Join("\n", warnings);
        // Any blocking code hides every input, so Generate cannot be reached for that invoice.
        InputPanel.Visibility = blockingError is null ? Visibility.Visible : Visibility.Collapsed;

        if (resetAddresses)
        {
            // The pickup address comes from the seller. The delivery address comes from the buyer
            // and stays read-only until an alternate delivery is ticked.
            PickupBox.Text = invoice.Seller.Address;
            AlternateDeliveryCheck.IsChecked = false;
            DeliveryBox.Text = invoice.Buyer.Address;
            DeliveryBox.IsReadOnly = true;
            PlateBox.Text = "";
            PackagesBox.Text = "";
            VehicleCountryBox.SelectedValue = VehicleCountryCatalog
                .DefaultForBuyer(invoice.Buyer);
            ReceiverFirstNameBox.Text = "";
            ReceiverLastNameBox.Text = "";
            ReceiverDocumentBox.Text = "";
            OmitReceiverNameCheck.IsChecked = false;
            // Both goods boxes start from the same editable text; they matter only when manual
            // descriptions are on.
            DeclarationGoodsBox.Text = GoodsDescriptionFormatter.EditableText(invoice);
            CmrGoodsBox.Text = GoodsDescriptionFormatter.EditableText(invoice);
            foreach (TextBox box in new[] { DocumentsBox, MarksBox, PackingBox, StatNumberBox,
                GrossWeightBox, SenderInstructionsBox, FreightPaymentBox, CashOnDeliveryBox,
                SuccessiveCarriersBox, CarrierReservationsBox, SpecialAgreementsBox,
                CarriageChargesBox, ActualReceiptDateBox })
                box.Clear();
            StatusText.Text = I18n.T("statusReady");
        }
        // These run on every redraw, not just on reset, so the panels follow the checkboxes after
        // a language change too.
        UpdateAdvancedCmrVisibility();
        UpdateManualGoodsVisibility();
        UpdateArrivalDateInput();
        UpdateReceiverInput();
    }

    private void AlternateDeliveryCheck_Changed(object sender, RoutedEventArgs e)
    {
        // Checkbox events can arrive before an invoice is loaded or while the box is still being
        // built; both cases are ignored.
        if (_invoice is null || DeliveryBox is null) return;
        bool alternate = AlternateDeliveryCheck.IsChecked == true;
        DeliveryBox.IsReadOnly = !alternate;
        // Ticking clears the box for a new address. Unticking restores the buyer address and
        // discards what was typed.
        DeliveryBox.Text = alternate ? "" : _invoice.Buyer.Address;
        UpdateDeliveryLabels();
        if (alternate) DeliveryBox.Focus();
    }

    private void UpdateDeliveryLabels()
    {
        if (DeliveryLabel is null || AlternateDeliveryCheck is null) return;
        bool alternate = AlternateDeliveryCheck.IsChecked == true;
        DeliveryLabel.Text = I18n.T(alternate ? "deliveryAlternate" : "delivery");
    }

    private void AdvancedCmrModeCheck_Changed(object sender, RoutedEventArgs e)
    {
        UpdateAdvancedCmrVisibility();
    }

    private void ManualGoodsDescriptionsCheck_Changed(object sender, RoutedEventArgs e)
    {
        // The warning appears only when the user turns the option on while the saved setting is
        // off. Re-ticking after it was saved shows nothing.
        if (IsLoaded && ManualGoodsDescriptionsCheck.IsChecked == true && !_settings.ManualGoodsDescriptions)
        {
            MessageBox.Show(this, I18n.T("manualGoodsWarning"),
                I18n.T("manualGoodsTitle"), MessageBoxButton.OK, MessageBoxImage.Warning);
        }
        // The panel follows the checkbox, while Generate reads the saved setting. The two agree
        // because Generate saves the page first.
        UpdateManualGoodsVisibility();
    }

    private void UpdateManualGoodsVisibility()
    {
        if (ManualGoodsPanel is not null)
            ManualGoodsPanel.Visibility = ManualGoodsDescriptionsCheck.IsChecked == true
                ? Visibility.Visible : Visibility.Collapsed;
    }

    private void UpdateAdvancedCmrVisibility()
    {
        if (AdvancedCmrPanel is not null)
            AdvancedCmrPanel.Visibility = AdvancedCmrModeCheck.IsChecked == true
                ? Visibility.Visible : Visibility.Collapsed;
    }

    private void OmitArrivalDateCheck_Changed(object sender, RoutedEventArgs e)
    {
        UpdateArrivalDateInput();
    }

    private void UpdateArrivalDateInput()
    {
        if (ActualReceiptDateBox is not null)
            ActualReceiptDateBox.IsEnabled = OmitArrivalDateCheck.IsChecked != true;
    }

    private void OmitReceiverNameCheck_Changed(object sender, RoutedEventArgs e)
    {
        UpdateReceiverInput();
    }

    private void UpdateReceiverInput()
    {
        if (OmitReceiverNameCheck is null || ReceiverInputGrid is null || GenericReceiverHint is null)
            return;
        bool generic = OmitReceiverNameCheck.IsChecked == true;
        // With a generic receiver, the name fields are hidden and the hint is shown in their
        // place.
        ReceiverInputGrid.Visibility = generic ? Visibility.Collapsed : Visibility.Visible;
        GenericReceiverHint.Visibility = generic ? Visibility.Visible : Visibility.Collapsed;
    }

    private CmrAdditionalFields? ReadAdvancedCmr()
    {
        // This reads the saved mode, not the checkbox, and returns null when advanced CMR fields
        // are off, so TransportInput then has no additional fields.
        if (!_settings.AdvancedCmrMode) return null;
        return new CmrAdditionalFields
        {
            OtherDocuments = DocumentsBox.Text.Trim(),
            Marks = MarksBox.Text.Trim(),
            Packing = PackingBox.Text.Trim(),
            StatisticalNumber = StatNumberBox.Text.Trim(),
            GrossWeight = GrossWeightBox.Text.Trim(),
            SenderInstructions = SenderInstructionsBox.Text.Trim(),
            FreightPayment = FreightPaymentBox.Text.Trim(),
            CashOnDelivery = CashOnDeliveryBox.Text.Trim(),
            SuccessiveCarriers = SuccessiveCarriersBox.Text.Trim(),
            CarrierReservations = CarrierReservationsBox.Text.Trim(),
            SpecialAgreements = SpecialAgreementsBox.Text.Trim(),
            CarriageCharges = CarriageChargesBox.Text.Trim(),
            ActualReceiptDate = ActualReceiptDateBox.Text.Trim()
        };
    }

    /// <summary>
    /// Known payment codes become a name in the current language. The three SEPA codes share one
    /// name, and any other code is shown as it is.
    /// </summary>
    private static string PaymentName(string code) => code switch
    {
        "MP01" => I18n.Chinese ? "现金" : "contanti",
        "MP02" => I18n.Chinese ? "支票" : "assegno",
        "MP05" => I18n.Chinese ? "银行转账" : "bonifico",
        "MP08" => I18n.Chinese ? "支付卡" : "carta di pagamento",
        "MP21" or "MP19" or "MP20" => I18n.Chinese ? "SEPA 直接借记" : "addebito SEPA",
        _ => code
    };

    private async void GenerateButton_Click(object sender, RoutedEventArgs e)
    {
        // The licence is checked first. When it is not valid, EnsureLicensed opens the licence
        // window, and generation stops unless activation succeeds.
        if (!EnsureLicensed()) return;
        if (_invoice is null) return;
        // Saves with visible errors, so _settings matches the page before any of it is read below.
        if (!SaveContacts()) return;
        // A local copy that may be replaced by one with a corrected buyer VAT number. The field
        // keeps the parsed invoice.
        Invoice invoice = _invoice;

        // Checks the boxes in the order plate, packages, pickup, delivery, and focuses the first
        // one that is blank.
        TextBox? required = new[] { PlateBox, PackagesBox, PickupBox, DeliveryBox }
            .FirstOrDefault(box => string.IsNullOrWhiteSpace(box.Text));
        if (required is not null)
        {
            MessageBox.Show(this, I18n.T("missingFields"), I18n.T("error"),
                MessageBoxButton.OK, MessageBoxImage.Warning);
            required.Focus();
            return;
        }
        // Parsed with the current culture. Zero, negative numbers and text such as "two" are
        // rejected.
        if (!int.TryParse(PackagesBox.Text.Trim(), out int packages) || packages <= 0)
        {
            MessageBox.Show(this, I18n.T("packagesPositive"), I18n.T("error"),
                MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        string? vehicleCountry = VehicleCountryBox.SelectedValue?.ToString();
        // The vehicle country must be a value the catalog accepts; an empty selection fails.
        if (!VehicleCountryCatalog.IsValid(vehicleCountry))
        {
            MessageBox.Show(this, I18n.T("vehicleCountryRequired"), I18n.T("error"),
                MessageBoxButton.OK, MessageBoxImage.Warning);
            VehicleCountryBox.Focus();
            return;
        }
        // Both names are required unless the receiver name is omitted. Focus goes to the first one
        // that is blank.
        if (OmitReceiverNameCheck.IsChecked != true
            && (string.IsNullOrWhiteSpace(ReceiverFirstNameBox.Text)
                || string.IsNullOrWhiteSpace(ReceiverLastNameBox.Text)))
        {
            MessageBox.Show(this, I18n.T("receiverRequired"), I18n.T("error"),
                MessageBoxButton.OK, MessageBoxImage.Warning);
            (string.IsNullOrWhiteSpace(ReceiverFirstNameBox.Text)
                ? ReceiverFirstNameBox
                : ReceiverLastNameBox).Focus();
            return;
        }
        // Uses the saved setting, which SaveContacts has just brought in line with the checkbox.
        if (_settings.ManualGoodsDescriptions
            && (string.IsNullOrWhiteSpace(DeclarationGoodsBox.Text)
                || string.IsNullOrWhiteSpace(CmrGoodsBox.Text)))
        {
            MessageBox.Show(this, I18n.T("manualGoodsRequired"), I18n.T("error"),
                MessageBoxButton.OK, MessageBoxImage.Warning);
            (string.IsNullOrWhiteSpace(DeclarationGoodsBox.Text)
                ? DeclarationGoodsBox : CmrGoodsBox).Focus();
            return;
        }
        VatCheck vat = VatFormat.Validate(invoice.Buyer.VatCountry, invoice.Buyer.VatNumber);
        VatCorrection? correction = null;
        // When the format is invalid and auto-correction is off or has no suggestion, the decision
        // window only informs. Generation stops whatever the user picks there.
        if (!vat.IsValid)
        {
            correction = VatFormat.SuggestCorrection(invoice.Buyer.VatCountry,
                invoice.Buyer.VatNumber);
            if (!_settings.AutoCorrectVatIds || correction is null)
            {
                new ViesDecisionWindow(vat,
                    invoice.Buyer.VatCountry + invoice.Buyer.VatNumber,
                    correction)
                { Owner = this }.ShowDialog();
                return;
            }
            // The corrected number is used both for the VIES check and for a `with` copy of the
            // buyer, which the PDFs receive.
            vat = correction.Corrected;
            invoice = invoice.WithBuyer(invoice.Buyer with { VatNumber = vat.Number });
        }
        // The plate is upper-cased. The fifth argument is true when no alternate delivery is
        // ticked. The document number is empty for a generic receiver, and the goods texts are
        // empty when manual descriptions are off.
        TransportInput input = new(
            PickupBox.Text.Trim(), DeliveryBox.Text.Trim(),
            PlateBox.Text.Trim().ToUpperInvariant(), packages,
            AlternateDeliveryCheck.IsChecked != true, ReadAdvancedCmr(),
            ReceiverFirstNameBox.Text.Trim(), ReceiverLastNameBox.Text.Trim(),
            OmitReceiverNameCheck.IsChecked == true,
            OmitReceiverNameCheck.IsChecked == true ? "" : ReceiverDocumentBox.Text.Trim(),
            vehicleCountry,
            _settings.ManualGoodsDescriptions ? DeclarationGoodsBox.Text.Trim() : "",
            _settings.ManualGoodsDescriptions ? CmrGoodsBox.Text.Trim() : "");
        SellerContacts contacts = _settings.Contacts;

        // Disabled across every await below and re-enabled in the outer finally.
        GenerateButton.IsEnabled = false;
        try
        {
            ViesResult viesResult;
            ViesDecision viesDecision;
            // Each pass checks VIES and logs the result, then asks the user. Retry repeats the
            // check, so every attempt is logged.
            do
            {
                StatusText.Text = I18n.T("checking");
                viesResult = await ViesService.CheckAsync(vat);
                try
                {
                    // The log receives the field, that is, the invoice as parsed. A failed write
                    // only warns, and the check continues.
                    ViesService.Log(_invoice, vat, viesResult);
                }
                catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
                {
                    MessageBox.Show(this, string.Format(CultureInfo.CurrentCulture,
                        I18n.T("viesLogWriteError"), exception.Message),
                        I18n.T("viesLogTitle"), MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                ViesDecisionWindow decision = new(viesResult, correction) { Owner = this };
                viesDecision = decision.ShowDecision();
            } while (viesDecision == ViesDecision.Retry);
            // ViesGenerationPolicy decides from the VIES status and the user's decision whether
            // any PDF is built. If none is, the status returns to ready.
            if (!ViesGenerationPolicy.AllowsPdf(viesResult.Status, viesDecision))
            {
                StatusText.Text = I18n.T("statusReady");
                return;
            }

            StatusText.Text = I18n.T("generating");
            // Working files go to a temporary folder under local application data, each with a new
            // GUID name so runs never collide.
            string tempDir = Path.Combine(System.Environment.GetFolderPath(
                System.Environment.SpecialFolder.LocalApplicationData), "BradeTor", "Docs", "Temp");
            Directory.CreateDirectory(tempDir);
            string tempPath = Path.Combine(tempDir, System.Guid.NewGuid().ToString("N") + ".pdf");
            string? printPath = null;
            try
            {
                int copies = _settings.DeclarationCopies;
                // The declaration language is the combo value, or the inferred one when the combo
                // is empty, while buyer language is on. Otherwise it is always "en".
                string declarationLanguage = _settings.UseBuyerLanguage
                    ? BuyerLanguageBox.SelectedValue?.ToString()
                      ?? DeclarationLanguages.InferCode(invoice.Buyer.Nation, invoice.Buyer.VatCountry)
                    : "en";
                PdfOptions options = new(copies, declarationLanguage, _settings.OmitArrivalDate,
                    _settings.CmrCopies);
                // The build runs on the thread pool, and the corrected invoice and correction are
                // passed on.
                PdfBuildResult result = await Task.Run(() => PdfBuilder.Build(invoice, input, contacts,
                    tempPath, correction, options));
                if (result.HasSuggestedPrintPages)
                {
                    printPath = Path.Combine(tempDir, Guid.NewGuid().ToString("N") + "-print.pdf");
                    // The path goes into a local variable for the lambda, because printPath is
                    // also read in the finally block below.
                    string selectedPath = printPath;
                    await Task.Run(() => PdfPrintSelection.Create(tempPath, selectedPath, result));
                }
                try
                {
                    // The entry is appended after the build and before the preview, with the
                    // invoice as parsed. A failed write warns, and the preview still opens.
                    DeclarationLogStore.Append(DeclarationLogStore.CreateEntry(
                        _invoice, viesResult, correction, options.OmitArrivalDate, DateTimeOffset.Now));
                }
                catch (Exception exception) when (exception is IOException or UnauthorizedAccessException
                    or InvalidDataException)
                {
                    MessageBox.Show(this, string.Format(CultureInfo.CurrentCulture,
                        I18n.T("logWriteError"), exception.Message),
                        I18n.T("error"), MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                PreviewWindow preview = new(tempPath, invoice, printPath) { Owner = this };
                preview.ShowDialog();
                // SavedPath stays null when the preview closed without saving, which sets the
                // status back to ready.
                StatusText.Text = preview.SavedPath is null ? I18n.T("statusReady") : I18n.T("saved");
            }
            finally
            {
                // Both temporary files are deleted once the preview closes. Files that are locked
                // stay behind silently.
                try { if (printPath is not null && File.Exists(printPath)) File.Delete(printPath); }
                catch (IOException) { }
                try { if (File.Exists(tempPath)) File.Delete(tempPath); }
                catch (IOException) { }
            }
        }
        catch (Exception exception)
        {
            StatusText.Text = exception.Message;
            MessageBox.Show(this, exception.Message, I18n.T("error"), MessageBoxButton.OK, MessageBoxImage.Error);
        }
        finally { GenerateButton.IsEnabled = true; }
    }

    private void AboutButton_Click(object sender, RoutedEventArgs e)
    {
        // A left click opens the button's context menu to its right.
        if (AboutButton.ContextMenu is { } menu)
        {
            menu.PlacementTarget = AboutButton;
            menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
            menu.IsOpen = true;
        }
    }

    private void AboutAppMenuItem_Click(object sender, RoutedEventArgs e)
    {
        MessageBox.Show(this, I18n.T("aboutText") + "\n\n" + I18n.T("licenseInfo"),
            I18n.T("about"), MessageBoxButton.OK, MessageBoxImage.Information);
    }

    private void GuideButton_Click(object sender, RoutedEventArgs e)
    {
        // The guide is a PDF shipped under the app folder. The last argument of PreviewWindow is
        // the file name offered when saving.
        string guidePath = Path.Combine(AppContext.BaseDirectory, "Guide", "Manuale-utente.pdf");
        if (!File.Exists(guidePath))
        {
            MessageBox.Show(this, I18n.T("guideMissing"), I18n.T("guide"),
                MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        new PreviewWindow(guidePath, I18n.T("guide"), "Manuale-utente-TorleNix.pdf")
        { Owner = this }.ShowDialog();
    }

    private async void CustomerInfoButton_Click(object sender, RoutedEventArgs e)
    {
        // With no invoice, the code is null and the builder receives null. Otherwise the combo
        // value is used, or the inferred language when the combo is empty.
        string? code = _invoice is { } invoice
            ? BuyerLanguageBox.SelectedValue?.ToString()
              ?? DeclarationLanguages.InferCode(invoice.Buyer.Nation, invoice.Buyer.VatCountry)
            : null;
        string tempDir = Path.Combine(Environment.GetFolderPath(
            Environment.SpecialFolder.LocalApplicationData), "BradeTor", "Docs", "Temp");
        string? path = null;
        CustomerInfoButton.IsEnabled = false;
        try
        {
            Directory.CreateDirectory(tempDir);
            path = Path.Combine(tempDir, Guid.NewGuid().ToString("N") + "-cliente.pdf");
            // The path is captured in a local so the lambda does not read the variable that the
            // finally block checks.
            string output = path;
            await Task.Run(() => CustomerInformationBuilder.Build(code, output));
            new PreviewWindow(path, I18n.T("customerInfo"), "Informazioni-cliente.pdf")
            { Owner = this }.ShowDialog();
        }
        catch (Exception exception)
        {
            MessageBox.Show(this, I18n.T("customerInfoError") + "\n" + exception.Message,
                I18n.T("customerInfo"), MessageBoxButton.OK, MessageBoxImage.Error);
        }
        finally
        {
            // The temporary file is deleted after the preview closes or when the build fails. A
            // locked file is left behind.
            if (path is not null)
            {
                try { if (File.Exists(path)) File.Delete(path); }
                catch (IOException) { }
            }
            CustomerInfoButton.IsEnabled = true;
        }
    }

    private void UpdateLicenseStatus()
    {
        LicenseCheck check = LicenseStore.CheckCurrent();
        KeygenAccess keygen = LicenseStore.Keygen.CheckLocal(DateTimeOffset.UtcNow);
        // A valid licence shows its base, keygen or other text with its expiry. An invalid base
        // licence with details shows as expired. Any other failure uses "licenseFailure" plus the
        // enum name, for example "licenseFailureValidationUnavailable".
        string text = check.IsValid && check.Details is not null
            ? LicenseStore.IsBase(check)
                ? string.Format(CultureInfo.CurrentCulture, I18n.T("licenseBaseValid"),
                    check.Details.ExpiresOn.ToString("d", CultureInfo.CurrentCulture))
            : LicenseStore.IsKeygen(check)
                ? string.Format(CultureInfo.CurrentCulture, I18n.T("keygenValid"),
                    check.Details.ExpiresOn.ToString("d", CultureInfo.CurrentCulture))
            : string.Format(CultureInfo.CurrentCulture, I18n.T("licenseValid"), check.Details.LicenseId,
            check.Details.ExpiresOn.ToString("d", CultureInfo.CurrentCulture))
            : LicenseStore.IsBase(check) && check.Details is not null
                ? string.Format(CultureInfo.CurrentCulture, I18n.T("licenseBaseExpired"),
                    check.Details.ExpiresOn.ToString("d", CultureInfo.CurrentCulture))
                : I18n.T("licenseFailure" + check.Failure);
        // The keygen message is appended to the tooltip only when the product is missing.
        LicenseButton.ToolTip = keygen.Kind == KeygenAccessKind.ProductMissing
            ? text + "\nKeygen: " + keygen.Message : text;
        // Importing needs both a valid licence and saved contacts, which is why SaveContacts
        // redraws this through ApplyLanguage.
        ImportButton.IsEnabled = check.IsValid && _settings.Contacts.HasAny;
        LatestXmlButton.IsEnabled = check.IsValid && _settings.Contacts.HasAny;
        int? daysLeft = LicenseExpiryNotice.DaysRemaining(check, DateOnly.FromDateTime(DateTime.Now));
        // With a valid licence, the banner shows only inside the expiry notice window. With an
        // invalid one, it shows for an expired annual licence, for unavailable validation or for a
        // missing product.
        ExpiryWarningBanner.Visibility = check.IsValid
            ? daysLeft is { } ? Visibility.Visible : Visibility.Collapsed
            : keygen.AnnualLicenseExpired || check.Failure == LicenseFailure.ValidationUnavailable
                || keygen.Kind == KeygenAccessKind.ProductMissing
                ? Visibility.Visible : Visibility.Collapsed;
        // The text checks the same conditions in the same order as the visibility above, so the
        // banner never shows text for the wrong case.
        ExpiryWarningText.Text = check.IsValid
            ? daysLeft is null || check.Details is null
                ? ""
                : FormatExpiryWarning(daysLeft.Value, check.Details.ExpiresOn,
                    LicenseStore.IsBase(check))
            : keygen.AnnualLicenseExpired ? I18n.T("keygenAnnualExpired")
            : check.Failure == LicenseFailure.ValidationUnavailable ? text
            : keygen.Kind == KeygenAccessKind.ProductMissing ? "Keygen: " + keygen.Message : "";
    }

    private async void LicenseTimer_Tick(object? sender, EventArgs e)
    {
        // Redraws every minute, so day-based expiry texts change without a restart.
        UpdateLicenseStatus();
        try
        {
            KeygenActivationState? state = LicenseStore.KeygenState.Read();
            // An online refresh runs when the last verification is at least 24 hours old and the
            // last attempt at least one hour old. Verified 25 hours ago and tried 30 minutes ago
            // means it waits.
            if (state is not null
                && DateTimeOffset.UtcNow - state.LastOnlineVerification >= TimeSpan.FromHours(24)
                && DateTimeOffset.UtcNow - _lastKeygenAttempt >= TimeSpan.FromHours(1))
                await RefreshKeygenInBackground();
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException
            or CryptographicException or JsonException)
        {
            UpdateLicenseStatus();
        }
    }

    private async Task RefreshKeygenInBackground()
    {
        // A second call while one is awaiting returns at once.
        if (_keygenRefreshing) return;
        _keygenRefreshing = true;
        // Stamped before the await, so the timer's one-hour gap counts from the start of a
        // refresh, including one that fails.
        _lastKeygenAttempt = DateTimeOffset.UtcNow;
        try
        {
            KeygenAccess access = await LicenseStore.RefreshKeygenAsync();
            UpdateLicenseStatus();
            // The revocation alert appears once per session, and only when the current licence is
            // no longer valid after the refresh.
            if (access.Kind == KeygenAccessKind.Revoked && !_revocationAlertShown
                && !LicenseStore.CheckCurrent().IsValid)
            {
                _revocationAlertShown = true;
                MessageBox.Show(this, access.AnnualLicenseExpired
                    ? I18n.T("keygenAnnualExpired") : access.Message, I18n.T("licenseWindowTitle"),
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException
            or CryptographicException or InvalidOperationException)
        {
            UpdateLicenseStatus();
        }
        finally
        {
            _keygenRefreshing = false;
        }
    }

    public void ShowExpiryAlertIfNeeded()
    {
        LicenseCheck check = LicenseStore.CheckCurrent();
        int? daysLeft = LicenseExpiryNotice.DaysRemaining(check, DateOnly.FromDateTime(DateTime.Now));
        // Nothing is shown when there is no notice to give or the licence has no details.
        if (daysLeft is not { } daysValue || check.Details is null) return;
        MessageBox.Show(this, FormatExpiryWarning(daysValue, check.Details.ExpiresOn, LicenseStore.IsBase(check)),
            I18n.T("licenseExpiryTitle"), MessageBoxButton.OK, MessageBoxImage.Warning);
    }

    private static string FormatExpiryWarning(int days, DateOnly expiry, bool baseLicense)
    {
        string date = expiry.ToString("d", CultureInfo.CurrentCulture);
        // A non-base licence that expires before the base licence's date gets the fallback
        // message, with no day count.
        if (!baseLicense && expiry < LicenseStore.BaseExpiresOn)
            return string.Format(CultureInfo.CurrentCulture, I18n.T("licenseAnnualBaseFallback"), date);
        string prefix = baseLicense ? "licenseBaseExpiry" : "licenseExpiry";
        // Zero days gives the "Today" key and one day "Tomorrow". Otherwise "Warning" receives the
        // count and the date, for example "licenseExpiryWarning" with 5.
        return days switch
        {
            0 => string.Format(CultureInfo.CurrentCulture, I18n.T(prefix + "Today"), date),
            1 => string.Format(CultureInfo.CurrentCulture, I18n.T(prefix + "Tomorrow"), date),
            _ => string.Format(CultureInfo.CurrentCulture, I18n.T(prefix + "Warning"), days, date)
        };
    }

    private bool EnsureLicensed()
    {
        if (LicenseStore.CheckCurrent().IsValid) return true;
        // Only a dialog result of true counts as activated. The status is redrawn either way.
        bool activated = new LicenseWindow { Owner = this }.ShowDialog() == true;
        UpdateLicenseStatus();
        return activated;
    }

    private void LicenseButton_Click(object sender, RoutedEventArgs e)
    {
        // allowClose lets the user dismiss the window without activating anything.
        new LicenseWindow(allowClose: true) { Owner = this }.ShowDialog();
        UpdateLicenseStatus();
    }

    private void RemoteSupportButton_Click(object sender, RoutedEventArgs e)
    {
        RemoteSupportUi.Launch(this);
    }

    private void ConditionsMenuItem_Click(object sender, RoutedEventArgs e)
    {
        new DisclaimerWindow(requireAcceptance: false) { Owner = this }.ShowDialog();
        // The disclaimer window can change the language. The combo is synced first (its event
        // ignores nothing once loaded), and ApplyLanguage runs again in case the index did not
        // change.
        LanguageBox.SelectedIndex = I18n.Chinese ? 1 : 0;
        ApplyLanguage();
    }

    public void EnableTrayIcon()
    {
        // ??= creates the tray icon at most once. A failure leaves it null, so closing then only
        // minimizes.
        try { _trayIcon ??= new TrayIconService(this); }
        catch (Exception exception) when (
            exception is IOException or UnauthorizedAccessException or System.ComponentModel.Win32Exception)
        { _trayIcon = null; }
    }

    public void RestoreFromTray()
    {
        ShowInTaskbar = true;
        Show();
        // The window is shown before its state is restored, then brought to the front.
        WindowState = WindowState.Normal;
        Activate();
    }

    public void AllowClose() => _exitRequested = true;

    public void ExitApplication()
    {
        // The flag is set before Shutdown, so OnClosing lets the window close instead of
        // cancelling.
        AllowClose();
        System.Windows.Application.Current.Shutdown();
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        // The base call runs first, so other Closing handlers can cancel. If one did, nothing more
        // happens here.
        base.OnClosing(e);
        if (_exitRequested || e.Cancel) return;
        e.Cancel = true;
        WindowState = WindowState.Minimized;
        // The window is hidden only when a tray icon exists to bring it back; otherwise it stays
        // minimized on the taskbar.
        if (_trayIcon is not null) Hide();
    }

    protected override void OnClosed(EventArgs e)
    {
        // The timers stop first so no tick runs against a closed window, and then the tray icon is
        // disposed.
        _licenseTimer.Stop();
        _backupTimer.Stop();
        _trayIcon?.Dispose();
        base.OnClosed(e);
    }
}
