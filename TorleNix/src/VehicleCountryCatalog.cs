namespace TorleNix;
/// <summary>Country code and displayed label of a vehicle destination choice.</summary>
public sealed record VehicleCountryChoice(string Code, string Name);
/// <summary>Closed set of VAT countries available for the vehicle destination control.</summary>
public static class VehicleCountryCatalog
{
    /// <summary>
    /// Lookups ignore case, so IsValid("de") is true, but the stored and returned codes are always
    /// uppercase.
    /// </summary>
    private static readonly HashSet<string> Codes = new(
        ["AT","BE","BG","CY","CZ","DE","DK","EE","ES","FI","FR","GR","HR","HU","IE","LT","LU","LV","MT","NL","PL","PT","RO","SE","SI","SK"],
        StringComparer.OrdinalIgnoreCase);

    private static readonly Dictionary<string, string> ChineseNames = new(StringComparer.OrdinalIgnoreCase)
    {
        ["AT"] = "奥地利", ["BE"] = "比利时", ["BG"] = "保加利亚", ["CY"] = "塞浦路斯", ["CZ"] = "捷克",
        ["DE"] = "德国", ["DK"] = "丹麦", ["EE"] = "爱沙尼亚", ["ES"] = "西班牙", ["FI"] = "芬兰",
        ["FR"] = "法国", ["GR"] = "希腊", ["HR"] = "克罗地亚", ["HU"] = "匈牙利", ["IE"] = "爱尔兰",
        ["LT"] = "立陶宛", ["LU"] = "卢森堡", ["LV"] = "拉脱维亚", ["MT"] = "马耳他", ["NL"] = "荷兰",
        ["PL"] = "波兰", ["PT"] = "葡萄牙", ["RO"] = "罗马尼亚", ["SE"] = "瑞典", ["SI"] = "斯洛文尼亚",
        ["SK"] = "斯洛伐克"
    };

    public static bool IsValid(string? code) => code is not null && Codes.Contains(code);

    /// <summary>Default destination from the buyer's nation, falling back to the VAT country.</summary>
    public static string DefaultForBuyer(Party buyer)
    {
        var nation = buyer.Nation.Trim().ToUpperInvariant();
        // VAT numbers use the EL prefix for Greece, while the catalog lists it as GR, so EL is
        // mapped first or it would never match.
        if (nation == "EL") nation = "GR";
        if (IsValid(nation)) return nation;
        var vat = buyer.VatCountry.Trim().ToUpperInvariant();
        if (vat == "EL") vat = "GR";
        // An empty string means neither the nation nor the VAT country is in the catalog. Callers
        // must treat it as "no default".
        return IsValid(vat) ? vat : "";
    }

    /// <summary>Localized choices sorted by their displayed label.</summary>
    public static IReadOnlyList<VehicleCountryChoice> Choices(bool chinese) => Codes
        .Select(code => new VehicleCountryChoice(
            code,
            ((chinese && ChineseNames.TryGetValue(code, out var name)) ? name : CountryNames.ForCode(code, !chinese)) + " (" + code + ")"))
        .OrderBy(choice => choice.Name, StringComparer.CurrentCultureIgnoreCase)
        .ToArray();
}
