/*
 * Runs ViesService.CheckAsync against canned SOAP answers and checks the parsed status, name,
 * address and date. It also checks the evidence kept for each exchange: hashes of request and
 * response, the HTTP status and the raw XML. Check makes the evidence assertions for every test.
 * The log test writes a check to ViesLogStore, reads it back next to an older line without
 * evidence, exports CSV and clears the log.
 */
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace TorleNix.Tests;

public class ViesTests
{
    /// <summary>Answers every request with the given status and body and keeps the envelope it received.</summary>
    sealed class SoapHandler(HttpStatusCode status, string body) : HttpMessageHandler
    {
        /// <summary>
        /// Stays empty until a request arrives; Check hashes it to compare with the evidence.
        /// </summary>
        public string Received = "";
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Received = await request.Content!.ReadAsStringAsync(cancellationToken);
            return new HttpResponseMessage(status) { Content = new StringContent(body, Encoding.UTF8, "text/xml") };
        }
    }

    /// <summary>
    /// Upper-case hex SHA-256 of the UTF-8 text, the form the evidence hashes are compared in.
    /// </summary>
    static string Sha(string text) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text)));

    static string Envelope(string body) =>
        "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" + body + "</soap:Body></soap:Envelope>";

    static string Response(string valid) => Envelope(
        "<ns2:checkVatResponse xmlns:ns2=\"urn:ec.europa.eu:taxud:vies:services:checkVat:types\"><ns2:countryCode>DE</ns2:countryCode>"
        + "<ns2:vatNumber>123456789</ns2:vatNumber><ns2:requestDate>2024-03-05+01:00</ns2:requestDate><ns2:valid>" + valid + "</ns2:valid>"
        + "<ns2:name>MÜLLER GMBH</ns2:name><ns2:address>HAUPTSTRASSE 5, BERLIN</ns2:address></ns2:checkVatResponse>");

    /// <summary>
    /// A handler can be passed in so the caller can inspect the request afterwards; its status and
    /// body must then match the arguments.
    /// </summary>
    static async Task<ViesResult> Check(HttpStatusCode status, string body, SoapHandler? handler = null)
    {
        handler ??= new SoapHandler(status, body);
        var result = await ViesService.CheckAsync(new VatCheck(true, "DE", "123456789", ""), new HttpClient(handler));
        // Every outcome carries the evidence of the exchange.
        var evidence = result.Evidence!;
        Assert.Equal(Sha(handler.Received), evidence.RequestSha256);
        Assert.Equal(Sha(body), evidence.ResponseSha256);
        Assert.Equal((int)status, evidence.HttpStatusCode);
        Assert.Equal(body, evidence.ResponseXml);
        return result;
    }

    [Fact]
    public async Task CheckAsync_ValidAnswer_GivesNameAddressDateAndEvidence()
    {
        var handler = new SoapHandler(HttpStatusCode.OK, Response("true"));
        var result = await Check(HttpStatusCode.OK, Response("true"), handler);
        // The request sends country and number as separate elements.
        Assert.Contains("<countryCode>DE</countryCode>", handler.Received);
        Assert.Contains("<vatNumber>123456789</vatNumber>", handler.Received);
        // RequestDate is kept as the text the service sent, offset included.
        Assert.Equal((ViesStatus.Valid, "MÜLLER GMBH", "HAUPTSTRASSE 5, BERLIN", "2024-03-05+01:00"),
            (result.Status, result.Name, result.Address, result.RequestDate));
    }

    /// <summary>
    /// A false valid flag is Invalid with no detail, and a SOAP fault takes its faultstring,
    /// trimmed. Another non-OK status gets an HTTP message, and an OK body without a
    /// checkVatResponse element is not recognized.
    /// </summary>
    [Theory]
    [InlineData(HttpStatusCode.OK, "<ns2:checkVatResponse xmlns:ns2=\"x\"><ns2:valid>false</ns2:valid></ns2:checkVatResponse>", "Invalid", "")]
    [InlineData(HttpStatusCode.InternalServerError, "<soap:Fault><faultcode>soap:Server</faultcode><faultstring> MS_MAX_CONCURRENT_REQ </faultstring></soap:Fault>", "Unavailable", "MS_MAX_CONCURRENT_REQ")]
    [InlineData(HttpStatusCode.ServiceUnavailable, "<busy/>", "Unavailable", "HTTP 503: risposta VIES non riuscita.")]
    [InlineData(HttpStatusCode.OK, "<other/>", "Unavailable", "Risposta VIES non riconosciuta.")]
    public async Task CheckAsync_OtherAnswers(HttpStatusCode status, string body, string expected, string detail)
    {
        // Only the inner body is given; Envelope wraps it in the SOAP envelope.
        var result = await Check(status, Envelope(body));
        Assert.Equal((expected, detail), (result.Status.ToString(), result.Detail));
    }

    [Fact]
    public async Task Log_ReadAll_Export_Clear()
    {
        try
        {
            // A customer name with a semicolon and quotes exercises CSV escaping, and the VAT
            // number already begins with DE.
            var invoice = DeclarationLogTests.MakeInvoice("Bianchi; \"Alfa\" GmbH", vatNumber: "DE123456789");
            var result = await Check(HttpStatusCode.OK, Response("true"));
            ViesService.Log(invoice, new VatCheck(true, "DE", "123456789", ""), result);
            // A line from before the evidence was kept.
            File.AppendAllText(ViesLogStore.FilePath, "{\"CheckedAt\":\"2020-01-01T10:00:00+00:00\",\"InvoiceNumber\":\"FT-1\",\"Customer\":\"X\","
                + "\"SourceVat\":\"DE1\",\"CheckedVat\":\"DE1\",\"Outcome\":\"Valido\",\"RequestDate\":\"\",\"Detail\":\"\"}" + Environment.NewLine);

            var entries = ViesLogStore.ReadAll();
            Assert.Equal(2, entries.Count);
            var entry = entries[0];
            // SourceVat joins the country with the invoice's number as written, giving
            // DEDE123456789, while CheckedVat is what was sent. Outcome is the localized text for
            // a valid result.
            Assert.Equal(("FT-7", "DEDE123456789", "DE123456789", I18n.T("viesLogValid"), 200),
                (entry.InvoiceNumber, entry.SourceVat, entry.CheckedVat, entry.Outcome, entry.HttpStatusCode));
            Assert.True(entry.HasTechnicalEvidence);
            Assert.Equal(result.Evidence!.RequestSha256, entry.RequestSha256);
            // The older line lacks the evidence fields, so it reads as having none.
            Assert.False(entries[1].HasTechnicalEvidence);

            string csv = Path.Combine(TestProfile.NewFolder(), "vies.csv");
            ViesLogStore.ExportCsv(csv, entries);
            // The CSV starts with a UTF-8 byte order mark.
            Assert.Equal([0xEF, 0xBB, 0xBF], File.ReadAllBytes(csv)[..3]);
            // Fields are separated by semicolons and quoted with inner quotes doubled, so a
            // semicolon inside a name stays in one field.
            Assert.Contains(";\"Bianchi; \"\"Alfa\"\" GmbH\";", File.ReadAllText(csv));

            ViesLogStore.Clear();
            Assert.Empty(ViesLogStore.ReadAll());
        }
        finally
        {
            // Clearing again in finally keeps the shared log empty for other tests, even when an
            // assertion fails.
            ViesLogStore.Clear();
        }
    }
}
