using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace TorleNix;

/// <summary>
/// One log line per VIES attempt. SourceVat is the VAT ID as read from the invoice, CheckedVat the
/// one sent to VIES after any correction. The evidence fields default to empty so lines written
/// without them still deserialize.
/// </summary>
public sealed record ViesLogEntry(
    DateTimeOffset CheckedAt,
    string InvoiceNumber,
    string Customer,
    string SourceVat,
    string CheckedVat,
    string Outcome,
    string RequestDate,
    string Detail,
    int? HttpStatusCode = null,
    string LocalRequestId = "",
    string Endpoint = "",
    string HttpMethod = "",
    string SoapOperation = "",
    DateTimeOffset? StartedAtUtc = null,
    DateTimeOffset? CompletedAtUtc = null,
    DateTimeOffset? ServerDateUtc = null,
    string RequestSha256 = "",
    string ResponseSha256 = "",
    string ResponseXml = "")
{
    /// <summary>False for lines written before the exchange evidence was kept.</summary>
    [JsonIgnore]
    public bool HasTechnicalEvidence => !string.IsNullOrEmpty(LocalRequestId);
}

public static class ViesLogStore
{
    private static readonly object FileLock = new();

    public static string FilePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "BradeTor", "Docs", "vies-log.jsonl");

    public static ViesLogEntry CreateEntry(Invoice invoice, VatCheck vat, ViesResult result)
    {
        ViesExchangeEvidence? evidence = result.Evidence;
        string outcome = I18n.T(result.Status switch
        {
            ViesStatus.Valid => "viesLogValid",
            ViesStatus.Invalid => "viesLogInvalid",
            _ => "viesLogUnavailable"
        });
        return new ViesLogEntry(
            result.CheckedAt, invoice.Number, invoice.Buyer.Name,
            invoice.Buyer.VatCountry + invoice.Buyer.VatNumber, vat.Country + vat.Number,
            outcome, result.RequestDate, result.Detail, evidence?.HttpStatusCode,
            evidence?.LocalRequestId ?? "", evidence?.Endpoint ?? "", evidence?.HttpMethod ?? "",
            evidence?.SoapOperation ?? "", evidence?.StartedAtUtc, evidence?.CompletedAtUtc,
            evidence?.ServerDateUtc, evidence?.RequestSha256 ?? "", evidence?.ResponseSha256 ?? "",
            evidence?.ResponseXml ?? "");
    }

    /// <summary>
    /// JSON Lines, as the declaration log: one serialized object and a newline per entry, appended
    /// under the lock.
    /// </summary>
    public static void Append(ViesLogEntry entry, string? path = null)
    {
        path ??= FilePath;
        lock (FileLock)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.AppendAllText(path, JsonSerializer.Serialize(entry) + Environment.NewLine, System.Text.Encoding.UTF8);
        }
    }

    public static IReadOnlyList<ViesLogEntry> ReadAll(string? path = null)
    {
        path ??= FilePath;
        // A missing file means an empty log; a line that deserializes to null aborts the read.
        if (!File.Exists(path)) return [];
        var entries = File.ReadLines(path, System.Text.Encoding.UTF8)
            .Where(line => !string.IsNullOrWhiteSpace(line))
            .Select(line => JsonSerializer.Deserialize<ViesLogEntry>(line)
                ?? throw new InvalidDataException("Registro VIES danneggiato."))
            .ToArray();
        // Newest first.
        return entries.OrderByDescending(entry => entry.CheckedAt).ToArray();
    }

    public static void Clear(string? path = null)
    {
        path ??= FilePath;
        lock (FileLock)
        {
            if (File.Exists(path)) File.Delete(path);
        }
    }

    public static void ExportCsv(string outputPath, IReadOnlyList<ViesLogEntry> entries)
    {
        // Every field quoted with doubled inner quotes, so semicolons stay inside one column.
        static string Quote(string value) => "\"" + value.Replace("\"", "\"\"") + "\"";
        static string Utc(DateTimeOffset? value) =>
            value?.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss 'UTC'", CultureInfo.InvariantCulture) ?? "";
        var lines = new List<string> { "Verificata il;Numero fattura;Cliente;ID IVA in fattura;ID IVA verificato;Esito VIES;Data VIES;HTTP;Dettagli;ID locale;Endpoint;Metodo;Operazione SOAP;Invio;Conclusione;Data server HTTP;SHA-256 richiesta;SHA-256 risposta;Risposta SOAP" };
        foreach (var entry in entries)
            lines.Add(string.Join(";",
                Quote(entry.CheckedAt.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)),
                Quote(entry.InvoiceNumber),
                Quote(entry.Customer),
                Quote(entry.SourceVat),
                Quote(entry.CheckedVat),
                Quote(entry.Outcome),
                Quote(entry.RequestDate),
                Quote(entry.HttpStatusCode?.ToString(CultureInfo.InvariantCulture) ?? ""),
                Quote(entry.Detail),
                Quote(entry.LocalRequestId),
                Quote(entry.Endpoint),
                Quote(entry.HttpMethod),
                Quote(entry.SoapOperation),
                Quote(Utc(entry.StartedAtUtc)),
                Quote(Utc(entry.CompletedAtUtc)),
                Quote(Utc(entry.ServerDateUtc)),
                Quote(entry.RequestSha256),
                Quote(entry.ResponseSha256),
                Quote(entry.ResponseXml)));
        // The byte order mark lets spreadsheet programs read accented text as UTF-8.
        File.WriteAllLines(outputPath, lines, new System.Text.UTF8Encoding(true));
    }
}
