/*
 * Builds one PDF holding copies of a buyer's declaration that goods were transported and received,
 * followed by copies of a bilingual CMR consignment note, all filled from an invoice and the
 * transport input. Build checks the inputs and options, prepares fonts and image loading, and has
 * CreateDocument assemble a MigraDoc document. CreateDocument gives each declaration copy its own
 * A4 section and puts every CMR copy in one section separated by page breaks. After rendering and
 * saving, Build may render one declaration and one CMR on their own, to learn how many pages each
 * copy takes and report where every copy starts and ends. The remaining private helpers add form
 * boxes, the goods grid, language boxes and a notes frame pinned near the bottom of the page.
 */
using System.Globalization;
using System.Text;
using System.IO;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.Rendering;
using MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes;
using PdfSharpCore.Utils;
using SixLabors.ImageSharp.PixelFormats;
using Paragraph = MigraDocCore.DocumentObjectModel.Paragraph;

namespace TorleNix;

public static class PdfBuilder
{
    /// <summary>
    /// All checks run before anything is rendered, so invalid contacts, receiver names, vehicle
    /// country or copy counts throw and leave outputPath untouched. When options is null, a default
    /// PdfOptions built from 1, "en", false and 3 is used, and it passes the copy checks below.
    /// </summary>
    public static PdfBuildResult Build(Invoice invoice, TransportInput input, SellerContacts contacts, string outputPath, VatCorrection? correction = null, PdfOptions? options = null)
    {
        if (!contacts.HasAny) throw new InvalidDataException("Indicare almeno un recapito del cedente.");
        if (!input.OmitReceiverName && (string.IsNullOrWhiteSpace(input.ReceiverFirstName) || string.IsNullOrWhiteSpace(input.ReceiverLastName)))
            throw new InvalidDataException("Indicare nome e cognome della persona che riceve la merce.");
        if (!VehicleCountryCatalog.IsValid(input.VehicleCountryCode)) throw new InvalidDataException("Indicare un paese di immatricolazione valido.");
        options ??= new PdfOptions(1, "en", false, 3);
        if (options.DeclarationCopies is not (1 or 2)) throw new ArgumentOutOfRangeException(nameof(options), "Sono ammesse una o due copie della dichiarazione.");
        if (options.CmrCopies is < 1 or > 3) throw new ArgumentOutOfRangeException(nameof(options), "Sono ammesse da una a tre copie del CMR.");
        var language = DeclarationLanguages.Get(options.DeclarationLanguageCode);
        // Called before any document is built, because the styles below name the Noto Sans and
        // Noto Sans SC fonts and rendering must be able to resolve them.
        NotoFontResolver.Install();
        // Assigned only when no image source is set yet, so later calls keep the first one; it
        // must be in place before AddFormTitle loads the PNG assets.
        ImageSource.ImageSourceImpl ??= new ImageSharpImageSource<Rgba32>();

        var document = CreateDocument(invoice, input, contacts, language, options.DeclarationCopies, options.CmrCopies, options.OmitArrivalDate);
        // The true argument asks the renderer for Unicode text encoding, which the Chinese runs
        // and accented Italian text need.
        var renderer = new PdfDocumentRenderer(true) { Document = document };
        renderer.RenderDocument();
        var pageCount = renderer.PdfDocument.PageCount;
        // The file is saved before the page-boundary check, so it already exists on disk even if
        // that check later throws.
        renderer.PdfDocument.Save(outputPath);

        // When every copy fits on one page, the boundary calculation is skipped and an empty array
        // is returned. A few dozen goods lines already make a copy run past a single page, so then
        // the first and last pages of each copy are worked out.
        if (pageCount == options.DeclarationCopies + options.CmrCopies)
            return new PdfBuildResult(pageCount, Array.Empty<int>());

        // Renders a single declaration copy with no CMR (cmrCopies 0 adds no CMR section) to
        // measure the pages one copy takes; the CMR pass below does the same for one CMR copy.
        var declarationRenderer = new PdfDocumentRenderer(true) { Document = CreateDocument(invoice, input, contacts, language, 1, 0, options.OmitArrivalDate) };
        declarationRenderer.RenderDocument();
        var declarationPages = declarationRenderer.PdfDocument.PageCount;
        var cmrRenderer = new PdfDocumentRenderer(true) { Document = CreateDocument(invoice, input, contacts, language, 0, 1, options.OmitArrivalDate) };
        cmrRenderer.RenderDocument();
        var cmrPagesPerCopy = cmrRenderer.PdfDocument.PageCount;

        // Each copy is assumed to take the same number of pages as the lone copy measured above.
        // For example, 2 declaration pages × 2 copies + 1 CMR page × 3 copies = 7; any other total
        // throws, because then no copy's pages can be located with certainty.
        var expectedPages = declarationPages * options.DeclarationCopies + cmrPagesPerCopy * options.CmrCopies;
        if (pageCount != expectedPages)
            throw new InvalidDataException("Impossibile determinare con certezza le pagine da stampare.");

        // Numbers are 1-based and hold the first and last page of each copy. The sorted set
        // removes duplicates, so a one-page copy adds a single number. With one 3-page declaration
        // and one 1-page CMR, the result is [1, 3, 4], and the interior page 2 is not listed.
        var boundaries = new SortedSet<int>();
        for (var copy = 0; copy < options.DeclarationCopies; copy++)
        {
            var start = copy * declarationPages + 1;
            boundaries.Add(start);
            boundaries.Add(start + declarationPages - 1);
        }
        for (var copy = 0; copy < options.CmrCopies; copy++)
        {
            // CMR copies start after all declaration pages. With 2 declaration pages × 2 copies,
            // the second CMR copy of 1 page starts at 4 + 1 + 1 = 6.
            var start = declarationPages * options.DeclarationCopies + copy * cmrPagesPerCopy + 1;
            boundaries.Add(start);
            boundaries.Add(start + cmrPagesPerCopy - 1);
        }
        return new PdfBuildResult(pageCount, boundaries.ToArray());
    }

    /// <summary>
    /// Either copy count may be zero, which the measuring passes in Build rely on. The counts are
    /// not checked here; Build checks them for the full document.
    /// </summary>
    private static MigraDocCore.DocumentObjectModel.Document CreateDocument(Invoice invoice, TransportInput input, SellerContacts contacts, DeclarationLanguage declarationLanguage, int declarationCopies, int cmrCopies, bool omitArrivalDate)
    {
        var document = new MigraDocCore.DocumentObjectModel.Document();
        document.Info.Title = "Dichiarazione e lettera di vettura CMR - fattura " + invoice.Number;
        document.Info.Author = "BradeTor Srl";
        // The Normal style is the base for every paragraph, so text that sets no font of its own
        // uses Noto Sans SC at 9 pt with 5 pt after it. Translated parts switch to Noto Sans
        // explicitly.
        var normal = document.Styles["Normal"]!;
        normal.Font.Name = "Noto Sans SC";
        normal.Font.Size = 9;
        normal.ParagraphFormat.SpaceAfter = Unit.FromPoint(5);

        for (var copy = 0; copy < declarationCopies; copy++)
        {
            // A new section for each copy makes every declaration start on a fresh page with the
            // same page setup.
            var section = AddA4Section(document);
            AddDeclaration(section, invoice, input, contacts, declarationLanguage, omitArrivalDate);
        }
        if (cmrCopies > 0)
        {
            var section = AddA4Section(document);
            for (var copy = 1; copy <= cmrCopies; copy++)
            {
                // The break goes only before the second and later copies, so the first CMR copy
                // starts on the section's own first page with no blank page in front.
                if (copy > 1) section.AddPageBreak();
                AddTransportCopy(section, invoice, input, omitArrivalDate);
            }
        }
        return document;
    }

    /// <summary>
    /// A new section, so a new page, with the A4 page and margins of every PDF the program prints.
    /// </summary>
    internal static MigraDocCore.DocumentObjectModel.Section AddA4Section(MigraDocCore.DocumentObjectModel.Document document)
    {
        var section = document.AddSection();
        section.PageSetup.PageFormat = PageFormat.A4;
        section.PageSetup.TopMargin = Unit.FromCentimeter(1.8);
        section.PageSetup.BottomMargin = Unit.FromCentimeter(1.6);
        // Page width 21 cm minus 1.9 cm on each side leaves 17.2 cm, which is why the full-width
        // tables in this class add up to 17 cm (8.4 + 8.6, 5.65 + 5.65 + 5.7, or a single 17 cm
        // column).
        section.PageSetup.LeftMargin = Unit.FromCentimeter(1.9);
        section.PageSetup.RightMargin = Unit.FromCentimeter(1.9);
        return section;
    }

    /// <summary>
    /// Blocks are added in reading order: the bilingual title, place and date, the invoice summary,
    /// the Italian box, the box in the chosen language, the goods grid, packages and quantity,
    /// payment, the signature, and the notes frame. The Italian body is built here, while the
    /// translated body comes from DeclarationLanguages.Body.
    /// </summary>
    private static void AddDeclaration(MigraDocCore.DocumentObjectModel.Section section, Invoice invoice, TransportInput input, SellerContacts contacts, DeclarationLanguage language, bool omitArrivalDate)
    {
        var destination = input.DeliveryAtBuyerPremises
            ? "alla propria sede in " + CountryNames.ExpandAddress(input.DeliveryAddress, true)
            : "all'indirizzo di destinazione indicato in " + CountryNames.ExpandAddress(input.DeliveryAddress, true);
        // The receiver clause uses ReceiverNameWithId only when names are not omitted, which
        // matches Build's check that both names are present in that case.
        var receipt = input.OmitReceiverName
            ? "e sono state ricevute da " + invoice.Buyer.Name + "."
            : $"e sono state ricevute dalla {invoice.Buyer.Name} nella persona di {input.ReceiverNameWithId}.";
        AddTitle(section, "DICHIARAZIONE DEL CESSIONARIO DI AVVENUTO TRASPORTO E RICEVIMENTO MERCI", language.Title);
        AddRight(section, invoice.Buyer.City + ", " + invoice.FormattedDate);
        // The total uses Italian grouping with two decimals, so 1234.5 prints as "1.234,50". The
        // label is bilingual only when the chosen language is English.
        AddSmall(section, $"{(language.Code == "en" ? "Fattura / Invoice" : "Fattura")}: {invoice.Number} · {invoice.FormattedDate} · {invoice.Currency} {invoice.Total.ToString("N2", CultureInfo.GetCultureInfo("it-IT"))}");
        // The invoice date serves as both transport date and arrival date. When omitArrivalDate is
        // set, the arrival date becomes a blank line for the buyer to fill in.
        AddLanguageBox(section, "ITALIANO",
            $"Il cessionario {invoice.Buyer.Name}, con sede in {CountryNames.ExpandAddress(invoice.Buyer.Address, true)} e ID IVA {invoice.Buyer.FullVat}, " +
            $"dichiara di aver provveduto in data {invoice.FormattedDate}, a propria cura e a proprio carico, al trasporto " +
            $"delle merci della fattura sopra indicata dalla sede del cedente {invoice.Seller.Name}, {CountryNames.ExpandAddress(input.PickupAddress, true)}, {destination}, con automezzo a propria disposizione targato {input.Plate}, " +
            $"immatricolato in {CountryNames.ForCode(input.VehicleCountryCode, true)} ({input.VehicleCountryCode}). " +
            $"Le merci sono arrivate alla destinazione indicata in data {(omitArrivalDate ? "__________" : invoice.FormattedDate)} " + receipt);
        // The heading text also drives the styling in AddLanguageBox, where only the exact
        // "ITALIANO" string gets the Italian look.
        AddLanguageBox(section, language.Name.ToUpperInvariant(), DeclarationLanguages.Body(language, invoice, input, omitArrivalDate));
        AddGoodsTable(section, invoice, input, language);
        AddSmall(section, language.Code == "en"
            ? $"Colli / Packages: {input.Packages}    ·    Quantità complessiva / Total quantity: {FormatQty(invoice.GoodsQuantity)}"
            : $"Colli: {input.Packages}    ·    Quantità complessiva: {FormatQty(invoice.GoodsQuantity)}");
        AddSmall(section, "Pagamento a mezzo " + PaymentText(invoice));
        AddSignature(section, "Timbro e firma del cessionario");
        AddDeclarationNotes(section, contacts, language, omitArrivalDate);
    }

    /// <summary>
    /// Builds one CMR copy as stacked bordered tables whose numbered boxes follow the CMR layout.
    /// The buyer fills both consignee (2) and carrier (16), and the seller appears only as sender
    /// (1). input.Cmr may be null, so every read of it goes through ?. and Blank, which prints
    /// underscores in place of missing values.
    /// </summary>
    private static void AddTransportCopy(MigraDocCore.DocumentObjectModel.Section section, Invoice invoice, TransportInput input, bool omitArrivalDate)
    {
        var cmr = input.Cmr;
        var table = NewFormTable(section, 8.4, 8.6);
        var row1 = table.AddRow();
        // AtLeast lets a row grow with long content but never shrink below the given height, so
        // the form keeps its shape when fields are empty.
        row1.HeightRule = RowHeightRule.AtLeast;
        row1.Height = Unit.FromCentimeter(2.5);
        AddFormCell(row1.Cells[0], "1", "Mittente / Sender", invoice.Seller.Name + "\n" + invoice.Seller.Address);
        AddFormTitle(row1.Cells[1], invoice);

        var row2 = table.AddRow();
        row2.HeightRule = RowHeightRule.AtLeast;
        row2.Height = Unit.FromCentimeter(1.9);
        AddFormCell(row2.Cells[0], "2", "Destinatario / Consignee", invoice.Buyer.Name + "\n" + invoice.Buyer.Address);
        AddFormCell(row2.Cells[1], "16", "Trasportatore / Carrier", invoice.Buyer.Name + "\n" + invoice.Buyer.Address);

        var row3 = table.AddRow();
        row3.HeightRule = RowHeightRule.AtLeast;
        row3.Height = Unit.FromCentimeter(1.9);
        AddFormCell(row3.Cells[0], "3", "Luogo e data di arrivo / Place and date of delivery", input.DeliveryAddress + "\n" + (omitArrivalDate ? "__________" : invoice.FormattedDate));
        // The extra 0.65 cm before the content moves the underscore placeholder lower in the box,
        // closer to where it would be written by hand.
        AddFormCell(row3.Cells[1], "17", "Trasportatori successivi / Successive carriers", Blank(cmr?.SuccessiveCarriers, "____________________________"), 0.65);

        var row4 = table.AddRow();
        row4.HeightRule = RowHeightRule.AtLeast;
        row4.Height = Unit.FromCentimeter(1.9);
        AddFormCell(row4.Cells[0], "4", "Presa in carico / Collection", input.PickupAddress + "\n" + invoice.FormattedDate);
        AddFormCell(row4.Cells[1], "18", "Riserve e osservazioni del trasportatore / Carrier's reservations", Blank(cmr?.CarrierReservations, "________________________________________________"), 0.65);

        var row5 = table.AddRow();
        row5.HeightRule = RowHeightRule.AtLeast;
        row5.Height = Unit.FromCentimeter(1.8);
        var reference = "Fattura / Invoice " + invoice.Number + " · " + invoice.FormattedDate;
        // The not-blank check can only pass when cmr is non-null, so the direct cmr.OtherDocuments
        // access that follows is reached only with a value.
        if (!string.IsNullOrWhiteSpace(cmr?.OtherDocuments)) reference += "\n" + cmr.OtherDocuments.Trim();
        AddFormCell(row5.Cells[0], "5", "Documento di riferimento / Reference document", reference);
        AddFormCell(row5.Cells[1], "13", "Istruzioni del mittente / Sender's instructions", Blank(cmr?.SenderInstructions, "________________________________________________"), 0.65);

        // The goods grid and boxes 6–12 sit between the party table above and the finance table
        // below, in CMR box order.
        AddTransportGoods(section, invoice, input);

        var finance = NewFormTable(section, 8.4, 8.6);
        var row9 = finance.AddRow();
        row9.HeightRule = RowHeightRule.AtLeast;
        row9.Height = Unit.FromCentimeter(1.15);
        AddFormCell(row9.Cells[0], "14", "Prescrizioni per il pagamento del trasporto / Freight payment instructions", Blank(cmr?.FreightPayment, "____________________________"));
        AddFormCell(row9.Cells[1], "15", "Contrassegno / Cash on delivery", Blank(cmr?.CashOnDelivery, "____________________________"));

        var row10 = finance.AddRow();
        row10.HeightRule = RowHeightRule.AtLeast;
        row10.Height = Unit.FromCentimeter(1.15);
        AddFormCell(row10.Cells[0], "19", "Convenzioni particolari / Special agreements", Blank(cmr?.SpecialAgreements, "____________________________"));
        AddFormCell(row10.Cells[1], "20", "Spese del trasporto / Carriage charges", Blank(cmr?.CarriageCharges, "____________________________"));

        var row11 = finance.AddRow();
        row11.HeightRule = RowHeightRule.AtLeast;
        row11.Height = Unit.FromCentimeter(1.25);
        AddFormCell(row11.Cells[0], "21", "Luogo e data di compilazione / Place and date", invoice.Seller.City + ", " + invoice.FormattedDate);
        // The empty number makes AddFormCell skip the bold box number, because this vehicle box
        // has no CMR number.
        AddFormCell(row11.Cells[1], "", "Automezzo / Vehicle", $"Targa / Registration: {input.Plate}\nPaese di immatricolazione / Registration country: {CountryNames.ForCode(input.VehicleCountryCode, true)} ({input.VehicleCountryCode})");

        var row12 = NewFormTable(section, 5.65, 5.65, 5.7).AddRow();
        row12.HeightRule = RowHeightRule.AtLeast;
        row12.Height = Unit.FromCentimeter(2.85);
        AddSignatureCell(row12.Cells[0], "22", "Cedente / Sender", invoice.Seller.Name);
        AddSignatureCell(row12.Cells[1], "23", "Trasportatore / Carrier", invoice.Buyer.Name);
        AddSignatureCell(
            row12.Cells[2],
            "24",
            "Ricezione del destinatario / Consignee's receipt",
            input.OmitReceiverName ? invoice.Buyer.Name : invoice.Buyer.Name + "\nRicevente: " + input.ReceiverNameWithId,
            omitArrivalDate ? null : Blank(cmr?.ActualReceiptDate, invoice.FormattedDate));

        var note = section.AddParagraph("Il trasporto è soggetto alle disposizioni della Convenzione CMR anche in presenza di pattuizioni contrarie. / The carriage is subject to the CMR Convention notwithstanding contrary stipulations.");
        note.Format.SpaceBefore = Unit.FromPoint(5);
        note.Format.SpaceAfter = Unit.FromPoint(0);
        note.Format.Font.Size = 7;
    }

    /// <summary>
    /// One column is added per width in centimetres, so callers may only use cell indexes below the
    /// number of widths passed.
    /// </summary>
    private static MigraDocCore.DocumentObjectModel.Tables.Table NewFormTable(MigraDocCore.DocumentObjectModel.Section section, params double[] widths)
    {
        var table = section.AddTable();
        table.Borders.Width = Unit.FromPoint(0.75);
        table.Borders.Color = Colors.Black;
        foreach (var width in widths) table.AddColumn(Unit.FromCentimeter(width));
        return table;
    }

    /// <summary>
    /// Each box has a 7 pt heading, with the number in bold when one is given and two spaces before
    /// the label, followed by the value at 8.7 pt with no space after. Both paragraphs use a 4 pt
    /// indent on each side.
    /// </summary>
    private static void AddFormCell(MigraDocCore.DocumentObjectModel.Tables.Cell cell, string number, string label, string value, double contentSpaceBeforeCm = 0)
    {
        cell.Format.LeftIndent = Unit.FromPoint(4);
        cell.Format.RightIndent = Unit.FromPoint(4);
        var heading = cell.AddParagraph();
        heading.Format.Font.Size = 7;
        heading.Format.SpaceAfter = Unit.FromPoint(3);
        if (number.Length > 0) heading.AddFormattedText(number + "  ", TextFormat.Bold);
        heading.AddText(label);
        var paragraph = cell.AddParagraph(value);
        paragraph.Format.Font.Size = 8.7;
        paragraph.Format.SpaceBefore = Unit.FromCentimeter(contentSpaceBeforeCm);
        paragraph.Format.SpaceAfter = Unit.FromPoint(0);
    }

    /// <summary>
    /// A borderless three-column table nested in the cell holds the oval image in the middle and
    /// the flag on the right. The empty 1.1 cm left column balances the flag column so the oval
    /// stays centred. Both images are read from an Assets folder under the application's base
    /// directory.
    /// </summary>
    private static void AddFormTitle(MigraDocCore.DocumentObjectModel.Tables.Cell cell, Invoice invoice)
    {
        cell.Format.LeftIndent = Unit.FromPoint(4);
        cell.Format.RightIndent = Unit.FromPoint(4);
        var logos = cell.Elements.AddTable();
        logos.Borders.Visible = false;
        logos.AddColumn(Unit.FromCentimeter(1.1));
        logos.AddColumn(Unit.FromCentimeter(6.0));
        logos.AddColumn(Unit.FromCentimeter(1.1));
        var row = logos.AddRow();
        row.HeightRule = RowHeightRule.AtLeast;
        row.Height = Unit.FromCentimeter(1.35);
        var ovalParagraph = row.Cells[1].AddParagraph();
        ovalParagraph.Format.Alignment = ParagraphAlignment.Center;
        ovalParagraph.Format.SpaceAfter = Unit.FromPoint(0);
        var oval = ovalParagraph.AddImage(ImageSource.FromFile(Path.Combine(AppContext.BaseDirectory, "Assets", "cmr-oval.png")));
        oval.Width = Unit.FromCentimeter(4.35);
        oval.Height = Unit.FromCentimeter(1.45);
        var flagParagraph = row.Cells[2].AddParagraph();
        flagParagraph.Format.Alignment = ParagraphAlignment.Right;
        flagParagraph.Format.SpaceAfter = Unit.FromPoint(0);
        var flag = flagParagraph.AddImage(ImageSource.FromFile(Path.Combine(AppContext.BaseDirectory, "Assets", "eu-flag.png")));
        flag.Width = Unit.FromCentimeter(1.0);
        flag.Height = Unit.FromCentimeter(0.67);

        var it = cell.AddParagraph("LETTERA DI VETTURA INTERNAZIONALE");
        it.Format.Alignment = ParagraphAlignment.Center;
        it.Format.Font.Bold = true;
        it.Format.Font.Size = 10;
        it.Format.SpaceAfter = Unit.FromPoint(0);
        var en = cell.AddParagraph("INTERNATIONAL CONSIGNMENT NOTE");
        en.Format.Alignment = ParagraphAlignment.Center;
        en.Format.Font.Size = 7;
        en.Format.SpaceAfter = Unit.FromPoint(3);
        var invoiceLine = cell.AddParagraph("Fattura / Invoice " + invoice.Number);
        invoiceLine.Format.Font.Bold = true;
        invoiceLine.Format.Font.Size = 7.7;
        invoiceLine.Format.SpaceAfter = Unit.FromPoint(0);
    }

    /// <summary>
    /// Uses the CMR goods text, while the declaration uses DeclarationGoodsText, so the two
    /// documents can describe the goods differently. Packages print with invariant culture, and the
    /// quantity prints in Italian format.
    /// </summary>
    private static void AddTransportGoods(MigraDocCore.DocumentObjectModel.Section section, Invoice invoice, TransportInput input)
    {
        AddCompactGoods(
            section,
            GoodsDescriptionFormatter.Entries(invoice, input.CmrGoodsText),
            "9  Natura delle merci / Nature of goods · quantità × descrizione / qty × description");

        var details = NewFormTable(section, 5.65, 5.65, 5.7);
        var row = details.AddRow();
        row.HeightRule = RowHeightRule.AtLeast;
        row.Height = Unit.FromCentimeter(1.15);
        AddFormCell(row.Cells[0], "6", "Contrassegni / Marks and numbers", Blank(input.Cmr?.Marks, "____________________"));
        AddFormCell(row.Cells[1], "7", "Numero colli / Packages", input.Packages.ToString(CultureInfo.InvariantCulture));
        AddFormCell(row.Cells[2], "8", "Imballaggio / Method of packing", Blank(input.Cmr?.Packing, "____________________"));

        var second = details.AddRow();
        second.HeightRule = RowHeightRule.AtLeast;
        second.Height = Unit.FromCentimeter(1.15);
        AddFormCell(second.Cells[0], "10", "Numero statistico / Statistical number", Blank(input.Cmr?.StatisticalNumber, "____________________"));
        AddFormCell(second.Cells[1], "11", "Peso lordo / Gross weight", Blank(input.Cmr?.GrossWeight, "____________________"));
        AddFormCell(second.Cells[2], "12", "Quantità / Goods quantity", FormatQty(invoice.GoodsQuantity));
    }

    private static void AddCompactGoods(MigraDocCore.DocumentObjectModel.Section section, IReadOnlyList<string> entries, string heading)
    {
        // One entry gives 1 column, 2 to 17 entries give 2, and 18 or more give 3. An empty list
        // gives 2 columns and only the heading row.
        var columnCount = entries.Count == 1 ? 1 : entries.Count < 18 ? 2 : 3;
        var table = section.AddTable();
        table.Borders.Width = Unit.FromPoint(0.35);
        table.Borders.Color = Colors.Gray;
        // Columns share the 17 cm width evenly, giving 17, 8.5 or about 5.67 cm.
        for (var i = 0; i < columnCount; i++) table.AddColumn(Unit.FromCentimeter((double)17 / columnCount));

        var head = table.AddRow();
        // A heading row is repeated by MigraDoc at the top of each page when the table breaks
        // across pages, so long goods lists keep their title.
        head.HeadingFormat = true;
        head.Shading.Color = Colors.LightGray;
        head.Cells[0].MergeRight = columnCount - 1;
        var headParagraph = head.Cells[0].AddParagraph(heading);
        headParagraph.Format.Font.Size = 7.3;
        headParagraph.Format.Font.Bold = true;
        headParagraph.Format.SpaceAfter = Unit.FromPoint(0);

        // Entries fill rows left to right. With 5 entries and 2 columns, the rows hold entries
        // 0–1, 2–3 and 4, and the last row's second cell stays empty because of the bound in the
        // inner loop.
        for (var i = 0; i < entries.Count; i += columnCount)
        {
            var row = table.AddRow();
            row.HeightRule = RowHeightRule.AtLeast;
            row.Height = Unit.FromCentimeter(0.34);
            for (var column = 0; column < columnCount && i + column < entries.Count; column++)
            {
                var cell = row.Cells[column];
                cell.Format.LeftIndent = Unit.FromPoint(2);
                cell.Format.RightIndent = Unit.FromPoint(2);
                var paragraph = cell.AddParagraph(entries[i + column]);
                paragraph.Format.Font.Size = 7.5;
                paragraph.Format.SpaceAfter = Unit.FromPoint(0);
            }
        }
    }

    /// <summary>
    /// Every signature box gets the caption and the line. Only box 24, the consignee's receipt,
    /// which is matched by the number string, adds the date line, where a null or blank date prints
    /// underscores.
    /// </summary>
    private static void AddSignatureCell(MigraDocCore.DocumentObjectModel.Tables.Cell cell, string number, string label, string name, string? actualDate = null)
    {
        AddFormCell(cell, number, label, name);
        var caption = cell.AddParagraph("Firma / Signature:");
        caption.Format.Font.Size = 7;
        caption.Format.SpaceBefore = Unit.FromPoint(4);
        caption.Format.SpaceAfter = Unit.FromPoint(2);
        var line = cell.AddParagraph("___________________________");
        line.Format.SpaceAfter = Unit.FromPoint(1);
        line.Format.Font.Size = 8;
        if (number != "24") return;
        var dated = cell.AddParagraph("Data / Date: " + Blank(actualDate, "__________"));
        dated.Format.Font.Size = 6.7;
        dated.Format.SpaceAfter = Unit.FromPoint(0);
    }

    /// <summary>
    /// The Italian title uses the default font in bold at 13.5 pt. The translated subtitle uses
    /// Noto Sans at 11 pt, with 15 pt after it before the next block.
    /// </summary>
    private static void AddTitle(MigraDocCore.DocumentObjectModel.Section section, string it, string translated)
    {
        var paragraph = section.AddParagraph();
        paragraph.Format.SpaceAfter = Unit.FromPoint(2);
        paragraph.Format.Font.Size = 13.5;
        paragraph.Format.Font.Bold = true;
        paragraph.Format.Alignment = ParagraphAlignment.Center;
        paragraph.AddText(it);
        var subtitle = section.AddParagraph();
        subtitle.Format.SpaceAfter = Unit.FromPoint(15);
        subtitle.Format.Font.Size = 11;
        subtitle.Format.Font.Name = "Noto Sans";
        subtitle.Format.Alignment = ParagraphAlignment.Center;
        subtitle.AddText(translated);
    }

    private static void AddRight(MigraDocCore.DocumentObjectModel.Section section, string value)
    {
        var p = section.AddParagraph(value);
        p.Format.Alignment = ParagraphAlignment.Right;
        p.Format.SpaceAfter = Unit.FromPoint(10);
    }

    /// <summary>
    /// Draws a one-cell 17 cm table. The "ITALIANO" box has white shading and plain text in the
    /// default font. Any other language gets a light tint, Noto Sans for headings and text, and a
    /// switch to Noto Sans SC for Chinese runs through AddEuropeanTextWithChineseFallback.
    /// </summary>
    private static void AddLanguageBox(MigraDocCore.DocumentObjectModel.Section section, string language, string value)
    {
        var table = section.AddTable();
        table.Borders.Width = Unit.FromPoint(0.55);
        table.Borders.Color = Colors.Gray;
        table.AddColumn(Unit.FromCentimeter(17));
        var cell = table.AddRow().Cells[0];
        cell.Shading.Color = language == "ITALIANO" ? Colors.White : new Color(239, 246, 248);
        cell.Format.LeftIndent = Unit.FromPoint(6);
        cell.Format.RightIndent = Unit.FromPoint(6);
        var heading = cell.AddParagraph(language);
        heading.Format.Font.Size = 7;
        heading.Format.Font.Bold = true;
        if (language != "ITALIANO") heading.Format.Font.Name = "Noto Sans";
        heading.Format.SpaceAfter = Unit.FromPoint(4);
        var paragraph = cell.AddParagraph();
        if (language == "ITALIANO") paragraph.AddText(value);
        else
        {
            paragraph.Format.Font.Name = "Noto Sans";
            AddEuropeanTextWithChineseFallback(paragraph, value);
        }
        paragraph.Format.Alignment = ParagraphAlignment.Justify;
        paragraph.Format.Font.Size = 9;
        paragraph.Format.LineSpacingRule = LineSpacingRule.Multiple;
        paragraph.Format.LineSpacing = 1.14;
        paragraph.Format.SpaceAfter = Unit.FromPoint(4);
        // The empty paragraph after the table acts as a spacer, adding a line plus 3 pt before the
        // next block.
        section.AddParagraph().Format.SpaceAfter = Unit.FromPoint(3);
    }

    /// <summary>
    /// The notes frame is positioned against the page and not the text flow, with its bottom edge
    /// 28.9 cm from the top of the 29.7 cm page, inside the 1.6 cm bottom margin. Body text wraps
    /// above and below it.
    /// </summary>
    private static void AddDeclarationNotes(MigraDocCore.DocumentObjectModel.Section section, SellerContacts contacts, DeclarationLanguage language, bool omitArrivalDate)
    {
        var it = "Apporre il timbro (se disponibile) e la firma alla presente dichiarazione soltanto dopo l'effettivo arrivo delle merci a destinazione. Dopo il ricevimento, inviare al cedente la dichiarazione sottoscritta e la lettera di vettura CMR con il campo 24 datato e firmato, utilizzando uno dei recapiti indicati sotto. In alternativa, se sono previsti altri acquisti a breve, consegnare i documenti a mano. " + (omitArrivalDate ? "Prima della firma, completare la data effettiva di arrivo nella dichiarazione e nel campo 24 del CMR." : "Se la data effettiva di arrivo non coincide con quella prestampata, correggerla nella dichiarazione e nel campo 24 prima della firma.");
        var translated = DeclarationLanguages.InstructionsFor(language, omitArrivalDate);
        // The channel length is measured before BreakLongContact adds line breaks, and the fixed
        // Italian text is not counted in the height.
        var channelLength = contacts.DeliveryChannels.Sum(static channel => channel.Length);
        // The base height is 4.15 cm. Each 50 contact characters beyond 70 add 0.42 cm, and each
        // 170 translated characters beyond 370 add 0.45 cm. For 120 contact characters and 540
        // translated characters: 4.15 + 0.42 + 0.45 = 5.02 cm, so the frame top sits at 23.88 cm.
        var height = 4.15 + Math.Max(0, channelLength - 70) / 50d * 0.42 + Math.Max(0, translated.Length - 370) / 170d * 0.45;
        var contactReturn = string.Join("; ", contacts.DeliveryChannels.Select(BreakLongContact));

        var frame = section.AddTextFrame();
        frame.Width = Unit.FromCentimeter(17);
        frame.Height = Unit.FromCentimeter(height);
        frame.Left = Unit.FromCentimeter(1.9);
        frame.RelativeHorizontal = RelativeHorizontal.Page;
        frame.Top = Unit.FromCentimeter(28.9 - height);
        frame.RelativeVertical = RelativeVertical.Page;
        frame.WrapFormat.Style = WrapStyle.TopBottom;
        frame.FillFormat.Color = new Color(247, 247, 247);
        frame.LineFormat.Color = Colors.Gray;
        frame.LineFormat.Width = Unit.FromPoint(0.5);
        frame.MarginLeft = Unit.FromCentimeter(0.18);
        frame.MarginRight = Unit.FromCentimeter(0.18);
        frame.MarginTop = Unit.FromCentimeter(0.1);
        frame.MarginBottom = Unit.FromCentimeter(0.1);

        var heading = frame.AddParagraph("INDICAZIONI AL CESSIONARIO / " + language.InstructionsTitle);
        heading.Format.Font.Size = 7;
        heading.Format.Font.Bold = true;
        heading.Format.Font.Name = "Noto Sans";
        heading.Format.SpaceAfter = Unit.FromPoint(4);
        var itText = frame.AddParagraph(it);
        itText.Format.Font.Size = 7.1;
        itText.Format.Alignment = ParagraphAlignment.Justify;
        itText.Format.SpaceAfter = Unit.FromPoint(4);
        var translatedText = frame.AddParagraph(translated);
        translatedText.Format.Font.Size = 7.1;
        translatedText.Format.Font.Name = "Noto Sans";
        translatedText.Format.Alignment = ParagraphAlignment.Justify;
        translatedText.Format.SpaceAfter = Unit.FromPoint(4);
        // The contacts label is bilingual only for English. The channels are joined with "; ".
        var contactsText = frame.AddParagraph((language.Code == "en" ? "Recapiti per l'invio / Return contacts: " : "Recapiti per l'invio: ") + contactReturn);
        contactsText.Format.Font.Size = 7.1;
        contactsText.Format.Alignment = ParagraphAlignment.Justify;
        contactsText.Format.SpaceAfter = Unit.FromPoint(0);
    }

    /// <summary>
    /// Splits the text into runs of Chinese and non-Chinese characters and flushes a run each time
    /// the class changes, giving Chinese runs Noto Sans SC and the rest Noto Sans. For example,
    /// three Latin letters, two CJK characters and one more letter become three runs. Empty input
    /// returns early, because the first character is read to seed the run type.
    /// </summary>
    private static void AddEuropeanTextWithChineseFallback(Paragraph paragraph, string value)
    {
        if (value.Length == 0) return;
        var current = new StringBuilder();
        var chineseRun = IsChinese(value[0]);
        foreach (var character in value)
        {
            var chinese = IsChinese(character);
            if (chinese != chineseRun && current.Length > 0)
            {
                var run = paragraph.AddFormattedText(current.ToString());
                run.Font.Name = chineseRun ? "Noto Sans SC" : "Noto Sans";
                current.Clear();
            }
            current.Append(character);
            chineseRun = chinese;
        }
        if (current.Length > 0)
        {
            var run = paragraph.AddFormattedText(current.ToString());
            run.Font.Name = chineseRun ? "Noto Sans SC" : "Noto Sans";
        }
    }

    /// <summary>
    /// Characters in the two ranges 0x2E80–0x9FFF and 0xF900–0xFAFF count as Chinese for font
    /// choice.
    /// </summary>
    private static bool IsChinese(char character) => character is >= (char)0x2E80 and <= (char)0x9FFF or >= (char)0xF900 and <= (char)0xFAFF;

    /// <summary>
    /// Inserts a line break before the 49th character of any run without whitespace, and whitespace
    /// resets the count, so long addresses can wrap in a justified paragraph. A 100-character token
    /// becomes 48 + break + 48 + break + 4 characters, while a token of exactly 48 characters stays
    /// whole.
    /// </summary>
    private static string BreakLongContact(string channel)
    {
        var builder = new StringBuilder(channel.Length + channel.Length / 48);
        var run = 0;
        foreach (var character in channel)
        {
            if (char.IsWhiteSpace(character)) run = 0;
            else if (run == 48)
            {
                builder.Append('\n');
                run = 0;
            }
            builder.Append(character);
            if (!char.IsWhiteSpace(character)) run++;
        }
        return builder.ToString();
    }

    private static void AddSmall(MigraDocCore.DocumentObjectModel.Section section, string value)
    {
        var p = section.AddParagraph(value); p.Format.Font.Size = 8.5; p.Format.SpaceAfter = Unit.FromPoint(6);
    }

    /// <summary>
    /// The title is bilingual only for English. The empty paragraph afterwards adds space between
    /// the grid and the package line.
    /// </summary>
    private static void AddGoodsTable(MigraDocCore.DocumentObjectModel.Section section, Invoice invoice, TransportInput input, DeclarationLanguage language)
    {
        var title = language.Code == "en" ? "Merci trasportate / Goods transported · quantità × descrizione / qty × description" : "Merci trasportate · quantità × descrizione";
        AddCompactGoods(section, GoodsDescriptionFormatter.Entries(invoice, input.DeclarationGoodsText), title);
        section.AddParagraph().Format.SpaceAfter = Unit.FromPoint(5);
    }

    /// <summary>
    /// Leaves 1.1 cm of space between the caption and the right-aligned line for a handwritten
    /// signature.
    /// </summary>
    private static void AddSignature(MigraDocCore.DocumentObjectModel.Section section, string caption)
    {
        var p = section.AddParagraph(caption); p.Format.Alignment = ParagraphAlignment.Right; p.Format.SpaceBefore = Unit.FromPoint(24); p.Format.SpaceAfter = Unit.FromPoint(0);
        var line = section.AddParagraph("__________________________________________"); line.Format.Alignment = ParagraphAlignment.Right;
        line.Format.SpaceBefore = Unit.FromCentimeter(1.1);
        line.Format.SpaceAfter = Unit.FromCentimeter(0.55);
    }

    /// <summary>
    /// Prints up to two decimals with an Italian comma and no grouping: 12.5 gives "12,5", 3 gives
    /// "3", 1.234 gives "1,23" and 1500 gives "1500".
    /// </summary>
    private static string FormatQty(decimal qty) => qty.ToString("0.##", CultureInfo.GetCultureInfo("it-IT"));
    /// <summary>
    /// Whitespace-only values count as missing. Other values are trimmed.
    /// </summary>
    private static string Blank(string? value, string blank) => string.IsNullOrWhiteSpace(value) ? blank : value.Trim();
    /// <summary>
    /// Payment codes found in the table become Italian names, and any other code is shown as-is.
    /// Duplicates are removed after mapping, so two MP05 payments print "bonifico" once. No
    /// payments at all gives "non indicato".
    /// </summary>
    private static string PaymentText(Invoice invoice)
    {
        if (invoice.Payments.Count == 0) return "non indicato";
        var names = new Dictionary<string, string> { ["MP01"] = "contanti", ["MP02"] = "assegno", ["MP03"] = "assegno circolare", ["MP05"] = "bonifico", ["MP08"] = "carta di pagamento", ["MP12"] = "RIBA", ["MP19"] = "addebito SEPA", ["MP20"] = "addebito SEPA CORE", ["MP21"] = "addebito SEPA B2B", ["MP23"] = "PagoPA" };
        return string.Join("; ", invoice.Payments.Select(p => names.GetValueOrDefault(p.Code, p.Code)).Distinct());
    }
}
