/*
 * Tests invoice import from FatturaPA XML built by the InvoiceXml helper: every body becomes an
 * invoice, shipping lines are flagged, namespace prefixes are ignored, and files with another
 * root, a non-ISO date or a DTD are refused. It also tests picking the newest XML file in a
 * folder.
 */
using System.Text.RegularExpressions;
using System.Xml;

namespace TorleNix.Tests;

/// <summary>Writes a small FatturaPA file: Italian seller, German buyer, N3.2 lines without VAT.</summary>
internal static class InvoiceXml
{
    /// <summary>
    /// The default single goods line: two units of Bolt totalling 50.00.
    /// </summary>
    public const string Bolt = Line.Start + "Bolt</Descrizione><Quantita>2.00</Quantita>" + Line.End;

    public static class Line
    {
        /// <summary>
        /// Every line built here gets line number 1, the same total, a zero rate and nature N3.2;
        /// only description and quantity vary.
        /// </summary>
        public const string Start = "<DettaglioLinee><NumeroLinea>1</NumeroLinea><Descrizione>";
        public const string End = "<PrezzoTotale>50.00</PrezzoTotale><AliquotaIVA>0.00</AliquotaIVA><Natura>N3.2</Natura></DettaglioLinee>";
        public static string Of(string description, string quantity) =>
            Start + description + "</Descrizione><Quantita>" + quantity + "</Quantita>" + End;
    }

    /// <summary>
    /// Each party gets civic number 1, which the parser joins into the address as street and
    /// number, CAP, city and country.
    /// </summary>
    static string Party(string role, string country, string vat, string name, string street, string cap, string city) =>
        $"<{role}><DatiAnagrafici><IdFiscaleIVA><IdPaese>{country}</IdPaese><IdCodice>{vat}</IdCodice></IdFiscaleIVA>" +
        $"<Anagrafica><Denominazione>{name}</Denominazione></Anagrafica></DatiAnagrafici><Sede><Indirizzo>{street}</Indirizzo>" +
        $"<NumeroCivico>1</NumeroCivico><CAP>{cap}</CAP><Comune>{city}</Comune><Nazione>{country}</Nazione></Sede></{role}>";

    /// <summary>
    /// The header with seller and buyer is written once and the body repeated, numbered FT-1, FT-2
    /// and so on, so every invoice shares that header.
    /// </summary>
    public static string Xml(int bodies = 1, string lines = Bolt) =>
        "<?xml version=\"1.0\" encoding=\"UTF-8\"?><FatturaElettronica versione=\"FPR12\"><FatturaElettronicaHeader>" +
        Party("CedentePrestatore", "IT", "01234567890", "Rossi Srl", "Via Roma", "20100", "Milano") +
        Party("CessionarioCommittente", "DE", "123456789", "Muster GmbH", "Hauptstraße", "10115", "Berlin") +
        "</FatturaElettronicaHeader>" + string.Concat(Enumerable.Range(1, bodies).Select(n =>
            "<FatturaElettronicaBody><DatiGenerali><DatiGeneraliDocumento><TipoDocumento>TD01</TipoDocumento><Divisa>EUR</Divisa>" +
            $"<Data>2024-03-05</Data><Numero>FT-{n}</Numero><ImportoTotaleDocumento>100.00</ImportoTotaleDocumento></DatiGeneraliDocumento></DatiGenerali>" +
            "<DatiBeniServizi>" + lines + "<DatiRiepilogo><AliquotaIVA>0.00</AliquotaIVA><Natura>N3.2</Natura><Imposta>0.00</Imposta></DatiRiepilogo>" +
            "</DatiBeniServizi></FatturaElettronicaBody>")) + "</FatturaElettronica>";

    /// <summary>
    /// The parser reads from a path, so the text is first written into a fresh folder.
    /// </summary>
    public static IReadOnlyList<Invoice> Parse(string xml)
    {
        string path = Path.Combine(TestProfile.NewFolder(), "invoice.xml");
        File.WriteAllText(path, xml);
        return InvoiceParser.Parse(path);
    }
}

public class InvoiceImportTests
{
    [Fact]
    public void Parse_ReadsEveryBody_FlagsShipping_AndIgnoresPrefixes()
    {
        // Two bodies, each with one goods line and one line described as shipping costs.
        string xml = InvoiceXml.Xml(bodies: 2, lines: InvoiceXml.Bolt + InvoiceXml.Line.Of("Spese di spedizione", "1"));
        var invoices = InvoiceXml.Parse(xml);

        Assert.Equal(["FT-1", "FT-2"], invoices.Select(i => i.Number));
        // The header party is parsed once and the same object given to every invoice.
        Assert.Same(invoices[0].Seller, invoices[1].Seller);
        Assert.Equal("Muster GmbH", invoices[1].Buyer.Name);
        Assert.Equal("Hauptstraße 1, 10115 Berlin, DE", invoices[0].Buyer.Address);
        Assert.Equal(new DateOnly(2024, 3, 5), invoices[0].Date);
        var invoice = invoices[0];
        // Only the line not flagged as shipping counts as goods, so Goods has one entry and
        // GoodsQuantity is its 2.
        Assert.Equal([false, true], invoice.Lines.Select(l => l.IsShipping));
        Assert.Equal("Bolt", Assert.Single(invoice.Goods).Description);
        Assert.Equal(2m, invoice.GoodsQuantity);

        // Inserts "p:" before every element name that starts with an uppercase letter, then
        // declares the prefix on the root; parsing must still give equal buyer, lines and
        // summaries.
        string prefixed = Regex.Replace(xml, "<(/?)(?=[A-Z])", "<$1p:")
            .Replace("<p:FatturaElettronica ", "<p:FatturaElettronica xmlns:p=\"http://ivaservizi.agenziaentrate.gov.it/docs/xsd/fatture/v1.2\" ");
        var same = InvoiceXml.Parse(prefixed)[0];
        Assert.Equal(invoice.Buyer, same.Buyer);
        Assert.Equal(invoice.Lines, same.Lines);
        Assert.Equal(invoice.Summaries, same.Summaries);
    }

    [Fact]
    public void Parse_RefusesOtherRoot_BadDate_AndDtd()
    {
        string xml = InvoiceXml.Xml();
        // Each case changes one thing in a valid file: the root name, the date format, an internal
        // DTD with an entity. The first two are refused as invalid data; the DTD fails in the XML
        // reader.
        Assert.Throws<InvalidDataException>(() => InvoiceXml.Parse(xml.Replace("FatturaElettronica ", "Fattura ").Replace("</FatturaElettronica>", "</Fattura>")));
        Assert.Throws<InvalidDataException>(() => InvoiceXml.Parse(xml.Replace("2024-03-05", "05/03/2024")));
        Assert.Throws<XmlException>(() => InvoiceXml.Parse(xml.Replace("?><", "?><!DOCTYPE FatturaElettronica [<!ENTITY x \"y\">]><")));
    }

    [Fact]
    public void LatestXmlFinder_PicksNewestXml_OrNull()
    {
        string folder = TestProfile.NewFolder();
        // An empty folder gives null.
        Assert.Null(LatestXmlFinder.FindLatest(folder));
        var start = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // The .txt file is the newest but is ignored, and the extension check ignores case, so
        // new.XML wins over old.xml.
        foreach (var (name, hours) in new[] { ("old.xml", 1), ("new.XML", 2), ("newest.txt", 3) })
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, "<x/>");
            File.SetLastWriteTimeUtc(path, start.AddHours(hours));
        }
        Assert.Equal(Path.Combine(folder, "new.XML"), LatestXmlFinder.FindLatest(folder));
    }
}
