namespace UsurperRemake.Systems;

/// <summary>The main story: the chapter reached, the seals and artifacts taken, the old gods, and the story's flags.</summary>
public class StoryProgressionSystem
{
    public static StoryProgressionSystem Instance { get; set; } = new();

    public Dictionary<OldGodType, OldGodState> OldGodStates { get; set; }
        = Enum.GetValues<OldGodType>().ToDictionary(g => g, _ => new OldGodState());
    public StoryChapter CurrentChapter { get; set; } = StoryChapter.Awakening;
    public HashSet<SealType> CollectedSeals { get; set; } = new();
    public HashSet<ArtifactType> CollectedArtifacts { get; set; } = new();
    public HashSet<string> StoryFlags { get; set; } = new();

    public bool HasStoryFlag(string flag) => StoryFlags.Contains(flag);

    public void SetStoryFlag(string flag, bool value)
    {
        if (value) StoryFlags.Add(flag);
        else StoryFlags.Remove(flag);
    }

    /// <summary>The story moves on to a chapter; it never goes back.</summary>
    public void AdvanceChapter(StoryChapter chapter)
    {
        if (chapter > CurrentChapter) CurrentChapter = chapter;
    }

    /// <summary>An old god whose fate is settled (defeated, saved, allied, awakened or consumed) needs no more hints.</summary>
    public bool GodHintCleared(OldGodType god) => OldGodStates.TryGetValue(god, out var s)
        && s.Status is GodStatus.Defeated or GodStatus.Saved or GodStatus.Allied or GodStatus.Awakened or GodStatus.Consumed;
}
