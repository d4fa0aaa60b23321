/*
 * Reads Italian electronic invoice XML (FatturaElettronica) into Invoice records, one for each
 * FatturaElettronicaBody. The seller and buyer are read once from the shared header and attached
 * to every invoice. Elements are matched by local name only, so any namespace prefix is ignored.
 * Required structure that is missing raises InvalidDataException. Numeric fields that are empty or
 * fail to parse become 0.
 */
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace TorleNix;

public static class InvoiceParser
{
    /// <summary>
    /// Flags a line as shipping when its description starts with a shipping phrase. For example,
    /// "Spese di trasporto" and "Shipping costs" match. "Trasporto" alone does not, since it is
    /// only accepted after "spese". "Shippingfee" does not either, because the word must end at a
    /// boundary or whitespace.
    /// </summary>
    private static readonly Regex ShippingPattern = new(
        @"^\s*(spese?\s+(di\s+)?(spedizion[ei]|trasporto)|spedizion[ei]|shipping|freight)(\b|\s)",
        RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

    public static IReadOnlyList<Invoice> Parse(string path)
    {
        // DTDs are prohibited, no resolver is set and entity expansion is capped at zero, so the
        // document cannot pull in external content. Input is limited to 8,000,000 characters.
        var settings = new XmlReaderSettings
        {
            DtdProcessing = DtdProcessing.Prohibit,
            XmlResolver = null,
            MaxCharactersInDocument = 8_000_000,
            MaxCharactersFromEntities = 0,
            IgnoreComments = true,
            IgnoreProcessingInstructions = true
        };
        using var input = File.OpenRead(path);
        using var reader = XmlReader.Create(input, settings);
        var document = XDocument.Load(reader, LoadOptions.None);
        var root = document.Root ?? throw new InvalidDataException("XML vuoto.");
        // The root is checked by local name, so a namespaced root is accepted.
        if (root.Name.LocalName != "FatturaElettronica")
            throw new InvalidDataException("Il file non è una FatturaElettronica.");
        var header = Child(root, "FatturaElettronicaHeader")
            ?? throw new InvalidDataException("Header della fattura mancante.");
        var seller = ParseParty(Child(header, "CedentePrestatore"));
        var buyer = ParseParty(Child(header, "CessionarioCommittente"));
        var bodies = Children(root, "FatturaElettronicaBody").ToArray();
        if (bodies.Length == 0) throw new InvalidDataException("Nessun corpo fattura presente.");
        var invoices = new List<Invoice>();
        foreach (var body in bodies)
        {
            var data = Path(body, "DatiGenerali", "DatiGeneraliDocumento");
            var items = Child(body, "DatiBeniServizi");
            if (data == null || items == null) throw new InvalidDataException("Dati generali o beni/servizi mancanti.");
            // The date must be exactly yyyy-MM-dd, for example "2024-03-05". Any other shape
            // rejects the whole file.
            if (!DateOnly.TryParseExact(Text(data, "Data"), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                throw new InvalidDataException("Data della fattura non valida.");
            var lines = Children(items, "DettaglioLinee").Select(l =>
            {
                var desc = Text(l, "Descrizione");
                return new InvoiceLine(
                    ParseInt(Text(l, "NumeroLinea")), desc, ParseDecimal(Text(l, "Quantita")),
                    ParseDecimal(Text(l, "AliquotaIVA")), Text(l, "Natura"),
                    ParseDecimal(Text(l, "PrezzoTotale")), ShippingPattern.IsMatch(desc));
            }).ToArray();
            // Each DatiRiepilogo gives one rate, tax and nature summary. Values are not
            // cross-checked against the lines.
            var summaries = Children(items, "DatiRiepilogo").Select(s => new TaxSummary(
                ParseDecimal(Text(s, "AliquotaIVA")), ParseDecimal(Text(s, "Imposta")), Text(s, "Natura"))).ToArray();
            // Payment details from every DatiPagamento block are flattened into one list. Unlike
            // the other numbers, an unparseable amount stays null here rather than becoming 0.
            var payments = Children(body, "DatiPagamento").SelectMany(p => Children(p, "DettaglioPagamento")).Select(p =>
            {
                return new Payment(Text(p, "ModalitaPagamento"),
                    decimal.TryParse(Text(p, "ImportoPagamento"), NumberStyles.Any, CultureInfo.InvariantCulture, out var amount) ? amount : (decimal?)null);
            }).ToArray();
            invoices.Add(new Invoice
            {
                Seller = seller, Buyer = buyer, Number = Text(data, "Numero"), Date = date,
                DocumentType = Text(data, "TipoDocumento"), Currency = Text(data, "Divisa"),
                Total = ParseDecimal(Text(data, "ImportoTotaleDocumento")), Lines = lines,
                Summaries = summaries, Payments = payments
            });
        }
        return invoices;
    }

    /// <summary>
    /// Throws when the party element is absent. Missing sub-elements only yield empty strings.
    /// </summary>
    private static Party ParseParty(XElement? element)
    {
        if (element == null) throw new InvalidDataException("Cedente o cessionario mancante.");
        var fiscal = Path(element, "DatiAnagrafici", "IdFiscaleIVA");
        var person = Path(element, "DatiAnagrafici", "Anagrafica");
        var office = Child(element, "Sede");
        var name = Text(person, "Denominazione");
        // Falls back to Nome and Cognome joined by a space, skipping empty parts. When only one is
        // present, the name is just that part, with no stray space.
        if (string.IsNullOrWhiteSpace(name)) name = string.Join(" ", new[] { Text(person, "Nome"), Text(person, "Cognome") }.Where(s => s.Length > 0));
        // Country codes are upper-cased. The street number is appended after a space only when it
        // is non-empty.
        return new Party(name, Text(fiscal, "IdPaese").ToUpperInvariant(), Text(fiscal, "IdCodice"),
            Text(office, "Indirizzo") + (Text(office, "NumeroCivico") is { Length: > 0 } n ? " " + n : ""),
            Text(office, "CAP"), Text(office, "Comune"), Text(office, "Provincia"), Text(office, "Nazione").ToUpperInvariant());
    }

    /// <summary>
    /// Returns the first matching child, or null when the parent is null or has no such child.
    /// </summary>
    private static XElement? Child(XElement? parent, string name) => parent?.Elements().FirstOrDefault(x => x.Name.LocalName == name);
    private static IEnumerable<XElement> Children(XElement? parent, string name) => parent?.Elements().Where(x => x.Name.LocalName == name) ?? Enumerable.Empty<XElement>();
    /// <summary>
    /// Walks the names in order. Because Child accepts null, a missing step makes the result null
    /// instead of throwing.
    /// </summary>
    private static XElement? Path(XElement node, params string[] names) { foreach (var n in names) node = Child(node, n)!; return node; }
    /// <summary>
    /// Returns trimmed text, or "" when the element is missing, so callers never see null.
    /// </summary>
    private static string Text(XElement? node, string name) => Child(node, name)?.Value.Trim() ?? "";
    /// <summary>
    /// Uses the invariant culture, so "22.00" gives 22.00m. Empty or unparseable text gives 0.
    /// </summary>
    private static decimal ParseDecimal(string s) => decimal.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out var v) ? v : 0;
    private static int ParseInt(string s) => int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : 0;
}
