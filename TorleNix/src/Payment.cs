namespace TorleNix;

/// <summary>
/// Riga del riepilogo pagamenti di scontrino/ricevuta.
/// </summary>
public sealed record Payment(string Code, decimal? Amount);
