using System.Runtime.CompilerServices;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorleNix.Tests;

/// <summary>
/// Points LocalApplicationData (XDG_DATA_HOME on Linux) at a new temporary folder before any store
/// is touched, so no test writes into a real profile. Tests run one at a time, since the stores
/// share that folder.
/// </summary>
internal static class TestProfile
{
    public static string Root { get; } = Path.Combine(Path.GetTempPath(), "torlenix-tests-" + Guid.NewGuid().ToString("N"));

    [ModuleInitializer]
    internal static void Initialize()
    {
        Directory.CreateDirectory(Root);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Root);
    }

    /// <summary>The program's data folder inside the test profile.</summary>
    public static string Docs => Path.Combine(Root, "BradeTor", "Docs");

    /// <summary>A new empty folder for one test.</summary>
    public static string NewFolder()
    {
        string path = Path.Combine(Root, "t-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        return path;
    }
}
