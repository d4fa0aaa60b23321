/*
 * Builds one log record per generated declaration from an invoice and its VIES check, and appends
 * it as a JSON line to a per-user file. The same file can be read back, deleted, or exported as
 * semicolon-separated CSV. CreateEntry only assembles the record, and Append is what persists it.
 * Append and Clear share one static lock, so a write and a delete in this process don't
 * interleave, but ReadAll does not take that lock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace TorleNix;

/// <summary>
/// Warning holds every note joined into one text. A JSON line that lacks ViesOutcome deserializes
/// with the empty-string default.
/// </summary>
public sealed record DeclarationLogEntry(
    DateTimeOffset GeneratedAt,
    DateOnly InvoiceDate,
    string InvoiceNumber,
    decimal Amount,
    string Currency,
    string Customer,
    string Warning,
    string ViesOutcome = "");

public static class DeclarationLogStore
{
    private static readonly object FileLock = new();

    public static string FilePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "BradeTor", "Docs", "declaration-log.jsonl");

    public static DeclarationLogEntry CreateEntry(
        Invoice invoice,
        ViesResult vies,
        VatCorrection? correction,
        bool omitArrivalDate,
        DateTimeOffset generatedAt)
    {
        // Notes are added in this fixed order and later joined with single spaces. For example, a
        // shipping line plus an Unavailable VIES status gives two sentences, in that order.
        var notes = new List<string>();
        if (invoice.Buyer.Postcode == "00000")
            notes.Add("CAP del cliente 00000: verificare l'indirizzo.");
        if (invoice.ShippingLineCount > 0)
            notes.Add("Spese di spedizione escluse dalle merci.");
        if (correction is not null)
            notes.Add($"ID IVA normalizzato per questa elaborazione in {correction.CorrectedFullVat}: verificare e correggere l'XML.");
        // A Valid status adds no note, while Invalid and Unavailable each add one.
        if (vies.Status == ViesStatus.Invalid)
            notes.Add("VIES: ID IVA non valido; verificare il trattamento IVA.");
        else if (vies.Status == ViesStatus.Unavailable)
            notes.Add("VIES non disponibile: verifica non completata.");
        if (omitArrivalDate)
            notes.Add("Data effettiva di arrivo lasciata in bianco nella dichiarazione e nel CMR.");

        // The result is the status label, a separator, then the check time converted to local time
        // as day/month/year hours:minutes. Every status other than Valid and Invalid, including
        // Unavailable, gets the "not verifiable" label.
        string viesOutcome = (vies.Status switch
        {
            ViesStatus.Valid => "Valido",
            ViesStatus.Invalid => "Non valido",
            _ => "Non verificabile"
        }) + " · " + vies.CheckedAt.ToLocalTime().ToString("dd/MM/yyyy HH:mm", CultureInfo.GetCultureInfo("it-IT"));
        // With no notes, Warning gets the fixed "none" text rather than an empty string.
        return new DeclarationLogEntry(
            generatedAt, invoice.Date, invoice.Number, invoice.Total, invoice.Currency,
            invoice.Buyer.Name, notes.Count == 0 ? "Nessuno" : string.Join(" ", notes), viesOutcome);
    }

    public static void Append(DeclarationLogEntry entry, string? path = null)
    {
        // A null path falls back to FilePath, so passing a path points the same code at another
        // file.
        path ??= FilePath;
        lock (FileLock)
        {
            // Creates the folder on first write, and AppendAllText creates the file if it is
            // missing. The trailing newline keeps exactly one record per line, which ReadAll
            // relies on.
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.AppendAllText(path, JsonSerializer.Serialize(entry) + Environment.NewLine, System.Text.Encoding.UTF8);
        }
    }

    public static IReadOnlyList<DeclarationLogEntry> ReadAll(string? path = null)
    {
        path ??= FilePath;
        // A missing file counts as an empty log, not an error.
        if (!File.Exists(path)) return [];
        // Blank lines are skipped. A line that deserializes to null throws InvalidDataException,
        // and malformed JSON throws JsonException, so one bad line fails the whole read.
        var entries = File.ReadLines(path, System.Text.Encoding.UTF8)
            .Where(line => !string.IsNullOrWhiteSpace(line))
            .Select(line => JsonSerializer.Deserialize<DeclarationLogEntry>(line)
                ?? throw new InvalidDataException("Registro dichiarazioni danneggiato."))
            .ToArray();
        // Entries are sorted newest first by GeneratedAt, whatever their order in the file.
        return entries.OrderByDescending(entry => entry.GeneratedAt).ToArray();
    }

    public static void Clear(string? path = null)
    {
        path ??= FilePath;
        lock (FileLock)
        {
            if (File.Exists(path)) File.Delete(path);
        }
    }

    public static void ExportCsv(string outputPath, IReadOnlyList<DeclarationLogEntry> entries)
    {
        // Every field is quoted and inner quotes are doubled, so semicolons or quotes in names and
        // notes stay inside one cell.
        static string Quote(string value) => "\"" + value.Replace("\"", "\"\"") + "\"";
        var lines = new List<string> { "Generata il;Data fattura;Numero fattura;Importo;Valuta;Cliente;Esito VIES;Avviso" };
        foreach (var entry in entries)
            lines.Add(string.Join(";",
                Quote(entry.GeneratedAt.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)),
                Quote(entry.InvoiceDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)),
                Quote(entry.InvoiceNumber),
                Quote(entry.Amount.ToString("0.00", CultureInfo.InvariantCulture)),
                Quote(entry.Currency),
                Quote(entry.Customer),
                Quote(entry.ViesOutcome ?? string.Empty),
                Quote(entry.Warning)));
        // The encoding writes a byte order mark, and any existing file at outputPath is
        // overwritten.
        File.WriteAllLines(outputPath, lines, new System.Text.UTF8Encoding(true));
    }
}
