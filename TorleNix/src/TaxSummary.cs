namespace TorleNix;

/// <summary>
/// Riepilogo di un'aliquota del documento: aliquota, imposta e natura.
/// </summary>
public sealed record TaxSummary(decimal VatRate, decimal Tax, string Nature);
