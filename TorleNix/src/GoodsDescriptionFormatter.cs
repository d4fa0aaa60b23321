/*
 * Produces the goods description lines for an invoice. Non-blank manual text takes priority, and
 * each trimmed non-empty line becomes one entry. Otherwise the goods are merged by trimmed
 * description, ignoring case, and their quantities are summed. EditableText joins the automatic
 * entries so they can be edited by hand.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace TorleNix;

public static class GoodsDescriptionFormatter
{
    /// <summary>
    /// For example, "Bolt" with 2 and "bolt " with 1.5 become "3,5 × Bolt", because the Italian
    /// format uses a comma and at most two decimals.
    /// </summary>
    public static IReadOnlyList<string> AutomaticEntries(Invoice invoice) =>
        invoice.Goods
            .GroupBy(line => line.Description.Trim(), StringComparer.OrdinalIgnoreCase)
            .Select(group => $"{group.Sum(line => line.Quantity).ToString("0.##", CultureInfo.GetCultureInfo("it-IT"))} × {group.Key}")
            .ToArray();

    public static string EditableText(Invoice invoice) => string.Join(Environment.NewLine, AutomaticEntries(invoice));

    public static IReadOnlyList<string> Entries(Invoice invoice, string manualText)
    {
        // Text that is only whitespace falls back to the automatic entries.
        if (!string.IsNullOrWhiteSpace(manualText))
        {
            return manualText
                .Split(["\r\n", "\n", "\r"], StringSplitOptions.None)
                .Select(line => line.Trim())
                .Where(line => line.Length > 0)
                .ToArray();
        }
        return AutomaticEntries(invoice);
    }
}
