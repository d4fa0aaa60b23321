using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;

namespace TorleNix;

/// <summary>
/// The short version of a generated PDF: only the pages that the build suggests printing.
/// </summary>
public static class PdfPrintSelection
{
    public static void Create(string sourcePath, string outputPath, PdfBuildResult result)
    {
        using var source = PdfReader.Open(sourcePath, PdfDocumentOpenMode.Import);
        using var selection = new PdfDocument();
        selection.Info.Title = source.Info.Title;
        selection.Info.Author = source.Info.Author;
        // The suggested pages are 1-based and ascending; they are copied in that order.
        foreach (var page in result.SuggestedPrintPages) selection.AddPage(source.Pages[page - 1]);
        selection.Save(outputPath);
    }
}
