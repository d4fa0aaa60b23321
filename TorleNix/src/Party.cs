namespace TorleNix;

/// <summary>
/// Anagrafica normalizzata di una controparte del documento.
/// </summary>
public sealed record Party(
    string Name,
    string VatCountry,
    string VatNumber,
    string Street,
    string Postcode,
    string City,
    string Province,
    string Nation)
{
    /// <summary>
    /// Indirizzo assemblato dalle parti valorizzate, separate da virgola. Una parte assente
    /// non lascia separatori doppi; la provincia affianca il CAP e il comune.
    /// </summary>
    public string Address => string.Join(", ",
        new[]
        {
            Street,
            string.Join(" ", new[] { Postcode, City, Province }.Where(s => !string.IsNullOrWhiteSpace(s))),
            Nation,
        }.Where(s => !string.IsNullOrWhiteSpace(s)));

    /// <summary>Partita IVA con il prefisso del Paese (<c>DE123456789</c>).</summary>
    public string FullVat => VatFormat.ComposeFull(VatCountry, VatNumber);
}
