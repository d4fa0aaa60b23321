namespace TorleNix;

/// <summary>
/// Il documento normalizzato: controparti, intestazione, righe, riepiloghi e pagamenti.
/// </summary>
public sealed class Invoice
{
    public required Party Seller { get; init; }
    public required Party Buyer { get; init; }
    public required string Number { get; init; }
    public required DateOnly Date { get; init; }
    public required string DocumentType { get; init; }
    public required string Currency { get; init; }
    public required decimal Total { get; init; }
    /// <summary>
    /// Goods builds a fresh filtered array on every read.
    /// </summary>
    public required IReadOnlyList<InvoiceLine> Lines { get; init; }
    public required IReadOnlyList<TaxSummary> Summaries { get; init; }
    public required IReadOnlyList<Payment> Payments { get; init; }

    /// <summary>
    /// Le righe di bene, in ordine di documento; le spese di spedizione sono escluse.
    /// </summary>
    public IReadOnlyList<InvoiceLine> Goods => Lines.Where(l => l.IsGoods).ToArray();

    /// <summary>Quantità totale dei soli beni; le spese di spedizione non vi rientrano.</summary>
    public decimal GoodsQuantity => Goods.Sum(l => l.Quantity);

    /// <summary>Quante delle righe sono spese di spedizione.</summary>
    public int ShippingLineCount => Lines.Count(l => l.IsShipping);

    /// <summary>
    /// Invariant culture keeps the slash separators and day-first order whatever the machine's
    /// culture, so day 5 of month 3 always reads 05/03 before the year.
    /// </summary>
    public string FormattedDate => Date.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Builds a new invoice and leaves this one unchanged. The lists are the same instances, not
    /// copies, and Total and Summaries are carried over as they are rather than recomputed.
    /// </summary>
    public Invoice WithBuyer(Party buyer) => new()
    {
        Seller = Seller,
        Buyer = buyer,
        Number = Number,
        Date = Date,
        DocumentType = DocumentType,
        Currency = Currency,
        Total = Total,
        Lines = Lines,
        Summaries = Summaries,
        Payments = Payments,
    };
}
