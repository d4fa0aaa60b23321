namespace TorleNix;

/// <summary>
/// Rules an invoice must meet for the intra-EU goods flow. The EU countries are the VAT countries
/// that VatFormat knows (GR counts as EL).
/// </summary>
public static class InvoiceValidation
{
    private static readonly string[] DocumentTypes = ["TD01", "TD24", "TD25"];

    /// <summary>
    /// The I18n key of the first rule the invoice breaks, in this order, or null when it breaks
    /// none.
    /// </summary>
    public static string? ErrorCode(Invoice invoice)
    {
        if (!IsItaly(invoice.Seller.Nation)) return "sellerItaly";
        if (HasDomesticBuyer(invoice)) return "buyerForeignVat";
        if (HasExtraEuBuyer(invoice)) return "buyerExtraEu";
        if (!VatFormat.IsSupportedCountry(invoice.Buyer.VatCountry.Trim())
            || string.IsNullOrWhiteSpace(invoice.Buyer.VatNumber)) return "buyerEu";
        if (!DocumentTypes.Contains(invoice.DocumentType)) return "documentType";
        if (invoice.Lines.Count == 0 || invoice.Summaries.Count == 0) return "noLines";
        if (invoice.Summaries.Any(s => s.Tax != 0 || s.VatRate != 0) || invoice.Lines.Any(l => l.VatRate != 0))
            return "hasVat";
        if (invoice.Summaries.Any(s => s.Nature != "N3.2") || invoice.Lines.Any(l => l.Nature != "N3.2"))
            return "notN32";
        if (invoice.Goods.Count == 0) return "noGoods";
        if (invoice.Goods.Any(l => l.Quantity <= 0)) return "noQuantity";
        return null;
    }

    /// <summary>The buyer has its seat or its VAT ID in Italy.</summary>
    public static bool HasDomesticBuyer(Invoice invoice) =>
        IsItaly(invoice.Buyer.Nation) || IsItaly(invoice.Buyer.VatCountry);

    /// <summary>
    /// The buyer's seat or VAT country is given and is not an EU one; an empty code does not count.
    /// </summary>
    public static bool HasExtraEuBuyer(Invoice invoice) =>
        IsOutsideEu(invoice.Buyer.Nation) || IsOutsideEu(invoice.Buyer.VatCountry);

    private static bool IsItaly(string country) => country.Trim().Equals("IT", StringComparison.OrdinalIgnoreCase);

    private static bool IsOutsideEu(string country) =>
        !string.IsNullOrWhiteSpace(country) && !VatFormat.IsSupportedCountry(country.Trim());
}
