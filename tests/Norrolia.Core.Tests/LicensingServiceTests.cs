using Norrolia.Core.Services;
using Xunit;

namespace Norrolia.Core.Tests;

public class LicensingServiceTests
{
    private static (LicensingService Licensing, SettingsService Settings) FreshInstall()
    {
        var settings = new SettingsService();
        settings.Update(s => s.LicenseTier = "Pro");
        return (new LicensingService(settings), settings);
    }

    [Fact]
    public void FreshInstallIsFreeAndWritesItIntoTheSettings()
    {
        var (licensing, settings) = FreshInstall();

        Assert.Equal(LicenseTiers.Free, licensing.CurrentTier);
        Assert.True(licensing.IsFree);
        Assert.False(licensing.IsActivated);
        Assert.False(licensing.HasProAccess);
        Assert.False(licensing.HasUltimateAccess);
        Assert.Equal(LicenseTiers.Free, settings.Current.LicenseTier);
        Assert.Equal(LicenseTiers.Free, new SettingsService().Current.LicenseTier);
    }

    [Fact]
    public async Task EmptyKeyIsRefusedAndDeactivationLeavesFree()
    {
        var (licensing, settings) = FreshInstall();
        int tierChanges = 0;
        licensing.TierChanged += (_, _) => tierChanges++;

        var result = await licensing.ActivateLicenseAsync("   ");

        Assert.False(result.Success);
        Assert.Equal("License key cannot be empty.", result.ErrorMessage);
        Assert.Equal(LicenseTiers.Free, licensing.CurrentTier);

        await licensing.DeactivateLicenseAsync();

        Assert.True(licensing.IsFree);
        Assert.Equal(LicenseTiers.Free, settings.Current.LicenseTier);
        Assert.Equal(0, tierChanges);
    }

    [Fact]
    public async Task FreeLicenceNeedsNoRevalidationAndNoGrace()
    {
        var (licensing, _) = FreshInstall();

        Assert.False(licensing.NeedsRevalidation());
        Assert.False(licensing.ApplyGracePeriodIfNeeded());
        Assert.True(await licensing.RevalidateLicenseAsync());
        Assert.True(licensing.IsFree);
    }

    [Theory]
    [InlineData(null, 0)]
    [InlineData(10, 20)]
    [InlineData(31, 0)]
    public void GraceLastsThirtyDaysFromTheLastValidation(int? daysAgo, int remaining)
    {
        var data = new LicenseData { LastValidatedAt = daysAgo is null ? null : DateTime.UtcNow.AddDays(-daysAgo.Value) };

        Assert.Equal(remaining, data.GraceDaysRemaining);
        Assert.Equal(remaining > 0, data.IsInGracePeriod);
    }

    [Fact]
    public void HardwareMatchesThreeOfFourComponents()
    {
        var stored = new HwidComponents { Cpu = "c", Smbios = "s", Volume = "v", Mac = "m" };

        Assert.Equal(4, HwidService.CountMatches(stored, stored));
        var newMac = new HwidComponents { Cpu = "c", Smbios = "s", Volume = "v", Mac = "autre" };
        Assert.Equal(3, HwidService.CountMatches(stored, newMac));
        Assert.True(HwidService.IsValid(stored, newMac));
        var newMacAndDisk = new HwidComponents { Cpu = "c", Smbios = "s", Volume = "autre", Mac = "autre" };
        Assert.False(HwidService.IsValid(stored, newMacAndDisk));
        Assert.Equal(0, HwidService.CountMatches(new HwidComponents(), new HwidComponents()));
        Assert.Equal(0, HwidService.CountMatches(null, stored));
    }

    [Fact]
    public void IntegrityPassesWithoutReferenceAndFailsWithAWrongOne()
    {
        Assert.True(IntegrityService.VerifyIntegrity(null));
        Assert.False(IntegrityService.VerifyIntegrity("hash-d-une-autre-version"));
        Assert.True(IntegrityService.VerifyIntegrity(IntegrityService.ComputeBinaryHash()));
    }
}
