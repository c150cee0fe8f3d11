namespace UsurperRemake.Systems;

/// <summary>The main story: the old gods and what has become of each.</summary>
public class StoryProgressionSystem
{
    public static StoryProgressionSystem Instance { get; set; } = new();

    public Dictionary<OldGodType, OldGodState> OldGodStates { get; set; }
        = Enum.GetValues<OldGodType>().ToDictionary(g => g, _ => new OldGodState());
}
