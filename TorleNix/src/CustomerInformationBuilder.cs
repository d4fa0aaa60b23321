using MigraDocCore.DocumentObjectModel;
using MigraDocCore.Rendering;

namespace TorleNix;

/// <summary>
/// The customer information PDF: one page in Italian and one in the buyer's language.
/// </summary>
public static class CustomerInformationBuilder
{
    public static void Build(string? code, string outputPath)
    {
        // Get and Headings throw for a code they lack, so an unknown language fails before any
        // file is written.
        var italian = CustomerInformationTranslations.Get("it");
        // With no invoice loaded there is no buyer language, and English stands beside Italian.
        var buyerCode = code ?? "en";
        var buyer = CustomerInformationTranslations.Get(buyerCode);
        NotoFontResolver.Install();

        var document = new Document();
        document.Info.Title = italian.Title + " / " + buyer.Title;
        document.Info.Author = "BradeTor Srl";
        var normal = document.Styles["Normal"]!;
        // The notices hold European scripts only, and their typographic apostrophes would come out
        // full width in the SC font, so both pages use Noto Sans.
        normal.Font.Name = "Noto Sans";
        normal.Font.Size = 9;
        normal.ParagraphFormat.SpaceAfter = Unit.FromPoint(5);
        AddPage(document, italian, CustomerInformationTranslations.Headings("it"));
        AddPage(document, buyer, CustomerInformationTranslations.Headings(buyerCode));

        var renderer = new PdfDocumentRenderer(true) { Document = document };
        renderer.RenderDocument();
        renderer.PdfDocument.Save(outputPath);
    }

    private static void AddPage(Document document, CustomerInformationText text, (string Purpose, string Check, string Return) headings)
    {
        // Each language gets its own section, so each starts on a new page with the declaration's
        // page setup.
        var section = PdfBuilder.AddA4Section(document);

        var language = section.AddParagraph(text.Language.ToUpperInvariant());
        language.Format.Font.Size = 7;
        language.Format.Font.Bold = true;
        language.Format.Alignment = ParagraphAlignment.Right;
        var title = section.AddParagraph(text.Title);
        title.Format.Font.Size = 13.5;
        title.Format.Font.Bold = true;
        title.Format.Alignment = ParagraphAlignment.Center;
        title.Format.SpaceAfter = Unit.FromPoint(15);
        AddText(section, text.Intro);
        // The three paragraphs follow the order of the headings: purpose, check, return.
        foreach (var (heading, body) in new[] { (headings.Purpose, text.Purpose), (headings.Check, text.Check), (headings.Return, text.Return) })
        {
            var paragraph = section.AddParagraph(heading);
            paragraph.Format.Font.Size = 10.5;
            paragraph.Format.Font.Bold = true;
            paragraph.Format.SpaceBefore = Unit.FromPoint(8);
            paragraph.Format.SpaceAfter = Unit.FromPoint(3);
            AddText(section, body);
        }
    }

    private static void AddText(Section section, string value)
    {
        var paragraph = section.AddParagraph(value);
        paragraph.Format.Font.Size = 10;
        paragraph.Format.Alignment = ParagraphAlignment.Justify;
        paragraph.Format.LineSpacingRule = LineSpacingRule.Multiple;
        paragraph.Format.LineSpacing = 1.14;
        paragraph.Format.SpaceAfter = Unit.FromPoint(6);
    }
}
