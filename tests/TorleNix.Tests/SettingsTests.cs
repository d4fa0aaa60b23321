/*
 * Round-trips StudioSettings through SettingsStore at the default path and at a test path, and
 * checks the received-by sentence that ends a declaration body in two languages. Settings are
 * compared as serialized JSON, so every property is checked at once.
 */
using System.Text.Json;

namespace TorleNix.Tests;

public class SettingsTests
{
    [Fact]
    public void Save_ThenLoad_GivesBackTheSettings_AtTheDefaultPath()
    {
        var saved = new StudioSettings
        {
            Contacts = new SellerContacts { Email = "ordini@rossi.example", WeChat = "rossi" },
            XmlFolder = "/fatture", DeclarationCopies = 2, CmrCopies = 4, ManualGoodsDescriptions = true,
            BackupIntervalDays = 3, BackupTime = "07:30", BackupDriveId = "drive-id", BackupDriveRoot = "E:\\",
            UseBuyerLanguage = true, OmitArrivalDate = true, AdvancedCmrMode = true, StartWithWindows = true,
            AutoCorrectVatIds = true
        };
        // The finally removes the file because the default path is shared by every test in the
        // profile.
        try
        {
            SettingsStore.Save(saved);
            Assert.Equal(Path.Combine(TestProfile.Docs, "settings.json"), SettingsStore.FilePath);
            // Saving leaves no temporary file behind.
            Assert.False(File.Exists(SettingsStore.FilePath + ".tmp"));
            Assert.Equal(JsonSerializer.Serialize(saved), JsonSerializer.Serialize(SettingsStore.Load()));
        }
        finally { File.Delete(SettingsStore.FilePath); }
    }

    [Fact]
    public void Load_MissingOrBrokenFile_GivesDefaults()
    {
        string defaults = JsonSerializer.Serialize(new StudioSettings());
        string path = Path.Combine(TestProfile.NewFolder(), "settings.json");
        Assert.Equal(defaults, JsonSerializer.Serialize(SettingsStore.Load(path)));
        // A truncated JSON file loads as defaults instead of throwing.
        File.WriteAllText(path, "{ \"XmlFolder\": ");
        Assert.Equal(defaults, JsonSerializer.Serialize(SettingsStore.Load(path)));
    }

    [Theory]
    [InlineData("en", "AB 123", false, " Received by: Muster GmbH (Jan Kowalski, ID AB 123).")]
    [InlineData("de", "", false, " Empfangen von: Muster GmbH (Jan Kowalski).")]
    [InlineData("en", "AB 123", true, " Received by: Muster GmbH.")]
    public void Body_EndsWithTheReceivedByLine(string language, string document, bool omitName, string expected)
    {
        Invoice invoice = InvoiceXml.Parse(InvoiceXml.Xml())[0];
        // The driver fields, omitName and the document string decide what follows the company name
        // in the received-by line.
        var input = new TransportInput("Via Roma 1, 20100 Milano, IT", "Hauptstraße 1, 10115 Berlin, DE", "B-XY 1",
            2, true, null, "Jan", "Kowalski", omitName, document, "DE", "", "");

        string body = DeclarationLanguages.Body(DeclarationLanguages.Get(language), invoice, input);

        // With an empty document the ID part is dropped, and with omitName only the company name
        // remains.
        Assert.EndsWith(expected, body);
    }
}
