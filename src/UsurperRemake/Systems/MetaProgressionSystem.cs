using System.Text.Json;

namespace UsurperRemake.Systems;

/// <summary>What carries over between playthroughs: the endings reached, kept in the data folder.</summary>
public class MetaProgressionSystem
{
    public static MetaProgressionSystem Instance { get; } = new();

    private static string FilePath => Path.Combine(UserDataPaths.Get(), "meta_progression.json");

    public HashSet<EndingType> EndingsSeen
    {
        get
        {
            try { return File.Exists(FilePath) ? JsonSerializer.Deserialize<HashSet<EndingType>>(File.ReadAllText(FilePath)) ?? new() : new(); }
            catch (JsonException) { return new(); }
        }
    }

    public void RecordEnding(EndingType ending)
    {
        var seen = EndingsSeen;
        seen.Add(ending);
        File.WriteAllText(FilePath, JsonSerializer.Serialize(seen));
    }

    /// <summary>One who has finished the story once knows where the artifacts lie.</summary>
    public bool ShouldRevealArtifactLocations() => EndingsSeen.Count > 0;
}
