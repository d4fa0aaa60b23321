using System.Windows.Media;

namespace TorleNix;

/// <summary>
/// The windows' font: Noto Sans SC from the Fonts folder beside the program, which shows both the
/// Italian and the Chinese texts. WPF falls back to its default font when the file is missing.
/// </summary>
public static class UiFont
{
    public static FontFamily Family { get; } = new(
        new Uri(Path.Combine(AppContext.BaseDirectory, "Fonts") + Path.DirectorySeparatorChar),
        "./#Noto Sans SC");
}
