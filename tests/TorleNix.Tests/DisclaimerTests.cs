/*
 * Tests that acceptance of the terms is read back only from a well-formed file that says accepted
 * and names a non-blank terms version.
 */
namespace TorleNix.Tests;

public class DisclaimerTests
{
    [Fact]
    public void SavedAcceptanceIsAccepted()
    {
        string path = Path.Combine(TestProfile.NewFolder(), "disclaimer-acceptance.json");

        // Saving with the current time must give a file that IsAcceptedFrom recognizes.
        DisclaimerAcceptanceStore.SaveTo(path, DateTimeOffset.UtcNow);

        Assert.True(DisclaimerAcceptanceStore.IsAcceptedFrom(path));
    }

    /// <summary>
    /// A null row writes no file at all.
    /// </summary>
    [Theory]
    [InlineData(null)]
    [InlineData("{not json")]
    [InlineData("""{"Accepted":false,"TermsVersion":"2026-10-12.2","AcceptedAtUtc":"2026-11-01T00:00:00+00:00"}""")]
    [InlineData("""{"Accepted":true,"TermsVersion":" ","AcceptedAtUtc":"2026-11-01T00:00:00+00:00"}""")]
    public void MissingMalformedRefusedOrUnversionedFileIsNotAccepted(string? content)
    {
        string path = Path.Combine(TestProfile.NewFolder(), "disclaimer-acceptance.json");
        if (content is not null) File.WriteAllText(path, content);

        Assert.False(DisclaimerAcceptanceStore.IsAcceptedFrom(path));
    }
}
