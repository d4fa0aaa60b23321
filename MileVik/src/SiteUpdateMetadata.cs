/*
 * Signed update metadata fields, plus the envelope holding its Base64 payload and signature.
 */
namespace MileVik;

public sealed record SiteUpdateMetadata(int Schema,string Product,string Channel,string Version,string File,string Sha256,long Size,DateTimeOffset PublishedAt,string NotesIt,string NotesZh);
public sealed record SignedSiteUpdate(string Payload,string Signature);
