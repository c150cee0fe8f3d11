namespace UsurperRemake.Systems;

/// <summary>One saved game: the player and the state of the world it plays in.</summary>
public class SaveGameData
{
    public int Version { get; set; } = 1;
    public DateTime SavedAt { get; set; }
    public Player? Player { get; set; }
    public int CurrentDay { get; set; } = 1;
    public int MinuteOfDay { get; set; } = 8 * 60;
    public List<NewsItem>? News { get; set; }
    /// <summary>Online: the newest shared news already in <see cref="News"/>.</summary>
    public long LastNewsId { get; set; }
    public StorySystemsData? StorySystems { get; set; }
    /// <summary>The townspeople as they are now; empty in a new world, which brings the classic ones.</summary>
    public List<NPC>? NPCs { get; set; }
    public List<NPCMarriageData>? Marriages { get; set; }
    public List<NPC>? GrowingChildren { get; set; }
    public Dictionary<string, List<(string For, string Text)>>? DyingMessages { get; set; }
    /// <summary>The dungeon party kept between visits: NPC ids and other players' save keys.</summary>
    public List<string>? DungeonPartyNPCIds { get; set; }
    public List<string>? DungeonPartyPlayerNames { get; set; }
    /// <summary>The player's recurring rival of the dungeon: name, weapon, level, meetings, wins, losses, insulted, dead.</summary>
    public (string, string, int, int, int, int, bool, bool)? Duelist { get; set; }
}
