/*
 * Checks EU VAT numbers against per-country regular expressions and proposes corrections for
 * malformed input. Rules maps a country code, compared case-insensitively, to an unanchored
 * pattern and an Italian hint. Validate anchors that pattern and matches it against the trimmed,
 * uppercased number. NormalizeFull rewrites messy input into a single full "CC+number" string.
 * SuggestCorrection combines the two: it returns a proposal only when the raw number fails and the
 * normalized one passes. CanonicalCountry maps GR to EL at every entry point.
 */
using System.Text.RegularExpressions;

namespace TorleNix;

/// <summary>Validazione formale delle partite IVA UE.</summary>
public sealed record VatCheck(bool IsValid, string Country, string Number, string Expected);

/// <summary>Proposta locale di correzione.</summary>
public sealed record VatCorrection(string OriginalIdCodice, VatCheck Corrected,
    string RepeatedPrefix, int RemovedPrefixes, VatCorrectionKind Kind, string OriginalCountry)
{
    /// <summary>
    /// Country as passed by the caller (GR stays GR) followed by the untrimmed raw IdCodice.
    /// </summary>
    public string OriginalFullVat => OriginalCountry + OriginalIdCodice;
    public string CorrectedFullVat => Corrected.Country + Corrected.Number;
}

public static class VatFormat
{
    /// <summary>
    /// Patterns describe only the part after the country code: Austria's includes the leading U, so
    /// "U12345678" is the valid AT number.
    /// </summary>
    private static readonly Dictionary<string, (string Pattern, string Message)> Rules = new(StringComparer.OrdinalIgnoreCase)
    {
        ["AT"] = (@"U\d{8}", "ATU + 8 cifre (es. ATU12345678)"),
        ["BE"] = (@"[01]\d{9}", "BE + 10 cifre (es. BE0123456789)"),
        ["BG"] = (@"\d{9,10}", "BG + 9 o 10 cifre"),
        ["HR"] = (@"\d{11}", "HR + 11 cifre"),
        ["CY"] = (@"\d{8}[A-Z]", "CY + 8 cifre e 1 lettera"),
        ["CZ"] = (@"\d{8,10}", "CZ + 8, 9 o 10 cifre"),
        ["DK"] = (@"\d{8}", "DK + 8 cifre"),
        ["EE"] = (@"\d{9}", "EE + 9 cifre"),
        ["FI"] = (@"\d{8}", "FI + 8 cifre"),
        ["FR"] = (@"[A-Z0-9]{2}\d{9}", "FR + 2 caratteri alfanumerici e 9 cifre"),
        ["DE"] = (@"\d{9}", "DE + 9 cifre"),
        ["EL"] = (@"\d{9}", "EL + 9 cifre"),
        ["HU"] = (@"\d{8}", "HU + 8 cifre"),
        ["IE"] = (@"(?:\d{7}[A-Z]{1,2}|\d[A-Z0-9+*]\d{5}[A-Z])", "IE + 8 o 9 caratteri secondo il formato irlandese"),
        ["IT"] = (@"\d{11}", "IT + 11 cifre"),
        ["LV"] = (@"\d{11}", "LV + 11 cifre"),
        ["LT"] = (@"(?:\d{9}|\d{12})", "LT + 9 o 12 cifre"),
        ["LU"] = (@"\d{8}", "LU + 8 cifre"),
        ["MT"] = (@"\d{8}", "MT + 8 cifre"),
        ["NL"] = (@"\d{9}B\d{2}", "NL + 9 cifre, B e 2 cifre"),
        ["PL"] = (@"\d{10}", "PL + 10 cifre"),
        ["PT"] = (@"\d{9}", "PT + 9 cifre"),
        ["RO"] = (@"\d{2,10}", "RO + da 2 a 10 cifre"),
        ["SK"] = (@"\d{10}", "SK + 10 cifre"),
        ["SI"] = (@"\d{8}", "IdPaese SI + IdCodice di 8 cifre, senza ripetere SI nell'IdCodice"),
        ["ES"] = (@"[A-Z0-9]\d{7}[A-Z0-9]", "ES + 9 caratteri nel formato spagnolo"),
        ["SE"] = (@"\d{12}", "SE + 12 cifre"),
        ["XI"] = (@"(?:\d{9}|\d{12}|(?:GD|HA)\d{3})", "XI + 9 o 12 cifre (o codice GD/HA)")
    };

    public static bool IsSupportedCountry(string country)
    {
        // GR is accepted because it is mapped to EL before the lookup.
        return Rules.ContainsKey(CanonicalCountry(country));
    }

    /// <summary>
    /// Returns the number as is when it already carries the code, otherwise prefixes it:
    /// ("IT","12345678901") gives "IT12345678901", while ("GR","GR123456789") gives "EL123456789".
    /// </summary>
    public static string ComposeFull(string country, string rawNumber)
    {
        string canonical = CanonicalCountry(country);
        string number = rawNumber.Trim().ToUpperInvariant();
        string typed = country.Trim().ToUpperInvariant();
        if (canonical == "EL" && number.StartsWith("GR", StringComparison.Ordinal))
            number = "EL" + number[2..];
        if (number.StartsWith(canonical, StringComparison.Ordinal) || number.StartsWith(typed, StringComparison.Ordinal)
            || (canonical == "AT" && number.StartsWith("AU", StringComparison.Ordinal)))
            return number;
        return canonical + number;
    }

    public static string NormalizeFull(string country, string rawNumber)
    {
        string canonical = CanonicalCountry(country);
        // Drops everything except A–Z and 0–9, so "IT 123.456-78901" becomes "IT12345678901".
        string compact = Regex.Replace(rawNumber.ToUpperInvariant(), "[^A-Z0-9]", "", RegexOptions.CultureInvariant);
        // Collapses a doubled GR to one; the later GR-to-EL rewrite then yields a single EL.
        if (canonical == "EL" && compact.StartsWith("GRGR", StringComparison.Ordinal)) compact = compact[2..];
        string full = ComposeFull(country, compact);
        if (canonical == "EL" && full.StartsWith("GR", StringComparison.Ordinal))
            full = "EL" + full[2..];
        // Tipico errore del mittente: prefisso paese ripetuto nell'IdCodice.
        if (full.Length >= 4 && full.AsSpan(0, 2).SequenceEqual(full.AsSpan(2, 2))) full = full[2..];
        if (canonical == "AT")
        {
            // Both "AU12345678" and "AT12345678" become "ATU12345678".
            if (full.StartsWith("AU", StringComparison.Ordinal)) full = "ATU" + full[2..];
            else if (full.StartsWith("AT", StringComparison.Ordinal) && !full.StartsWith("ATU", StringComparison.Ordinal))
                full = "ATU" + full[2..];
            // Keeps the first 8 digits after ATU, so "ATU1234567890" becomes "ATU12345678".
            if (full.StartsWith("ATU", StringComparison.Ordinal)) full = KeepFirstDigits(full, 3, 8);
        }
        else if (canonical == "HU")
        {
            // Like Austria, these three countries keep only the digits after the code, up to their
            // fixed length: 8 for HU and SI, 11 for HR.
            full = KeepFirstDigits(full, 2, 8);
        }
        else if (canonical == "HR")
        {
            full = KeepFirstDigits(full, 2, 11);
        }
        else if (canonical == "SI")
        {
            full = KeepFirstDigits(full, 2, 8);
        }
        return full;
    }

    private static string KeepFirstDigits(string full, int prefixLength, int count)
    {
        // Letters after the prefix are discarded along with any digits past count; if no digit
        // remains, the input is returned unchanged.
        if (full.Length < prefixLength) return full;
        string digits = new string(full[prefixLength..].Where(c => c >= '0' && c <= '9').Take(count).ToArray());
        return digits.Length == 0 ? full : full[..prefixLength] + digits;
    }

    public static VatCheck Validate(string country, string rawNumber)
    {
        country = CanonicalCountry(country);
        if (!Rules.TryGetValue(country, out var rule))
            return new VatCheck(false, country, rawNumber.Trim(), "codice paese UE e identificativo IVA nazionale");
        string number = rawNumber.Trim().ToUpperInvariant();
        // Separators are not stripped here, so "123 456 78901" fails for IT.
        return new VatCheck(Regex.IsMatch(number, "^(?:" + rule.Pattern + ")$", RegexOptions.CultureInvariant), country, number, rule.Message);
    }

    /// <summary>Accetta solo formati standard normalizzabili e la cui forma completa supera il controllo formale.</summary>
    public static VatCorrection? SuggestCorrection(string country, string rawNumber)
    {
        VatCheck current = Validate(country, rawNumber);
        // No proposal when the number already passes or the country has no rule.
        if (current.IsValid || !IsSupportedCountry(country)) return null;
        string full = NormalizeFull(country, rawNumber);
        if (!full.StartsWith(current.Country, StringComparison.Ordinal)) return null;
        // Example: ("IT","IT12345678901") fails at first, normalizes to "IT12345678901", and
        // "12345678901" then passes.
        VatCheck corrected = Validate(country, full[current.Country.Length..]);
        if (!corrected.IsValid) return null;
        string original = Regex.Replace(rawNumber.Trim().ToUpperInvariant(), "[^A-Z0-9]", "", RegexOptions.CultureInvariant);
        bool repeated = original.StartsWith(current.Country, StringComparison.Ordinal)
            || (current.Country == "EL" && original.StartsWith("GR", StringComparison.Ordinal));
        // A kept country prefix wins; otherwise separator removal applies if stripping
        // non-alphanumerics changed the input; any other case is labelled LeadingZeroRestoration.
        var kind = repeated ? VatCorrectionKind.RepeatedCountryPrefix
            : (original != rawNumber.Trim().ToUpperInvariant() ? VatCorrectionKind.ValidatedSeparatorRemoval
                : VatCorrectionKind.LeadingZeroRestoration);
        // RemovedPrefixes is 1 only in the repeated-prefix case; the country argument is stored
        // unmapped, while Corrected.Country is canonical.
        return new VatCorrection(rawNumber, corrected, current.Country, repeated ? 1 : 0, kind, country);
    }

    private static string CanonicalCountry(string country)
    {
        // The code is uppercased but not trimmed, so " IT" will not be found in Rules.
        return country.ToUpperInvariant() == "GR" ? "EL" : country.ToUpperInvariant();
    }
}
