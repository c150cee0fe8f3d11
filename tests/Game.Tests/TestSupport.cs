using System.Runtime.CompilerServices;
using UsurperRemake.BBS;
using UsurperRemake.Systems;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests;

/// <summary>Shared setup: a temporary data folder for the whole run, and scripted terminals.</summary>
internal static class TestSupport
{
    internal static readonly string DataDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

    [ModuleInitializer]
    internal static void UseTemporaryDataFolder()
    {
        Directory.CreateDirectory(DataDir);
        Environment.SetEnvironmentVariable(UserDataPaths.EnvironmentVariable, DataDir);
    }

    /// <summary>A terminal that answers each prompt with the next line; output goes to the writer.</summary>
    internal static (TerminalEmulator Terminal, StringWriter Output) Scripted(params string[] lines)
    {
        DoorMode.IsDisconnected = false;
        var output = new StringWriter();
        var terminal = new TerminalEmulator(new StringReader(string.Join("\n", lines) + "\n"), output);
        GameEngine.Instance.Terminal = terminal;
        return (terminal, output);
    }

    /// <summary>Fresh single-player saves in a new folder under the temporary data folder.</summary>
    internal static string FreshSaves()
    {
        var dir = Path.Combine(DataDir, "saves-" + Guid.NewGuid().ToString("N"));
        SaveSystem.Instance.Backend = new FileSaveBackend(dir);
        return dir;
    }
}
