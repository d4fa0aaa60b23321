/*
 * Tests how DeclarationLogStore builds an entry from an invoice, a VIES result and an optional VAT
 * correction, and how it writes and reads its JSON Lines file. MakeInvoice is shared with other
 * tests: its defaults give a goods invoice with no warning, and each parameter switches on one
 * warning case.
 */
using System.Text.Json;

namespace TorleNix.Tests;

public class DeclarationLogTests
{
    /// <summary>
    /// Postcode "00000" triggers the address warning; shipping: true adds a line flagged as
    /// shipping, splitting the 1250 total into 1200 of goods and 50 of transport.
    /// </summary>
    internal static Invoice MakeInvoice(string customer = "Müller GmbH", string postcode = "10115",
        string vatNumber = "123456789", bool shipping = false) => new()
    {
        Seller = new Party("Rossi Srl", "IT", "01234567890", "Via Roma 1", "20100", "Milano", "MI", "IT"),
        Buyer = new Party(customer, "DE", vatNumber, "Hauptstraße 5", postcode, "Berlin", "", "DE"),
        Number = "FT-7",
        Date = new DateOnly(2024, 3, 5),
        DocumentType = "TD01",
        Currency = "EUR",
        Total = 1250m,
        Lines = shipping
            ? [new InvoiceLine(1, "Sedia", 4, 0, "N3.2", 1200m, false), new InvoiceLine(2, "Trasporto", 1, 0, "N3.2", 50m, true)]
            : [new InvoiceLine(1, "Sedia", 4, 0, "N3.2", 1250m, false)],
        Summaries = [new TaxSummary(0, 0, "N3.2")],
        Payments = [],
    };

    /// <summary>
    /// Only the status matters here; the result carries no evidence.
    /// </summary>
    static ViesResult Vies(ViesStatus status) => new(status, DateTimeOffset.UtcNow, "2024-03-05", "", "", "");

    [Fact]
    public void CreateEntry_JoinsNotesInFixedOrder_OrNessuno()
    {
        // Passing a correction makes the entry note the normalized VAT ID.
        var correction = new VatCorrection("DE123456789", new VatCheck(true, "DE", "123456789", ""), "DE", 1, default, "DE");
        var all = DeclarationLogStore.CreateEntry(MakeInvoice(postcode: "00000", shipping: true),
            Vies(ViesStatus.Unavailable), correction, omitArrivalDate: true, DateTimeOffset.Now);
        // The warning joins every note with a space in this fixed order: postcode, shipping, VAT
        // normalization, VIES status, blank arrival date.
        Assert.Equal(string.Join(" ",
            "CAP del cliente 00000: verificare l'indirizzo.",
            "Spese di spedizione escluse dalle merci.",
            "ID IVA normalizzato per questa elaborazione in DE123456789: verificare e correggere l'XML.",
            "VIES non disponibile: verifica non completata.",
            "Data effettiva di arrivo lasciata in bianco nella dichiarazione e nel CMR."), all.Warning);
        Assert.StartsWith("Non verificabile · ", all.ViesOutcome);

        // With no note the warning is the literal "Nessuno".
        var none = DeclarationLogStore.CreateEntry(MakeInvoice(), Vies(ViesStatus.Valid), null, false, DateTimeOffset.Now);
        Assert.Equal("Nessuno", none.Warning);
        Assert.StartsWith("Valido · ", none.ViesOutcome);
        Assert.Contains("VIES: ID IVA non valido",
            DeclarationLogStore.CreateEntry(MakeInvoice(), Vies(ViesStatus.Invalid), null, false, DateTimeOffset.Now).Warning);
    }

    [Fact]
    public void AppendAndReadAll_NewestFirst_DamagedLineRefused()
    {
        string path = Path.Combine(TestProfile.NewFolder(), "declaration-log.jsonl");
        var older = DeclarationLogStore.CreateEntry(MakeInvoice(), Vies(ViesStatus.Valid), null, false, DateTimeOffset.Now.AddDays(-1));
        var newer = older with { GeneratedAt = DateTimeOffset.Now, InvoiceNumber = "FT-8" };
        DeclarationLogStore.Append(newer, path);
        DeclarationLogStore.Append(older, path);
        // The records must come back equal after the JSON round trip, newest first.
        Assert.Equal([newer, older], DeclarationLogStore.ReadAll(path));

        // A line reading null deserializes to null and is refused as damaged data, while a
        // truncated object already fails in the JSON parser.
        File.AppendAllText(path, "null" + Environment.NewLine);
        Assert.Throws<InvalidDataException>(() => DeclarationLogStore.ReadAll(path));
        File.WriteAllText(path, "{\"GeneratedAt\":" + Environment.NewLine);
        Assert.ThrowsAny<JsonException>(() => DeclarationLogStore.ReadAll(path));
    }
}
