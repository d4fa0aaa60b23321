/*
 * Stores the user's acceptance of the terms as a small JSON file under local application data and
 * reads it back. Writes go to a temporary file that then replaces the target. Reads treat a
 * missing, unreadable or malformed file as not accepted.
 */
using System.IO;
using System.Text.Json;
namespace TorleNix;
public sealed record DisclaimerAcceptance(bool Accepted,string TermsVersion,DateTimeOffset AcceptedAtUtc);
public static class DisclaimerAcceptanceStore
{
    static readonly string Folder=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"BradeTor","Docs");
    public static string FilePath=>Path.Combine(Folder,"disclaimer-acceptance.json");
    public static bool IsAccepted()=>IsAcceptedFrom(FilePath);
    public static bool IsAcceptedFrom(string path)
    {
        try{if(!File.Exists(path))return false;var acceptance=JsonSerializer.Deserialize<DisclaimerAcceptance>(File.ReadAllText(path));
            // A stored record counts only if all three conditions hold, so a default-valued record
            // fails: Accepted is false and the version is empty.
            return acceptance is not null&&acceptance.Accepted&&acceptance.AcceptedAtUtc>DateTimeOffset.UnixEpoch&&!string.IsNullOrWhiteSpace(acceptance.TermsVersion);}
        catch(Exception ex) when(ex is IOException||ex is UnauthorizedAccessException||ex is JsonException){return false;}
    }
    public static void Save()=>SaveTo(FilePath,DateTimeOffset.UtcNow);
    public static void SaveTo(string path,DateTimeOffset acceptedAtUtc)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)??throw new InvalidDataException("Percorso del consenso non valido."));
        // The timestamp is converted to UTC before it is stored, whatever offset the caller
        // passes.
        string tmp=path+".tmp";var value=new DisclaimerAcceptance(true,DisclaimerTerms.Version,acceptedAtUtc.ToUniversalTime());
        // Moving over the target means an interrupted write leaves the previous file intact. The
        // finally block removes a leftover temporary file after a failed write or move.
        try{File.WriteAllText(tmp,JsonSerializer.Serialize(value));File.Move(tmp,path,true);}
        finally{if(File.Exists(tmp))File.Delete(tmp);}
    }
}
