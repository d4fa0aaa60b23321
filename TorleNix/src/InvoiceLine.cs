namespace TorleNix;

/// <summary>
/// Una riga di fattura/scontrino. IsShipping distingue le spese di spedizione dai beni.
/// </summary>
public sealed record InvoiceLine(
    int Number,
    string Description,
    decimal Quantity,
    decimal VatRate,
    string Nature,
    decimal Amount,
    bool IsShipping)
{
    /// <summary>
    /// Every line is exactly one of goods or shipping, never both nor neither.
    /// </summary>
    public bool IsGoods => !IsShipping;
}
