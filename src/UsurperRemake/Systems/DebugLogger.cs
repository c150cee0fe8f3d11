/*
 * Writes timestamped lines with a level and category to debug.log through one shared instance. Any
 * exception is swallowed, so a failed write never stops the caller.
 */
namespace UsurperRemake.Systems;

/// <summary>Appends diagnostic lines to debug.log in the data folder. Never throws.</summary>
public class DebugLogger
{
    public enum LogLevel { Debug, Info, Warning, Error }

    public static DebugLogger Instance { get; } = new();
    private readonly object gate = new();

    public void Log(LogLevel level, string category, string message)
    {
        try
        {
            // The lock covers only writes made through this object, keeping its lines from
            // interleaving.
            lock (gate)
                File.AppendAllText(Path.Combine(UserDataPaths.Get(), "debug.log"),
                    $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} [{level}] [{category}] {message}{Environment.NewLine}");
        }
        catch { }
    }

    public void LogInfo(string category, string message) => Log(LogLevel.Info, category, message);
    public void LogWarning(string category, string message) => Log(LogLevel.Warning, category, message);
    public void LogError(string category, string message) => Log(LogLevel.Error, category, message);
    /// <summary>
    /// Floor changes go to the DUNGEON category as "name: floor a -&gt; b".
    /// </summary>
    public void LogDungeonFloorChange(string playerName, int fromFloor, int toFloor)
        => LogInfo("DUNGEON", $"{playerName}: floor {fromFloor} -> {toFloor}");
}
