/*
 * Defines the signed update index: Sign builds it, Verify checks it, Validate enforces field
 * rules, and DownloadUri turns validated metadata into the archive URL. The signed message is a
 * fixed ASCII prefix followed by the camel-case JSON of the metadata. The envelope carries that
 * JSON and the Ed25519 signature, both Base64. Verify checks the signature over the exact payload
 * bytes before parsing them, so the metadata it returns is what was signed.
 */
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace MileVik;

public static class SiteUpdateProtocol{
 public const string ArchiveUrl="https://www.docs-updates.example/aggiornamenti/";
 public const string ManifestUrl=ArchiveUrl+"bradetor-docs-stable.json";
 public const string PublicKeyHex="80f0f0453a283c5133bbddc9c80b410e24d00e6ac6edf434135fe5d0bc17a2ec";
 /// <summary>
 /// Upper bound for both the signed Size and the bytes a download may deliver.
 /// </summary>
 public const long MaximumArchiveBytes=1_500_000_000;
 /// <summary>
 /// Prefixed to the payload in both Sign and VerifySignature, so a signature made over the bare
 /// JSON does not verify.
 /// </summary>
 private static readonly byte[] Domain=Encoding.ASCII.GetBytes("TorleNix.SiteUpdate.v1\n");
 /// <summary>
 /// Names match case-sensitively and unknown members fail deserialization, so an index with extra
 /// or renamed fields is rejected in Verify.
 /// </summary>
 private static readonly JsonSerializerOptions JsonOptions=new(){PropertyNamingPolicy=JsonNamingPolicy.CamelCase,PropertyNameCaseInsensitive=false,UnmappedMemberHandling=JsonUnmappedMemberHandling.Disallow};

 /// <summary>
 /// Validates first so an index that clients would reject is never signed; returns the indented
 /// envelope JSON.
 /// </summary>
 public static byte[] Sign(SiteUpdateMetadata metadata,Ed25519PrivateKeyParameters privateKey){
  Validate(metadata);var payload=JsonSerializer.SerializeToUtf8Bytes(metadata,JsonOptions);var message=Domain.Concat(payload).ToArray();
  var signer=new Ed25519Signer();signer.Init(true,privateKey);signer.BlockUpdate(message,0,message.Length);
  var envelope=new SignedSiteUpdate(Convert.ToBase64String(payload),Convert.ToBase64String(signer.GenerateSignature()));
  return JsonSerializer.SerializeToUtf8Bytes(envelope,new JsonSerializerOptions(JsonOptions){WriteIndented=true});
 }
 public static SiteUpdateMetadata Verify(byte[] json,string publicKeyHex){
  // A malformed envelope, Base64 or payload is reported like a failed signature, so callers catch
  // CryptographicException alone; the field rules stay with Validate.
  byte[] payload,signature;
  try{var envelope=JsonSerializer.Deserialize<SignedSiteUpdate>(json,JsonOptions)??throw new CryptographicException("Indice degli aggiornamenti vuoto.");payload=Convert.FromBase64String(envelope.Payload);signature=Convert.FromBase64String(envelope.Signature);}
  catch(Exception error)when(error is JsonException or FormatException or ArgumentNullException){throw new CryptographicException("Indice degli aggiornamenti malformato.",error);}
  // The signature is checked before the payload is parsed, so unsigned JSON never reaches the
  // metadata deserializer.
  if(!VerifySignature(publicKeyHex,payload,signature))throw new CryptographicException("Firma dell'indice degli aggiornamenti non valida.");
  try{return JsonSerializer.Deserialize<SiteUpdateMetadata>(payload,JsonOptions)??throw new CryptographicException("Indice degli aggiornamenti vuoto.");}
  catch(JsonException error){throw new CryptographicException("Dati dell'indice degli aggiornamenti malformati.",error);}
 }
 /// <summary>
 /// Returns the parsed version. A missing build number reads as -1, so 1.5 fails and 1.5.0 passes.
 /// Size must be from 1 to MaximumArchiveBytes and Sha256 exactly 64 hex digits. File must be a
 /// versioned x64 zip under download/, and each note must be non-null and at most 2000 characters.
 /// Any failure throws CryptographicException.
 /// </summary>
 public static Version Validate(SiteUpdateMetadata metadata){
  if(metadata.Schema!=1||metadata.Product!="TorleNix"||metadata.Channel!="stable"||!Version.TryParse(metadata.Version,out var version)||version.Major<1||version.Minor<0||version.Build<0||metadata.Size<=0||metadata.Size>MaximumArchiveBytes||!Regex.IsMatch(metadata.Sha256??"","\\A[0-9a-fA-F]{64}\\z")||!Regex.IsMatch(metadata.File??"","\\Adownload/TorleNix-update-win-x64-v[0-9]+\\.[0-9]+\\.[0-9]+\\.zip\\z")||metadata.NotesIt is null||metadata.NotesIt.Length>2000||metadata.NotesZh is null||metadata.NotesZh.Length>2000||metadata.PublishedAt.Year<2026)throw new CryptographicException("L'indice firmato contiene dati dell'aggiornamento non validi.");
  return version;
 }
 public static Uri DownloadUri(SiteUpdateMetadata metadata){
  // File is resolved against ArchiveUrl, so download/name.zip lands in the download folder beneath
  // it.
  Validate(metadata);var uri=new Uri(new Uri(ArchiveUrl),metadata.File);
  // The resolved URL must still be HTTPS on the same host and under the download path, or
  // CryptographicException is thrown.
  if(uri.Scheme!=Uri.UriSchemeHttps||uri.Host!="www.docs-updates.example"||!uri.AbsolutePath.StartsWith("/aggiornamenti/download/",StringComparison.Ordinal))throw new CryptographicException("Indirizzo dell'aggiornamento inatteso.");
  return uri;
 }
 private static bool VerifySignature(string publicKeyHex,byte[] payload,byte[] signature){
  // A malformed or wrong-length key yields false, which Verify reports as an invalid signature.
  byte[] publicKey;try{publicKey=Convert.FromHexString(publicKeyHex);}catch(FormatException){return false;}
  if(publicKey.Length!=32)return false;var message=Domain.Concat(payload).ToArray();
  var verifier=new Ed25519Signer();verifier.Init(false,new Ed25519PublicKeyParameters(publicKey,0));verifier.BlockUpdate(message,0,message.Length);
  return verifier.VerifySignature(signature);
 }
}
