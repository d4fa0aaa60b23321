/*
 * Holds the options given to PDF building and the page counts it returns, both as immutable
 * records.
 */
using System.Collections.Generic;

namespace TorleNix;

public sealed record PdfOptions(
    int DeclarationCopies = 1,
    string DeclarationLanguageCode = "en",
    bool OmitArrivalDate = false,
    int CmrCopies = 3);

public sealed record PdfBuildResult(
    int TotalPages,
    IReadOnlyList<int> SuggestedPrintPages)
{
    public bool HasSuggestedPrintPages => SuggestedPrintPages.Count > 0;
}
