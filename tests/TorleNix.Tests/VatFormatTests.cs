/*
 * Checks the VAT number patterns for each country and the corrections suggested for numbers that
 * fail them.
 */
namespace TorleNix.Tests;

public class VatFormatTests
{
    [Fact]
    public void Validate_AnchorsThePattern_AndReadsGrAsEl()
    {
        // Country codes are accepted in lower case, and one digit too many fails, so the pattern
        // is anchored at both ends.
        Assert.True(VatFormat.Validate("it", "12345678901").IsValid);
        Assert.False(VatFormat.Validate("IT", "123456789012").IsValid);
        var greek = VatFormat.Validate("GR", "123456789");
        Assert.True(greek.IsValid);
        // Greece is checked and reported under EL.
        Assert.Equal("EL", greek.Country);
        // CH is refused.
        Assert.False(VatFormat.Validate("CH", "123456789").IsValid);
    }

    // The kind goes by name: xunit drops rows whose enum comes from the program's assembly.
    [Theory]
    [InlineData("DE", "DE123456789", "DE123456789", nameof(VatCorrectionKind.RepeatedCountryPrefix))]
    [InlineData("DE", "123.456 789", "DE123456789", nameof(VatCorrectionKind.ValidatedSeparatorRemoval))]
    [InlineData("EL", "GR123456789", "EL123456789", nameof(VatCorrectionKind.RepeatedCountryPrefix))]
    [InlineData("AT", "12345678", "ATU12345678", nameof(VatCorrectionKind.LeadingZeroRestoration))]
    [InlineData("DE", "12345", null, null)]
    public void SuggestCorrection_FixesOnlyWhatTurnsValid(string country, string raw, string? expected, string? kind)
    {
        // Every row starts from an invalid number, and a suggestion comes back only when the
        // corrected value validates; "12345" gets none.
        Assert.False(VatFormat.Validate(country, raw).IsValid);
        var correction = VatFormat.SuggestCorrection(country, raw);
        Assert.Equal(expected, correction?.CorrectedFullVat);
        Assert.Equal(kind, correction?.Kind.ToString());
    }
}
