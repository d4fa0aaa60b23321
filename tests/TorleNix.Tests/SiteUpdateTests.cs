/*
 * Tests the update client against a signed index and an archive, both served by an in-process
 * handler. CheckAsync fetches the index, checks its Ed25519 signature with KeyHex and compares the
 * version with the installed one. DownloadAsync fetches the archive named in the metadata and
 * keeps it only if its SHA-256 matches. Keys are made fresh for each run, and
 * SiteUpdateProtocol.Sign produces the signed index.
 */
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using MileVik;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

namespace TorleNix.Tests;

public class SiteUpdateTests
{
    /// <summary>Answers each request through the test's own function; no request leaves the process.</summary>
    sealed class Handler(Func<HttpRequestMessage, HttpResponseMessage> answer) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            Task.FromResult(answer(request));
    }

    static readonly Ed25519PrivateKeyParameters Key = new(new SecureRandom());
    static readonly string KeyHex = Convert.ToHexString(Key.GeneratePublicKey().GetEncoded());
    static readonly byte[] Archive = Encoding.UTF8.GetBytes("archivio di prova");

    /// <summary>
    /// The size is always Archive's length; passing another archive changes only the hash.
    /// </summary>
    static SiteUpdateMetadata Metadata(string notes = "Correzioni.", byte[]? archive = null) => new(1, "TorleNix", "stable", "1.2.3",
        "download/TorleNix-update-win-x64-v1.2.3.zip", Convert.ToHexString(SHA256.HashData(archive ?? Archive)), Archive.Length,
        new DateTimeOffset(2026, 2, 1, 0, 0, 0, TimeSpan.Zero), notes, "修复。");

    /// <summary>
    /// Every request gets the same status and body.
    /// </summary>
    static SiteUpdateClient Client(HttpStatusCode status, byte[] body) =>
        new(new HttpClient(new Handler(_ => new HttpResponseMessage(status) { Content = new ByteArrayContent(body) })), publicKeyHex: KeyHex);

    [Theory]
    [InlineData("1.2.2", SiteUpdateStatus.Available)]
    [InlineData("1.2.3", SiteUpdateStatus.Current)]
    public async Task CheckAsync_SignedIndex_ComparesVersions(string installed, SiteUpdateStatus expected)
    {
        using var client = Client(HttpStatusCode.OK, SiteUpdateProtocol.Sign(Metadata(), Key));
        var check = await client.CheckAsync(Version.Parse(installed), default);
        Assert.Equal(expected, check.Status);
        // Update carries the metadata only when a newer version is available.
        Assert.Equal(expected == SiteUpdateStatus.Available ? Metadata() : null, check.Update);
    }

    [Fact]
    public async Task CheckAsync_NotFound_IsCatalogMissing_AlsoThroughACallersUsedClient()
    {
        using var client = Client(HttpStatusCode.NotFound, []);
        Assert.Equal(SiteUpdateStatus.CatalogMissing, (await client.CheckAsync(new Version(1, 0, 0), default)).Status);

        // A caller's shared client that has already sent a request keeps its own timeout.
        using var shared = new HttpClient(new Handler(_ => new HttpResponseMessage(HttpStatusCode.NotFound))) { Timeout = TimeSpan.FromSeconds(30) };
        // HttpClient refuses Timeout changes once it has sent a request. This checks that
        // CheckAsync still works with such a client and leaves its timeout at 30 seconds.
        await shared.GetAsync("https://www.docs-updates.example/");
        using var sharing = new SiteUpdateClient(shared, publicKeyHex: KeyHex);
        Assert.Equal(SiteUpdateStatus.CatalogMissing, (await sharing.CheckAsync(new Version(1, 0, 0), default)).Status);
        Assert.Equal(TimeSpan.FromSeconds(30), shared.Timeout);
    }

    [Fact]
    public async Task CheckAsync_ChangedPayloadOtherKeyOrMalformedIndex_Refused()
    {
        // The payload of one signed index under the signature of another.
        using var signed = JsonDocument.Parse(SiteUpdateProtocol.Sign(Metadata(), Key));
        using var changed = JsonDocument.Parse(SiteUpdateProtocol.Sign(Metadata("Altro."), Key));
        var swapped = JsonSerializer.SerializeToUtf8Bytes(new
        {
            payload = changed.RootElement.GetProperty("payload").GetString(),
            signature = signed.RootElement.GetProperty("signature").GetString(),
        });
        var otherKey = SiteUpdateProtocol.Sign(Metadata(), new Ed25519PrivateKeyParameters(new SecureRandom()));
        // A swapped payload, a signature from another key, a payload that is not base64 with no
        // signature, and text that is not JSON all throw CryptographicException.
        foreach (var body in new[] { swapped, otherKey, "{\"payload\":\"%%\"}"u8.ToArray(), "non json"u8.ToArray() })
        {
            using var client = Client(HttpStatusCode.OK, body);
            await Assert.ThrowsAsync<CryptographicException>(() => client.CheckAsync(new Version(1, 0, 0), default));
        }
    }

    [Fact]
    public async Task DownloadAsync_SavesMatchingArchive_RefusesWrongHash()
    {
        // Records the address the client actually requested.
        Uri? asked = null;
        using var client = new SiteUpdateClient(new HttpClient(new Handler(request =>
        {
            asked = request.RequestUri;
            return new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(Archive) };
        })), publicKeyHex: KeyHex);

        var folder = TestProfile.NewFolder();
        var file = await client.DownloadAsync(Metadata(), folder, null, default);
        // The archive path from the metadata is resolved under the updates folder of the site's
        // base address.
        Assert.Equal("https://www.docs-updates.example/aggiornamenti/download/TorleNix-update-win-x64-v1.2.3.zip", asked!.ToString());
        Assert.Equal(Archive, File.ReadAllBytes(file));

        var other = TestProfile.NewFolder();
        await Assert.ThrowsAsync<CryptographicException>(() =>
            client.DownloadAsync(Metadata(archive: "altro archivio!!!"u8.ToArray()), other, null, default));
        // A refused download leaves nothing in the target folder.
        Assert.Empty(Directory.GetFiles(other));
    }
}
