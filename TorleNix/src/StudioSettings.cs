namespace TorleNix;

/// <summary>
/// The settings page's values, saved by <see cref="SettingsStore"/>. An empty drive id means no
/// backup drive has been chosen.
/// </summary>
public sealed class StudioSettings
{
    public SellerContacts Contacts { get; set; } = new();
    public string XmlFolder { get; set; } = "";
    public int DeclarationCopies { get; set; } = 1;
    public int CmrCopies { get; set; } = 3;
    public bool ManualGoodsDescriptions { get; set; }
    public int BackupIntervalDays { get; set; } = 7;
    public string BackupTime { get; set; } = "18:00";
    public string BackupDriveId { get; set; } = "";
    public string BackupDriveRoot { get; set; } = "";
    public bool UseBuyerLanguage { get; set; }
    public bool OmitArrivalDate { get; set; }
    public bool AdvancedCmrMode { get; set; }
    public bool StartWithWindows { get; set; }
    public bool AutoCorrectVatIds { get; set; }
}

/// <summary>
/// The seller's return contacts printed on the declaration.
/// </summary>
public sealed class SellerContacts
{
    public string Email { get; set; } = "";
    public string WhatsApp { get; set; } = "";
    public string WeChat { get; set; } = "";

    public bool HasAny => DeliveryChannels.Count > 0;

    /// <summary>The filled contacts, each with its label, as the declaration prints them.</summary>
    public IReadOnlyList<string> DeliveryChannels =>
        new[] { (Label: "Email", Value: Email), (Label: "WhatsApp", Value: WhatsApp), (Label: "WeChat", Value: WeChat) }
            .Where(static channel => !string.IsNullOrWhiteSpace(channel.Value))
            .Select(static channel => channel.Label + ": " + channel.Value.Trim())
            .ToList();
}
