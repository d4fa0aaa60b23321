namespace TorleNix;

/// <summary>Italian and English names of the VAT countries, for the printed texts.</summary>
public static class CountryNames
{
    /// <summary>
    /// Greece appears as both GR (ISO) and EL (VAT prefix); XI is Northern Ireland. Lookups ignore
    /// case.
    /// </summary>
    private static readonly Dictionary<string, (string Italian, string English)> Names = new(StringComparer.OrdinalIgnoreCase)
    {
        ["AT"] = ("Austria", "Austria"), ["BE"] = ("Belgio", "Belgium"), ["BG"] = ("Bulgaria", "Bulgaria"),
        ["CY"] = ("Cipro", "Cyprus"), ["CZ"] = ("Repubblica Ceca", "Czech Republic"), ["DE"] = ("Germania", "Germany"),
        ["DK"] = ("Danimarca", "Denmark"), ["EE"] = ("Estonia", "Estonia"), ["EL"] = ("Grecia", "Greece"),
        ["GR"] = ("Grecia", "Greece"), ["ES"] = ("Spagna", "Spain"), ["FI"] = ("Finlandia", "Finland"),
        ["FR"] = ("Francia", "France"), ["HR"] = ("Croazia", "Croatia"), ["HU"] = ("Ungheria", "Hungary"),
        ["IE"] = ("Irlanda", "Ireland"), ["IT"] = ("Italia", "Italy"), ["LT"] = ("Lituania", "Lithuania"),
        ["LU"] = ("Lussemburgo", "Luxembourg"), ["LV"] = ("Lettonia", "Latvia"), ["MT"] = ("Malta", "Malta"),
        ["NL"] = ("Paesi Bassi", "Netherlands"), ["PL"] = ("Polonia", "Poland"), ["PT"] = ("Portogallo", "Portugal"),
        ["RO"] = ("Romania", "Romania"), ["SE"] = ("Svezia", "Sweden"), ["SI"] = ("Slovenia", "Slovenia"),
        ["SK"] = ("Slovacchia", "Slovakia"), ["XI"] = ("Irlanda del Nord", "Northern Ireland")
    };

    /// <summary>
    /// The Italian name when italian is set (callers then print the code beside it), the English
    /// one otherwise; an unknown code is returned as it is.
    /// </summary>
    public static string ForCode(string code, bool italian) =>
        Names.TryGetValue(code.Trim(), out var name) ? (italian ? name.Italian : name.English) : code;

    /// <summary>
    /// Replaces the country code that ends a Party.Address: "…, Berlin, DE" becomes "…, Berlin,
    /// Germania (DE)" when italian is set and "…, Berlin, Germany" otherwise. An address that does
    /// not end with a known code is returned unchanged.
    /// </summary>
    public static string ExpandAddress(string address, bool italian)
    {
        int comma = address.LastIndexOf(',');
        string code = address[(comma + 1)..].Trim();
        if (!Names.TryGetValue(code, out var name)) return address;
        string prefix = comma >= 0 ? address[..(comma + 1)] + " " : "";
        return prefix + (italian ? name.Italian + " (" + code.ToUpperInvariant() + ")" : name.English);
    }
}
