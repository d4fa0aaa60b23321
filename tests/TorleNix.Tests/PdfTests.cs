/*
 * Builds declaration and CMR PDFs from a parsed test invoice and checks the page counts, the pages
 * suggested for printing and the separate print-selection file. It also builds the two-page
 * customer information sheet and opens the user guide shipped with the program. Files are read
 * back with PdfSharpCore to count pages and compare content streams.
 */
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;

namespace TorleNix.Tests;

public class PdfTests
{
    static readonly SellerContacts Contacts = new() { Email = "info@rossi.example" };

    /// <summary>
    /// vehicleCountry is the only field that varies; "ZZ" is passed below to make the input
    /// invalid.
    /// </summary>
    static TransportInput Input(string vehicleCountry = "DE") => new(
        "Via Roma 1, 20100 Milano, IT", "Hauptstraße 1, 10115 Berlin, DE", "B-AB 123", 3, true,
        new CmrAdditionalFields { Marks = "RM-1", GrossWeight = "120 kg" }, "Hans", "Muster", false, "C01X00T47",
        vehicleCountry, "", "");

    static PdfDocument Open(string path) => PdfReader.Open(path, PdfDocumentOpenMode.Import);

    /// <summary>
    /// Merges a page's content streams into one, so a copied page can be compared byte for byte
    /// with its source.
    /// </summary>
    static byte[] Content(PdfPage page) => page.Contents.CreateSingleContent().Stream.Value;

    [Fact]
    public void Build_WritesOnePagePerCopy_AndNoPrintSelectionForShortInvoices()
    {
        var invoice = InvoiceXml.Parse(InvoiceXml.Xml())[0];
        string path = Path.Combine(TestProfile.NewFolder(), "out.pdf");

        var result = PdfBuilder.Build(invoice, Input(), Contacts, path, null, new PdfOptions(2, "de", false, 3));

        // Two declaration copies and three CMR copies of one page each give 5 pages, and with no
        // copy running over a page there is nothing to suggest.
        Assert.Equal(5, result.TotalPages);
        Assert.False(result.HasSuggestedPrintPages);
        using var pdf = Open(path);
        Assert.Equal(5, pdf.PageCount);
    }

    [Theory]
    // A three-page declaration, then three CMR copies of three pages each.
    [InlineData(400, 12, new[] { 1, 3, 4, 6, 7, 9, 10, 12 })]
    // A few dozen lines: a one-page declaration, then three CMR copies of two pages each.
    [InlineData(40, 7, new[] { 1, 2, 3, 4, 5, 6, 7 })]
    public void CopiesOverAPage_SuggestEachCopysFirstAndLastPage_AndSelectionHoldsExactlyThose(int lineCount, int totalPages, int[] suggested)
    {
        // 400 or 40 invoice lines make the copies run over several pages.
        var lines = string.Concat(Enumerable.Range(1, lineCount).Select(i => InvoiceXml.Line.Of("Articolo " + i, "1")));
        var invoice = InvoiceXml.Parse(InvoiceXml.Xml(lines: lines))[0];
        string folder = TestProfile.NewFolder();
        string path = Path.Combine(folder, "out.pdf"), selectionPath = Path.Combine(folder, "print.pdf");

        var result = PdfBuilder.Build(invoice, Input(), Contacts, path, null, new PdfOptions(1, "en", false, 3));
        // Writes a second PDF that holds only the suggested pages of the first.
        PdfPrintSelection.Create(path, selectionPath, result);

        Assert.Equal(totalPages, result.TotalPages);
        Assert.Equal(suggested, result.SuggestedPrintPages);
        using var source = Open(path);
        using var selection = Open(selectionPath);
        // Each selected page has the same content as the source page whose 1-based number was
        // suggested, in the same order.
        Assert.Equal(result.SuggestedPrintPages.Select(page => Content(source.Pages[page - 1])),
            selection.Pages.Cast<PdfPage>().Select(Content));
    }

    [Fact]
    public void Build_RefusesBadInput_BeforeWritingAFile()
    {
        var invoice = InvoiceXml.Parse(InvoiceXml.Xml())[0];
        string path = Path.Combine(TestProfile.NewFolder(), "out.pdf");

        // An empty SellerContacts and the unknown vehicle country "ZZ" are refused as
        // InvalidDataException, and three declaration copies is out of range.
        Assert.Throws<InvalidDataException>(() => PdfBuilder.Build(invoice, Input(), new SellerContacts(), path));
        Assert.Throws<InvalidDataException>(() => PdfBuilder.Build(invoice, Input("ZZ"), Contacts, path));
        Assert.Throws<ArgumentOutOfRangeException>(() =>
            PdfBuilder.Build(invoice, Input(), Contacts, path, null, new PdfOptions(DeclarationCopies: 3)));
        // None of the three failures leaves a file behind.
        Assert.False(File.Exists(path));
    }

    [Theory]
    [InlineData("de")]
    [InlineData(null)]
    public void CustomerInformation_WritesItalianAndBuyerLanguagePages(string? code)
    {
        string path = Path.Combine(TestProfile.NewFolder(), "info.pdf");

        CustomerInformationBuilder.Build(code, path);

        using var pdf = Open(path);
        // Both a buyer language and no language give two pages.
        Assert.Equal(2, pdf.PageCount);
    }

    [Fact]
    public void UserGuide_ShipsInTheProgramFolder_WhereTheGuideButtonOpensIt()
    {
        // AppContext.BaseDirectory is the test output folder, so the guide must be copied into a
        // Guide folder there.
        using var guide = Open(Path.Combine(AppContext.BaseDirectory, "Guide", "Manuale-utente.pdf"));
        Assert.InRange(guide.PageCount, 1, 2);
    }
}
