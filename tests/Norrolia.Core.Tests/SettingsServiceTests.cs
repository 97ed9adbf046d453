using Norrolia.Core.Models;
using Norrolia.Core.Services;
using Xunit;

namespace Norrolia.Core.Tests;

public class SettingsServiceTests
{
    private static string FreshSettingsFile()
    {
        var path = new SettingsService().GetSettingsFilePath();
        File.Delete(path);
        return path;
    }

    [Fact]
    public void FirstUseWritesDefaultsAndAnUpdateIsSavedAndReadBack()
    {
        var path = FreshSettingsFile();
        Assert.StartsWith(AppPaths.BaseFolder, path);

        var settings = new SettingsService();
        Assert.True(File.Exists(path));
        Assert.Equal(100, settings.Current.HistoryLimit);
        Assert.Equal("Free", settings.Current.LicenseTier);

        int changes = 0;
        settings.SettingsChanged += (_, _) => changes++;
        settings.Update(s => s.HistoryLimit = 42);

        Assert.Equal(1, changes);
        Assert.Equal(42, new SettingsService().Current.HistoryLimit);
    }

    [Fact]
    public void CorruptFileGivesDefaults()
    {
        var path = FreshSettingsFile();
        File.WriteAllText(path, "{ not json");

        Assert.Equal(new AppSettings().HistoryLimit, new SettingsService().Current.HistoryLimit);
    }

    [Fact]
    public void ResetToDefaultsSavesDefaultsAndRaisesTheEvent()
    {
        FreshSettingsFile();
        var settings = new SettingsService();
        settings.Update(s => s.AppTheme = "Dark");
        int changes = 0;
        settings.SettingsChanged += (_, _) => changes++;

        settings.ResetToDefaults();

        Assert.Equal(1, changes);
        Assert.Equal("Blue", settings.Current.AppTheme);
        Assert.Equal("Blue", new SettingsService().Current.AppTheme);
    }
}
