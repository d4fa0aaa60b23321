/*
 * Fetches the signed update index over HTTPS, verifies it, compares its version with the installed
 * one, and then downloads the announced archive into a folder. CheckAsync reads at most 16384
 * bytes of index and passes them to SiteUpdateProtocol.Verify and Validate, returning Available
 * with the metadata only when the remote version is higher. DownloadAsync takes that metadata and
 * gets the archive URL from SiteUpdateProtocol. It writes to a temporary file that is moved into
 * place only after size and SHA-256 match. Both calls share one HttpClient, which is disposed only
 * if this class created it.
 */
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text.Json;

namespace MileVik;

public sealed class SiteUpdateClient:IDisposable{
 private readonly HttpClient _http;private readonly bool _ownsHttp;private readonly Uri _manifestUri;private readonly string _publicKeyHex;
 public SiteUpdateClient(HttpClient? http=null,Uri? manifestUri=null,string? publicKeyHex=null){
  // Redirects are disabled so every request stays on the checked host; a caller-supplied client
  // keeps its own handler settings and timeout.
  _http=http??new HttpClient(new HttpClientHandler{AllowAutoRedirect=false,UseCookies=false}){Timeout=Timeout.InfiniteTimeSpan};_ownsHttp=http is null;
  _manifestUri=manifestUri??new Uri(SiteUpdateProtocol.ManifestUrl);_publicKeyHex=publicKeyHex??SiteUpdateProtocol.PublicKeyHex;
  // Any manifest address other than the fixed HTTPS host and path is refused with
  // ArgumentException; the query is not checked because CheckAsync replaces it.
  if(_manifestUri.Scheme!=Uri.UriSchemeHttps||_manifestUri.Host!="www.docs-updates.example"||_manifestUri.AbsolutePath!="/aggiornamenti/bradetor-docs-stable.json")throw new ArgumentException("Indirizzo dell'indice non autorizzato.",nameof(manifestUri));
 }
 public async Task<SiteUpdateCheck> CheckAsync(Version installedVersion,CancellationToken cancellationToken){
  // The Unix-seconds query gives each check a different URL so intermediate caches are not reused,
  // and it overwrites any query the manifest URI carried.
  var indexUri=new UriBuilder(_manifestUri){Query="t="+DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture)};
  using var request=new HttpRequestMessage(HttpMethod.Get,indexUri.Uri);
  request.Headers.CacheControl=new CacheControlHeaderValue{NoCache=true,NoStore=true};request.Headers.UserAgent.ParseAdd("TorleNix-Updater/1");
  // ResponseHeadersRead lets the status and declared length be checked before any body is read.
  using var response=await _http.SendAsync(request,HttpCompletionOption.ResponseHeadersRead,cancellationToken);
  // A missing index is reported as a normal outcome, not thrown.
  if(response.StatusCode==HttpStatusCode.NotFound)return new(SiteUpdateStatus.CatalogMissing);
  // With redirects off, a 3xx arrives here as a non-OK status; a Location header on any response
  // is rejected too.
  if(response.StatusCode!=HttpStatusCode.OK||response.Headers.Location is not null)throw new HttpRequestException($"Il sito degli aggiornamenti ha risposto HTTP {(int)response.StatusCode}.");
  // A declared length over the cap fails before reading; the loop below enforces the same cap when
  // the length is absent or understated.
  if(response.Content.Headers.ContentLength is > 16384)throw new CryptographicException("Indice degli aggiornamenti troppo grande.");
  await using var input=await response.Content.ReadAsStreamAsync(cancellationToken);using var output=new MemoryStream();var buffer=new byte[4096];int read;
  while((read=await input.ReadAsync(buffer,cancellationToken))>0){if(output.Length+read>16384)throw new CryptographicException("Indice degli aggiornamenti troppo grande.");output.Write(buffer,0,read);}
  // Verify throws CryptographicException on envelope or signature problems and Validate on field
  // rules, so a bad index never yields a status.
  var metadata=SiteUpdateProtocol.Verify(output.ToArray(),_publicKeyHex);var remote=SiteUpdateProtocol.Validate(metadata);
  // Example: installed 1.4.0 with remote 1.5.0 gives Available; an equal or lower remote gives
  // Current without metadata.
  return remote>installedVersion?new(SiteUpdateStatus.Available,metadata):new(SiteUpdateStatus.Current);
 }
 public async Task<string> DownloadAsync(SiteUpdateMetadata metadata,string destinationFolder,IProgress<double>? progress,CancellationToken cancellationToken){
  // DownloadUri validates the metadata again, so Size is positive and Sha256 is 64 hex digits
  // before both are used below; the saved name is the last segment of the URL path.
  var uri=SiteUpdateProtocol.DownloadUri(metadata);Directory.CreateDirectory(destinationFolder);var destination=Path.Combine(destinationFolder,Path.GetFileName(uri.AbsolutePath));
  // An existing file with matching size and hash is returned without any network access.
  if(File.Exists(destination)&&await FileMatchesAsync(destination,metadata,cancellationToken)){progress?.Report(1);return destination;}
  // A unique temporary name keeps a partial or failed download away from the destination path, and
  // CreateNew below refuses to reuse an existing file.
  var temporary=destination+"."+Guid.NewGuid().ToString("N")+".tmp";
  try{
   using var request=new HttpRequestMessage(HttpMethod.Get,uri);request.Headers.UserAgent.ParseAdd("TorleNix-Updater/1");
   using var response=await _http.SendAsync(request,HttpCompletionOption.ResponseHeadersRead,cancellationToken);
   if(response.StatusCode!=HttpStatusCode.OK||response.Headers.Location is not null)throw new HttpRequestException($"Il download dal sito ha risposto HTTP {(int)response.StatusCode}.");
   // A declared length must equal the signed size exactly; when no length is sent, the loop's
   // counting does the check.
   if(response.Content.Headers.ContentLength is { } length&&length!=metadata.Size)throw new CryptographicException("Dimensione del download diversa dall'indice firmato.");
   await using var input=await response.Content.ReadAsStreamAsync(cancellationToken);
   await using(var output=new FileStream(temporary,FileMode.CreateNew,FileAccess.Write,FileShare.None,65536,FileOptions.Asynchronous)){
    using var hash=IncrementalHash.CreateHash(HashAlgorithmName.SHA256);var buffer=new byte[65536];long count=0;int read;
    while((read=await input.ReadAsync(buffer,cancellationToken))>0){count+=read;if(count>metadata.Size||count>SiteUpdateProtocol.MaximumArchiveBytes)throw new CryptographicException("Download più grande dell'indice firmato.");
     // Progress is bytes so far over the signed size; for example, 500 of 2000 bytes reports 0.25.
     hash.AppendData(buffer,0,read);await output.WriteAsync(buffer.AsMemory(0,read),cancellationToken);progress?.Report((double)count/metadata.Size);
    }
    await output.FlushAsync(cancellationToken);
    // A short body fails here on the count; the hash comparison runs in constant time.
    if(count!=metadata.Size||!CryptographicOperations.FixedTimeEquals(hash.GetHashAndReset(),Convert.FromHexString(metadata.Sha256)))throw new CryptographicException("L'archivio scaricato non corrisponde all'indice firmato.");
   }
   // The write stream closed at the end of the block above, so the move sees a complete file;
   // after a successful move the finally finds no temporary to delete.
   File.Move(temporary,destination,overwrite:true);progress?.Report(1);return destination;
  }finally{if(File.Exists(temporary))File.Delete(temporary);}
 }
 private static async Task<bool> FileMatchesAsync(string path,SiteUpdateMetadata metadata,CancellationToken cancellationToken){
  // Size is checked first so a wrong-length file is rejected without being hashed.
  if(new FileInfo(path).Length!=metadata.Size)return false;
  await using var stream=File.OpenRead(path);
  var hash=await SHA256.HashDataAsync(stream,cancellationToken);
  return CryptographicOperations.FixedTimeEquals(hash,Convert.FromHexString(metadata.Sha256));
 }
 /// <summary>
 /// A caller-supplied HttpClient is left for the caller to dispose.
 /// </summary>
 public void Dispose(){if(_ownsHttp)_http.Dispose();}
}
