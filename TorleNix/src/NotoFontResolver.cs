/*
 * Supplies PdfSharpCore with font data: Install registers one resolver globally, ResolveTypeface
 * maps the two Noto family names to four internal face names, and GetFont turns those face names
 * back into bytes. Noto files are read from the Fonts folder beside the application on first
 * request and then kept in memory. Any other family goes to the platform resolver for both steps.
 */
using System;
using System.IO;
using PdfSharpCore.Fonts;

namespace TorleNix;

internal sealed class NotoFontResolver : IFontResolver
{
    private static readonly object Sync = new();
    private static bool _installed;
    private static readonly PdfSharpCore.Utils.FontResolver PlatformFontResolver = new();
    private static readonly Lazy<byte[]> ChineseRegular = new(() => ReadFont("NotoSansSC-Regular.ttf"));
    private static readonly Lazy<byte[]> ChineseBold = new(() => ReadFont("NotoSansSC-Bold.ttf"));
    private static readonly Lazy<byte[]> EuropeanRegular = new(() => ReadFont("NotoSans-Regular.ttf"));
    private static readonly Lazy<byte[]> EuropeanBold = new(() => ReadFont("NotoSans-Bold.ttf"));

    public static void Install()
    {
        // The lock and flag together make repeated or concurrent calls register only one resolver.
        lock (Sync)
        {
            if (_installed)
            {
                return;
            }

            GlobalFontSettings.FontResolver = new NotoFontResolver();
            _installed = true;
        }
    }

    public string DefaultFontName => "Noto Sans SC";

    public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
    {
        if (familyName.Equals("Noto Sans SC", StringComparison.OrdinalIgnoreCase))
        {
            // Italic has no file of its own, so the flag is passed on and the library simulates
            // it; bold italic "Noto Sans SC" gives noto-sc-bold with simulated italic.
            return new FontResolverInfo(bold ? "noto-sc-bold" : "noto-sc-regular", false, italic);
        }

        if (familyName.Equals("Noto Sans", StringComparison.OrdinalIgnoreCase))
        {
            return new FontResolverInfo(bold ? "noto-eu-bold" : "noto-eu-regular", false, italic);
        }

        return PlatformFontResolver.ResolveTypeface(familyName, bold, italic);
    }

    /// <summary>
    /// These face names must match the ones returned by ResolveTypeface exactly; any other name
    /// came from the platform resolver and is read from it.
    /// </summary>
    public byte[]? GetFont(string faceName) => faceName switch
    {
        "noto-sc-regular" => ChineseRegular.Value,
        "noto-sc-bold" => ChineseBold.Value,
        "noto-eu-regular" => EuropeanRegular.Value,
        "noto-eu-bold" => EuropeanBold.Value,
        _ => PlatformFontResolver.GetFont(faceName)
    };

    private static byte[] ReadFont(string fileName) =>
        File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Fonts", fileName));
}
