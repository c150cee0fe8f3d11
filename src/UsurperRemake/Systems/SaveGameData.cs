namespace UsurperRemake.Systems;

/// <summary>One saved game: the player and the state of the world it plays in.</summary>
public class SaveGameData
{
    public int Version { get; set; } = 1;
    public DateTime SavedAt { get; set; }
    public Player? Player { get; set; }
    public int CurrentDay { get; set; } = 1;
}
