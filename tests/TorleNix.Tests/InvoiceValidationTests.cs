/*
 * Tests the invoice checks on the valid helper invoice and on variants that each break one rule,
 * and that only the domestic-buyer and extra-EU-buyer cases set their flags.
 */
namespace TorleNix.Tests;

public class InvoiceValidationTests
{
    [Fact]
    public void ErrorCode_NullForN32GoodsToAnotherEuCountry()
    {
        var invoice = InvoiceXml.Parse(InvoiceXml.Xml())[0];
        Assert.Null(InvoiceValidation.ErrorCode(invoice));
        Assert.False(InvoiceValidation.HasDomesticBuyer(invoice));
        Assert.False(InvoiceValidation.HasExtraEuBuyer(invoice));
    }

    /// <summary>
    /// Each row replaces one fragment of the valid XML: "&lt;Nazione&gt;IT&lt;" occurs only in the
    /// seller, "&lt;Nazione&gt;DE&lt;" only in the buyer, and renaming DatiRiepilogo removes the
    /// summaries, which is reported as noLines.
    /// </summary>
    [Theory]
    [InlineData("sellerItaly", "<Nazione>IT<", "<Nazione>FR<")]
    [InlineData("buyerForeignVat", "<Nazione>DE<", "<Nazione>IT<")]
    [InlineData("buyerForeignVat", "<IdPaese>DE<", "<IdPaese>IT<")]
    [InlineData("buyerExtraEu", "<Nazione>DE<", "<Nazione>CH<")]
    [InlineData("buyerEu", "<IdCodice>123456789<", "<IdCodice><")]
    [InlineData("documentType", "TD01", "TD04")]
    [InlineData("noLines", "DatiRiepilogo", "Riepilogo")]
    [InlineData("hasVat", "<Imposta>0.00<", "<Imposta>11.00<")]
    [InlineData("notN32", "N3.2", "N3.1")]
    [InlineData("noGoods", ">Bolt<", ">Spese di spedizione<")]
    [InlineData("noQuantity", "<Quantita>2.00<", "<Quantita>0<")]
    public void ErrorCode_NamesTheFirstBrokenRule(string expected, string find, string replace)
    {
        var invoice = InvoiceXml.Parse(InvoiceXml.Xml().Replace(find, replace))[0];
        Assert.Equal(expected, InvoiceValidation.ErrorCode(invoice));
        Assert.Equal(expected == "buyerForeignVat", InvoiceValidation.HasDomesticBuyer(invoice));
        Assert.Equal(expected == "buyerExtraEu", InvoiceValidation.HasExtraEuBuyer(invoice));
    }
}
