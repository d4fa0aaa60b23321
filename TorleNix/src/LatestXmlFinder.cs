/*
 * Returns the full path of the newest .xml file directly inside a folder, or null when there is
 * none. A missing folder throws. Ties on write time go to the name that sorts last, ignoring case.
 */
using System.IO;

namespace TorleNix;

public static class LatestXmlFinder
{
    public static string? FindLatest(string folder)
    {
        if (!Directory.Exists(folder)) throw new DirectoryNotFoundException(folder);
        return Directory.EnumerateFiles(folder, "*", SearchOption.TopDirectoryOnly)
            .Where(x => Path.GetExtension(x).Equals(".xml", StringComparison.OrdinalIgnoreCase))
            .Select(x => new FileInfo(x))
            .OrderByDescending(x => x.LastWriteTimeUtc)
            .ThenByDescending(x => x.Name, StringComparer.OrdinalIgnoreCase)
            .Select(x => x.FullName)
            .FirstOrDefault();
    }
}
