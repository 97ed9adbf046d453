using System.Runtime.CompilerServices;
using Xunit;

// The settings and licence files live at one fixed path, and the access hooks are static: tests
// run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Norrolia.Core.Tests;

/// <summary>
/// Points LocalApplicationData, where AppPaths, SettingsService and LicensingService keep their
/// files, at a fresh temporary folder before any test runs, so no test writes into the user's
/// profile. The folder is removed when the test run ends.
/// </summary>
internal static class TestDataFolder
{
    [ModuleInitializer]
    internal static void UseTemporaryFolder()
    {
        var folder = Path.Combine(Path.GetTempPath(), "norrolia-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
        AppDomain.CurrentDomain.ProcessExit += (_, _) => Directory.Delete(folder, recursive: true);
    }
}
