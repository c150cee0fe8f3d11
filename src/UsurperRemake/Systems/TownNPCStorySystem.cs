namespace UsurperRemake.Systems;

/// <summary>
/// Townspeople with a story to tell over several meetings: each may seek the player out
/// where they live, one chapter a day.
/// </summary>
public class TownNPCStorySystem
{
    public static TownNPCStorySystem Instance { get; } = new();

    /// <summary>Chance in percent that a storyteller here seeks the player out.</summary>
    public const int EncounterChance = 10;

    public static readonly Dictionary<string, TownNPCEncounter> MemorableNPCs = new()
    {
        ["Old Tam"] = new(nameof(GameLocation.TheInn), 1, 3),
        ["Sister Maren"] = new(nameof(GameLocation.MainStreet), 2, 3),
    };

    internal Random Random { get; set; } = new();

    /// <summary>A storyteller at this place with a chapter left for the player, if one comes over today.</summary>
    public TownNPCEncounter? GetAvailableNPCEncounter(string location, Character player)
    {
        var candidates = MemorableNPCs.Where(kvp => kvp.Value.Location == location && player.Level >= kvp.Value.MinLevel
            && GetNextStage(kvp.Key, player) != null
            && player.TownStoryLastDay.GetValueOrDefault(kvp.Key) != DailySystemManager.Instance.CurrentDay).ToList();
        if (candidates.Count == 0 || Random.Next(100) >= EncounterChance) return null;
        return candidates[Random.Next(candidates.Count)].Value;
    }

    /// <summary>The chapter the player has not heard yet; null when the story is told.</summary>
    public TownNPCStage? GetNextStage(string npcName, Character player)
    {
        if (npcName == null || !MemorableNPCs.TryGetValue(npcName, out var npc)) return null;
        int heard = player.TownStoryProgress.GetValueOrDefault(npcName);
        var key = npcName.ToLowerInvariant().Replace(' ', '_');
        return heard < npc.Stages ? new TownNPCStage(heard, $"town_story.{key}.{heard}") : null;
    }

    /// <summary>Records a chapter as told today.</summary>
    public void CompleteStage(string npcName, Character player)
    {
        player.TownStoryProgress[npcName] = player.TownStoryProgress.GetValueOrDefault(npcName) + 1;
        player.TownStoryLastDay[npcName] = DailySystemManager.Instance.CurrentDay;
    }
}
