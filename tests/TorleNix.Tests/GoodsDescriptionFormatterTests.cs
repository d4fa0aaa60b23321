/*
 * Tests that goods lines with the same trimmed description, in any letter case, are summed, 1.5
 * plus 2 bolts giving "3,5 × Bolt", with shipping left out, while non-blank manual lines replace
 * them.
 */
namespace TorleNix.Tests;

public class GoodsDescriptionFormatterTests
{
    [Fact]
    public void Entries_MergeDescriptions_OrTakeManualLines()
    {
        var invoice = InvoiceXml.Parse(InvoiceXml.Xml(lines: string.Concat(InvoiceXml.Line.Of(" Bolt ", "1.5"),
            InvoiceXml.Line.Of("Nut", "1"), InvoiceXml.Line.Of("bolt", "2"), InvoiceXml.Line.Of("Shipping", "1"))))[0];

        Assert.Equal(["3,5 × Bolt", "1 × Nut"], GoodsDescriptionFormatter.Entries(invoice, " \n "));
        Assert.Equal(["10 crates", "Pallet"], GoodsDescriptionFormatter.Entries(invoice, " 10 crates \r\n\r\nPallet"));
    }
}
