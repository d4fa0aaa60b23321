/*
 * Tests how LicenseStore.ResolveForDate combines a stored licence check with the built-in base
 * licence: through BaseExpiresOn any tested failure becomes a valid base licence, afterwards a
 * missing licence becomes BaseExpired while other failures come back unchanged, and a valid annual
 * licence is returned as is. It also covers the expiry notice window and that every failure has
 * its text.
 */
using ElriVio;

namespace TorleNix.Tests;

public class LicenseTests
{
    [Theory]
    [InlineData(LicenseFailure.Missing)]
    [InlineData(LicenseFailure.WrongPc)]
    [InlineData(LicenseFailure.DeniedByKeygen)]
    public void BaseLicenceCoversAnyFailureThroughItsLastDay(LicenseFailure failure)
    {
        // With the next test this pins the boundary: this day is still covered, the day after is
        // not.
        LicenseCheck check = LicenseStore.ResolveForDate(new LicenseCheck(false, failure, null), new DateOnly(2027, 1, 31));

        Assert.True(check.IsValid);
        Assert.True(LicenseStore.IsBase(check));
        Assert.Equal(LicenseStore.BaseExpiresOn, check.Details!.ExpiresOn);
    }

    [Fact]
    public void AfterTheBaseLicenceAMissingLicenceIsBaseExpiredAndOtherFailuresStand()
    {
        var day = new DateOnly(2027, 2, 1);

        LicenseCheck missing = LicenseStore.ResolveForDate(new LicenseCheck(false, LicenseFailure.Missing, null), day);
        Assert.False(missing.IsValid);
        Assert.Equal(LicenseFailure.BaseExpired, missing.Failure);
        Assert.True(LicenseStore.IsBase(missing));
        Assert.Equal(LicenseStore.BaseExpiresOn, missing.Details!.ExpiresOn);

        var wrongPc = new LicenseCheck(false, LicenseFailure.WrongPc, null);
        // Assert.Same checks that the very same check object is returned.
        Assert.Same(wrongPc, LicenseStore.ResolveForDate(wrongPc, day));
    }

    [Fact]
    public void ValidAnnualLicenceStandsDuringTheBasePeriod()
    {
        var annual = new LicenseCheck(true, LicenseFailure.None, new LicenseDetails(7, new DateOnly(2026, 6, 1), "PC"));

        Assert.Same(annual, LicenseStore.ResolveForDate(annual, new DateOnly(2026, 1, 1)));
    }

    [Fact]
    public void CheckCurrentInAnEmptyProfileGivesTheBaseLicence()
    {
        // The expected result depends on today against BaseExpiresOn, so the test asserts
        // whichever branch applies.
        LicenseCheck check = LicenseStore.CheckCurrent();

        if (DateOnly.FromDateTime(DateTime.Now) <= LicenseStore.BaseExpiresOn)
        {
            Assert.True(check.IsValid);
            Assert.True(LicenseStore.IsBase(check));
        }
        else
        {
            Assert.Equal(LicenseFailure.BaseExpired, check.Failure);
        }
    }

    /// <summary>
    /// Days remaining are reported only from 30 down to 0 and only for a valid check; 31 days left,
    /// an expiry already past or an invalid check give null.
    /// </summary>
    [Theory]
    [InlineData(true, 31, null)]
    [InlineData(true, 30, 30)]
    [InlineData(true, 0, 0)]
    [InlineData(true, -1, null)]
    [InlineData(false, 10, null)]
    public void ExpiryNoticeCountsOnlyTheLastThirtyDaysOfAValidLicence(bool valid, int daysLeft, int? expected)
    {
        var today = new DateOnly(2026, 12, 1);
        var check = new LicenseCheck(valid, valid ? LicenseFailure.None : LicenseFailure.Expired,
            new LicenseDetails(7, today.AddDays(daysLeft), "PC"));

        Assert.Equal(expected, LicenseExpiryNotice.DaysRemaining(check, today));
    }

    [Fact]
    public void EveryLicenceFailureHasItsText()
    {
        // I18n.T returning its own key means no text exists, so every failure except None must
        // have one.
        foreach (LicenseFailure failure in Enum.GetValues<LicenseFailure>().Where(f => f != LicenseFailure.None))
            Assert.NotEqual("licenseFailure" + failure, I18n.T("licenseFailure" + failure));
    }
}
